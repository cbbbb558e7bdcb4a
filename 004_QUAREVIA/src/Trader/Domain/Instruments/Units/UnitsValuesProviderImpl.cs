using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.Instruments.Resources;
using Microsoft.Practices.Unity;

namespace QUAREVIA.Trader.Domain.Instruments.Units
{
    /// <summary> 
    /// UnitsValuesProviderImpl provides access to the Unit items
    /// </summary>
    internal sealed class UnitsValuesProviderImpl : IUnitsValuesProvider, IDisposable
    {
        #region Constructor
        /// <summary>
        /// UnitsValuesProviderImpl ctor
        /// </summary>
        [InjectionConstructor]
        public UnitsValuesProviderImpl([Dependency("Logger")]ILogger logger)
        {
            // Keeps the loaded unit sizes in force while a new file is loaded into a tentative
            // set, which is applied only by a synchronous load.
            QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");

            _logger = logger;
            _unitItemsByFullGatewayName =  new Dictionary<string, UnitItem>();
            SynchronizationContext currentSyncContext = Synchronizer.Context;
            // The loader and the file watcher share one timer and the caller's synchronization
            // context.
            var sharedTimer = new SharedTimer<Guid>(currentSyncContext);
            _unitsValuesLoader = new UnitsValuesLoader(_logger, sharedTimer);
            _unitsValuesLoader.LoadingComplete += processUnitsLoaded;
            _fileWatcher = new FileWatcher(processUnitsConfigurationFileChanged,
                                            processUnitsConfigurationFileDeleted,
                                            currentSyncContext,
                                            sharedTimer);
        }
        #endregion

        #region IUnitsValuesProvider members

        /// <summary>
        /// Event indicates that all units values loaded
        /// </summary>
        public event Action UnitsLoaded;

        /// <summary>
        /// Fires when all tentative units committed
        /// </summary>
        public event Action UnitsApplied;

        /// <summary>
        /// Event fires when error occured while processing a units values file
        /// </summary>
        public event Action<string, string> ErrorOccurred;

        /// <summary>
        /// Indicates assigned units values was loaded and now is valid
        /// </summary>
        public bool IsValid{ get; private set; }

        /// <summary>
        /// Indicates newly loaded units are valid
        /// </summary>
        public bool TentativeIsValid { get; private set; }

        public bool IsFileAlreadyLoaded(string fileName)
        {
            DateTime? lastWriteDate = getFileLastWriteDate(fileName);
            return isFileAlreadyLoaded(fileName, lastWriteDate);
        }

        public void FileAlreadyLoaded(string fileName)
        {
            errorOccured(ResourceUtility.CommonResourceManager.GetString("UnitsLoaded.FileAlreadyLoaded.Subject"),
                         string.Format(ResourceUtility.CommonResourceManager.GetString("UnitsLoaded.FileAlreadyLoaded.Message"),
                                        fileName));
        }

        public void TentativeValuesReset()
        {
            // Discards any tentative load by resetting it to a copy of the applied set; the two
            // fields then refer to separate dictionaries.
            TentativeIsValid = IsValid;
            _tentativeUnitItems = _unitItems != null ? new Dictionary<string, UnitItem>(_unitItems) : null;
        }

        /// <summary>
        /// Resets units values. Clears up dictionary and the currently used file name
        /// </summary>
        public void Reset()
        {
            // The tentative set is a separate object from the applied set, so each is cleared
            // on its own.
            clearUnitsDictionary(_unitItems);
            clearUnitsDictionary(_unitItemsByFullGatewayName);
            clearUnitsDictionary(_tentativeUnitItems);
            _tentantiveUnitsSizesFilePath = null;
            _unitsSizesFilePath = null;
            IsValid = false;
            _fileWatcher.Stop();
            unitsApplied();
        }

        /// <summary>
        /// Load units specified in XML file  async. Returns immediately.
        /// </summary>
        public void LoadUnitsXml(string fileName)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(fileName, "fileName");
            _tentantiveUnitsSizesFilePath = fileName;
            _unitsValuesLoader.LoadUnitsXml(_tentantiveUnitsSizesFilePath);
        }

        /// <summary>
        /// Load units specified in XML file SYNCHRONOUSLY.
        /// </summary>
        public void LoadUnitsXmlAndApply(string fileName)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(fileName, "fileName");

            _tentantiveUnitsSizesFilePath = fileName;

            DateTime? lastWriteDate = getFileLastWriteDate(_tentantiveUnitsSizesFilePath);

            // A file counts as already loaded only when units are valid and both the path (ordinal
            // match) and the last write time are unchanged.
            if (isFileAlreadyLoaded(_tentantiveUnitsSizesFilePath, lastWriteDate))
            {
                FileAlreadyLoaded(_tentantiveUnitsSizesFilePath);
                return;
            }

            // The watcher is stopped while loading and restarted in processUnitsApplied for the
            // new path.
            _fileWatcher.Stop();
            clearUnitsDictionary(_tentativeUnitItems);
            _unitsSizesFilePath = _tentantiveUnitsSizesFilePath;
            // If the file is missing, the previous timestamp is kept.
            _lastChangedUnitsSizesFile = lastWriteDate ?? _lastChangedUnitsSizesFile;
            _tentantiveUnitsSizesFilePath = null;
            // A one-shot handler that removes itself, so only this load gets applied; the async
            // LoadUnitsXml only fills the tentative set.
            _unitsValuesLoader.LoadingComplete += processUnitsApplied;

            LoadUnitsXml(fileName);
        }

        /// <summary>
        /// Returns all unit items
        /// </summary>
        public IEnumerable<UnitItem> GetAllUnitItems()
        {
            return IsValid ? _unitItems.Values : Enumerable.Empty<UnitItem>();

        }

        /// <summary>
        /// Returns all unit items of recently loaded file
        /// </summary>
        public IEnumerable<UnitItem> GetAllTentativeUnitsItems()
        {
            return TentativeIsValid ? _tentativeUnitItems.Values : Enumerable.Empty<UnitItem>();
        }

        /// <summary> 
        /// Returns lots in unit for the symbol specified as full gateway symbol name
        /// </summary>
        public int? GetLotsInUnit(string fullGatewayName)
        {
            if (!IsValid) return null;

            if (string.IsNullOrEmpty(fullGatewayName)) return null;

            UnitItem item;
            // The cache is keyed by the full name; misses are resolved by the first and third
            // dot-separated parts.
            if (_unitItemsByFullGatewayName.TryGetValue(fullGatewayName, out item))
                return item.LotsInUnit;

            //we received the new symbol/exchange combination that wasn't defined in config
            item = getUnitItemByFullGatewayName(fullGatewayName);
            if (item != null)
            {
                // store in additional dictionary so we don't need to go look it up next time 
                _unitItemsByFullGatewayName.Add(fullGatewayName, item);
                return item.LotsInUnit;
            }

            return null;
        }

        #endregion

        #region IDisposable members

        public void Dispose()
        {
            _unitsValuesLoader.LoadingComplete -= processUnitsLoaded;
            _fileWatcher.Dispose();
        }

        #endregion

        #region Private helpers

        private static void clearUnitsDictionary(IDictionary<string, UnitItem> units)
        {
            if (units != null) units.Clear();
        }

        private bool isFileAlreadyLoaded(string fileName, DateTime? lastWriteDate)
        {
            return IsValid && lastWriteDate != null &&
                    string.Equals(fileName, _unitsSizesFilePath, StringComparison.Ordinal) &&
                    DateTime.Compare(_lastChangedUnitsSizesFile, lastWriteDate.Value) == 0;
        }

        private static DateTime? getFileLastWriteDate(string fileName)
        {
            // Uses local last write time; this returns null when the file is missing, which never
            // counts as already loaded.
            return File.Exists(fileName) ? (DateTime?)File.GetLastWriteTime(fileName) : null;
        }

        /// <summary> 
        /// Return the lots using the order symbolName prefix and Exchangedesignation
        /// </summary>
        private UnitItem getUnitItemByFullGatewayName(string fullGatewayName)
        {
            if (string.IsNullOrEmpty(fullGatewayName))
            {
                return null;
            }

            // full symbol "aa.productCategory.exchangeDesignation.baseSymbol.strike.putOrCall"
            // "ES.FUT.XCME.ESTAU14.0.P"
            //                                            0 1 2
            string[] symParts = fullGatewayName.Split(new []{"."}, StringSplitOptions.None);
            if (symParts.Length < 3)
            {
                return null;
            }

            // For example, "ES.FUT.XCME.ESTAU14.0.P" gives the key "ES.XCME".
            string key = string.Format("{0}.{1}", symParts[0], symParts[2]);  // "ES.XCME"
            
            UnitItem unit;
            _unitItems.TryGetValue(key, out unit);
            return unit;
        }

        private void unitsApplied()
        {
            Action handler = UnitsApplied;
            if (handler != null)
            {
                handler();
            }
        }

        private void unitsLoaded()
        {
            Action handler = UnitsLoaded;
            if (handler != null)
            {
                handler();
            }
        }

        private void errorOccured(string errorSubject, string errorMessage)
        {
            Action<string, string> handler = ErrorOccurred;
            if (handler != null)
            {
                handler(errorSubject, errorMessage);
            }
        }
        #endregion

        #region Event handlers

        private void processUnitsConfigurationFileChanged()
        {
            Action handler = FileChanged;
            if (handler != null)
            {
                handler();
            }
        }

        private void processUnitsConfigurationFileDeleted()
        {
            Action handler = FileDeleted;
            if (handler != null)
            {
                handler();
            }
        }

        private void processUnitsLoaded(IDictionary<string, UnitItem> unitItems)
        {
            // The tentative set is still stored after an error, and its validity comes from the
            // loader.
            if (_unitsValuesLoader.ErrorOcured)
            {
                errorOccured(_unitsValuesLoader.ErrorSubject, _unitsValuesLoader.ErrorMessage);
            }

            _tentativeUnitItems = unitItems;
            TentativeIsValid = _unitsValuesLoader.IsValid;

            unitsLoaded();
        }


        private void processUnitsApplied(IDictionary<string, UnitItem> unitItems)
        {
            _unitsValuesLoader.LoadingComplete -= processUnitsApplied;

            // Both dictionaries are cleared first, so an invalid tentative load leaves no usable
            // units and GetLotsInUnit returns null.
            clearUnitsDictionary(_unitItems);
            clearUnitsDictionary(_unitItemsByFullGatewayName);
            IsValid = TentativeIsValid;
            if (IsValid)
            {
                // Copies the tentative set so later clears of the tentative set do not empty the
                // applied units.
                _unitItems = new Dictionary<string, UnitItem>(_tentativeUnitItems);
            }

            _fileWatcher.Start(_unitsSizesFilePath);
            unitsApplied();
        }
        #endregion

        #region Private data members

        private IDictionary<string, UnitItem> _unitItems;
        private IDictionary<string, UnitItem> _tentativeUnitItems;
        private string _unitsSizesFilePath;
        private string _tentantiveUnitsSizesFilePath;

        private readonly ILogger _logger;

        private readonly UnitsValuesLoader _unitsValuesLoader;

        /// <summary>
        /// collection that contains all the unit item values keyed on the gateway full name.
        /// </summary>
        private readonly IDictionary<string, UnitItem> _unitItemsByFullGatewayName;
        #endregion
        #region Events that FileWatcher watches for

        /// <summary>
        /// Event that triggered when file was changed
        /// </summary>
        public event Action FileChanged;
        /// <summary>
        /// Event that triggered when file was deleted
        /// </summary>
        public event Action FileDeleted;
        private DateTime _lastChangedUnitsSizesFile = DateTime.MinValue;
        private readonly FileWatcher _fileWatcher;

        #endregion
    }
}
