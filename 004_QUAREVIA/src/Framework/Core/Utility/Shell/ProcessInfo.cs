namespace QUAREVIA.Framework.Core.Utility.Shell
{
    /// <summary>
    /// A running process: its name and the path of its executable.
    /// </summary>
    public sealed class ProcessInfo
    {
        public ProcessInfo(string processName, string executablePath)
        {
            ProcessName = processName;
            ExecutablePath = executablePath;
        }

        public string ProcessName { get; private set; }

        public string ExecutablePath { get; private set; }
    }
}
