/*
 * Stands in for a MarginInfo that may not exist yet, so callers can subscribe and request updates
 * before one is applied. While none is applied, the figures read null, Changed handlers collect in
 * _changed, and update requests are remembered as RequestsState flags. Once a MarginInfo is
 * applied, the forwarding members go straight to it. Apply attaches the collected handlers,
 * replays a pending request and raises Changed if the margin figures moved. Release hands the
 * listeners and automatic-update state back to the proxy, and Clean drops everything.
 */
using System;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.OrderRouting.Utility;

namespace QUAREVIA.Trader.Domain.OrderRouting.Margins
{
    internal sealed class MarginInfoProxy : IMarginInfo
    {
        private readonly OrderRoutingSettingsProxy _orderRoutingSettings;
        /// <summary>
        /// Null until Apply; every forwarding member checks it first.
        /// </summary>
        private Margins.MarginInfo _marginInfo;
        /// <summary>
        /// Holds handlers only while no MarginInfo is applied. Once one is applied, new handlers go
        /// straight to it, and this field stays null until Release.
        /// </summary>
        private Action _changed;
		private RequestsState _requestsState;

		public MarginInfoProxy()
		{
			_orderRoutingSettings = new OrderRoutingSettingsProxy();
		}

		#region IMarginInfo Members
		#region IMarginInfo properties

		public event Action Changed
        {
            add
            { 
                if (_marginInfo != null)
                    _marginInfo.Changed += value;
                else
                    _changed += value;
            }
            remove
            {
                if (_marginInfo != null)
                    _marginInfo.Changed -= value;
                else
                    _changed -= value;
            }
        }

        public IOrderRoutingSettings OrderRoutingSettings
		{
			get { return _orderRoutingSettings; }
		}

		public decimal? TotalMarginValue
        {
        	get
            {
                if (_marginInfo == null)
            	    return null;

            	return _marginInfo.TotalMarginValue;
            }
        }

		public decimal? PurchasingPower
		{
			get
			{
				if (_marginInfo == null)
					return null;

				return _marginInfo.PurchasingPower;
			}
		}

        public decimal? CollateralBalance
        {
            get 
            {
				if (_marginInfo == null)
					return null;

            	return _marginInfo.CollateralBalance;
            }
        }

        public decimal? Ote
        {
            get
            {
				if (_marginInfo == null)
					return null;

				return _marginInfo.Ote;
            }
        }

        public decimal? Mvo
        {
            get
            {
				if (_marginInfo == null)
					return null;

            	return _marginInfo.Mvo;
            }
        }

		public bool IsDataAvailable
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return (_marginInfo != null && _marginInfo.IsDataAvailable); }
		}

        #endregion

        public void StartManuallyDataUpdate()
        {
            if (_marginInfo != null)
				_marginInfo.StartManuallyDataUpdate();
            else
                _requestsState |= RequestsState.ManualUpdatePending;
        }

        public void StartAutomaticDataUpdate()
        {
			if (_marginInfo != null)
				_marginInfo.StartAutomaticDataUpdate();
			else
                _requestsState |= RequestsState.AutomaticUpdatePending;
        }

		public void Stop()
		{
			if (_marginInfo != null)
				_marginInfo.Stop();
			else
				_requestsState = RequestsState.NoPendingUpdates;
		}

    	public void ProcessEnvironmentChangeEvent()
        {
            if (_marginInfo != null)
            	_marginInfo.ProcessEnvironmentChangeEvent();
            else
                _requestsState |= RequestsState.ManualUpdatePending;
        }

        public void ApplyCollateralResponse(decimal? totalMargin, decimal? collateralBalance, decimal? profitLoss, string currency)
		{
			// Without an applied MarginInfo the collateral response is dropped, not queued.
			if (_marginInfo != null)
				_marginInfo.ApplyCollateralResponse(totalMargin, collateralBalance, profitLoss, currency);
		}

        #endregion

        #region Implementation methods

        public void Apply(MarginInfo marginInfo)
        {		
			QUAREVIAUtils.VerifyArgumentNotNull(marginInfo, "marginInfo");

			// Moves the handlers collected while unapplied onto the new object. _changed still
			// references them until the end of this method, so they can be raised directly below.
			marginInfo.Changed += _changed;

            _orderRoutingSettings.Apply(marginInfo.OrderRoutingSettings);

			// Read through the properties before the swap, so with nothing applied they read null.
			// Applying data with a TotalMarginValue of 1000 then compares null with 1000 and
			// raises Changed.
			decimal? currentTotalMargin = TotalMarginValue;
			decimal? currentPurschasingPower = PurchasingPower;

  			_marginInfo = marginInfo;

			if (currentTotalMargin != TotalMarginValue || currentPurschasingPower != PurchasingPower)
            {
                if (_changed != null)
					_changed();
            }

            // Both flags can be set; an automatic request wins, and a manual one is then not
            // replayed.
            if ((_requestsState & RequestsState.AutomaticUpdatePending) == RequestsState.AutomaticUpdatePending)
				_marginInfo.StartAutomaticDataUpdate();
			else if ((_requestsState & RequestsState.ManualUpdatePending) == RequestsState.ManualUpdatePending)
				_marginInfo.StartManuallyDataUpdate();

		    _changed = null;
			_requestsState = RequestsState.NoPendingUpdates;
        }

        public void Clean()
        {
            if (_marginInfo != null)
            {
				_marginInfo.Clean();
				_marginInfo = null;
            }        
            _changed = null;
			_requestsState = RequestsState.NoPendingUpdates;
    	}

		/// <summary>
		/// Drops the applied MarginInfo, so all figures read null; its listeners and automatic
		/// updates wait for the next Apply.
		/// </summary>
		public void Release()
		{
			if (_marginInfo == null)
				return;
			bool automaticUpdate;
			// The returned delegate and flag are kept so that the next Apply re-attaches these
			// listeners and restarts automatic updates.
			_changed = _marginInfo.Release(out automaticUpdate);
			_marginInfo = null;
			_requestsState = automaticUpdate ? RequestsState.AutomaticUpdatePending : RequestsState.NoPendingUpdates;
			if (_changed != null)
				_changed();
		}

		/// <summary>
		/// Flags, so a manual and an automatic request can be pending together. Apply, Clean,
		/// Release and an unapplied Stop reset or replace it.
		/// </summary>
		[Flags]
		private enum RequestsState : byte
		{
			NoPendingUpdates = 0,
			ManualUpdatePending = 1,
			AutomaticUpdatePending = 2
		}
		#endregion
    }
}
