namespace AlleRel.Database.Beans
{
    /// <summary>
    /// 内件扫描类
    /// </summary>
    public class BeanPacketInfo
    {
        /// <summary>
        /// One row of tb_packet_info. weight and recordDate are held as strings, not numbers or
        /// dates.
        /// </summary>
        public int id { get; set; }      //ID
        public string guid { get; set; } //guid
        public string barcode { get; set; }  //快递单号
        public string weight { get; set; }   //重量
        public string picPath { get; set; }  //图片绝对路径
        public string recordDate { get; set; } //记录日期
        public string nextStaCode { get; set; } //下一站点编码
    }
}
