namespace AlsaRex.Model
{
    /// <summary>
    /// A unit's icon on the server: PublicId is its path, Id and Version key the local cache.
    /// </summary>
    public class NaviImage
    {
        public int Id { get; set; }
        public int Version { get; set; }
        public string PublicId { get; set; }
    }
}
