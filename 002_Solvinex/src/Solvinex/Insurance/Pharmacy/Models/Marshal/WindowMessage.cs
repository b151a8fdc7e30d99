namespace Solvinex.Insurance.Pharmacy.Models.Marshal
{
    /// <summary>
    /// Window message ids.
    /// </summary>
    public static class WindowMessage
    {
        public const int COPYDATA = 0x004A;
    }
}
