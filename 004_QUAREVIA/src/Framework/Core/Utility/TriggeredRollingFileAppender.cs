/*
 * Rolling appender that forces a size rollover when a rendered message contains RollTriggerString,
 * so a chosen message starts a new file. The triggering event itself is dropped and never written,
 * while every other event, single or from a batch, is appended one at a time through the base
 * class. A null or empty trigger turns this off.
 */
using log4net.Appender;
using log4net.Core;


namespace QUAREVIA.Framework.Core.Utility
{
    internal class TriggeredRollingFileAppender : CustomRollingFileAppender
    {
        private string _rollTriggerString;

        #region Logic

        private bool checkTrigger(string message)
        {
            if (!string.IsNullOrEmpty(_rollTriggerString) && message.Contains(_rollTriggerString))
            {
                RollOverSize();
                // False tells both Append overloads to skip this event.
                return false;
            }
            return true;
        }
        #endregion


        #region Properties

        public string RollTriggerString
        {
            get { return _rollTriggerString; }
            set { _rollTriggerString = value; }
        }

        #endregion

        protected override void Append(LoggingEvent loggingEvent)
        {
            if (checkTrigger(loggingEvent.RenderedMessage))
            {
                base.Append(loggingEvent);
            }
        }

        protected override void Append(LoggingEvent[] loggingEvents)
        {
            foreach (var loggingEvent in loggingEvents)
            {
                if (checkTrigger(loggingEvent.RenderedMessage))
                {
                    base.Append(loggingEvent);
                }
            }
        }
    }
}
