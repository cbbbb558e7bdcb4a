/*
 * Declares what a child-process runner must supply, mirroring Process: identity, exit state, the
 * two output readers, start settings, starting and a timed wait.
 */
using System.Diagnostics;
using System.IO;

namespace QUAREVIA.Framework.Core.Utility.Shell
{
    /// <summary>
    /// How a child process is started and watched.
    /// </summary>
    abstract class ProcessStrategyBase
    {
        public abstract int Id { get; }

        public abstract bool HasExited { get; }

        public abstract int ExitCode { get; }

        public abstract StreamReader StandardOutput { get; }

        public abstract StreamReader StandardError { get; }

        public abstract ProcessStartInfo StartInfo { get; set; }

        public abstract bool Start();

        public abstract bool WaitForExit(int timeout);
    }
}
