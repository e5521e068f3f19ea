namespace AlleRel.Common
{
    /// <summary>
    /// Something that can close its client instance.
    /// </summary>
    public interface ICloseInstance
    {
        /// <summary>
        /// 关闭客户端实例。
        /// </summary>
        void Close();
    }
}
