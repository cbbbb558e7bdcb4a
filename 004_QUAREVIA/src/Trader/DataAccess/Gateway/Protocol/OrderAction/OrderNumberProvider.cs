using System;
using System.Diagnostics.CodeAnalysis;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Configuration;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
    /// <summary>
    /// Provides access to unique order numbers. Order number are not required to be unique, but it is a good habit to
    /// use unique identifiers.
    /// </summary>
    internal sealed class OrderNumberProvider
    {
        #region Fields

        /// <summary>
        /// This key persists the counter under personal local storage, so numbering continues
        /// across runs when the configurator exists.
        /// </summary>
        private const string NEXT_ORDER_NAME_COUNTER_NAME = "NextOrderNameCounter";

        private readonly bool _isLocalConfiguratorAvailable;

        private int _orderNumber;

        private static readonly OrderNumberProvider _instance = new OrderNumberProvider();

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="OrderNumberProvider"/>.
        /// </summary>
        private OrderNumberProvider()
        {
            // Availability is checked once, when the singleton is created; configuring the
            // component later has no effect on this instance.
            _isLocalConfiguratorAvailable = ComponentHome<ILocalConfigurator>.IsComponentConfigured();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Provides a static reference to an instance of the <see cref="OrderNumberProvider"/> class.
        /// </summary>
        public static OrderNumberProvider Instance
        {
            get { return _instance; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets next unique order name.
        /// </summary>
        /// <returns>Unique order name.</returns>
        [SuppressMessage(
            "Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate",
            Justification = "Reviewed - this member shadows Properties that may do something in some specific cases."
            )]
        [SuppressMessage(
            "Microsoft.Design", "CA1026:DefaultParametersShouldNotBeUsed",
            Justification = "Reviewed - this member shadows some instance members that may have default parameters."
            )]
        public int GetNextOrderNumber()
        {
            // The load, increment and save are not synchronized, so concurrent callers may receive
            // the same number.
            int currNumber = loadCurrentOrderNumber();
            // The first number is 1 when nothing is stored yet, assuming the stored value converts
            // to 0.
            currNumber++;
            saveCurrentOrderNumber(currNumber);

            return currNumber;
        }

        /// <summary>
        /// Save the last used order number.
        /// </summary>
        /// <param name="orderNumber">The order number used last</param>
        private void saveCurrentOrderNumber(int orderNumber)
        {
            // Without the configurator the counter lives only in memory and restarts from zero in
            // each process.
            if (_isLocalConfiguratorAvailable)
            {
                ComponentHome<ILocalConfigurator>.GetComponent().Save(
                    StorageType.PersonalLocal, NEXT_ORDER_NAME_COUNTER_NAME, orderNumber
                    );
            }
            else
            {
                // To preserve old behaviour
                _orderNumber = orderNumber;

            }
        }

        /// <summary>
        /// Load the last used order number.
        /// </summary>
        /// <returns>The order number that was last used</returns>
        private int loadCurrentOrderNumber()
        {
            if (_isLocalConfiguratorAvailable)
            {
                // Convert.ToInt32 turns a null stored value into 0, but throws on a non-numeric
                // one.
                return Convert.ToInt32(
                    ComponentHome<ILocalConfigurator>.GetComponent().Load(
                        StorageType.PersonalLocal, NEXT_ORDER_NAME_COUNTER_NAME
                        )
                    );
            }

            // To preserve old behaviour
            return _orderNumber;
        }
        #endregion
    }
}
