namespace SelreBex.ValdaLio.Content
{
    /// <summary>
    /// Whether a mask's tech file is on the device: Valid once present, Downloading while its zip
    /// is fetched, Invalid when missing.
    /// </summary>
    public enum ContentStatus
    {
        Invalid,
        Valid,
        Downloading
    }
}
