namespace MELDADEX.POP.BO {
    /// <summary>
    /// One RMS currency of the hoCurrency cache.
    /// </summary>
    public class horCurrency {
        public int ID { get; internal set; }
        public string Code { get; internal set; }
        public double ExchangeRate { get; internal set; }
        public bool Valid { get; internal set; }
    }
}
