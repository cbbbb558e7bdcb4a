/*
 * Holds a contract number and an invariant id as one record with value equality. Two instances
 * with the same numbers compare equal and hash alike, for example as keys in sets or dictionaries.
 */
using System;

namespace QUAREVIA.Trader.DataAccess.DataServer.QPAdapter.Data {
    /// <summary>
    ///     Represents a record of updates for <see cref="IInstrumentStore.DumpState" />
    ///     and <see cref="IInstrumentStore.StateChanged" />.
    /// </summary>
    public sealed class InvariantIdUpdateData : IEquatable<InvariantIdUpdateData> {
        /// <summary>
        /// Nothing is checked here: zero or negative values are accepted and are only reported
        /// through IsValid.
        /// </summary>
        public InvariantIdUpdateData( uint contractNumber, int invariantId ) {
            ContractNumber = contractNumber;
            InvariantId = invariantId;
        }

        /// <summary>
        ///     Gets the contract number of the instrument.
        /// </summary>
        public uint ContractNumber { get; private set; }

        /// <summary>
        ///     Gets the invariant id of the instrument.
        /// </summary>
        public int InvariantId { get; private set; }

        /// <summary>
        /// 	Gets a value indicating whether data is valid.
        /// </summary>
        /// <value><c>true</c> if data is valid; otherwise, <c>false</c>.</value>
        public bool IsValid {
            // ContractNumber must be nonzero and InvariantId positive. For example, (5, 7) is
            // valid, while (0, 7) and (5, -1) are not.
            get { return ContractNumber > 0 && InvariantId > 0; }
        }

        #region IEquatable<InvariantIdUpdateData> Members

        /// <summary>
        /// 	Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <returns>
        /// 	true if the current object is equal to the <paramref name="other"/> parameter; otherwise, false.
        /// </returns>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals( InvariantIdUpdateData other ) {
            // A null argument gives false. The class is sealed, so no subtype can change how this
            // comparison works.
            return other != null
                   && ContractNumber == other.ContractNumber
                   && InvariantId == other.InvariantId;
        }

        #endregion

        /// <summary>
        /// 	Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// 	true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param>
        public override bool Equals( object obj ) {
            // An object of another type becomes null under as and so compares unequal.
            return Equals( obj as InvariantIdUpdateData );
        }

        /// <summary>
        /// 	Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// 	A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode() {
            // The two hashes are combined with XOR, and each number hashes to its own bit pattern.
            // So (1, 2) and (2, 1) both give 3, and (4, 4) gives 0. Such collisions are allowed,
            // because equal records still always share a hash.
            var hashCode = ContractNumber.GetHashCode();
            hashCode ^= InvariantId.GetHashCode();
            return hashCode;
        }
    }
}
