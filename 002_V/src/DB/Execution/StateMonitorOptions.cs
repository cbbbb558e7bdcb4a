namespace V.DB.Execution
{
    public enum StateMonitorMode
    {
        None
    }

    /// <summary>
    /// Where requests go (GetPath for creates, SetPath for changes and deletes) and where the
    /// executor writes the state they lead to (StatePath); segments may be "*".
    /// </summary>
    public class StateMonitorOptions
    {
        public StateMonitorOptions(string[] getPath, string[] setPath, string[] statePath, StateMonitorMode mode)
        {
            GetPath = getPath;
            SetPath = setPath;
            StatePath = statePath;
            Mode = mode;
        }

        public string[] GetPath { get; }
        public string[] SetPath { get; }
        public string[] StatePath { get; }
        public StateMonitorMode Mode { get; }
    }

    /// <summary>
    /// The executor's answer to one request, pulsed on the request's path. Path is where it writes
    /// the resulting state.
    /// </summary>
    public class RequestResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string[] Path { get; set; }
    }
}
