namespace AlleRel.HttpClient
{
    /// <summary>
    /// up和down的收据传递事件
    /// </summary>
    public delegate void UploadProgressChangedEventHandler(UploadEventArgs e);
    /// <summary>
    /// 下载相似的事件
    /// </summary>
    public delegate void DownloadProgressChangedEventHandler(DownloadEventArgs e);

}
