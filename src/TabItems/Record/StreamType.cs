namespace VMS.TabItems.Record
{
    /// <summary>
    /// 录像编码流使用的类型
    /// </summary>
    public enum StreamType
    {
        /// <summary>
        /// 主码流
        /// </summary>
        Main = 1,
        /// <summary>
        /// 子码流
        /// </summary>
        Sub = 2
    }
}
