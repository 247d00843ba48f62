namespace SelreBex.CachedHttpDownloaderXamarin
{
    /// <summary>
    /// What a ProductDownloader tells its listeners. ProductDownloader raises Progressed; the
    /// content manager reads the same event as Progress.
    /// </summary>
    public enum DownloadEvent
    {
        Started,
        Progressed,
        Progress = Progressed,
        Failed,
        Canceled,
        Completed
    }

    /// <summary>
    /// How a download ended, handed to listeners under ProductDownloader.DownloadResultKey.
    /// </summary>
    public enum DownloadResult
    {
        Succeeded,
        DownloadFailure,
        ExtractionFailure,
        UnknownFailure
    }
}
