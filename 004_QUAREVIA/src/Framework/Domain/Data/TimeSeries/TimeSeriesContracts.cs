/*
 * Defines the settings that say how a time series continues across contracts and which trading
 * sessions it covers. Continuation picks one of three static suffix tables by its mode at
 * construction and formats interval names from it; ActiveContinuation and AdjustedContinuation
 * change the result through PostprocessFormatedInterval. SessionFilter hands out two shared
 * instances for All and PrimaryOnly and creates a CustomSessionFilter for a bit mask. Both
 * families serialize as a version byte, a code byte and any extra field the subclass carries. They
 * deserialize by calling the public factories, so rebuilt objects pass the same argument checks.
 */
using System;
using System.Collections.Generic;
using QUAREVIA.Framework.Domain.DataContract;
using QUAREVIA.Framework.Core.Utility;

namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
    public class Continuation
    {
        /// <summary>
        /// Written as the first byte by Serialize; Deserialize accepts only this value.
        /// </summary>
        private const int SERIALIZATION_VERSION = 0;

        /// <summary>
        /// Each table maps the seven TimeIntervalCode values listed below to a suffix; the tables
        /// are built once in the static constructor and shared by all instances.
        /// </summary>
        private static readonly IDictionary<TimeIntervalCode, string> _noContinuationTerms;
        private static readonly IDictionary<TimeIntervalCode, string> _commodityContinuationTerms;
        private static readonly IDictionary<TimeIntervalCode, string> _contractContinuationTerms;

        static Continuation()
        {
            _noContinuationTerms = initializeNoContinuationTerms();
            _commodityContinuationTerms = initializeCommodityContinuationTerms();
            _contractContinuationTerms = initializeContractContinuationTerms();
        }

        /// <summary>
        /// Protected, so instances come from the factories or subclasses; the terms table is fixed
        /// here from the mode and never changes.
        /// </summary>
        protected Continuation(ContinuationCode continuationCode,
                                ContinuationMode continuationMode,
                                bool equalizeCloses)
        {
            _continuationCode = continuationCode;
            _continuationMode = continuationMode;
            _equalizeCloses = equalizeCloses;
            _continuationTerms = chooseContinuationTerms(_continuationMode);
        }

        public static Continuation NoContinuation()
        {
            // Mode None selects the table whose minutely term is empty and whose other terms carry
            // no continuation letter.
            Continuation newInstance = new Continuation(ContinuationCode.NoContinuation,
                                                        ContinuationMode.None,
                                                        equalizeCloses: false);
            return newInstance;
        }

        public static Continuation Standard(ContinuationMode continuationMode)
        {
            // Standard, Active and Adjusted all reject mode None; only NoContinuation uses it.
            QUAREVIAUtils.VerifyArgument(continuationMode != ContinuationMode.None,
                    "A Specified 'continuationMode' conflicts with Standard Continuation.");
            Continuation newInstance = new Continuation(ContinuationCode.Standard,
                                                        continuationMode,
                                                        equalizeCloses: false);
            return newInstance;
        }

        public static Continuation Active(ContinuationMode continuationMode, bool equalizeCloses)
        {
            QUAREVIAUtils.VerifyArgument(continuationMode != ContinuationMode.None,
                    "A Specified 'continuationMode' conflicts with Active Continuation.");
            ActiveContinuation newInstance = new ActiveContinuation(continuationMode,
                                                                    equalizeCloses);
            // Returned as the base type, whereas Adjusted returns its own subclass so callers can
            // read RollOverDays.
            return newInstance;
        }

        public static AdjustedContinuation Adjusted(ContinuationMode continuationMode,
                                                    bool equalizeCloses,
                                                    uint rollOverDays)
        {
            QUAREVIAUtils.VerifyArgument(continuationMode != ContinuationMode.None,
                    "A Specified 'continuationMode' conflicts with Adjusted Continuation.");
            AdjustedContinuation newInstance = new AdjustedContinuation(continuationMode,
                                                                        equalizeCloses,
                                                                        rollOverDays);
            return newInstance;
        }

        internal static void Serialize(Continuation continuation, IBitWriter bitWriter)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(continuation, "continuation");
            QUAREVIAUtils.VerifyArgumentNotNull(bitWriter, "bitWriter");

            // Layout: version byte, code byte, mode byte, EqualizeCloses flag, then for Adjusted a
            // 32-bit roll-over day count.
            bitWriter.WriteByte(SERIALIZATION_VERSION);
            serializeRecentVersion(continuation, bitWriter);
        }

        internal static Continuation Deserialize(IBitReader bitReader)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(bitReader, "bitReader");

            byte serializationVersion = bitReader.ReadByte();
            switch (serializationVersion)
            {
                case SERIALIZATION_VERSION:
                    return deserializeVersion0(bitReader);
            }

            // Reached for any version other than 0; null is returned if Verify lets execution
            // continue.
            QUAREVIAUtils.Verify(false, "Not supported serialization version {0} of the type {1}.",
                serializationVersion, typeof(Continuation));
            return null;
        }

        public ContinuationCode Code
        {
            [System.Diagnostics.DebuggerStepThrough]
            get 
            {
                return _continuationCode;
            }
        }

        public ContinuationMode Mode
        {
            [System.Diagnostics.DebuggerStepThrough]
            get 
            {
                return _continuationMode;
            }
        }

        public bool EqualizeCloses
        {
            [System.Diagnostics.DebuggerStepThrough]
            get 
            {
                return _equalizeCloses;
            }
        }

        public override bool Equals(object obj)
        {
            Continuation other = obj as Continuation;
            if(other == null)
            {
                return false;
            }

            // Compares mode, code and EqualizeCloses; since each subclass fixes its own code,
            // instances of different kinds never match here.
            return _continuationMode == other._continuationMode
                    && _continuationCode == other._continuationCode
                    && _equalizeCloses == other._equalizeCloses;
        }


        public override int GetHashCode()
        {
            int result = HashCodeUtility.SEED;

            result = HashCodeUtility.hash(result, _continuationMode);
            result = HashCodeUtility.hash(result, _continuationCode);
            result = HashCodeUtility.hash(result, _equalizeCloses);

            return result;
        }


        internal string FormatNotMinutelyInterval(TimeInterval timeInterval)
        {
            // A code missing from the table throws KeyNotFoundException. E.g. Daily with mode
            // Contract gives "DDC", or "ADDC" under Active.
            string formatedTimeInterval = _continuationTerms[timeInterval.Code];
            return PostprocessFormatedInterval(formatedTimeInterval);
        }

        internal string FormatMinutelyInterval(TimeInterval minutelyInterval)
        {
            // Puts the interval count before the suffix: 5 minutes in Commodity mode gives "5C",
            // and with mode None just "5", since the minutely term there is empty.
            string formatedTimeInterval = string.Format("{0}{1}",
                                                        minutelyInterval.NumberOfIntervals,
                                                        _continuationTerms[minutelyInterval.Code]);
            return PostprocessFormatedInterval(formatedTimeInterval);
        }

        /// <summary>
        /// Applied to every formatted interval; the base returns it unchanged and the subclasses
        /// add their prefix.
        /// </summary>
        protected virtual string PostprocessFormatedInterval(string formatedInterval)
        {
            return formatedInterval;
        }

        private static void serializeRecentVersion(Continuation continuation, IBitWriter bitWriter)
        {
            bitWriter.WriteByte((byte)continuation.Code);
            bitWriter.WriteByte((byte)continuation.Mode);
            bitWriter.WriteBool(continuation.EqualizeCloses);
            // The cast relies on code Adjusted belonging to an AdjustedContinuation.
            if (continuation.Code == ContinuationCode.Adjusted)
            {
                bitWriter.WriteUInt(((AdjustedContinuation)continuation).RollOverDays, 32);
            }
        }

        private static Continuation deserializeVersion0(IBitReader bitReader)
        {
            // Reads in the order serializeRecentVersion writes. Rebuilding through the factories
            // means NoContinuation ignores the stored mode and flag, Standard ignores the flag,
            // and a stored mode None fails the argument check of the other three codes.
            ContinuationCode code = (ContinuationCode)bitReader.ReadByte();
            ContinuationMode mode = (ContinuationMode)bitReader.ReadByte();
            bool equalizeCloses = bitReader.ReadBool();
            switch(code)
            {
                case ContinuationCode.NoContinuation:
                    return NoContinuation();
                case ContinuationCode.Standard:
                    return Standard(mode);
                case ContinuationCode.Active:
                    return Active(mode, equalizeCloses);
                case ContinuationCode.Adjusted:
                    // The roll-over days follow the flag only for Adjusted, matching the writer.
                    uint rollOverDays = bitReader.ReadUInt(32);
                    return Adjusted(mode, equalizeCloses, rollOverDays);
            }
            // Any other code byte reaches this check, and null is returned if Verify lets
            // execution continue.
            QUAREVIAUtils.Verify(false, "An unknown ContinuationCode '{0}' came.", code);
            return null;
        }

        private static IDictionary<TimeIntervalCode, string> initializeNoContinuationTerms()
        {
            IDictionary<TimeIntervalCode, string> noContinuationTerms
                = new Dictionary<TimeIntervalCode, string>(7);
            noContinuationTerms.Add(TimeIntervalCode.Minutely, string.Empty);
            noContinuationTerms.Add(TimeIntervalCode.Daily, "DD");
            noContinuationTerms.Add(TimeIntervalCode.Weekly, "WW");
            noContinuationTerms.Add(TimeIntervalCode.Monthly, "MM");
            noContinuationTerms.Add(TimeIntervalCode.Quarterly, "QQ");
            noContinuationTerms.Add(TimeIntervalCode.Semiannual, "SS");
            noContinuationTerms.Add(TimeIntervalCode.Yearly, "YY");
            return noContinuationTerms;
        }

        private static IDictionary<TimeIntervalCode, string> initializeCommodityContinuationTerms()
        {
            IDictionary<TimeIntervalCode, string> commodityContinuationTerms
                = new Dictionary<TimeIntervalCode, string>(7);
            commodityContinuationTerms.Add(TimeIntervalCode.Minutely, "C");
            commodityContinuationTerms.Add(TimeIntervalCode.Daily, "DC");
            commodityContinuationTerms.Add(TimeIntervalCode.Weekly, "W");
            commodityContinuationTerms.Add(TimeIntervalCode.Monthly, "M");
            commodityContinuationTerms.Add(TimeIntervalCode.Quarterly, "Q");
            commodityContinuationTerms.Add(TimeIntervalCode.Semiannual, "S");
            commodityContinuationTerms.Add(TimeIntervalCode.Yearly, "Y");
            return commodityContinuationTerms;
        }

        private static IDictionary<TimeIntervalCode, string> initializeContractContinuationTerms()
        {
            IDictionary<TimeIntervalCode, string> contractContinuationTerms
                = new Dictionary<TimeIntervalCode, string>(7);
            contractContinuationTerms.Add(TimeIntervalCode.Minutely, "CC");
            contractContinuationTerms.Add(TimeIntervalCode.Daily, "DDC");
            contractContinuationTerms.Add(TimeIntervalCode.Weekly, "WWC");
            contractContinuationTerms.Add(TimeIntervalCode.Monthly, "MMC");
            contractContinuationTerms.Add(TimeIntervalCode.Quarterly, "QQC");
            contractContinuationTerms.Add(TimeIntervalCode.Semiannual, "SSC");
            contractContinuationTerms.Add(TimeIntervalCode.Yearly, "YYC");
            return contractContinuationTerms;
        }

        /// <summary>
        /// Maps a mode to its shared table; an unrecognised mode reaches Verify and, if that
        /// returns, leaves the instance without a table.
        /// </summary>
        private static IDictionary<TimeIntervalCode, string> chooseContinuationTerms(ContinuationMode continuationMode)
        {
            switch (continuationMode)
            {
                case ContinuationMode.None:
                    return _noContinuationTerms;
                case ContinuationMode.Commodity:
                    return _commodityContinuationTerms;
                case ContinuationMode.Contract:
                    return _contractContinuationTerms;
            }
            QUAREVIAUtils.Verify(false, "An unknown ContinuationMode '{0}' came.", continuationMode);
            return null;
        }


        private readonly ContinuationCode _continuationCode;
        private readonly ContinuationMode _continuationMode;
        private readonly bool _equalizeCloses;

        private readonly IDictionary<TimeIntervalCode, string> _continuationTerms;
    }

    /// <summary>
    /// Marks an Active continuation by prefixing every formatted interval with "A", e.g. "5C"
    /// becomes "A5C".
    /// </summary>
    internal sealed class ActiveContinuation : Continuation
    {
        public ActiveContinuation(ContinuationMode continuationMode, bool isEqualized) 
            : base(ContinuationCode.Active, continuationMode, isEqualized)
        {
        }

        protected override string PostprocessFormatedInterval(string formatedInterval)
        {
            return string.Format("A{0}", formatedInterval);
        }
    }

    /// <summary>
    /// Adds a roll-over day count that is serialized, compared, hashed and appended to formatted
    /// intervals.
    /// </summary>
    public sealed class AdjustedContinuation : Continuation
    {
        internal AdjustedContinuation(ContinuationMode continuationMode,
                                        bool isEqualized,
                                        uint rollOverDays)
            : base(ContinuationCode.Adjusted, continuationMode, isEqualized)
        {
            _rollOverDays = rollOverDays;
        }

        public uint RollOverDays
        {
            [System.Diagnostics.DebuggerStepThrough]
            get 
            {
                return _rollOverDays;
            }
        }

        protected override string PostprocessFormatedInterval(string formatedInterval)
        {
            // E.g. "MMC" with 3 roll-over days becomes "JMMC -3".
            return string.Format("J{0} -{1}", formatedInterval, _rollOverDays);
        }


        public override bool Equals(object obj)
        {
            // Base equality already requires the same code, mode and flag; the roll-over days must
            // match as well.
            if (!base.Equals(obj)) 
            {
                return false;
            }

            AdjustedContinuation other = obj as AdjustedContinuation;
            if(other == null)
            {
                return false;
            }

            return _rollOverDays == other._rollOverDays;
        }

        public override int GetHashCode()
        {
            int result = HashCodeUtility.SEED;

            // Folds in the base hash and the roll-over days, the same fields Equals compares.
            result = HashCodeUtility.hash(result, base.GetHashCode());
            result = HashCodeUtility.hash(result, _rollOverDays);

            return result;
        }


        private readonly uint _rollOverDays;
    }

    /// <summary>
    /// Equality and hashing use only the filter text; a custom filter's text is its mask in
    /// decimal, e.g. "5".
    /// </summary>
    public class SessionFilter
    {
        private const int SERIALIZATION_VERSION = 0;

        protected SessionFilter(string filter,
                              SessionFilterCode code)
        {
            _filter = filter;
            Code = code;
        }

        /// <summary>
        /// All and PrimaryOnly return the same shared instance on every call, while Custom creates
        /// a new instance each time.
        /// </summary>
        public static SessionFilter All()
        {
            return _all; 
        }

        public static SessionFilter PrimaryOnly()
        {
            return _primaryOnly;
        }

        public static CustomSessionFilter Custom(byte sessionBitMask)
        {
            return new CustomSessionFilter(sessionBitMask);
        }

        /// <summary>
        /// Layout: version byte, code byte, and one mask byte for Custom only.
        /// </summary>
        internal void Serialize(IBitWriter archive)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(archive, "archive");

            archive.WriteByte(SERIALIZATION_VERSION);
            serializeRecentVersion(archive);
        }

        internal static SessionFilter Deserialize(IBitReader archive)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(archive, "archive");

            byte serializationVersion = archive.ReadByte();
            switch (serializationVersion)
            {
                case SERIALIZATION_VERSION:
                    return deserializeVersion0(archive);
            }

            QUAREVIAUtils.Verify(false, "Not supported serialization version {0} of the type {1}.",
                serializationVersion, typeof(SessionFilter));
            return null;
        }

        public override string ToString()
        {
            return _filter;
        }

        public override bool Equals(object obj)
        {
            SessionFilter other = obj as SessionFilter;
            if(other == null)
            {
                return false;
            }

            // object.Equals also handles a null filter text on either side.
            return object.Equals(_filter, other._filter);
        }

        public override int GetHashCode()
        {
            return _filter.GetHashCode();
        }
        
        private void serializeRecentVersion(IBitWriter archive)
        {
            archive.WriteByte((byte)Code);
            if(Code == SessionFilterCode.Custom)
            {
                // The cast relies on code Custom belonging to a CustomSessionFilter.
                archive.WriteByte(((CustomSessionFilter)this).SessionBitMask);
            }
        }

        private static SessionFilter deserializeVersion0(IBitReader archive)
        {
            SessionFilterCode code = (SessionFilterCode)archive.ReadByte();
            // Stays 0 for the other codes, where getSessionFilter ignores it.
            byte sessionBitMask = 0;
            if(code == SessionFilterCode.Custom)
            {
                sessionBitMask = archive.ReadByte();
            }
            return getSessionFilter(code, sessionBitMask);
        }

        private static SessionFilter getSessionFilter(SessionFilterCode code, byte sessionBitMask)
        {
            switch(code)
            {
                case SessionFilterCode.All:
                    return All();
                case SessionFilterCode.PrimaryOnly:
                    return PrimaryOnly();
                case SessionFilterCode.Custom:
                    return Custom(sessionBitMask);
                // An unknown code yields null here rather than going through Verify.
                default: 
                    return null;
            }
        }


        public readonly SessionFilterCode Code;

        private readonly string _filter;

        /// <summary>
        /// Created by the static initializers before first use and returned by All and PrimaryOnly.
        /// </summary>
        private static readonly SessionFilter _all = new SessionFilter("All", SessionFilterCode.All);
        private static readonly SessionFilter _primaryOnly 
                                    = new SessionFilter("PrimaryOnly", SessionFilterCode.PrimaryOnly);
    }

    public sealed class CustomSessionFilter : SessionFilter
    {
        /// <summary>
        /// The base gets the mask's decimal text, e.g. mask 21 gives "21", and its constructor runs
        /// before the range check below.
        /// </summary>
        internal CustomSessionFilter(byte sessionBitMask) 
            : base(sessionBitMask.ToString(), SessionFilterCode.Custom)
        {
            // Accepts 1 to 31, the non-zero values of five bits; 0 or anything from 32 up fails
            // the check.
            QUAREVIAUtils.VerifyArgument(sessionBitMask >= 1 && sessionBitMask <= 31,
                "The session bit mask should be within the range [1, 31].");
            _sessionBitMask = sessionBitMask;
        }

        public byte SessionBitMask
        {
            [System.Diagnostics.DebuggerStepThrough]
            get 
            {
                return _sessionBitMask;
            }
        }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj)) 
            {
                return false;
            }

            CustomSessionFilter other = obj as CustomSessionFilter;
            if(other == null)
            {
                return false;
            }

            return _sessionBitMask == other._sessionBitMask;
        }

        public override int GetHashCode()
        {
            // Starts from the hash of the mask text and folds in the mask byte itself.
            int result = base.GetHashCode();

            result = HashCodeUtility.hash(result, _sessionBitMask);

            return result;
        }


        private readonly byte _sessionBitMask;
    }
}
