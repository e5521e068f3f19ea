/*
 * Reports batch-import progress only as a Debug log line such as "【Excel】： title 3/10" and stores
 * nothing, so log subscribers always see it but the log file only when LogLevel is 3 or more.
 */
using AlleRel.Common.Log;

namespace AlleRel.Common.Excel
{
    /// <summary>
    /// 批量导入的进度：数据库批量操作每处理一条就报告一次
    /// </summary>
    public class ExcelImportHelper
    {
        private static ExcelImportHelper instance;

        public static ExcelImportHelper Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ExcelImportHelper();
                }
                return instance;
            }
        }

        private ExcelImportHelper()
        {
        }

        public void changeProgress(string title, int successNumber, int count)
        {
            Logger.LogDebug("ExcelImportHelper.changeProgress", "【Excel】： " + title + " " + successNumber + "/" + count);
        }
    }
}
