/*
 * Data access for the tb_packet_info table. Column names are exposed as constants, and static
 * methods page through, delete and update rows. Every static method goes straight to
 * DbManager.Instance.CameraDbHelper, so DbManager must be configured and initialised before any
 * call. Results follow DbHelper: a page object, or an affected-row count that is -1 on a database
 * error.
 */
using System;
using System.Collections.Generic;
using AlleRel.Common.Log;

namespace AlleRel.Database.Dao
{
    /// <summary>
    /// 内件扫描表访问类
    /// </summary>
    public class DaoPacketInfo: DaoBaseClass
    {

        private DbHelper dbHelper;

        public DaoPacketInfo()
        {
            // Read once at construction, so an instance created before DbManager.Init keeps a null
            // helper.
            dbHelper = DbManager.Instance.CameraDbHelper;
        }
        public const String DATABASE_TABLE_NAME = "tb_packet_info";

        public const String COLUMN_ID = "id";
        public const String COLUMN_BARCODE = "barcode";
        public const String COLUMN_WEIGHT = "weight";
        public const String COLUMN_PIC_PATH = "picPath";
        public const String COLUMN_RECORD_DATE = "recordDate";
        public const String COLUMN_UPLOAD_INFO = "uploadInfo";
        public const String COLUMN_UUID = "uuid";
        public const String COLUMN_RETRY_COUNT = "retryCount";
        public const String COLUMN_SCAN_TYPE = "scanType";
        public const String COLUMN_UPLOAD_IMG = "uploadImg";
        public const String COLUMN_SITE_CODE = "nextStaCode";  //下一站点编码


        #region 查询方法
        /// <summary>
        /// 获取分页数据
        /// </summary>
        /// <param name="pageSize">每页数据数量</param>
        /// <param name="currentPage">当前页数</param>
        /// <param name="maps">查询条件</param>
        /// <returns></returns>
        public static DbPageData GetPacketInfoByPage(int pageSize, int currentPage, Dictionary<string, object> maps)
        {
            // The keys in maps must be a column plus its comparison operator, for example
            // COLUMN_BARCODE + "=". The values become parameters, and entries whose value is null
            // or empty are ignored.
            return DbManager.Instance.CameraDbHelper.GetDataPage(DATABASE_TABLE_NAME, pageSize, currentPage, maps);
        }


        /// <summary>
        /// 依据值删除分拣内件记录
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int DeletePacketInfoById(string value)
        {
            // The id is sent as a string parameter. Deletes rows whose id equals value and returns
            // the number removed.
            return DbManager.Instance.CameraDbHelper.DeleteData(DATABASE_TABLE_NAME, COLUMN_ID, value);
        }

        /// <summary>
        /// 依据id修改 内件条码
        /// </summary>
        /// <param name="idVal"></param>
        /// <param name="barCode"></param>
        /// <returns></returns>
        public static int UpdatePacketInfoById(string idVal, string barCode)
        {
            Dictionary<string, object> maps = new Dictionary<string, object>();
            maps.Add(COLUMN_BARCODE, barCode);
            // The picture path is derived from the barcode, for example "123" gives "123.jpg". An
            // empty or null barCode skips the barcode column but still sets picPath to ".jpg".
            maps.Add(COLUMN_PIC_PATH, barCode + ".jpg");
            // Every row whose id equals idVal is updated; the result is the affected-row count, or
            // -1 on error.
            return DbManager.Instance.CameraDbHelper.UpdateData(DATABASE_TABLE_NAME, maps, COLUMN_ID, idVal);
        }
            #endregion

    }
}
