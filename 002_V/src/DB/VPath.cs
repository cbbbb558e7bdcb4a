namespace V.DB
{
    /// <summary>
    /// A path the hub announced under a numeric id, so later messages carry only the id.
    /// </summary>
    public class VPath
    {
        public VPath(int id, string[] parts)
        {
            Id = id;
            Parts = parts;
        }

        public int Id { get; }
        public string[] Parts { get; }
    }
}
