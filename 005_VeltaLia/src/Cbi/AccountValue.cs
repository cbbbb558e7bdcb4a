using System;
using System.Windows.Forms;
using Wilson.ORMapper;

namespace VeltaLia.Cbi
{
    #region AccountValue
	/// <summary>
	/// Encapsulates a value of an account item in a given currency.
	/// </summary>
	public class AccountValue
	{
		private AccountItem accountItem;
		private Currency		currency;
		private double			val;

		internal AccountValue(AccountItem accountItem, double val, Currency currency)
		{
			this.accountItem = accountItem;
			this.currency	= currency;
			this.val		= val;
		}

		/// <summary>
		/// Represent an account value item. 
		/// </summary>
		public AccountItem AccountItem
		{
			get { return accountItem; }
			set { accountItem = value; }
		}
		
		/// <summary>
		/// Representation of the currency of the AccountItem. 
		/// </summary>
		public Currency Currency 
		{
			get { return currency; }
			set { currency = value; }
		}
		
		/// <summary>
		/// Delegates to the == operator, so the same value-and-currency rule applies.
		/// </summary>
		public override bool Equals(Object myObject)
		{
			return ((myObject != null) &&
				    (myObject is AccountValue) &&
					(this == (AccountValue) myObject));
		}
		
		public override int GetHashCode()
		{
			// Hashes only the value, which stays consistent with equality because equal instances
			// always have equal values.
			return Value.GetHashCode();
		}
		
		/// <summary>
		/// Equates to AccountItem Comparison 
		/// </summary>
		public static bool operator == (AccountValue accountValue1, AccountValue accountValue2)
		{
			// Casting to object avoids recursing into this operator when testing for null; two
			// nulls compare equal, one null never does.
			if ((((object) accountValue1) == null) && (((object) accountValue2) == null))
				return true;
			
			if ((((object) accountValue1) != null) && (((object) accountValue2) != null))
			{
				// Accounts match on value and currency only; the account item is not compared, so
				// two values for different items can be equal.
				if (accountValue1.Value != accountValue2.Value)
					return false;
				if (accountValue1.Currency != accountValue2.Currency)
					return false;
				
				return true;
			}
			
			return false;
			
		}
		
		/// <summary>
		/// Not Equal to AccountItem Comparison 
		/// </summary>
		public static bool operator != (AccountValue accountValue1, AccountValue accountValue2)
		{
			return !(accountValue1 == accountValue2);
		}

		public override string ToString()
		{
			return VeltaLia.Gui.Globals.FormatCurrency(val, currency);
		}

		public double Value
		{
			get { return val; }
			set { val = value; }
		}
	}
	#endregion
}
