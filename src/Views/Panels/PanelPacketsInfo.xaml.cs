/*
 * Shows locally stored packet records in a DataGrid, 25 rows per page. Each refresh asks
 * DaoPacketInfo for page currentPage filtered by the maps conditions, binds the result and
 * rewrites the page boxes. Database update events re-run the refresh on the UI thread. Query
 * builds maps from the barcode box and the upload combo box, while Refresh All clears them and
 * returns to page one. Paging, delete and edit handlers adjust or keep currentPage and then
 * refresh, so currentPage, maps and the last pagedata form the state shared by every handler.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using AlleRel.Bussiness;
using AlleRel.Common.Eargs;
using AlleRel.Common.Log;
using AlleRel.Database.Beans;
using AlleRel.Database.Dao;
using AlleRel.Transaction.Impl;
using AlleRel.Views.Dialog;
using System.Collections.ObjectModel;
using AlleRel.FileUpload;
using AlleRel.Database;

namespace AlleRel.Views.Panels
{
    public partial class PanelPacketsInfo : UserControl
    {

        private ObservableCollection<BeanPacketInfo> memberData = new ObservableCollection<BeanPacketInfo>();
        /// <summary>
        /// Last page result from the DAO. Its RowCount and PageCount gate the paging buttons and
        /// fill the total-page box, and it is null when nothing has been returned.
        /// </summary>
        private Database.DbPageData pagedata;
        /// <summary>
        /// One-based page number passed to the DAO.
        /// </summary>
        private int currentPage = 1;
        private int pageSize = 25;
        /// <summary>
        /// Filter conditions keyed by column name plus operator, such as "barcode=" or
        /// "retryCount&gt;". Null means no filter.
        /// </summary>
        private Dictionary<string, Object> maps;

        /// <summary>
        /// Loads the first unfiltered page at construction and refreshes whenever
        /// TransactionDatabase raises OnDatabaseUpdate.
        /// </summary>
        public PanelPacketsInfo()
        {
            InitializeComponent();
            TransactionDatabase.Instance.OnDatabaseUpdate += UpdateDataGrid;
            RefreshAll();
            delUpdateUI = new DelUpdateUI(UpdateUI);
        }



        private void PanelPacketsInfo_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private delegate void DelUpdateUI();
        DelUpdateUI delUpdateUI;
        // 响应数据库变更
        private void UpdateDataGrid(object sender, EargsDatabaseUpdate e)
        {
            UpdateUI();
        }

        //刷新dataGrid that need MainUI thread
        private void UpdateUI()
        {
            if (! this.CheckAccess())
            {
                this.Dispatcher.Invoke(delUpdateUI);
                return;
            }
            Refresh();

        }

        //根据当前页刷新  包裹信息
        private void Refresh()
        {
            // Binds the grid to the DataTable's DefaultView, or clears it when the DAO returns no
            // table. Either way the page boxes are updated afterwards.
            pagedata = DaoPacketInfo.GetPacketInfoByPage(pageSize, currentPage, maps);
            if (pagedata != null && pagedata.QueryDataTable != null)
            {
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

        //包裹信息 查询
        private void DoQueryItem()
        {
            try
            {
                // maps is rebuilt from scratch on each query so earlier conditions never carry
                // over. The upload combo index picks the retry filter: 0 adds none, 1 keeps rows
                // with retryCount 0, and 2 keeps rows with retryCount above 0. For example,
                // barcode "123" with index 2 gives {"barcode=":"123","retryCount>":"0"}.
                maps = new Dictionary<string, object>();
                string txtBarcode = CheckAndGetTxtBoxValue(TxtBoxBarcode);
                string uploadFlag = this.ComBoxUpload.SelectedIndex.ToString();

                if (!txtBarcode.Equals(""))
                {
                    maps.Add("barcode=", txtBarcode);
                }
                if (uploadFlag == "1")
                {
                    maps.Add("retryCount=", "0");
                }
                else if (uploadFlag == "2")
                {
                    maps.Add("retryCount>", "0");
                }

                Refresh();
            }
            catch (Exception ex)
            {
                Logger.LogError("QueryItem", "【PacketInfoView】： Catch an exception : " + ex.Message);
            }
        }

        private void DoDeleteItem()
        {
            try
            {           
                // With no selection the cast yields null and reading Row throws, so only an error
                // is logged and the grid is not refreshed. Success is logged only when exactly one
                // row was deleted.
                DataRowView selectedItem = (DataRowView)PacketInfoDataGrid.SelectedItem;
                string id = selectedItem.Row["id"].ToString();
                if (DaoPacketInfo.DeletePacketInfoById(id) == 1)
                {
                    Logger.LogDebug("DeleteItem", "【PacketInfoView】： 删除id为【" + id + "】的包裹信息成功");
                }
                else
                {
                    Logger.LogDebug("DeleteItem", "【PacketInfoView】： 删除id为【" + id + "】的包裹信息失败");
                }
                Refresh();
            }
            catch (Exception ex)
            {
                Logger.LogError("DeleteItem", "【PacketInfoView】： Catch an exception : " + ex.Message);
            }
        }

        //查询
        private void BtnQueryItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A new filter can have fewer pages, so the query always restarts at page one.
                currentPage = 1;
                DoQueryItem();
                SetPageInfo();
            }
            catch (Exception ex)
            {
                Logger.LogError("QueryItem", "【ServerView】： Catch an exception : " + ex.Message);
            }
        }

        //删除数据
        private void BtnDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DoDeleteItem();
                SetPageInfo();
            }
            catch (Exception ex)
            {
                Logger.LogError("DeleteNewItem", "【ServerView】： Catch an exception : " + ex.Message);
            }
        }

        //编辑

        private void BtnUpdateItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens UpdateBarCode with the selected row's id and weight and refreshes only
                // when that dialog returns true. With no selection, an exception is logged
                // instead.
                DataRowView selectedItem = (DataRowView)PacketInfoDataGrid.SelectedItem;
                string bId = selectedItem.Row["id"].ToString();
                //旧快递信息
                string bBarcode = selectedItem.Row["barcode"].ToString();
                string bWeight = selectedItem.Row["weight"].ToString();
                UpdateBarCode dialog = new UpdateBarCode(bId, bWeight);
                dialog.ShowDialog();
                if (dialog.DialogResult == true)
                {
                    Refresh();
                }           
            }
            catch (Exception ex)
            {
                Logger.LogError("BtnUpdateItem_Click", "【ServerView】： Catch an exception : " + ex.Message);
            }
        }

        private void BtnRefreshItems_Click(object sender, RoutedEventArgs e)
        {
            RefreshAll();
        }

        private string CheckAndGetItemValue(DataRowView selectedItem, string columnName)
        {
            // Returns "NONE" when there is no selected row or the column cannot be read, and
            // otherwise returns the cell's text.
            string strRst = "NONE";
            if (selectedItem == null || selectedItem.Row == null)
            {
                return strRst;
            }
            DataRow row = selectedItem.Row;
            try
            {
                strRst = row[columnName].ToString();
            }
            catch (Exception ex)
            {
                Logger.LogError("CheckAndGetColumnValue", "【ServerView】： Catch an exception : " + ex.Message);
                strRst = "NONE";
            }
            return strRst;
        }

        //获取查询条件
        private string CheckAndGetTxtBoxValue(TextBox textBox)
        {
            // Returns "" for a missing or empty box, and otherwise the text untrimmed, so
            // surrounding spaces become part of the barcode filter.
            string strRst = "";
            if (textBox == null || textBox.Text == null || textBox.Text.Equals(""))
            {
                return strRst;
            }
            try
            {
                strRst = textBox.Text;
            }
            catch (Exception ex)
            {
                Logger.LogError("CheckAndGetColumnValue", "【ServerView】： Catch an exception : " + ex.Message);
                strRst = "";
            }
            return strRst;
        }


        //首页
        private void BtnFirstPage_Click(object sender, RoutedEventArgs e)
        {
            // Jumping to the first or last page is only done when the last result had rows.
            if (pagedata != null && pagedata.RowCount != 0)
            {
                currentPage = 1;
                Refresh();
                SetPageInfo();
            }
        }
        //前页
        private void BtnLastPage_Click(object sender, RoutedEventArgs e)
        {
            // Moves back one page; on page one it only shows a message.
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
        //后页
        private void BtnNextPage_Click(object sender, RoutedEventArgs e)
        {
            // Moves forward only while currentPage is below the last known PageCount; otherwise it
            // shows a message.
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
        //尾页
        private void BtnFinalPage_Click(object sender, RoutedEventArgs e)
        {
            if (pagedata != null && pagedata.RowCount != 0)
            {
                currentPage = pagedata.PageCount;
                Refresh();
                SetPageInfo();
            }
        }


        private void SetPageInfo()
        {
            this.TxtBoxCurrentPage.Text = currentPage.ToString();
            // Shows "0" total pages when no page result exists.
            this.TxtBoxTotalPage.Text = pagedata != null ? pagedata.PageCount.ToString() : "0";
        }

        private void BtnTruncateItems_Click(object sender, RoutedEventArgs e)
        {
           // This handler does not refresh the grid itself.
           TransactionDatabase.Instance.TruncatePacketInfoTable();
        }

        private void BtnUploadItems_Click(object sender, RoutedEventArgs e)
        {
            // Sends a fixed barcode and weight through PacketInfo.sendBarCode rather than any row
            // from the grid.
            string pi_Barcode = "43004223233";
            string pi_Weight = "2.333";
            PacketInfo.Instance.sendBarCode(pi_Barcode, pi_Weight);
        }

    }
}
