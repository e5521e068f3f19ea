/*
 * Dialog for entering a replacement barcode for a packet row identified by id, with the packet's
 * weight shown alongside. The constructor splits the comma-separated BarCodeRule setting into
 * allowed prefixes before the window is built. The Loaded handler clears the barcode box and fills
 * in the weight. DoUpdateItem writes the typed barcode to the row through DaoPacketInfo and logs
 * the result. The check helpers test a barcode against per-user-type formats: STO digit rules with
 * a weighted mod-11 check digit, or a 12-character length with an allowed three-character prefix.
 * Cancel closes with DialogResult false.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows;
using System.Text.RegularExpressions;

using LogisticsBaseCSharp;
using AlleRel.Common.Log;
using AlleRel.Database.Dao;

namespace AlleRel.Views.Dialog
{
    /// <summary>
    /// UpdateBarCode.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateBarCode : Window
    {
        private string package_id = "";
        private string package_weight = "";
        /// <summary>
        /// Entries keep any spaces from the setting, so " 123" would not match "123"; an empty
        /// setting yields a single empty-string entry.
        /// </summary>
        private ArrayList ArListBarRule = new ArrayList();
        public UpdateBarCode(string strID, string strWeight)
        {
            package_id = strID;
            package_weight = strWeight;

            string[] strArray = RenbeviaParams.Instance.BarCodeRule.Split(',');
            foreach (string str in strArray)
            {
                ArListBarRule.Add(str);
            }

            InitializeComponent();
        }

        private void UpdateBarCode_Loaded(object sender, RoutedEventArgs e)
        {
            TxtBarcodeInput.Text = "";
            TxtWeightInput.Text = this.package_weight;
        }

        /// <summary>
        /// 执行modify动作（modify补码表item）
        /// </summary>
        private void DoUpdateItem()
        {
            try
            {
                string strID = this.package_id;
                string strBarCode = this.TxtBarcodeInput.Text;

                // Success means exactly one affected row; zero or several rows are logged as a
                // failure.
                int iResult = DaoPacketInfo.UpdatePacketInfoById(strID, strBarCode);
                if (iResult == 1)
                {
                    Logger.LogDebug("DoUpdateItem", "【PacketInfoView】： 补码id为【" + strID + "】的包裹信息成功");
                }
                else
                {
                    Logger.LogDebug("DoUpdateItem", "【PacketInfoView】： 补码id为【" + strID + "】的包裹信息失败");
                }
            }
            catch (Exception e1)
            {
                Logger.LogError("DoUpdateItem", "【PacketInfoView】： Catch an exception : " + e1.Message);
            }
        }

        private void BtnUploadItems_Click(object sender, RoutedEventArgs e)
        {

        }

        private bool IsRightBarCode(string barCode)
        {
            bool result = true;
            try
            {
                // User type "sto" uses the STO rules and "tiantian" the prefix list; any other
                // user type accepts every barcode, because result starts as true.
                if (RenbeviaParams.Instance.UserType == "sto")
                {
                    result = CheckBarCodeSTO(barCode);
                }
                if (RenbeviaParams.Instance.UserType == "tiantian")
                {
                    result = CheckBarCodeTianTian(barCode);
                }
                return result;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool CheckBarCodeTianTian(string barCode)
        {
            try
            {
                // Only length and prefix are checked, so letters are allowed after the prefix.
                if (barCode.Length != 12)
                {
                    return false;
                }
                string strPre = barCode.Substring(0, 3);
                if (!this.ArListBarRule.Contains(strPre))
                {
                    return false;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Applies the same length-and-prefix rule as CheckBarCodeTianTian.
        /// </summary>
        private bool CheckBarCodeQualaVia(string barCode)
        {
            try
            {
                //单号格式 长度：12位数
               
                if (barCode.Length != 12)
                {
                    return false;
                }
           
               String strPreThreeNumber = barCode.Substring(0, 3);
               if (!ArListBarRule.Contains(strPreThreeNumber))
               {
                   return false;
               }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool CheckBarCodeSTO(string barCode)
        {
            bool result = false;
            try
            {
                //长度13位时，前两位只能为33、44、55、66、77、88、99
                if (barCode.Length < 12 || barCode.Length > 13)
                {
                    return false;
                }
                if (!isNumeric(barCode))
                {
                    return false;
                }
                // A 12-digit code passes with any listed prefix, or when it starts with 4 but not
                // 44. For example, 412345678901 passes and 441234567890 fails. Any other 12-digit
                // code falls through to the final return of false.
                if (barCode.Length == 12)
                {
                    if (barCode.StartsWith("268") || barCode.StartsWith("368") || barCode.StartsWith("468") || barCode.StartsWith("568") ||
                        barCode.StartsWith("668") || barCode.StartsWith("768") || barCode.StartsWith("868") ||
                        barCode.StartsWith("968") || barCode.StartsWith("588") || barCode.StartsWith("688") ||
                        barCode.StartsWith("888") || barCode.StartsWith("11") ||
                        barCode.StartsWith("22") || barCode.StartsWith("900"))
                    {
                        return true;
                    }
                    if (barCode.StartsWith("4"))
                    {
                        if (barCode.Substring(1, 1) != "4")
                        {
                            return true;
                        }
                        return false;
                    }
                }



                if (barCode.Length == 13)
                {
                    // A 13-digit code must begin with a doubled digit from 33 to 99.
                    if (!barCode.StartsWith("33") && !barCode.StartsWith("44") && !barCode.StartsWith("55") && !barCode.StartsWith("66") &&
                        !barCode.StartsWith("77") && !barCode.StartsWith("88") && !barCode.StartsWith("99"))
                    {
                        return false;
                    }
                    // Codes starting 668 or 888 skip the check digit and end up false through
                    // result.
                    if (!barCode.StartsWith("668") && !barCode.StartsWith("888"))
                    {
                        // The nine digits at positions 3 to 11 feed the check and the last digit
                        // is the expected check digit; the first three digits take no part.
                        string strPreTen = barCode.Substring(3, 9);
                        string flagBit = barCode.Substring(12);
                        return CheckNumberSTO(strPreTen, flagBit);
                    }
                }
            }
            catch (Exception)
            { }
            return result;
        }

        private bool CheckNumberSTO(string strPreTen, string flagBit)
        {
            int iFlagBit = 0;
            try
            {
                char[] cArray = strPreTen.ToCharArray();
                // The weights are 7, 9, 5, 3, 2, 4, 6, 8, 9. For digits 123456789 the sum is 273.
                int iAdd = Convert.ToInt32(cArray[0].ToString()) * 7 +
                          Convert.ToInt32(cArray[1].ToString()) * 9 +
                          Convert.ToInt32(cArray[2].ToString()) * 5 +
                          Convert.ToInt32(cArray[3].ToString()) * 3 +
                          Convert.ToInt32(cArray[4].ToString()) * 2 +
                          Convert.ToInt32(cArray[5].ToString()) * 4 +
                          Convert.ToInt32(cArray[6].ToString()) * 6 +
                          Convert.ToInt32(cArray[7].ToString()) * 8 +
                          Convert.ToInt32(cArray[8].ToString()) * 9;

                // Remainder 0 maps to 5, remainder 1 maps to 0, and any other remainder r maps to
                // 11-r. For example, 273 % 11 = 9, which gives check digit 2.
                int iRemainder = iAdd % 11;
                iFlagBit = iRemainder;
                if (iRemainder == 0)
                {
                    iFlagBit = 5;
                }
                else if (iRemainder == 1)
                {
                    iFlagBit = 0;
                }
                else
                {
                    iFlagBit = 11 - iRemainder;
                }
                // The check digit is compared as text against the code's last character.
                if (iFlagBit.ToString() == flagBit)
                {
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        protected bool isNumeric(string message)
        {
            // An empty string fails, because + needs at least one digit; \d also matches non-ASCII
            // decimal digits.
            Regex rex = new Regex(@"^\d+$");
            if (rex.IsMatch(message))
            {
                return true;
            }
            return false;
        }

        private void BtnCancelUpload_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void ModifyFileName(string strBarCode)
        {
            // The directory is joined by plain concatenation, so strPicDir must end with a
            // separator. A missing noread.jpg or an existing target file makes Move throw, and the
            // empty catch swallows that.
            string strNewName = RenbeviaParams.Instance.strPicDir + strBarCode + ".jpg";
            string strOldName = RenbeviaParams.Instance.strPicDir + "noread.jpg";
            try
            {
                File.Move(strOldName, strNewName);
            }
            catch (Exception)
            { }
        }
    }
}
