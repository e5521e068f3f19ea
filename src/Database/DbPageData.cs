/*
 * Holds the result of one page query: the rows in QueryDataTable plus the total rows, page size,
 * page count and current page. The constructor works out the page count.
 */
using System.Data;

namespace AlleRel.Database
{
    /// <summary>
    /// 数据表的二维表结果
    /// </summary>
    public class DbPageData
    {

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="rowCount">行数</param>
        /// <param name="pageSize">页大小</param>
        public DbPageData(int rowCount, int pageSize)
        {
            // Zero rows or a zero page size leaves RowCount, PageSize and PageCount all at 0; e.g.
            // 45 rows with page size 0 report RowCount 0.
            if (rowCount != 0 && pageSize != 0)
            {
                this.RowCount = rowCount;
                this.PageSize = pageSize;

                if ((this.RowCount % this.PageSize) == 0)
                {
                    // This is ceiling division: 40 rows at 20 per page give 2 pages, and 45 rows
                    // give 3.
                    this.PageCount = this.RowCount / this.PageSize;
                }
                else
                {
                    this.PageCount = (this.RowCount / this.PageSize) + 1;
                }
            }
        }


        /// <summary>
        /// 当前页(默认是第一页)
        /// </summary>
        public int CurrentPage { get; set; }

        /// <summary>
        /// 总行
        /// </summary>
        public int RowCount { get; set; }

        /// <summary>
        /// 总页
        /// </summary>
        public int PageCount { get; set; }

        /// <summary>
        /// 每页的行数
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// DbHelper.GetDataPage leaves this null when the page has no rows or the query failed.
        /// </summary>
        public DataTable QueryDataTable { get; set; }

    }
}
