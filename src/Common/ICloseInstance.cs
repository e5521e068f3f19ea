namespace AlleRel.Common
{
    /// <summary>
    /// 关闭一个实例
    /// </summary>
    public interface ICloseInstance 
    {
        /// <summary>
        /// 关闭实例
        /// </summary>
        void Close();
    }
}
