/*
 * Describes when a time series is recalculated: never, on every tick, at the end of each bar, or
 * at the end of each bar and also after a period in seconds. The first three are shared static
 * instances; the periodic mode is built per call with its seconds. GetRecalculationMode maps a
 * code to the matching factory. Serialization writes a version byte, the code byte and, for the
 * periodic mode only, a 32-bit seconds value, and reading rebuilds the object through
 * GetRecalculationMode.
 */
using System;

using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Domain.Data.TimeSeries
{
    public class RecalculationMode
    {
        private const int SERIALIZATION_VERSION = 0;

        protected RecalculationMode(string mode, RecalculationModeCode code)
        {
            _mode = mode;
            Code = code;
        }

        /// <summary>
        /// The seconds argument is used only for EndOfBarAndPeriod; an unknown code reaches Verify,
        /// and null is returned if that returns.
        /// </summary>
        public static RecalculationMode GetRecalculationMode(RecalculationModeCode code, uint seconds)
        {
            switch(code)
            {
                case RecalculationModeCode.NoUpdates:
                    return NoUpdates();
                case RecalculationModeCode.EveryTick:
                    return EveryTick();
                case RecalculationModeCode.EndOfBar:
                    return EndOfBar();
                case RecalculationModeCode.EndOfBarAndPeriod:
                    return EndOfBarAndPeriod(seconds);
            }
            QUAREVIAUtils.Verify(false, "Not expected code {0} of enumeration {1}.", code, code.GetType());
            return null;
        }

        public static RecalculationMode EveryTick()
        {
            return _everyTick;
        }

        public static RecalculationMode EndOfBar()
        {
            return _endOfBar;
        }

        public static RecalculationMode NoUpdates()
        {
            return _noUpdates;
        }

        public static EndOfBarAndPeriodRecalculationMode EndOfBarAndPeriod(uint seconds)
        {
            return new EndOfBarAndPeriodRecalculationMode(seconds);
        }

        internal void Serialize(IBitWriter archive)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(archive, "archive");

            archive.WriteByte(SERIALIZATION_VERSION);
            serializeRecentVersion(archive);
        }

        /// <summary>
        /// Only version 0 is read; any other version goes to Verify and then null.
        /// </summary>
        internal static RecalculationMode Deserialize(IBitReader archive)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(archive, "archive");

            byte serializationVersion = archive.ReadByte();
            switch (serializationVersion)
            {
                case SERIALIZATION_VERSION:
                    return deserializeVersion0(archive);
            }

            QUAREVIAUtils.Verify(false, "Not supported serialization version {0} of the type {1}.",
                serializationVersion, typeof(RecalculationMode));
            return null;
        }

        public override string ToString()
        {
            return _mode;
        }

        /// <summary>
        /// Equality rests on the mode text, which for the periodic mode embeds the seconds, so
        /// "EndOfBarAndPeriod 60" already differs from "EndOfBarAndPeriod 30" here.
        /// </summary>
        public override bool Equals(object obj)
        {
            RecalculationMode other = obj as RecalculationMode;
            if(other == null)
            {
                return false;
            }

            return string.Equals(_mode, other._mode);
        }

        public override int GetHashCode()
        {
            return _mode.GetHashCode();
        }

        private void serializeRecentVersion(IBitWriter archive)
        {
            archive.WriteByte((byte)Code);
            if (Code == RecalculationModeCode.EndOfBarAndPeriod)
            {
                // The cast relies on code EndOfBarAndPeriod belonging to an
                // EndOfBarAndPeriodRecalculationMode.
                ArchiveUtils.WriteUInt32(archive, ((EndOfBarAndPeriodRecalculationMode)this).Seconds);
            }
        }

        private static RecalculationMode deserializeVersion0(IBitReader archive)
        {
            RecalculationModeCode code = (RecalculationModeCode)archive.ReadByte();
            // Stays 0 for the other codes, where GetRecalculationMode ignores it.
            uint seconds = 0;
            if (code == RecalculationModeCode.EndOfBarAndPeriod)
            {
                seconds = ArchiveUtils.ReadUInt32(archive);
            }
            return GetRecalculationMode(code, seconds);
        }

        public readonly RecalculationModeCode Code;

        private readonly string _mode;

        /// <summary>
        /// Returned by EveryTick, EndOfBar and NoUpdates on every call.
        /// </summary>
        private static readonly RecalculationMode _everyTick = new RecalculationMode("EveryTick",
                                                        RecalculationModeCode.EveryTick);
        private static readonly RecalculationMode _endOfBar = new RecalculationMode("EndOfBar",
                                                        RecalculationModeCode.EndOfBar);
        private static readonly RecalculationMode _noUpdates = new RecalculationMode("NoUpdates",
                                                        RecalculationModeCode.NoUpdates);
    }

    public sealed class EndOfBarAndPeriodRecalculationMode : RecalculationMode
    {
        /// <summary>
        /// The text passed to the base, e.g. "EndOfBarAndPeriod 60" for 60 seconds, is what
        /// ToString returns and what base equality and hashing use.
        /// </summary>
        internal EndOfBarAndPeriodRecalculationMode(uint seconds) 
            : base(string.Format("EndOfBarAndPeriod {0}", seconds), 
                    RecalculationModeCode.EndOfBarAndPeriod)
        {
            _seconds = seconds;
        }

        public uint Seconds
        {
            [System.Diagnostics.DebuggerStepThrough]
            get 
            {
                return _seconds;
            }
        }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
            {
                return false;
            }

            EndOfBarAndPeriodRecalculationMode other = obj as EndOfBarAndPeriodRecalculationMode;
            if(other == null)
            {
                return false;
            }

            return _seconds == other._seconds;
        }

        public override int GetHashCode()
        {
            // Starts from the hash of the mode text and folds in the seconds.
            int result = base.GetHashCode();

            result = HashCodeUtility.hash(result, _seconds);

            return result;
        }

        private readonly uint _seconds;
    }
}
