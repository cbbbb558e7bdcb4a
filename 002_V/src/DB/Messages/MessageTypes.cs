namespace V.DB.Messages
{
    /// <summary>
    /// Message types of the WebSocket frames. Types up to Not_Used carry subscription traffic;
    /// Ping and above are connection control.
    /// </summary>
    public enum MessageTypes : byte
    {
        State = 1,
        Pulse = 2,
        Request = 3,
        Delete = 4,
        SnapshotComplete = 5,
        UnsubscribeComplete = 6,
        /// <summary>Announces a path id; the payload is the path as a JSON array of its parts.</summary>
        Path = 7,
        Not_Used = 8,
        Ping = 200
    }
}
