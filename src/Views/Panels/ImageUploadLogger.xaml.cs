/*
 * Shows stored packet records in a paged data grid and lets the user filter them by barcode and
 * retry state, delete a row, open an edit dialog for a row, empty the table and start an upload of
 * picture files. The fields currentPage, pageSize, maps and pagedata are shared by every handler.
 * Each path sets the page number or filter first and then calls Refresh, which queries one page
 * with them and ends in SetPageInfo. Database update events go through UpdateUI, which moves the
 * work onto the UI thread before Refreshing.
 */
using AlleRel.Common.Eargs;
using AlleRel.Database;
using AlleRel.Database.Beans;
using AlleRel.Database.Dao;
using AlleRel.FileUpload;
using AlleRel.Transaction;
using AlleRel.Transaction.Impl;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace AlleRel.Views.Panels
{
    /// <summary>
    /// ImageUploadLogger.xaml 的交互逻辑
    /// </summary>
    public partial class ImageUploadLogger : UserControl
    {
        private ObservableCollection<BeanPacketInfo> memberData;

        private int currentPage = 1;
        /// <summary>
        /// Number of rows asked for per page; passed unchanged to every page query.
        /// </summary>
        private int pageSize = 25;


        /// <summary>
        /// Null until the first Refresh, and after a query that returned null; the page buttons
        /// and SetPageInfo then act as on an empty table.
        /// </summary>
        private DbPageData pagedata = null;

        /// <summary>
        /// Filter passed to the page query, with keys of column plus operator. Null means no
        /// filter: RefreshAll sets it to null, DoQueryItem builds a new one, and paging keeps
        /// whichever is current.
        /// </summary>
        private Dictionary<string, object> maps = null;

        public ImageUploadLogger()
        {
            memberData = new ObservableCollection<BeanPacketInfo>();
            InitializeComponent();

            // Subscribed before the first load, so later database changes re-run the current page
            // query.
            TransactionDatabase.Instance.OnDatabaseUpdate += UpdateDataGrid;

            // Called directly rather than through UpdateUI because the constructor already runs on
            // the control's own thread.
            RefreshAll();
            delUpdateUI = new DelUpdateUI(UpdateUI);
        }

        private void ImageUploadLogger_Loaded(object sender, RoutedEventArgs e)
        {
          
        }

        private void UpdateDataGrid(object sender, EargsDatabaseUpdate e)
        {
            UpdateUI();
        }

        private delegate void DelUpdateUI();
        private DelUpdateUI delUpdateUI;
        private void UpdateUI()
        {
            if (!this.CheckAccess())
            {
                // Invoke blocks the raising thread until the delegate has run; the delegate points
                // back to UpdateUI, which then takes the Refresh branch on the UI thread.
                this.Dispatcher.Invoke(delUpdateUI);
            }
            else
            {
                Refresh();
            }
        }

        private void Refresh()
        {
            // Reads currentPage and maps as they are now, so callers must set them before calling.
            pagedata = DaoPacketInfo.GetPacketInfoByPage(pageSize, currentPage, maps);
            if (pagedata != null && pagedata.QueryDataTable != null)
            {
                // The grid is bound to the table's DefaultView, so each selected item is a
                // DataRowView; the delete and edit handlers depend on that.
                PacketInfoDataGrid.ItemsSource = pagedata.QueryDataTable.DefaultView;
            }
            else
            {
                PacketInfoDataGrid.ItemsSource = null;
            } 
            SetPageInfo();
        }

        private void RefreshAll()
        {
            currentPage = 1;
            maps = null;
            Refresh();
        }

        private void DoQueryItem()
        {
            try
            {
                // A fresh dictionary per query, so conditions from an earlier query never carry
                // over; with no barcode and index 0 it stays empty and no condition is applied.
                maps = new Dictionary<string, object>();
                string barcode = CheckAndGetTxtBoxValue(TxtBoxBarcode);
                // The combo index becomes the string compared below: "1" adds retryCount=0, "2"
                // adds retryCount>0, and 0 or -1 add nothing.
                string uploadFlag = ComBoxUpload.SelectedIndex.ToString();
                if (!barcode.Equals(""))
                {
                    // The key holds the column with its operator; the value is bound as a
                    // parameter, so a quote in a barcode is matched as typed.
                    maps.Add("barcode=", barcode);
                }

                if (uploadFlag == "1")
                {
                    // Not retried means retryCount equals 0, retried means greater than 0.
                    maps.Add("retryCount=", "0");
                }
                if (uploadFlag == "2")
                {
                    maps.Add("retryCount>", "0");
                }

                // Refresh runs only when building the filter succeeded; an exception above skips
                // it and the grid keeps the old page.
                Refresh();
            }
            catch (Exception e)
            {
                AlleRel.Common.Log.Logger.LogError("QueryItem", "【PacketInfoView】： Catch an exception : " + e.Message);
            }

        }

        private void DoDeleteItem()
        {
            try
            {
                // With nothing selected SelectedItem is null and reading Row throws; the catch
                // logs it and nothing is deleted.
                DataRowView selectedItem = (DataRowView)PacketInfoDataGrid.SelectedItem;
                string id = selectedItem.Row["id"].ToString();
                string barcode = selectedItem.Row["barcode"].ToString();
             
                int count = DaoPacketInfo.DeletePacketInfoById(id);

                // Only a count of exactly one is logged as success; the grid is refreshed either
                // way.
                if (count == 1)
                {
                    AlleRel.Common.Log.Logger.LogDebug("DeleteItem", "【PacketInfoView】： 删除id为【" + id + "】的包裹信息成功");

                }
                else
                {
                    AlleRel.Common.Log.Logger.LogDebug("DeleteItem", "【PacketInfoView】： 删除id为【" + id + "】的包裹信息失败");

                }
                Refresh();
            }
            catch (Exception e)
            {
                AlleRel.Common.Log.Logger.LogError("DeleteItem", "【PacketInfoView】： Catch an exception : " + e.Message);
            }

        }

        private void BtnQueryItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Back to page 1 because the new filter can yield fewer pages than the page being
                // viewed.
                currentPage = 1;
                DoQueryItem();
                // Still updates the page boxes when DoQueryItem failed before its Refresh, showing
                // page 1 with the previous page count.
                SetPageInfo();
            }
            catch (Exception ex)
            {
                AlleRel.Common.Log.Logger.LogError("QueryItem", "【ServerView】： Catch an exception : " + ex.Message);
            }
        }

        private void BtnDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DoDeleteItem();
                SetPageInfo();
            }
            catch (Exception ex)
            {
                AlleRel.Common.Log.Logger.LogError("DeleteNewItem", "【ServerView】： Catch an exception : " + ex.Message);
            }
        }

        private void BtnUpdateItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no row selected this throws before the dialog opens, and the exception is
                // only logged.
                DataRowView selectedItem = (DataRowView)PacketInfoDataGrid.SelectedItem;
                string id = selectedItem.Row["id"].ToString();
                string barcode = selectedItem.Row["barcode"].ToString();
                string weight =selectedItem.Row["weight"].ToString();

                Views.Dialog.UpdateBarCode updateId = new Views.Dialog.UpdateBarCode(id,weight);
                updateId.ShowDialog();
                // The grid reloads only when the dialog reports true; a cancelled dialog leaves it
                // as it was.
                if (updateId.DialogResult == true)
                {
      
                    Refresh();
                }
            }
            catch (Exception ex)
            {
                AlleRel.Common.Log.Logger.LogError("BtnUpdateItem_Click", "【ServerView】： Catch an exception : " + ex.Message);
            }
        }

        private void BtnRefreshItems_Click(object sender, RoutedEventArgs e)
        {
            // Drops the filter and returns to page 1, showing all records again.
            RefreshAll();

        }

        /// <summary>
        /// Returns "NONE" when there is no selected row or when reading the column throws.
        /// </summary>
        private string CheckAndGetItemValue(DataRowView selectedItem, string columnName)
        {
            string result = "NONE";

            if (selectedItem == null || selectedItem.Row == null)
            {
                return result;
            }

            DataRow row = selectedItem.Row;
            try
            {
                result = row[columnName].ToString();
            }
            catch (Exception e)
            {
                AlleRel.Common.Log.Logger.LogError("CheckAndGetColumnValue", "【ServerView】： Catch an exception : " + e.Message);
                result = "NONE";
            }

            return result;
        }

        /// <summary>
        /// Returns "" for a missing box or empty text, so callers can compare with "" without a
        /// null check.
        /// </summary>
        private string CheckAndGetTxtBoxValue(TextBox textBox)
        {
            string result = "";

            if (textBox == null || textBox.Text == null || textBox.Text.Equals(""))
            {
                return result;
            }
            try
            {
                result = textBox.Text;
            }
            catch (Exception e)
            {
                AlleRel.Common.Log.Logger.LogError("CheckAndGetColumnValue", "【ServerView】： Catch an exception : " + e.Message);
                result = "";
            }

            return result;
        }


        #region 分页
        /// <summary>
        /// 首页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            // With no earlier result or no rows there is no page to go to, so nothing changes.
            if (pagedata == null || pagedata.RowCount == 0)
            {
                return;
            }
            currentPage = 1;
            Refresh();
            SetPageInfo();


        }

        /// <summary>
        /// 上页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // Steps back one page; it needs only currentPage, so it works before any result
            // exists.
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

        /// <summary>
        /// 下页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the page count of the last result; for example with PageCount 3 on page 3
            // the message appears and the page stays.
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
        /// <summary>
        /// 尾页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnFinalPage_Click(object sender, RoutedEventArgs e)
        {
            if (pagedata == null || pagedata.RowCount == 0)
            {
                return;
            }
            // Jumps to the page count from the previous query; when there are no rows the method
            // returns early, so page 0 is never requested.
            currentPage = pagedata.PageCount;
            Refresh();
            SetPageInfo();

        }
        private void SetPageInfo()
        {
            TxtBoxCurrentPage.Text = currentPage.ToString();
            // Shows "0" total pages when no result is held.
            TxtBoxTotalPage.Text = pagedata != null ? pagedata.PageCount.ToString() : "0";
        }
        #endregion

        private void BtnTruncateItems_Click(object sender, RoutedEventArgs e)
        {
            // The grid is not refreshed here.
            TransactionDatabase.Instance.TruncatePacketInfoTable();
        }

        private void BtnUploadItems_Click(object sender, RoutedEventArgs e)
        {
            // The folder path is read from the shared parameters on each click, so a changed
            // setting applies to the next upload.
            string path = RenbeviaParams.Instance.strPicDir;
            DirectoryInfo TheFolder = new DirectoryInfo(path);
            // Only the top folder is checked; a missing folder counts as empty.
            FileInfo[] fileInfo = TheFolder.Exists ? TheFolder.GetFiles() : new FileInfo[0];
            if (fileInfo.Length != 0)
            {
                // The upload is started only when the folder holds at least one file.
                FtpUploadProcess.Instance.FileUpload();
            }
            else
            {
                MessageBox.Show("文件夹暂无图片");
            }
        }
    }
}
