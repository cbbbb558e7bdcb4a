namespace V.DB
{
    /// <summary>
    /// What a path holds, as named in the hub's routes. State, Snapshot, Object, Property, Order
    /// and Partners read stored state (an object path carries its member paths merged in) with a
    /// snapshot first; Realtime reads the same state without the snapshot; Pulse and Struct read
    /// transient pulses; Request and Queue read queued requests.
    /// </summary>
    public enum VTypes
    {
        State,
        Pulse,
        Request,
        Queue,
        Snapshot,
        Realtime,
        Object,
        Property,
        Struct,
        Order,
        Partners
    }
}
