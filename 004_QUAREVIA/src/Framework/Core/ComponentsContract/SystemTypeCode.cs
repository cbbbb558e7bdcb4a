/*
 * Numeric codes for every kind of system known here: services, parsers, databases, clients and
 * test runners. IConfiguration.GetSystemType and IApplicationParameters.SystemType return one of
 * these.
 */
namespace QUAREVIA.Framework.Core.ComponentsContract
{
    using System;

    /// <summary>
    /// Serializable, and an enum value is kept as its number, so a saved or sent code maps back by
    /// value. Keep every existing number unchanged and give each new member an unused explicit one.
    /// </summary>
    [Serializable]
    public enum SystemTypeCode
    {
        /// <summary>
        /// UnitTestsOnly is 0, so an unset field reads as this member rather than as UnknownSystem.
        /// </summary>
        UnitTestsOnly = 0,
        MetadataServiceTickerPlant = 1,
        ClientMetadataManager = 2,
        ClientMetadataManager64 = 3,
        MetadataServiceMarketData = 4,
        MetadataExportXymbology = 5,
        MarketServerMobile = 6,
        MessagingWebApplicationCSP = 7,
        MessagingServiceBroadcast = 8,
        MetadataServiceSecurityDefinition = 9,
        TickerPlantQuoteProcessor = 10,
        TickerPlantDaemonConfiguration = 11,
        FixFastServerSecurityDefinition = 12,
        ClientQUAREVIAIntegratedClient = 13,
        ClientQUAREVIATrader = 14,
        MetadataExportRCGPuller = 15,
        MetadataTestClientRunner = 16,
        NewsParserDJTopStories = 17,
        NewsParserDJQuickLinks = 18,
        NewsParserDJCalendarEvents = 19,
        MetadataExportQuotesDirectSymbols = 20,
        /// <summary>
        /// Values are sparse: 21, 23 to 26 and 28 to 33 are among the unused numbers. An incoming
        /// number may therefore name no member, and Enum.IsDefined tells whether it does.
        /// </summary>
        MarketParserCME = 22,
        MarketGeneratorLegacyData = 27,
        NewsParserTDTN = 34,
        UserManagementWebServiceProvisioning = 35,
        GatewayDatabaseDeployer = 36,
        ModelDatabase = 37,
        GatewayDatabase = 38,
        MetadataExportIDC = 40,
        MetadataWebServiceProvisioning = 41,
        MetadataDatabaseMaster = 43,
        MetadataDatabaseServerSymbolSearch = 44,
        MetadataDatabaseServerReporting = 45,
        MarketServiceExchangeMonitor = 47,
        NewsParserDowJones = 50,
        NewsParserMNS = 52,
        NewsParserHightower = 53,
        NewsParserGeneric = 54,
        NewsParserDJJLS = 55,
        NewsParserInforma = 56,
        NewsServerKeeper = 60,
        NewsServerData = 86,
        ClientNewsCQGFW = 87,
        NewsWebServiceStatistics = 92,
        MetadataDatabaseServer = 93,
        MetadataDatabaseUser = 94,
        MetricConverter = 96,
        MarketServerMetadata = 100,
        WebHonestyWebSite = 102,
        NewsDatabase = 103,
        UsageStatsDatabase = 104,
        MetadataDatabaseIntegrationTest = 106,
        MetadataDatabaseUnitTest = 107,
        MetadataDatabaseMMTest = 108,
        NewsDatabaseIntegrationTest = 109,
        NewsDatabaseUnitTest = 110,
        UsageStatsDatabaseIntegrationTest = 111,
        UsageStatsDatabaseUnitTest = 112,
        /// <summary>
        /// At 9999 this sits far above every other code, which otherwise stop at 112.
        /// </summary>
        UnknownSystem = 9999,
    }
}
