namespace SOLNOTEC.Support
{
    /// <summary>The parts of a licence entry name.</summary>
    public class SkuKey
    {
        public string sku;
        public string key;
        public string id;
        public string version;
        public bool isEntry;
    }
}
