/*
 * Page metadata and one page of rows returned by DbHelper.GetDataPage.
 */
using System.Data;

namespace AlleRel.Database
{
    /// <summary>
    /// 分页数据
    /// </summary>
    public class DbPageData
    {
        //构造函数
        public DbPageData(int rowCount, int pageSize)
        {
            // When either value is 0, every count stays 0, including PageSize.
            if (rowCount != 0 && pageSize != 0)
            {
                RowCount = rowCount;
                PageSize = pageSize;
                //将数据总数除以每页显示的数据个数，得到数据的总页数
                if (RowCount % PageSize == 0)
                {
                    PageCount = RowCount / PageSize;
                }
                else
                {
                    // Partial pages round up: 45 rows with 20 per page gives 45 / 20 + 1 = 3
                    // pages.
                    PageCount = RowCount / PageSize + 1;
                }
            }
        }

        //当前页
        public int CurrentPage { get; set; }

        //总行数
        public int RowCount { get; set; }


        //总页数
        public int PageCount { get; set; }


        //每页条数
        public int PageSize { get; set; }

        //数据库数据
        public DataTable QueryDataTable { get; set; }
    }
}
