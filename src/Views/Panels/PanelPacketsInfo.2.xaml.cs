/*
 * Shows stored packet records in a paged data grid and lets the user filter, page through, edit
 * and delete them. Every change of view goes through Refresh, which asks DaoPacketInfo for one
 * page using the shared fields currentPage, pageSize and maps, binds the returned table and
 * updates the page counters. The query button fills maps and RefreshAll clears it, while paging
 * buttons only move currentPage, so a filter stays in force across page changes. Database update
 * events from TransactionDatabase may arrive on another thread and are passed to the UI thread
 * before the grid reloads.
 */
using AlleRel.Common.Log;
using AlleRel.Database.Beans;
using AlleRel.Database.Dao;
using AlleRel.Transaction.Impl;
using AlleRel.Views.Dialog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace AlleRel.Views.Panels
{
    /// <summary>
    /// PanelPacketsInfo.xaml 的交互逻辑
    /// </summary>
    public partial class PanelPacketsInfo : System.Windows.Controls.UserControl
    {
        //设置数据库对象
        ObservableCollection<BeanPacketInfo> memberData = new ObservableCollection<BeanPacketInfo>();
        /// <summary>
        /// Cached delegate to UpdateUI that Dispatcher.Invoke uses to re-run it on the UI thread;
        /// it is assigned in the constructor.
        /// </summary>
        private DelUpdateUI delUpdateUI;
        /// <summary>
        /// One-based page number sent to the DAO; RefreshAll, the query button and the first-page
        /// button reset it to 1.
        /// </summary>
        private int currentPage = 1;
        private int pageSize = 25;
        /// <summary>
        /// Result of the last Refresh, null until the first load or whenever the DAO returns null;
        /// the paging buttons and SetPageInfo read its RowCount and PageCount.
        /// </summary>
        private Database.DbPageData pagedata = null;

        /// <summary>
        /// Filled by DoQueryItem and passed by Refresh on every reload, so paging keeps the current
        /// filter.
        /// </summary>
        Dictionary<string, Object> maps = null;

        private delegate void DelUpdateUI();

        public PanelPacketsInfo()
        {
            InitializeComponent();
            // Any database update from now on raises UpdateDataGrid, which reloads the current
            // page with the current filter.
            TransactionDatabase.Instance.OnDatabaseUpdate += UpdateDataGrid;
            RefreshAll();
            // Only UpdateUI's cross-thread path needs this delegate; the RefreshAll call above
            // runs directly on the constructing thread.
            delUpdateUI = new DelUpdateUI(UpdateUI);
        }

        private void PanelPacketsInfo_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /**
       * 更新表单数据
       */
        private void UpdateDataGrid(object sender, Common.Eargs.EargsDatabaseUpdate e)
        {
            // The event arguments are ignored; every update triggers the same reload.
            UpdateUI();
        }

        private void UpdateUI()
        {
            //判断是否本线程
            if (!CheckAccess())
            {
                // Invoke blocks the calling thread until UpdateUI runs again on the UI thread,
                // where CheckAccess is true and Refresh executes.
                Dispatcher.Invoke(delUpdateUI);
            }
            else
            {
                Refresh();
            }
        }

        /**
         * 刷新表单数据
         */

        private void Refresh()
        {
            // maps holds values keyed by column and operator; null means no filter. pageSize 25 with 60
            // matching rows gives 3 pages.
            pagedata = DaoPacketInfo.GetPacketInfoByPage(pageSize, currentPage, maps);


            // Both checks are needed because either the page result or its table can be null, and
            // DefaultView is what the grid binds to.
            if (pagedata != null && pagedata.QueryDataTable != null)
            {
                PacketInfoDataGrid.ItemsSource = pagedata.QueryDataTable.DefaultView;
            }
            else
            {
                // Clearing the source keeps rows from an earlier page from staying on screen after
                // a failed query.
                PacketInfoDataGrid.ItemsSource = null;
            }

            // SetPageInfo shows 0 pages when the query returns null.
            SetPageInfo();
        }

        /**
         * 刷新所有
         */

        private void RefreshAll()
        {
            // Resetting page and filter together means that after viewing page 3 of a barcode
            // search, the refresh button returns to page 1 with no filter.
            currentPage = 1;
            maps = null;
            Refresh();
        }

        /**
         * 查询物品
         */

        private void DoQueryItem()
        {
            try
            {
                // A fresh dictionary on each query drops all earlier conditions; an empty barcode
                // with selection index 0 leaves it empty.
                maps = new Dictionary<string, object>();

                String barcode = CheckAndGetTxtBoxValue(TxtBoxBarcode);
                // The selection index becomes a string, so only "1" and "2" add a retryCount
                // condition; any other index, including -1 when nothing is selected, adds none.
                String uploadflag = ComBoxUpload.SelectedIndex.ToString();
                if (!barcode.Equals(""))
                {
                    // Each key is the column with its comparison; the value is bound as a
                    // parameter, so a barcode such as O'1 is matched as typed.
                    maps.Add("barcode=", barcode);
                }
                //查询已上传的
                if (uploadflag == "1")
                {
                    // Uploaded means retryCount is zero.
                    maps.Add("retryCount=", "0");
                }
                //查询未上传的
                if (uploadflag == "2")
                {
                    maps.Add("retryCount>", "0");
                }

                // Refresh uses whatever currentPage holds, which BtnQueryItem_Click sets to 1
                // beforehand.
                Refresh();
            }
            catch (Exception x)
            {
                Logger.LogError("QueryItem", "【PacketInfoView】： Catch an exception : " + x.Message);
            }
        }

        /**
       * 删除物品
       */

        private void DoDeleteItem()
        {
            try
            {
                // With no row selected the cast yields null and the Row access throws; the catch
                // logs it and nothing is deleted.
                System.Data.DataRowView selectedItem = (System.Data.DataRowView)PacketInfoDataGrid.SelectedItem;
                String tableId = selectedItem.Row["id"].ToString();
                String barcode = selectedItem.Row["barcode"].ToString();

                // Only a return value of exactly 1 is logged as success; any other count is logged
                // as failure.
                int flag = DaoPacketInfo.DeletePacketInfoById(tableId);

                if (flag == 1)
                {
                    Logger.LogDebug("DeleteItem", "【PacketInfoView】： 删除id为【" + tableId + "】的包裹信息成功");
                }
                else
                {
                    Logger.LogDebug("DeleteItem", "【PacketInfoView】： 删除id为【" + tableId + "】的包裹信息失败");
                }

                // The grid reloads after either outcome, keeping the current page and filter.
                Refresh();
            }
            catch (Exception x)
            {
                Logger.LogError("DeleteItem", "【PacketInfoView】： Catch an exception : " + x.Message);
            }
        }

        /**
         * 
       * 点击查询
       */
        private void BtnQueryItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starting at page 1 keeps a narrower filter from requesting a page beyond its
                // last one.
                currentPage = 1;
                DoQueryItem();
                SetPageInfo();
            }
            catch (Exception ex)
            {
                Logger.LogError("QueryItem", "【ServerView】： Catch an exception : " + ex.Message);
            }
        }



        /**
       * 点击删除
       */
        private void BtnDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DoDeleteItem();
                SetPageInfo();
            }
            catch (Exception x)
            {
                Logger.LogError("DeleteNewItem", "【ServerView】： Catch an exception : " + x.Message);
            }
        }


        /**
          * 点击更新
          */
        private void BtnUpdateItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // As in DoDeleteItem, no selection makes the Row access throw into the catch
                // below.
                System.Data.DataRowView selectedItem = (System.Data.DataRowView)PacketInfoDataGrid.SelectedItem;
                String id = selectedItem.Row["id"].ToString();
                String barcode = selectedItem.Row["barcode"].ToString();
                String weight = selectedItem.Row["weight"].ToString();

                //选择更新
                UpdateBarCode dialog = new UpdateBarCode(id, weight);
                dialog.ShowDialog();
                // DialogResult is a nullable bool, so a closed or cancelled dialog (false or null)
                // skips the reload.
                if (dialog.DialogResult == true)
                {
                    Refresh();
                }

            }
            catch (Exception x)
            {
                Logger.LogError("BtnUpdateItem_Click", "【ServerView】： Catch an exception : " + x.Message);
            }
        }


        /**
        * 点击刷新
        */
        private void BtnRefreshItems_Click(object sender, RoutedEventArgs e)
        {
            RefreshAll();
        }

        /**
         * 检查值
         */
        private System.String CheckAndGetItemValue(System.Data.DataRowView selectedItem, String columnName)
        {
            String value = "NONE";

            if (selectedItem == null || selectedItem.Row == null)
            {
                return value;
            }
            else
            {
                System.Data.DataRow selectItemRow = selectedItem.Row;
                try
                {
                    value = selectItemRow[columnName].ToString();
                }
                catch (Exception e)
                {
                    Logger.LogError("CheckAndGetColumnValue", "【ServerView】： Catch an exception : " + e.Message);
                    value = "NONE";
                }

                return value;
            }
        }


        /**
        * 检查并且获取输入框的值
        */
        private String CheckAndGetTxtBoxValue(System.Windows.Controls.TextBox textBox)
        {
            String value = "";

            // Null box, null text and empty text all give "", so callers can compare against ""
            // without a null check; whitespace is not trimmed and is returned as typed.
            if (textBox == null || textBox.Text == null || textBox.Text.Equals(""))
            {
                return value;
            }
            else
            {
                try
                {
                    value = textBox.Text;
                }
                catch (Exception e)
                {
                    Logger.LogError("CheckAndGetColumnValue", "【ServerView】： Catch an exception : " + e.Message);
                    value = "";
                }

                return value;
            }
        }

        /**
 * 第一页
 */
        private void BtnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            // If the last query returned null or zero rows, the page stays unchanged.
            if (pagedata != null && pagedata.RowCount != 0)
            {
                // Jumping to page 1 is skipped when there is nothing to show.
                currentPage = 1;
                Refresh();
                SetPageInfo();
            }
        }

        /**
 * 上一页
 */
        private void BtnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // The guard keeps currentPage from dropping below 1.
            if (currentPage > 1)
            {
                currentPage--;
                Refresh();
                SetPageInfo();
            }
            else
            {
                MessageBox.Show("已经是第一页了");
            }
        }

        /**
          * 下一页
          */
        private void BtnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // Moves forward only while the current page is below PageCount, so with zero pages or a
            // null result the "last page" message appears.
            if (pagedata != null && currentPage < pagedata.PageCount)
            {
                currentPage++;
                Refresh();
                SetPageInfo();
            }
            else
            {
                MessageBox.Show("已经是最后一页了");
            }

        }

        /**
 * 最后一页
 */
        private void BtnFinalPage_Click(object sender, RoutedEventArgs e)
        {
            if (pagedata != null && pagedata.RowCount != 0)
            {
                // The page count comes from the last query, so this lands on the final page of the
                // current filter.
                currentPage = pagedata.PageCount;
                Refresh();
                SetPageInfo();
            }
        }

        /**
         * 设置页面信息
         */
        private void SetPageInfo()
        {
            // Both values come from shared fields, so this must run after Refresh has updated
            // pagedata.
            TxtBoxCurrentPage.Text = currentPage.ToString();
            TxtBoxTotalPage.Text = pagedata != null ? pagedata.PageCount.ToString() : "0";

        }

        private void BtnTruncateItems_Click(object sender, RoutedEventArgs e)
        {
            // This handler does not reload the grid itself; any reload comes through the
            // OnDatabaseUpdate subscription made in the constructor.
            TransactionDatabase.Instance.TruncatePacketInfoTable();
        }

        private void BtnUploadItems_Click(object sender, RoutedEventArgs e)
        {
            String barCode = "43004223233";
            String weight = "2.333";
            Bussiness.PacketInfo.Instance.sendBarCode(barCode, weight);
        }
    }
}
