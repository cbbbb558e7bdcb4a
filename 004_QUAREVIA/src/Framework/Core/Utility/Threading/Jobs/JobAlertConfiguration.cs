using System;
using System.ComponentModel;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Core.Utility.Threading.Jobs
{
    /// <summary>
    /// Holds job alert configuration data.
    /// </summary>
    [Serializable]
    public class JobAlertConfiguration
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="JobAlertConfiguration"/> class.
        /// </summary>
        public JobAlertConfiguration()
        {
            // Alerts are off by default, so AddJobAlert does nothing until a configuration enables
            // them.
            AlertEnabled = false;
            AlertEmail = string.Empty;
            // One hour by default: a repeat of the same job and message is sent again only after
            // more than an hour since it was last sent.
            AlertSuppressDuplicateInterval = (SerializableTimeSpan)TimeSpan.FromHours(1);
        }

        #endregion
        
        #region Properties

        /// <summary>
        /// Gets a value indicating whether alert is enabled 
        /// </summary>
        [Description("Sets a value indicating whether this job alert is enabled.")]
        [DisplayName("Enabled")]
        [Category("Alert Notification")]
        public bool AlertEnabled
        {
            get; 
            set;
        }

        /// <summary>
        /// Gets e-mail address where e-mail alert notification will be sent.
        /// </summary>
        [DisplayName("E-mail")]
        [Description("E-mail address where e-mail alert notification will be sent.")]
        [Category("Alert Notification")]        
        public string AlertEmail
        {
            get; 
            set;
        }

        /// <summary>
        /// Gets the time interval when duplicate alert notifications will be suppressed.
        /// </summary>
        [DisplayName("Suppress Duplicate Interval")]
        [Category("Alert Notification")]
        [Description("Sets the time interval when duplicate alert notifications will be suppressed.")]
        public SerializableTimeSpan AlertSuppressDuplicateInterval
        {
            get;
            set;
        }
        #endregion 
    }
}
