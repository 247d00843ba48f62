namespace SelreBex.ValdaLio.Content
{
    /// <summary>
    /// Something the content manager downloads as one zip: it is unpacked into a folder named
    /// after it and reported under its product id.
    /// </summary>
    public interface IDownloadableContent
    {
        string name { get; }
        string source { get; }
        string productId { get; }
    }
}
