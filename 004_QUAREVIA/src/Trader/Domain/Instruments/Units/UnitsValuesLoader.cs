/*
 * Loads a units XML file that maps commodity symbols to lots-in-unit values and passes the result
 * to LoadingComplete subscribers. Each attempt parses the unit elements into a dictionary keyed by
 * prefixed symbol and sorted by UnitComparer; errors go to UnitErrorMessageBuilder and the error
 * properties instead of being thrown. A call or put option configured on only one side gets its
 * opposite added with the same rate. An attempt that leaves IsValid false is retried through the
 * shared timer after the configured timeout, and after the third attempt the event is raised with
 * whatever was loaded.
 */
namespace QUAREVIA.Trader.Domain.Instruments.Units
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Xml;

    using QUAREVIA.Trader.Core.Config;
    using QUAREVIA.Trader.Core.Logger;
    using QUAREVIA.Trader.Core.Utility;
    using Resources;

    internal sealed class UnitsValuesLoader
    {
        /// <summary>
        /// Attempts per load cycle; the counter resets once the event is raised.
        /// </summary>
        private const int NUMBER_OF_ATTEMPTS_LOADING = 3;
        /// <summary>
        /// Option keys (C. or P.) whose opposite has not been seen yet; cleared at the start and
        /// end of each parse.
        /// </summary>
        private readonly HashSet<string> _uniqueConfiguredOptionsNames = new HashSet<string>(StringComparer.Ordinal);

        /// <summary>
        /// Instance of ILogger interface.
        /// </summary>
        private readonly ILogger _logger;

        private readonly SharedTimer<Guid> _sharedTimer;

        /// <summary>
        /// One key per loader, so at most one retry is scheduled and LoadUnitsXml can cancel it.
        /// </summary>
        private readonly Guid _pendingCallGuid = Guid.NewGuid();

        /// <summary>
        /// Delay between retries, taken in seconds from configuration.
        /// </summary>
        private readonly TimeSpan _throttlingTime;

        private int _loadingAttemtsCounter;

        /// <summary>
        /// Dictionary from the latest parse that got past the file check; this is what
        /// LoadingComplete receives.
        /// </summary>
        private IDictionary<string, UnitItem> _unitItems;

        public event Action<IDictionary<string, UnitItem>> LoadingComplete;

        public string ErrorMessage { get; private set; }

        public string ErrorSubject { get; private set; }

        /// <summary>
        /// True when the file exists and was read with no XML or IO error, even if some entries
        /// were rejected; rejected entries show up only through ErrorOcured.
        /// </summary>
        public bool IsValid { get; private set; }

        public bool ErrorOcured { get; private set; }

        public UnitsValuesLoader(ILogger logger, SharedTimer<Guid> sharedTimer)
        {
            QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");
            QUAREVIAUtils.VerifyArgumentNotNull(sharedTimer, "sharedTimer");
            _logger = logger;
            _sharedTimer = sharedTimer;
            _throttlingTime = TimeSpan.FromSeconds(Configuration.UnitsConfigurationLoadingTimeout);
        }

        /// <summary>
        /// Takes object so it can be given to the shared timer as its own retry callback with the
        /// file name as state; a non-string state becomes a null name, which File.Exists rejects.
        /// Example: a missing file fails attempts one and two, each rescheduled after
        /// _throttlingTime, and the third raises LoadingComplete.
        /// </summary>
        public void LoadUnitsXml(object fileName)
        {
            // Cancels a scheduled retry so a direct call does not run alongside it.
            _sharedTimer.Remove(_pendingCallGuid);
            loadUnitsXml(fileName as string);

            ++_loadingAttemtsCounter;
            if (IsValid || _loadingAttemtsCounter == NUMBER_OF_ATTEMPTS_LOADING)
            {
                _loadingAttemtsCounter = 0;
                loadingCompleteHandler(_unitItems);
            }
            else
            {
                _sharedTimer.AddCallback(_pendingCallGuid, LoadUnitsXml, fileName, _throttlingTime);
            }
        }

        private void loadUnitsXml(string fileName)
        {
            // Keys are compared by UnitComparer, so the duplicate check in fillUnitItemsCollection
            // uses its notion of equality.
            var tentativeUnitItems = new SortedDictionary<string, UnitItem>(new UnitComparer(_logger));
            _uniqueConfiguredOptionsNames.Clear();
            IsValid = File.Exists(fileName);

            // Returns before _unitItems is replaced, so the event then carries the previous
            // result, or null if nothing was loaded before.
            if (!IsValid)
            {
                ErrorOcured = true;
                setErrorMessage(ResourceUtility.CommonResourceManager.GetString("UnitsLoaded.FileNotExist.Subject"), string.Format(ResourceUtility.CommonResourceManager.GetString("UnitsLoaded.FileNotExist.Message"), fileName));
                return;
            }

            var messageBuilder = new UnitErrorMessageBuilder(fileName);
            int errorLineNumber = int.MinValue;

            try
            {
                using (var xmlTextReader = new XmlTextReader(fileName))
                {
                    // Skips the DTD and resolves no external entities.
                    xmlTextReader.DtdProcessing = DtdProcessing.Ignore;
                    xmlTextReader.XmlResolver = null;
                    // Reset only once the file is open; after any entry fails it stays true for
                    // the rest of the parse.
                    ErrorOcured = false;
                    while (xmlTextReader.Read())
                    {
                        // ReadToFollowing leaves NodeType None at end of input; continue then lets
                        // Read return false, which ends the loop.
                        xmlTextReader.ReadToFollowing("unit");
                        if (xmlTextReader.NodeType == XmlNodeType.None)
                        {
                            continue;
                        }

                        var commodityName = xmlTextReader.GetAttribute("commodity");
                        if (string.IsNullOrEmpty(commodityName))
                        {
                            ErrorOcured = true;
                            messageBuilder.CommodityNameIsEmpty();
                        }
                        else
                        {
                            // Upper-cased with the invariant culture, so "es" and "ES" give the
                            // same key and count as duplicates.
                            commodityName = commodityName.ToUpper(CultureInfo.InvariantCulture);

                            int? lotsInUnit = null;
                            int parsedLotsInUnit;
                            // The rate must be an integer of at least 1; otherwise the entry is
                            // still added with a null rate and the error is recorded.
                            if (int.TryParse(xmlTextReader.GetAttribute("lotsInUnit"), out parsedLotsInUnit) && parsedLotsInUnit >= 1 && parsedLotsInUnit <= int.MaxValue)
                            {
                                lotsInUnit = parsedLotsInUnit;
                            }
                            else
                            {
                                ErrorOcured = true;
                                messageBuilder.InvalidUnitRate(commodityName);
                            }

                            var unitItem = fillUnitItemsCollection(commodityName, lotsInUnit, messageBuilder, tentativeUnitItems);
                            if (unitItem != null)
                            {
                                checkCommodityInSet(unitItem);
                            }
                            else
                            {
                                ErrorOcured = true;
                            }
                        }

                        // Keeps the line of the first unit at which an error was seen, for the
                        // error message.
                        if (ErrorOcured && errorLineNumber == int.MinValue)
                        {
                            errorLineNumber = xmlTextReader.LineNumber;
                        }
                    }

                    // Adds missing option counterparts before the result is published.
                    createOptionsPair(messageBuilder, tentativeUnitItems);

                    if (ErrorOcured)
                    {
                        setErrorMessage(ResourceUtility.CommonResourceManager.GetString("UnitsLoadedHasIncorectFormat.Error.Subject"), messageBuilder.ErrorMessage + Environment.NewLine + string.Format(ResourceUtility.CommonResourceManager.GetString("UnitsLoaded.ErrorLineNumber"), errorLineNumber));
                    }
                }
            }
            catch (XmlException xmlException)
            {
                ErrorOcured = true;
                IsValid = false;
                string methodAdditionalInfo = string.Format(ResourceUtility.CommonResourceManager.GetString("UnitsLoaded.Error.Msg"), fileName);
                setErrorMessage(ResourceUtility.CommonResourceManager.GetString("UnitsLoaded.Error.Subject"), methodAdditionalInfo + Environment.NewLine + string.Format(ResourceUtility.CommonResourceManager.GetString("UnitsLoaded.ErrorLineNumber"), Math.Min(xmlException.LineNumber, xmlException.LinePosition)));
            }
            catch (IOException)
            {
                ErrorOcured = true;
                IsValid = false;
                setErrorMessage(ResourceUtility.CommonResourceManager.GetString("UnitsLoaded.AccessDenied.Subject"), string.Format(ResourceUtility.CommonResourceManager.GetString("UnitsLoaded.AccessDenied.Message"), fileName));
            }
            catch (UnauthorizedAccessException)
            {
                ErrorOcured = true;
                IsValid = false;
                setErrorMessage(ResourceUtility.CommonResourceManager.GetString("UnitsLoaded.AccessDenied.Subject"), string.Format(ResourceUtility.CommonResourceManager.GetString("UnitsLoaded.AccessDenied.Message"), fileName));
            }

            // Also reached after XML and IO errors, so entries read before the failure are kept.
            _unitItems = tentativeUnitItems;
        }

        /// <summary>
        /// Names with more than one dot are rejected, and a bare symbol gets the F. prefix.
        /// Example: "ES" becomes key "F.ES" with commodity "ES"; "C.ES" keeps its key with
        /// commodity "ES". Returns null for a bad name or a key already present.
        /// </summary>
        private UnitItem fillUnitItemsCollection(string symbolName, int? unitSize, UnitErrorMessageBuilder messageBuilder, IDictionary<string, UnitItem> tentativeUnitItems)
        {
            var commodityNameParts = symbolName.Split('.');
            if (commodityNameParts.Length > 2)
            {
                messageBuilder.CommodityNameIsInvalid(symbolName);
                return null;
            }

            var commodityName = commodityNameParts.Length == 1 ? "F." + symbolName : symbolName;
            if (tentativeUnitItems.ContainsKey(commodityName))
            {
                messageBuilder.DuplicateSymbol(commodityName);
                return null;
            }

            var unitItem = new UnitItem(unitSize, commodityNameParts.Length == 1 ? symbolName : commodityNameParts[1], commodityName);
            tentativeUnitItems.Add(commodityName, unitItem);
            return unitItem;
        }

        private void setErrorMessage(string errorSubject, string errorMessage)
        {
            ErrorSubject = errorSubject;
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// Find intersection of set of options names.
        /// </summary>
        private void checkCommodityInSet(UnitItem unitItem)
        {
            // Only C. and P. keys are tracked; finding the opposite already in the set removes it,
            // since the pair is complete, otherwise this name waits for its opposite.
            if (!unitItem.CommodityWithPrefix.StartsWith("C.") && !unitItem.CommodityWithPrefix.StartsWith("P."))
            {
                return;
            }

            string oppositeOptionName = getOppositeOptionName(unitItem);
            if (_uniqueConfiguredOptionsNames.Remove(oppositeOptionName))
            {
                return;
            }

            _uniqueConfiguredOptionsNames.Add(unitItem.CommodityWithPrefix);
        }

        /// <summary>
        /// Example: only "C.ES" configured with 5 gives "P.ES" with 5 as well.
        /// </summary>
        private void createOptionsPair(UnitErrorMessageBuilder messageBuilder, IDictionary<string, UnitItem> tentativeUnitItems)
        {
            // we need it to suppose that the lots in unit configured for each options symbol
            foreach (string configuredOptionsName in _uniqueConfiguredOptionsNames)
            {
                UnitItem unitItem = tentativeUnitItems[configuredOptionsName];
                fillUnitItemsCollection(getOppositeOptionName(unitItem), unitItem.LotsInUnit,  messageBuilder, tentativeUnitItems);
            }

            _uniqueConfiguredOptionsNames.Clear();
        }

        private static string getOppositeOptionName(UnitItem unitItem)
        {
            // C maps to P and any other prefix to C.
            return (unitItem.CommodityWithPrefix[0] == 'C' ? 'P' : 'C') + "." + unitItem.Commodity;
        }

        private void loadingCompleteHandler(IDictionary<string, UnitItem> unitItems)
        {
            var handler = LoadingComplete;
            if (handler != null)
            {
                handler(unitItems);
            }
        }

        /// <summary>
        /// Orders keys by the part after the dot, then, among equal names, F. first and the other
        /// prefixes alphabetically. Example: F.NQ, P.ES, C.ES, F.ES sort as F.ES, C.ES, P.ES, F.NQ.
        /// </summary>
        private sealed class UnitComparer : IComparer<string>
        {
            private readonly ILogger _logger;

            public UnitComparer(ILogger logger)
            {
                QUAREVIAUtils.VerifyArgumentNotNull(logger, "logger");
                _logger = logger;
            }

            public int Compare(string x, string y)
            {
                var firstItem = x.Split('.');
                var secondItem = y.Split('.');
                // Keys made by fillUnitItemsCollection always contain a dot; any other key is
                // logged and sorted after.
                if (firstItem.Length < 2 || secondItem.Length < 2)
                {
                    var details = string.Format("One of commodity names {0}, {1} has incorrect format.", x, y);
                    _logger.Error(details);
                    return 1;
                }

                var compareName = string.Compare(firstItem[1], secondItem[1]);
                // Same name and same prefix returns 0, which the dictionary treats as the same
                // key.
                if (compareName != 0 || (compareName == 0 && firstItem[0] == secondItem[0]))
                {
                    return compareName;
                }

                if (firstItem[0] == "F")
                {
                    return -1;
                }

                return secondItem[0] != "F" ? string.Compare(firstItem[0], secondItem[0]) : 1;
            }
        }
    }
}
