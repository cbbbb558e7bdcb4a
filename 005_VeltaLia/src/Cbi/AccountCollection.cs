/*
 * Holds the accounts known to a connection and serves as the subscription point for account
 * notifications. Subscribing to the Account event also replays every account already in the list
 * to the new handler, marshalled through Globals.SynchronizeInvoke, so a late subscriber still
 * sees each existing account. Later notifications reach the combined handler through
 * AccountEventArgs.Process. Enumeration and name lookup lock on the collection itself.
 */
namespace VeltaLia.Cbi
{
    using System;
    using System.Collections;
    using System.Windows.Forms;

    public class AccountCollection : NTCollection
    {
        internal AccountEventHandler accountEventHandler;

        internal void Add(Account account)
        {
            this.List.Add(account);
        }

        public event AccountEventHandler Account
        {
            add
            {
                // The handler is combined before the replay, so it also receives later events
                // raised through Process.
                this.accountEventHandler = (AccountEventHandler) System.Delegate.Combine(this.accountEventHandler, value);
                // A null handler adds nothing to the delegate, so the replay is skipped.
                if (value != null)
                {
                    lock (this)
                    {
                        foreach (Account account in this)
                        {
                            // Only the new handler (value) is called, not the combined delegate,
                            // so existing subscribers get no duplicate notices.
                            VeltaLia.Cbi.Globals.SynchronizeInvoke.Invoke(new VeltaLia.Cbi.Connection.WorkerArgs2(this.AccountNow), new object[] { value, account });
                        }
                    }
                }
            }
            remove
            {
                this.accountEventHandler = (AccountEventHandler) System.Delegate.Remove(this.accountEventHandler, value);
            }
        }

        private void AccountNow(object arg1, object arg2)
        {
            AccountEventHandler handler = (AccountEventHandler) arg1;
            Account account = (Account) arg2;
            // The replayed event carries NoError, an empty native error, and the account's own
            // connection.
            handler(this, new AccountEventArgs(account.Connection, ErrorCode.NoError, "", account));
        }

        public bool Contains(Account value)
        {
            return ((IList) this).Contains(value);
        }

        public void CopyTo(Account[] array, int index)
        {
            ((ICollection) this).CopyTo(array, index);
        }

        /// <summary>
        /// Returns the first account whose Name equals name by ordinal string comparison, or null
        /// when none matches.
        /// </summary>
        public Account FindByName(string name)
        {
            lock (this)
            {
                foreach (Account account in this.List)
                {
                    if (account.Name == name)
                    {
                        return account;
                    }
                }
            }
            return null;
        }

        public int IndexOf(Account value)
        {
            return ((IList) this).IndexOf(value);
        }

        public Account this[int index]
        {
            get
            {
                return (Account) this.List[index];
            }
        }
    }
}
