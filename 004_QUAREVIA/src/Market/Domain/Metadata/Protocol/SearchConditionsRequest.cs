/*
 * Carries one timestamp, the modification time of the categories, as a serializable request.
 * Serialize and Deserialize each delegate to a private helper that writes or reads only that
 * value, and the version argument is ignored in both directions.
 */
using System;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.Data;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Market.Domain.Metadata.Protocol
{
    public class SearchConditionsRequest : ISerializable
    {
        #region Private fields
        private DateTime _categoriesModificationTime;
        #endregion

        #region Constructors

        public SearchConditionsRequest(DateTime categoriesModificationTime)
        {
            _categoriesModificationTime = categoriesModificationTime;
        }

        /// <summary>
        /// Reads the time at once; the version parameter is not used.
        /// </summary>
        public SearchConditionsRequest(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        #endregion

        public DateTime CategoriesModificationTime
        {
            get
            {
                return _categoriesModificationTime;
            }
        }

        #region Serialization methods
        /// <summary>
        /// Virtual, so a subclass can override it; the base output holds only the encoded time.
        /// </summary>
        public virtual IBitWriter Serialize(byte version)
        {
            IBitWriter writer = new BitWriter();
            serialize(writer);
            return writer;
        }

        public virtual void Deserialize(byte version, IBitReader reader)
        {
            deserialize(reader);
        }

        private void serialize(IBitWriter writer)
        {
            // Uses the library's own date-time encoding, so it must stay paired with
            // ReadQUAREVIADateTime.
            writer.WriteQUAREVIADateTime(_categoriesModificationTime);

        }

        private void deserialize(IBitReader reader)
        {
            // A null reader is rejected through VerifyArgumentNotNull before anything is read.
            QUAREVIAUtils.VerifyArgumentNotNull(reader, "reader");
            _categoriesModificationTime = reader.ReadQUAREVIADateTime();
        }
        #endregion

        #region Object overrides

        public override string ToString()
        {
            return new ToStringUtility(typeof(SearchConditionsRequest))
                .Append("CategoriesModificationTime", _categoriesModificationTime)
                .ToString();
        }

        /// <summary>
        /// Equal when both hold the same DateTime; DateTime equality compares ticks only, so two
        /// values that differ only in Kind count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            SearchConditionsRequest other = obj as SearchConditionsRequest;
            if (other == null)
            {
                return false;
            }
            if (_categoriesModificationTime != other._categoriesModificationTime)
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
