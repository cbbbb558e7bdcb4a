using System;

namespace VeltaLia.Strategy
{
    /// <summary>
	/// EventArgs that are passed within the StrategyBase.StatusChanged event
	/// </summary>
    /// <demo />
    /// <example>
    /// <para>Monitor the status of a strategy by accessing the StatusChanged event on a specific strategy instance.</para>
    /// <para>In the InitializeStrategyInstance() method below, a specific strategy instance is linked with the StrategyBehavior.</para>
    /// <para>The InitializeStrategyInstance() method is called the first time an instance of a strategy is created.</para>
    /// <code>
    /// #region NinjaScript generated code. Neither change nor remove.
    /// public void InitializeStrategyInstance(StrategyBase s)
    /// {
    ///     Initialize(s);
    ///     s.StatusChanged  += new VeltaLia.Strategy.StatusChangedEventHandler(this.StrategyStatusChanged);
    /// }
    /// #endregion
    /// 
    /// /// <summary>
    /// /// This method is called when a ZeroBehavior is created.
    /// /// </summary>
    /// /// <param name="s"></param>
    /// public virtual void Initialize(StrategyBase s)
    /// {
    /// }
    /// 
    /// /// <summary>
    /// /// This method is called every time a strategy object status is changed
    /// /// </summary>
    /// /// <param name="s"></param>
    /// public virtual void StrategyStatusChanged(object sender, StatusChangedEventArgs  s)
    /// {
    /// }
    /// </code>
    /// </example>
    /// <scope>Strategy</scope>
    /// <seealso cref="VeltaLia.Strategy.StrategyBase.StatusChanged">StrategyBase.StatusChanged</seealso>
	public class StatusChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Both fields are set once in the constructor and have no setters, so a handler sees the
		/// same strategy and change kind for the lifetime of the args.
		/// </summary>
		private StatusChange statusChange;
		private StrategyBase strategy;
		
        /// <summary>
		/// Constructor for creating an instance of the StatusChangedEventArgs class
		/// </summary>
        /// <param name="strategy">Refer to the StrategyBase.StatusChangedEvent topic for more information.</param>
        /// <param name="statusChange">Refer to the StrategyBase.StatusChangedEvent topic for more information.</param>
		public StatusChangedEventArgs(StrategyBase strategy, StatusChange statusChange) 
		{
			// Neither argument is checked. The strategy is stored as the reference given, so
			// handlers reach the live strategy instance, not a copy.
			this.statusChange = statusChange;
			this.strategy = strategy;
		}

        /// <summary>
		/// indicates the type of status change
		/// </summary>
	    public StatusChange StatusChange
	    {
	        // This is the kind of change that raised the event, as passed by whoever raised it.
	        get { return statusChange; }
	    }

        /// <summary>
		/// property for accessing application StrategyBase related objects
		/// </summary>
	    public StrategyBase Strategy
	    {
	        get { return strategy; }
	    }
	}
}
