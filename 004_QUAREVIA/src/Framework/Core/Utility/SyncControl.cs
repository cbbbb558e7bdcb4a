using System;
using System.Windows.Forms;

namespace QUAREVIA.Framework.Core.Utility
{
    /// <summary>
    /// This control is intended to overcome some threading issues with QUAREVIA controls
    /// initial handle creation. It is suggested to use this control with the same
    /// way as <see cref="MethodInvoker"/> is used.
    /// </summary>
    public class SyncControl : Control
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SyncControl"/> class.
        /// </summary>
        public SyncControl()
        {
            // Make sure the windows handle is created here,
            // because in some cases this handle may be created in a wrong thread.
            CreateHandle();

            // The handler is attached to HandleCreated, not HandleDestroyed, so any later handle
            // creation that is not itself a recreate triggers another RecreateHandle.
            HandleCreated += handleHandleDestroyed;
        }

        private void handleHandleDestroyed(object sender, EventArgs eventArgs)
        {
            // Without this guard the recreate would raise HandleCreated again and loop.
            if (!RecreatingHandle)
            {
                Log.Warn("SyncControl: Calling RecreateHandle.");

                RecreateHandle();
            }
        }
    }
}
