/*
 * Dialog for entering a barcode for an already stored packet identified by id, with its weight
 * shown. The constructor keeps the id and weight and splits the configured barcode rule before the
 * XAML loads. Loaded clears the barcode box and fills in the weight. DoUpdateItem writes the typed
 * barcode through DaoPacketInfo. IsRightBarCode chooses a rule by user type: fixed length, prefix
 * and check-digit rules in CheckBarCodeSTO, or prefix matching against the configured list.
 * ModifyFileName renames the picture stored for an unread code to the barcode's name.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AlleRel.Common.Log;
using AlleRel.Database.Dao;

namespace AlleRel.Views.Dialog
{
    /// <summary>
    /// UpdateBarCode.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateBarCode : Window
    {
        /// <summary>
        /// Set once from the constructor. The id is passed to DaoPacketInfo, and the weight is
        /// shown when the window loads.
        /// </summary>
        private string package_id = "";
        private string package_weight = "";
        private ArrayList ArListBarRule = new ArrayList();

        public UpdateBarCode(string strID, string strWeight)
        {
            package_id = strID;
            package_weight = strWeight;

            // The rule setting is a comma-separated list of three-character prefixes;
            // CheckBarCodeQualaVia accepts a barcode only when its first three characters equal one
            // of these entries exactly, so spaces around commas would keep an entry from matching.
            string _strBarcodeRule = RenbeviaParams.Instance.BarCodeRule;
            // An empty rule setting yields a single empty entry, and a null setting throws here
            // before the window is built.
            string[] _strArBarrRule = _strBarcodeRule.Split(',');
            foreach (string rule in _strArBarrRule)
            {
                ArListBarRule.Add(rule);
            }             
            
            InitializeComponent();
        }

        private void UpdateBarCode_Loaded(object sender, RoutedEventArgs e)
        {
            TxtBarcodeInput.Text = "";
            TxtWeightInput.Text = package_weight;            
        }

        /// <summary>
        /// Only a return value of 1 is logged as success; any other value is logged as failure.
        /// Exceptions are logged and not rethrown.
        /// </summary>
        private void DoUpdateItem()
        {
            try
            {
                string product_id = package_id;
                String barCode = TxtBarcodeInput.Text;

                int ret = DaoPacketInfo.UpdatePacketInfoById(product_id, barCode);
                if (ret == 1)
                {
                    Logger.LogDebug("DoUpdateItem", "【PacketInfoView】： 补码id为【" + product_id + "】的包裹信息成功");
                }
                else
                {
                    Logger.LogDebug("DoUpdateItem", "【PacketInfoView】： 补码id为【" + product_id + "】的包裹信息失败");
                }
            }
            catch (Exception err)
            {
                Logger.LogError("DoUpdateItem", "【PacketInfoView】： Catch an exception : " + err.Message);
            }


        }

        private void BtnUploadItems_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Starts as true, so any user type other than the two named ones accepts every barcode. An
        /// exception, for example from a null barcode, gives false.
        /// </summary>
        private bool IsRightBarCode(string barCode)
        {
            bool ruleFlag = true;
            try
            {                
                //单号规则
                if (RenbeviaParams.Instance.UserType == "sto")
                {
                    ruleFlag = CheckBarCodeSTO(barCode);
                }
                if (RenbeviaParams.Instance.UserType == "qualavia")
                {
                    ruleFlag = CheckBarCodeQualaVia(barCode);
                }               
                return ruleFlag;

            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// A code passes only with 12 or 13 characters, all matched by isNumeric. Twelve digits: no
        /// listed prefix, or a prefix of "900", returns true; for example "123456789012" passes.
        /// Thirteen digits need a doubled leading digit from 3 to 9 and, except for 668 and 888
        /// prefixes, a check digit. A 12-digit code such as "228000000000" and any 668 or 888
        /// 13-digit code reach the final return false.
        /// </summary>
        private bool CheckBarCodeSTO(string barCode)
        {
            bool ruleFlag = false;

            try
            {
                //单号格式 长度：12 - 13位数,
                if (barCode.Length < 12 || barCode.Length > 13)
                {
                    return false;
                }

                //纯数字
                if (!isNumeric(barCode))
                {
                    return false;
                }

                //单号规则
                if (barCode.Length == 12)
                {
                    if (!(!barCode.StartsWith("268") && !barCode.StartsWith("368") && !barCode.StartsWith("468") && !barCode.StartsWith("568")
                   && !barCode.StartsWith("668") && !barCode.StartsWith("768") && !barCode.StartsWith("868") && !barCode.StartsWith("968")
                   && !barCode.StartsWith("588") && !barCode.StartsWith("688") && !barCode.StartsWith("888")
                   && !barCode.StartsWith("11") && !barCode.StartsWith("22")) || barCode.StartsWith("900"))
                    {
                        return true;
                    }
                    else if (barCode.StartsWith("4"))
                    {
                        string substr = barCode.Substring(1, 1);
                        if (substr != "4")
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                if (barCode.Length == 13)
                {
                    if (!barCode.StartsWith("33") && !barCode.StartsWith("44") && !barCode.StartsWith("55") && !barCode.StartsWith("66")
                        && !barCode.StartsWith("77") && !barCode.StartsWith("88") && !barCode.StartsWith("99"))
                    {
                        return false;
                    }

                    //验证码验证
                    if (!barCode.StartsWith("668") && !barCode.StartsWith("888"))
                    {
                        // Takes the nine digits at positions 3 to 11, skipping the three-digit
                        // prefix, and the final digit as the check character.
                        string strPreTen = barCode.Substring(3, 9);
                        string flagBit = barCode.Substring(12);

                        return CheckNumberSTO(strPreTen, flagBit);
                    }
                }

            }
            catch (Exception)
            {

            }
            return ruleFlag;
        }
        /// <summary>
        /// 检验码规则
        /// </summary>
        /// <param name="strPreTen"></param>
        /// <param name="flagBit"></param>
        /// <returns></returns>
        private bool CheckNumberSTO(string strPreTen, string flagBit)
        {
            int factNumber = 0;

            try
            {
                char[] charArray = strPreTen.ToCharArray();

                int total = Convert.ToInt32(charArray[0].ToString()) * 7 +
                    Convert.ToInt32(charArray[1].ToString()) * 9 +
                    Convert.ToInt32(charArray[2].ToString()) * 5 +
                    Convert.ToInt32(charArray[3].ToString()) * 3 +

                    Convert.ToInt32(charArray[4].ToString()) * 2 +
                    Convert.ToInt32(charArray[5].ToString()) * 4 +
                    Convert.ToInt32(charArray[6].ToString()) * 6 +
                    Convert.ToInt32(charArray[7].ToString()) * 8 +
                    Convert.ToInt32(charArray[8].ToString()) * 9;

                int mod = total % 11;
                factNumber = mod;
                // The mapping sends remainder 0 to 5, 1 to 0 and 2..10 to 9..1, so the expected
                // value is always one digit and compares directly with the one-character flag.
                if (mod == 0)
                {
                    factNumber = 5;
                }
                else if (mod == 1)
                {
                    factNumber = 0;
                }
                else
                {
                    factNumber = 11 - mod;
                }

                if (factNumber.ToString() == flagBit)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception)
            {
                return false;
            }

        }
        /// <summary>
        /// 判断是否为数字
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        protected bool isNumeric(string message)
        {
            // In .NET, \d matches any Unicode decimal digit, not only 0-9. An empty string does
            // not match because + requires at least one digit.
            System.Text.RegularExpressions.Regex rex =
            new System.Text.RegularExpressions.Regex(@"^\d+$");
            if (rex.IsMatch(message))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// For a window opened with ShowDialog, setting DialogResult already closes it and makes
        /// ShowDialog return false.
        /// </summary>
        private void BtnCancelUpload_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        //修改文件名称
        private void ModifyFileName(string strBarCode)
        {
            // Both paths are built by plain concatenation, so strPicDir must end with a directory
            // separator for the files to land inside that folder.
            string newFileName = RenbeviaParams.Instance.strPicDir + strBarCode + ".jpg";
            string oldFileName = RenbeviaParams.Instance.strPicDir + "noread.jpg";
            try
            {
                // The file is moved from noread.jpg to <barcode>.jpg.
                // If the target already exists or the source is missing, the exception is
                // swallowed and nothing changes.
                System.IO.File.Move(oldFileName, newFileName);
            }
            catch (Exception e)
            {


            }
        }
    }
}
