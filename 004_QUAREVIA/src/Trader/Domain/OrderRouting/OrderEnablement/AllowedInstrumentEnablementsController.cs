/*
 * Gathers per-account lists of allowed instruments, from gateway query responses or from a string
 * cached in local configuration, into an enablements set keyed by account ID. RequestEnablements
 * has to run before InitializeFromCache, because it records the expected accounts that
 * InitializeFromCache enumerates. The overridden hooks build the query, absorb each response chunk
 * and report whether it was the last, and write collected data back to the cache. Accounts that
 * have no instruments are written as stub records, so their empty lists survive a round trip
 * through the cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.Configuration;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.Enablements;
using QUAREVIA.Trader.Domain.OrderRouting.Account;
using Microsoft.Practices.ObjectBuilder2;

namespace QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement
{
    sealed class AllowedInstrumentEnablementsController : EnablementsControllerBase
    {
        private const string ALLOWED_INSTRUMENTS_SECTION = "AllowedInstruments";
        /// <summary>
        /// AddKey registers an account without enablements; such accounts are later written out
        /// from EmptyNodes as stubs.
        /// </summary>
        readonly InstrumentEnablementsSet _enablements = InstrumentEnablementsSet.CreateInstrumentEnablementsSetByAccountId();
        /// <summary>
        /// Expected accounts that the set does not report as contained after a cache read.
        /// </summary>
        readonly HashSet<int> _generatedAccounts = new HashSet<int>();
        /// <summary>
        /// Null until RequestEnablements runs; InitializeFromCache enumerates it, so calling that
        /// method first throws.
        /// </summary>
        List<int> _expectedAccounts;

        public void RequestEnablements( IEnumerable< int > authorizedAccounts )
        {
            // ToList enumerates the caller's sequence once and keeps a copy, so later changes to
            // that sequence have no effect.
            _expectedAccounts = authorizedAccounts.ToList();
            RequestEnablementsBase ();
            // Each expected account becomes a key, so accounts that receive no enablements still
            // appear in the set.
            foreach( int id in _expectedAccounts )
            {
                _enablements.AddKey ( id );
            }
        }

        public InstrumentEnablementsSet Enablements
        {
            [DebuggerStepThrough]
            get { return _enablements; }
        }

        public HashSet<int> GeneratedAccounts
        {
            get { return _generatedAccounts; }
        }

        protected override void OnClearData()
        {
            _enablements.Clear();
        }

        protected override DataAccess.Gateway.Protocol.C2SQueryMessage CreateQuery()
        {
            return new AccountInstrumentsQuery();
        }

        protected override bool ProcessEnablementsFromGateway(DataAccess.Gateway.Protocol.S2CQueryResponse queryResponseMessage)
        {
            var instrumentEnablementResponse = new AccountInstrumentsResponse( queryResponseMessage.DList);
            var instrumentEnablements = instrumentEnablementResponse.GetData();
            // The raw response is also tabulated into DataForCache, which SaveCache later writes
            // out.
            instrumentEnablementResponse.ToTabulatedData( DataForCache );

            instrumentEnablements.ForEach(e => _enablements.AddOrUpdate(e));
            // True only for the final chunk, which signals that no more responses are expected.
            return queryResponseMessage.IsLastChunk();
        }

        protected override bool InitializeFromCache()
        {
            // The loop below runs whether or not the cache read succeeded, adding to
            // GeneratedAccounts each expected account the set does not contain.
            bool result = readFromCache();
            // check for not fulfilled accounts and setup generated accounts
            foreach ( int accountId in _expectedAccounts.Where( accountId => !_enablements.Contains( accountId ) ) )
                _generatedAccounts.Add( accountId );
            return result;
        }

        private bool readFromCache()
        {
            // Without a configured local configurator there is no cache, so the read counts as
            // failed.
            if ( !ComponentHome<ILocalConfigurator>.IsComponentConfigured() )
                return false;
            string cachedEnablementsStr = ComponentHome<ILocalConfigurator>.GetComponent().Load ( StorageType.AllowedInstruments, ALLOWED_INSTRUMENTS_SECTION ) as string;
            if ( cachedEnablementsStr == null )
            {
                ComponentHome<ILogger>.GetComponent().Error ( "Cannot read allowed instruments from cache." );
                return false;
            }
            IEnumerable< InstrumentEnablement > instrumentEnablements = AccountInstrumentsResponse.FromTabulatedData ( cachedEnablementsStr ).GetData();
            // Authorized accounts are sorted so that BinarySearch can test membership; cached
            // entries for accounts not in this list are dropped.
            List<int> accountIdList = new List<int>( ComponentHome<IAccountManager>.GetComponent ().GetAuthorizedAccounts () );
            accountIdList.Sort ();
            instrumentEnablements.Where( e => accountIdList.BinarySearch ( e.AccountID ) >= 0 ).ForEach( e =>
                {
                    // A stub stands for an account without instruments: it restores the key but
                    // adds no data.
                    if ( e.IsStub )
                        _enablements.AddKey ( e.AccountID );
                    else
                        _enablements.AddOrUpdate ( e );
                } );
            return true;
        }

        protected override void SaveCache()
        {
            if( !ComponentHome<ILocalConfigurator>.IsComponentConfigured ()) {
                return;
            }

            // Appends stubs for accounts without enablements after the gateway data already in
            // DataForCache, so those accounts come back as empty on the next load.
            AccountInstrumentsResponse.ToTabulatedData( _enablements.EmptyNodes.Select(accountId => InstrumentEnablement.GetStubForAccount(accountId)), DataForCache);

            ComponentHome<ILocalConfigurator>.GetComponent().Save( StorageType.AllowedInstruments, ALLOWED_INSTRUMENTS_SECTION,
                                                                    DataForCache.ToString());
            ComponentHome<ILocalConfigurator>.GetComponent().ClearCachedData( StorageType.AllowedInstruments );
        }

        public void AmendAndDumpToCache(int accountId, List< InstrumentEnablement > enablementsToAmend ) {
            // The key is added first, so the account exists in the set even when the amendment
            // list is empty.
            _enablements.AddKey ( accountId );
            enablementsToAmend.ForEach( _enablements.AddOrUpdate );

            // The in-memory update above is kept even when no configurator is set; only
            // persistence is skipped.
            if( !ComponentHome<ILocalConfigurator>.IsComponentConfigured ()) {
                return;
            }

            // A fresh builder takes every value plus stubs for empty accounts, so the saved text
            // reflects the amended set rather than DataForCache.
            StringBuilder cachedData = new StringBuilder();
            AccountInstrumentsResponse.ToTabulatedData( _enablements.Values, cachedData);
            AccountInstrumentsResponse.ToTabulatedData( _enablements.EmptyNodes.Select ( id => InstrumentEnablement.GetStubForAccount( id ) ), cachedData);

            ComponentHome<ILocalConfigurator>.GetComponent().Save( StorageType.AllowedInstruments, ALLOWED_INSTRUMENTS_SECTION,
                                                                    cachedData.ToString());
            ComponentHome<ILocalConfigurator>.GetComponent().ClearCachedData( StorageType.AllowedInstruments );
        }
    }
}
