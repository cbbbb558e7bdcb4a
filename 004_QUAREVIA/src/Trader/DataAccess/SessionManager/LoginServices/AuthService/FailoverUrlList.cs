/*
 * Holds the ordered auth service URIs used for failover, built either from a string collection or
 * from a configuration section's url elements through Create. Callers read URIs by index and track
 * the active entry through the lock-guarded CurrentUrlIndex. They advance with GetNextUrlIndex,
 * which wraps to the start.
 */
using System;
using System.Collections.Generic;
using System.Configuration;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
    public sealed class FailoverUrlList : IConfigurationSectionHandler
    {
        #region Fields

        private const string TAG_NAME = "url";

        private readonly List<Uri> _uriList;
        private int _currentIndex;
        private readonly object _syncLock = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// For configuration reader
        /// </summary>
        public FailoverUrlList()
        {
        }

        /// <summary>
        /// Null or empty input throws at once. Blank entries are skipped, and malformed ones are
        /// logged and skipped. If none survive, IncorrectAuthServiceList is thrown, so a built list
        /// holds at least one URI.
        /// </summary>
        public FailoverUrlList(ICollection<string> urls)
        {
            if (null == urls || urls.Count == 0)
                throw AuthServiceException.EmptyAuthServiceList;
            var uriList = new List<Uri>();
            foreach (var url in urls)
            {
                if (!string.IsNullOrEmpty(url))
                {
                    try
                    {
                        uriList.Add(new Uri(url));

                        AuthServiceErrorLoggingUtility.LogInfo(
                            "Failover URL list - added url: {0}", url);
                    }
                    catch (UriFormatException e)
                    {
                        AuthServiceErrorLoggingUtility.LogError(string.Format(
                            "Incorrectly formatted auth service url: {0}. Error - {1}", url,
                            e.Message));
                    }
                }
            }
            if (uriList.Count > 0)
            {
                this._uriList = uriList;
                this._currentIndex = 0;
            }
            else throw AuthServiceException.IncorrectAuthServiceList;
        }

        #endregion

        #region IConfigurationSectionHandler implementation

        public object Create(object parent, object configContext, System.Xml.XmlNode section)
        {
            // Only direct child elements named url are taken, each one's inner text becoming one
            // candidate in document order.
            var urlNodes = section.SelectNodes(TAG_NAME);
            var urls = new string[urlNodes.Count];
            for (int i = 0; i < urlNodes.Count; i++)
                urls[i] = urlNodes[i].InnerText;
            return new FailoverUrlList(urls);
        }

        #endregion

        #region Properties

        public Uri this[int index]
        {
            get { return this._uriList[index]; }
        }

        public int CurrentUrlIndex
        {
            get
            {
                lock (this._syncLock)
                    return _currentIndex;
            }
            set
            {
                lock (this._syncLock)
                    _currentIndex = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Wraps from the last index to zero: with three URIs, 0 gives 1 and 2 gives 0. It neither
        /// reads nor updates CurrentUrlIndex.
        /// </summary>
        public int GetNextUrlIndex(int index)
        {
            if (index == _uriList.Count - 1)
                return 0;
            return ++index;
        }

        #endregion
    }
}
