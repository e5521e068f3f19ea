namespace AlleRel.HttpClient
{
    /// <summary>
    /// 上传进度事件委托
    /// </summary>
    /// <param name="e"></param>
    public delegate void UploadProgressChangedEventHandler(UploadEventArgs e);
}
