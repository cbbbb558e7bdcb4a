/*
 * Turns the feature list the SmartClient web service returns into flags, bit masks and a
 * comma-joined name list that the rest of the trader reads after logon. Initialize fetches the
 * list through the registered ISCWebService component and applies it only when no error came back.
 * It then always passes the error, or null, to the caller. After a failure the properties keep
 * whatever values they held before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService;

namespace QUAREVIA.Trader.DataAccess.SessionManager.FeatureEnablement
{
    /// <summary>
    /// Reads the trader's feature enablements from the SmartClient web service at logon. A feature
    /// is enabled when the service names it; the TCA and RTD features carry their levels in
    /// InfoBit, and the news features are listed by name.
    /// </summary>
    internal sealed class FeatureEnablementsManagerImpl : IFeatureEnablementsManager
    {
        internal const string SIMPLE_MODE = "SimpleMode";
        internal const string SMART = "SMART";
        internal const string OCO = "OCO";
        internal const string TCA = "TCA";
        internal const string RTD = "RTD";
        internal const string NEWS_PREFIX = "News";

        public bool IsSimpleModeEnabled { get; private set; }
        public bool IsSMARTEnabled { get; private set; }
        public bool IsOCOEnabled { get; private set; }
        public TCAEnablements TCAEnablements { get; private set; }
        public RTDEnablements RtdEnablements { get; private set; }
        public string NewsEnablements { get; private set; }

        public void Initialize(Action<Exception> processInitializeFinished)
        {
            ComponentHome<ISCWebService>.GetComponent().GetFeatureEnablementsAsync((enablements, error) =>
            {
                if (error == null)
                    apply(enablements ?? new TraderFeatureEnablement[0]);
                processInitializeFinished(error);
            });
        }

        private void apply(IEnumerable<TraderFeatureEnablement> enablements)
        {
            // Entries without a name are dropped first, so the comparisons and the StartsWith call
            // below never see null.
            var named = enablements.Where(e => e.Name != null).ToList();
            IsSimpleModeEnabled = named.Any(e => e.Name == SIMPLE_MODE);
            IsSMARTEnabled = named.Any(e => e.Name == SMART);
            IsOCOEnabled = named.Any(e => e.Name == OCO);
            // All TCA entries are OR-ed together: entries with InfoBit 1 and 4 give mask 5, and
            // with no TCA entry the mask is 0.
            TCAEnablements = (TCAEnablements)named.Where(e => e.Name == TCA).Aggregate(0, (mask, e) => mask | e.InfoBit);
            RtdEnablements = (RTDEnablements)named.Where(e => e.Name == RTD).Aggregate(0, (mask, e) => mask | e.InfoBit);
            // The match is ordinal and case-sensitive, and the prefix is cut off before joining:
            // entries named NewsA and NewsB give "A,B", and an entry named exactly News adds an
            // empty item.
            NewsEnablements = string.Join(",", named.Where(e => e.Name.StartsWith(NEWS_PREFIX, StringComparison.Ordinal))
                .Select(e => e.Name.Substring(NEWS_PREFIX.Length)).ToArray());
        }
    }
}
