namespace MELDADEX.POP.BO {
    /// <summary>
    /// One unit of measure of the hoBaseUOM cache.
    /// </summary>
    public class horBaseUOM {
        public int ID { get; internal set; }
        public string Code { get; internal set; }
        public bool Inactive { get; internal set; }
    }
}
