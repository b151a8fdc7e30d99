namespace NeoSmart.Utils
{
    /// <summary>
    /// How UrlBase64 treats '=' padding when encoding.
    /// </summary>
    public enum PaddingPolicy : int
    {
        /// <summary>
        /// Discards any detected padding (recommended)
        /// </summary>
        Discard = 0,

        /// <summary>
        /// Preserves any detected padding, but does not require it
        /// </summary>
        Preserve = 1
    }
}
