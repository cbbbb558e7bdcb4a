using System;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// The Framework's name for the ToString builder; it hands on to the Trader copy, so both
    /// layers print objects the same way.
    /// </summary>
    public sealed class ToStringUtility
    {
        private readonly QUAREVIA.Trader.Core.Utility.ToStringUtility _builder;

        public ToStringUtility(Type type)
        {
            _builder = new QUAREVIA.Trader.Core.Utility.ToStringUtility(type);
        }

        public ToStringUtility AppendBase(string val)
        {
            _builder.AppendBase(val);
            return this;
        }

        public ToStringUtility Append(string fieldname, object val)
        {
            _builder.Append(fieldname, val);
            return this;
        }

        public override string ToString()
        {
            return _builder.ToString();
        }
    }
}
