namespace AlleRel.HttpClient
{
    /// <summary>
    /// 下载进度事件委托
    /// </summary>
    /// <param name="e"></param>
    public delegate void DownloadProgressChangedEventHandler(DownloadEventArgs e);
}
