using System;
using System.Collections.Generic;

namespace AlleRel.Database.Dao
{
    /// <summary>
    /// Column constants must match tb_packet_info exactly. DbHelper places them into SQL text
    /// without escaping. DATABASE_TABLE_NAME equals DbManager.TABLE_PACKET_INFO.
    /// </summary>
    public class DaoPacketInfo : DaoBaseClass
    {
        DbHelper dbHelper;
        /// <summary>
        /// 快递条码表
        /// </summary>
        public const string DATABASE_TABLE_NAME = "tb_packet_info";
        /// <summary>
        /// ID
        /// </summary>
        public const string COLUMN_ID = "id";
        /// <summary>
        /// 快递条码
        /// </summary>
        public const string COLUMN_BARCODE = "barcode";
        /// <summary>
        /// 快递包裹重量
        /// </summary>
        public const string COLUMN_WEIGHT = "weight";
        /// <summary>
        /// 快递包裹图片路径
        /// </summary>
        public const string COLUMN_PIC_PATH = "picPath";
        /// <summary>
        /// 识别时间
        /// </summary>
        public const string COLUMN_RECORD_DATE = "recordDate";
        /// <summary>
        /// 上次上传记录
        /// </summary>
        public const string COLUMN_UPLOAD_INFO = "uploadInfo";
        /// <summary>
        /// 单号唯一标示符
        /// </summary>
        public const string COLUMN_UUID = "uuid";
        /// <summary>
        /// 重传次数
        /// </summary>
        public const string COLUMN_RETRY_COUNT = "retryCount";
        /// <summary>
        /// 扫描类型
        /// </summary>
        public const string COLUMN_SCAN_TYPE = "scanType";
        /// <summary>
        /// 图片上传状态
        /// </summary>
        public const string COLUMN_UPLOAD_IMG = "uploadImg";
        /// <summary>
        /// 包裹目的站点编码
        /// </summary>
        public const string COLUMN_SITE_CODE = "nextStaCode";

        public DaoPacketInfo()
        {
            // Read at construction. It is null if DbManager.Init has not run yet.
            this.dbHelper = DbManager.Instance.CameraDbHelper;
        }

        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="pageSize">每页显示条目</param>
        /// <param name="currentPage">当前页码</param>
        /// <param name="maps">查询条件</param>
        /// <returns></returns>
        public static DbPageData GetPacketInfoByPage(int pageSize, int currentPage, Dictionary<string, object> maps)
        {
            // Map keys carry the column and its operator, for example "barcode=". The placeholder
            // is appended right after the key. Returns null when currentPage is below 1 or
            // pageSize is negative.
            return DbManager.Instance.CameraDbHelper.GetDataPage(DATABASE_TABLE_NAME, pageSize, currentPage, maps);
        }
        /// <summary>
        /// 删除一条数据
        /// </summary>
        /// <param name="value">id</param>
        /// <returns></returns>
        public static int DeletePacketInfoById(String value)
        {
            // Returns the rows deleted, or -1 when no open connection was available. A statement
            // that fails inside the operator returns 0, the same as no match.
            return DbManager.Instance.CameraDbHelper.DeleteData(DATABASE_TABLE_NAME, COLUMN_ID, value);
        }

        /// <summary>
        /// 更新某个条目信息的条码信息
        /// </summary>
        /// <param name="idVal"></param>
        /// <param name="barCode"></param>
        /// <returns></returns>
        public static int UpdatePacketInfoById(String idVal, String barCode)
        {
            Dictionary<string, object> maps = new Dictionary<string, object>();
            maps.Add(DaoPacketInfo.COLUMN_BARCODE, barCode);
            // picPath is derived from the new barcode, so "123" gives "123.jpg". A null or empty
            // barCode skips the barcode column but still writes ".jpg".
            maps.Add(DaoPacketInfo.COLUMN_PIC_PATH, barCode + ".jpg");
            return DbManager.Instance.CameraDbHelper.UpdateData(DaoPacketInfo.DATABASE_TABLE_NAME, maps, DaoPacketInfo.COLUMN_ID, idVal);
        }
    }


}
