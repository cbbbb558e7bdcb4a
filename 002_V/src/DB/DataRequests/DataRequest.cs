namespace V.DB.DataRequests
{
    /// <summary>
    /// A request queued at a path; the answer comes back as pulses of DataResponsePart with the
    /// same Id on that path.
    /// </summary>
    public class DataRequest<T>
    {
        public string Id { get; set; }
        public T Data { get; set; }
    }

    public class DataResponsePart<T>
    {
        public string Id { get; set; }
        public int Index { get; set; }
        public int Count { get; set; }
        public T Data { get; set; }
    }
}
