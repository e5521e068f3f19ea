/*
 * Shared singleton that builds barcode and weight frames for a sorting station and parses the
 * replies. Weight text from the MessageProSerialPort event is cleaned into Weight once Init
 * subscribes OnScaleMessage. Barcodes leave either as byte frames sent to MessageHKProClient or as
 * length-prefixed JSON sent to MessageProClient. PLC replies enter through getSortMessage, which
 * logs and skips frames whose platform byte differs from RenbeviaParams.PlatID and otherwise fills
 * the caller's SortInfo. State carries between calls: htbarcodeMap links sendBarcodeToPlc to the
 * later check reply, and htSerialBarcode links handleHKTriggerToMonitor to handlePackoffToMonitor,
 * so each pair must be called in that order.
 */
using System;
using System.Collections;
using AlleRel.FileInterface;
using AlleRel.Transaction.Impl;
using AlleRel.MessageClient;
using AlleRel.MessageEargs;
using System.Linq;
using AlleRel.Common.Log;
using System.Text.RegularExpressions;
using System.Text;
using System.Threading;
using AlleRel.FileUpload;
using System.IO;
using System.Net.Http;

namespace AlleRel.Bussiness
{
    public class PacketInfo
    {
        /// <summary>
        /// Created on the first read of Instance; the private constructor leaves Instance as the
        /// only way to get the object, so every caller shares the maps and counters below.
        /// </summary>
        private static PacketInfo instance;
        /// <summary>
        /// One record object reused by WriteLog: each call overwrites its Key and Msg before
        /// handing it to FileRecordTask.
        /// </summary>
        FileRecordInfo  recordInfo = new FileRecordInfo ();
        /// <summary>
        /// Barcode and PicPath are set by OnCameraMessage and Weight by OnScaleMessage; each holds
        /// only the latest value.
        /// </summary>
        public string Barcode { get; set; }
        public string Weight { get; set; }
        public string PicPath { get; set; }
        public ArrayList ArListAdded = new ArrayList();
        /// <summary>
        /// Three-character prefixes accepted by CheckBarCodeQualaVia; with an empty list every
        /// barcode fails that check.
        /// </summary>
        public ArrayList ArListBarRule = new ArrayList();

        public DateTime dtLastScan = DateTime.Now;
        public static PacketInfo Instance
        {
            get
            {
                if (null == instance)
                {
                    instance = new PacketInfo();
                }
                return instance;
            }
        }
        /// <summary>
        /// CR LF trailer copied to the end of each PLC frame built by sendBarcodeToPlc and
        /// handleBarcodeValid.
        /// </summary>
        private byte[] enderByte = { 0x0d, 0x0a };
        private int adjustCount=0;
        private Hashtable htPlcIdMap = new Hashtable();
        /// <summary>
        /// Barcode to weight text; a barcode sent again overwrites its entry.
        /// </summary>
        private Hashtable htbarcodeMap = new Hashtable();

        /// <summary>
        /// Serial counter shared by the three HK frame builders; each resets it to 1 once it
        /// exceeds 32767, so the serials written run from 1 to 32767.
        /// </summary>
        private int seriaNum = 1;
        /// <summary>
        /// htHKSeria maps a barcode to the SortInfo built by handleHKTrigger, htHKPrefixMap maps
        /// that SortInfo's file prefix back to the barcode, and htSerialBarcode maps a barcode to
        /// the serial handleHKTriggerToMonitor sent, for handlePackoffToMonitor to reuse.
        /// </summary>
        public Hashtable htHKSeria = new Hashtable();
        public Hashtable htHKPrefixMap = new Hashtable();
        public Hashtable htSerialBarcode = new Hashtable();
        public FtpFluentHelper ftpFluentHelper;

        private PacketInfo()
        {
        }

        /// <summary>
        /// Only the levels "Debug" and "Error" are written; any other level is dropped, and any
        /// exception while logging is swallowed.
        /// </summary>
        public void WriteLog(string logLevel, string logMsg)
        {
            try
            {
                // The hh pattern is the 12-hour clock with no AM/PM marker, so 14:05 and 02:05
                // print the same.
                logMsg = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss fff") + " " + logMsg;
                if (logLevel == "Debug")
                {
                    recordInfo.Key = "Debug";
                    recordInfo.Msg = logMsg;
                    FileRecordTask.OfferFileRecord(recordInfo);
                }
                else if (logLevel == "Error")
                {
                    recordInfo.Key = "Error";
                    recordInfo.Msg = logMsg;
                    FileRecordTask.OfferFileRecord(recordInfo);
                }
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// ShutDown removes this handler. Calling Init twice adds it twice, so each reading would
        /// then be handled twice.
        /// </summary>
        public void Init()
        {
            MessageProSerialPort.Instance.OnMessageEvent += OnScaleMessage;
        }

        /// <summary>
        /// Looks up a slot address only when all three parts, once trimmed, are neither empty nor
        /// the text "null"; otherwise it returns 0. It also returns 0 when the lookup or the PlatID
        /// conversion throws, which includes a null argument.
        /// </summary>
        private int getFactSlot(string strProvince, string strCity, string strArea) 
        {
            try
            {
                int index = 0;
                if (strProvince.Trim()!="" && strProvince.Trim()!="null" 
                &&  strCity.Trim()!="" && strCity.Trim()!="null"
                && strArea.Trim()!="" && strArea.Trim()!="null")
                {
                    index = TransactionDatabase.Instance.getFactSlotAddr(strProvince, strCity, strArea);
                }
                string flag = "1";
                if (index != 0)
                {
                    // A PlatID from 7 to 12 gives flag "2", 13 to 18 gives "3" and 19 to 24 gives
                    // "4"; anything else keeps "1". For example, PlatID 8 gives "2".
                    if (Convert.ToInt32(RenbeviaParams.Instance.PlatID) > 6 && Convert.ToInt32(RenbeviaParams.Instance.PlatID) <= 12)
                    {
                        flag = "2";
                    }
                    if (Convert.ToInt32(RenbeviaParams.Instance.PlatID) > 12 && Convert.ToInt32(RenbeviaParams.Instance.PlatID) <= 18)
                    {
                        flag = "3";
                    }
                    if (Convert.ToInt32(RenbeviaParams.Instance.PlatID) > 18 && Convert.ToInt32(RenbeviaParams.Instance.PlatID) <= 24)
                    {
                        flag = "4";
                    }

                    if (index.ToString().StartsWith(flag))
                    {
                        return index;
                    }
                    else
                    {
                        return index;
                    }

                }
                return index;
            }
            catch (Exception )
            {
                return 0;
            }
        }

        /// <summary>
        /// Splits the message on '-': "A123-pic.jpg" gives Barcode "A123" and PicPath "pic.jpg".
        /// Parts after the second are ignored, and a message with no '-' sets both to "none".
        /// </summary>
        private void OnCameraMessage(object sender, EargsMessageReceives e)
        {
            try
            {
                string[] arContents = e.Message.Split('-');
                if (arContents.Length > 1)
                {
                    Barcode = arContents[0];
                    PicPath = arContents[1];
                }
                else
                {
                    Barcode = "none";
                    PicPath = "none";
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("OnCameraMessage", "【PacketInfo】：Catch an exception : " + ex.Message);
            }
        }

        /// <summary>
        /// Multiplies the decimal text by 1000, truncates the result and returns it as two
        /// big-endian bytes. "1.25" gives 1250 = 0x04E2, so the bytes are 04 E2. Only the low 16
        /// bits survive, so "70" (70000 = 0x11170) becomes 11 70. Text that does not parse returns
        /// 00 00.
        /// </summary>
        public byte[] getWeightg(string strWeight)
        {
            byte[] bWeight = new byte[2];
            double dWeight = 0;
            try
            {
                dWeight = (double)(Convert.ToDecimal(strWeight) * 1000);
                bWeight = ToBytes((UInt32)dWeight, 2);
                return bWeight;
            }
            catch (Exception )
            {
                return bWeight;
            }
        }

        /// <summary>
        /// Formats bytes as upper-case two-digit hex separated by spaces for the logs: { 0x0D, 0x0A
        /// } gives "0D 0A", and an empty array gives "".
        /// </summary>
        public string getHexString(byte[] content)
        {
            string strHex = "";
            try
            {
                foreach (byte b in content)
                {
                    strHex += b.ToString("X2") + " ";
                }
                return strHex.Trim();
            }
            catch (Exception)
            {
                return strHex.Trim();
            }
        }

        /// <summary>
        /// Builds the frame 00, length, 02 01 02, PlatID, barcode length, barcode, two weight
        /// bytes, CR LF. Byte 1 counts everything after the first two bytes. For example, barcode
        /// "123" with weight "1.25" gives the 14 bytes 00 0C 02 01 02 PP 03 31 32 33 04 E2 0D 0A,
        /// where PP is the PlatID byte.
        /// </summary>
        public void sendBarcodeToPlc(SortInfo sortInfo)
        {
            try
            {
                string strBarCode = sortInfo.barcodeList;
                // The buffer is sized from the character count, so each barcode character must
                // encode to a single byte in Encoding.Default.
                byte[] packet = new byte[11 + strBarCode.Length];
                packet[1] = (byte)(9 + strBarCode.Length);
                packet[2] = 0x02;
                packet[3] = 0x01;
                packet[4] = 0x02;
                string platID = RenbeviaParams.Instance.PlatID;
                // Only the low 8 bits of PlatID fit in this byte.
                packet[5] = (byte)(Convert.ToInt32(platID));
                packet[6] = (byte)strBarCode.Length;
                
                byte[] bBarcode = Encoding.Default.GetBytes(strBarCode);
                Array.Copy(bBarcode, 0, packet, 7, bBarcode.Length);
                int copyedLen = 7 + bBarcode.Length;
                byte[] bWeight = getWeightg(sortInfo .weight);
                Array.Copy(bWeight, 0, packet, copyedLen, bWeight.Length);
                copyedLen += 2;

                Array.Copy(enderByte, 0, packet, copyedLen, enderByte.Length);
                // Stored before sending so that handleBarcodeCheckContent can resend the same
                // weight when the reply for this barcode arrives.
                htbarcodeMap[sortInfo.barcodeList] = sortInfo.weight;
                string strContent = PacketInfo.Instance.getHexString(packet);
                PacketInfo.Instance.writeLog(strContent);
                AlleRel.Common.Log.Logger.LogDebug("", "send barcode to plc: " + strContent);
                MessageHKProClient.Instance.SendContent(packet);
            }
            catch (Exception ex)
            {
                AlleRel.Common.Log.Logger.LogError("send barcode to plc", "【send barcode to plc】：" + ex.Message);
            }
        }

        /// <summary>
        /// Frame is a 4-byte big-endian length prefix followed by the UTF-8 JSON text. Example: a
        /// message of 100 UTF-8 bytes starts 00 00 00 64. Exceptions are swallowed.
        /// </summary>
        public void sendBarCode(string barcode, string weight)
        {
            try
            {
                string platID = RenbeviaParams.Instance.PlatID;
                string workerNumber = RenbeviaParams.Instance.LoginEmpCode;

                string strMsg = "{\"ServiceName\":\"PlatScanned\",\"platId\":\"" + platID + "\",\"barcode\":\"" + barcode + "\","
                                 + "\"weight\":\"" + weight + "\",\"workerNumber\":\"" + workerNumber + "\"}";
                byte[] packContent = Encoding.UTF8.GetBytes(strMsg);
                byte[] packLen = ToBytes((UInt32)packContent.Length, 4);
                byte[] messageBytes = packLen.Concat(packContent).ToArray();
                AlleRel.Common.Log.Logger.LogDebug("sendBarCode", strMsg);
                MessageProClient.Instance.SendContent(messageBytes);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Always logs at Debug, using the default DateTime format and a trailing CR LF. Unlike
        /// WriteLog, it makes a new record on each call and has no try/catch, so failures reach the
        /// caller.
        /// </summary>
        public void writeLog(string logMsg)
        {
            FileRecordTask.OfferFileRecord(new FileRecordInfo () {Key="Debug",Msg=System.DateTime.Now .ToString ()+" "+ logMsg + "\r\n" });
        }

        /// <summary>
        /// Uses the same framing as sendBarCode: a 4-byte big-endian byte count followed by UTF-8
        /// JSON. With no try/catch here, any exception from encoding or sending reaches the caller.
        /// </summary>
        public void sendUserPwd(string userName, string password)
        {
            string platID = RenbeviaParams.Instance.PlatID;
            string strMsg = "{\"ServiceName\":\"Login\",\"UserName\":\""+userName+"\",\"PassWord\":\""+password+"\",\"platID\":\"" + platID + "\"}";
            byte[] packContent = Encoding.UTF8.GetBytes(strMsg);
            byte[] packLen = ToBytes((UInt32)packContent.Length, 4);
            byte[] messageBytes = packLen.Concat(packContent).ToArray();
            MessageProClient.Instance.SendContent(messageBytes);
        }
        /// <summary>
        /// Turns each raw reading into Weight: GetCleanStr strips line breaks and leading zeros,
        /// and then the last character is dropped. For example, "0012.50K\r\n" becomes "12.50K" and
        /// then "12.50".
        /// </summary>
        private void OnScaleMessage(object sender, EargsMessageReceives e)
        {
            try
            {
                string strWeight = e.Message;
                string strTmp = GetCleanStr(strWeight);
                // An empty cleaned string makes Substring throw; the catch logs it, and Weight
                // keeps its previous value.
                strTmp = strTmp.Substring(0, strTmp.Length - 1);
                Weight = strTmp;
                if (RenbeviaParams.Instance.UserType == "sto")
                {
                    if (Convert.ToDouble(Weight) < 0.2)
                    {
                        Weight = "0.20";
                    }
                }

                if(Barcode==null || Barcode.Equals(""))
                {
                    return;
                }
                if (!IsRightBarCode(Barcode))
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                AlleRel.Common.Log.Logger.LogError("OnScaleMessage", "【PacketInfo】：Catch an exception : " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the low size bytes of num in big-endian order on a little-endian host. For num
        /// 1250 and size 2, GetBytes gives E2 04 00 00, Take keeps E2 04, and Reverse gives 04 E2.
        /// A size above 4 still yields only 4 bytes.
        /// </summary>
        public byte[] ToBytes(UInt32 num, int size)
        {
            return System.BitConverter.GetBytes(num).Take(size).Reverse().ToArray();
        }

        private void updateWeightData()
        {
            TransactionDatabase.Instance.updatePackWeight(Barcode, Weight);
        }

        /// <summary>
        /// Normalises scale text. If a '\r' occurs before the last two characters, everything up to
        /// and including the first '\r' is dropped, so "9.99\r0012.50K\r\n" keeps "0012.50K\r\n".
        /// CR and LF then become '\0', the integer part is re-parsed to drop leading zeros ("0012"
        /// becomes "12"), and every '\0' is removed.
        /// </summary>
        private string GetCleanStr(string strWeight)
        {
            string strResult = strWeight;
            try
            {
                if (strResult.Contains('\r') && strResult.IndexOf('\r') < strResult.Length - 2)
                {
                    int i = strResult.IndexOf('\r');
                    strResult = strResult.Substring(i + 1);
                }
                strResult = strResult.Replace('\r', '\0');
                strResult = strResult.Replace('\n', '\0');
                if (strResult.Contains("."))
                {
                    string strJinzhi = Convert.ToInt32(strResult.Substring(0, strResult.IndexOf('.'))).ToString();
                    strResult = strJinzhi + strResult.Substring(strResult.IndexOf('.'));
                }
                strResult = strResult.Trim('\0');
                strResult = strResult.Replace("\0", "");
                return strResult;
            }
            catch (Exception ex)
            {
                Logger.LogError("GetCleanStr", "【GetCleanStr】：Catch an exception : " + ex.Message);
                // On any failure, such as an integer part that is not a number, the untouched
                // input is returned, line breaks included.
                return strWeight;
            }
        }

        /// <summary>
        /// "noread" anywhere rejects the barcode. "sto" and "qualavia" get their own check, and
        /// every other user type is accepted.
        /// </summary>
        private bool IsRightBarCode(string barCode)
        {
            bool bFlag = true;
            try
            {
                // Contains is case-sensitive, so "NOREAD" does not match this test.
                if (barCode.Contains("noread"))
                {
                    return false;
                }
                if (RenbeviaParams.Instance.UserType == "sto")
                {
                    bFlag = CheckBarCodeSTO(barCode);
                }
                if (RenbeviaParams.Instance.UserType == "qualavia")
                {
                    bFlag = CheckBarCodeQualaVia(barCode);
                }
                return bFlag;
            }
            catch (Exception)
            {
                // A null barcode throws in Contains and is rejected here.
                return false;
            }
        }

        /// <summary>
        /// Accepts a barcode only when it is exactly 12 characters long and its first three
        /// characters are in ArListBarRule. ArrayList.Contains compares with Equals, so strings
        /// match by value: "ABC123456789" passes only if "ABC" is listed.
        /// </summary>
        private bool CheckBarCodeQualaVia(string barCode)
        {
            try
            {
                if (barCode.Length != 12)
                {
                    return false;
                }
                string strFlag = barCode.Substring(0, 3);
                if (!ArListBarRule.Contains(strFlag))
                {
                    return false;
                }
                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }

        /// <summary>
        /// Accepts everything, so for "sto" only the "noread" test in IsRightBarCode can reject a
        /// barcode.
        /// </summary>
        private bool CheckBarCodeSTO(string barCode)
        {
            return true;
        }

        /// <summary>
        /// Weights the first nine digits by 7 9 5 3 2 4 6 8 9 and takes the sum mod 11. A remainder
        /// of 0 maps to 5, 1 maps to 0 and any other r maps to 11 - r, and the result's text is
        /// compared with flagBit. For "123456789" the sum is 273, 273 mod 11 = 9, so flagBit must
        /// be "2". Fewer than nine characters, or a non-digit, throws and returns false.
        /// </summary>
        private bool CheckNumberSTO(string strPreTen, string flagBit)
        {
            int res = 0;
            try
            {
                char[] charAr = strPreTen.ToCharArray();
                int currentBit = (Convert.ToInt32(charAr[0].ToString()) * 7 + Convert.ToInt32(charAr[1].ToString()) * 9 + Convert.ToInt32(charAr[2].ToString()) * 5 + Convert.ToInt32(charAr[3].ToString()) * 3 + Convert.ToInt32(charAr[4].ToString()) * 2 + Convert.ToInt32(charAr[5].ToString()) * 4 + Convert.ToInt32(charAr[6].ToString()) * 6 + Convert.ToInt32(charAr[7].ToString()) * 8 + Convert.ToInt32(charAr[8].ToString()) * 9) % 11;
                res = currentBit;
                if (currentBit == 0)
                {
                    res = 5;
                }
                else if (currentBit == 1)
                {
                    res = 0;
                }
                else
                {
                    res = 11 - currentBit;
                }
                if (res.ToString() == flagBit)
                {
                    return true;
                }
                return false;
            }
            catch (Exception )
            {
                return false;
            }
        }

        /// <summary>
        /// True only for one or more digits with nothing else, so an empty string fails. In .NET,
        /// \d also matches non-ASCII Unicode digits.
        /// </summary>
        protected bool isNumeric(string message)
        {
            Regex reg = new Regex(@"^\d+$");
            if (reg.IsMatch(message))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// 把图片连同网点编码、工号和目录以表单上传到图片服务器imageUploadUrl，服务器应答成功时返回true
        /// </summary>
        public bool uploadImageToServer(string fileName, string orgCode, string workno, string dir)
        {
            try
            {
                // A new HttpClient is created on each call, and .Result blocks the calling thread
                // until the server answers.
                using (var client = new System.Net.Http.HttpClient())
                using (var form = new MultipartFormDataContent())
                {
                    form.Add(new StringContent(orgCode), "orgCode");
                    form.Add(new StringContent(workno), "workno");
                    form.Add(new StringContent(dir), "dir");
                    // The whole file is read into memory. A missing or unreadable file throws, and
                    // the catch logs it and returns false.
                    form.Add(new ByteArrayContent(File.ReadAllBytes(fileName)), "file", Path.GetFileName(fileName));
                    using (var response = client.PostAsync(RenbeviaParams.Instance.imageUploadUrl, form).Result)
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            WriteLog("Error", "uploadImageToServer " + fileName + " refused : " + (int)response.StatusCode);
                        }
                        return response.IsSuccessStatusCode;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog("Error", "uploadImageToServer " + fileName + " : " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Removes the handler added by Init; removing a handler that was never added leaves the
        /// event unchanged.
        /// </summary>
        public void ShutDown()
        {
            MessageProSerialPort.Instance.OnMessageEvent -= OnScaleMessage;
        }

        /// <summary>
        /// True only when the reading differs from stoStandWeight by strictly more than
        /// stoStandDiff, in either direction. With a standard of 1.0 and an allowance of 0.1, 1.15
        /// gives true and 1.05 gives false. Any exception yields false.
        /// </summary>
        public bool isDiffWeightOver(float curWeight)
        {
            bool bResult = false;
            try
            {
                if(Math.Abs(RenbeviaParams.Instance.stoStandWeight-curWeight)>RenbeviaParams.Instance.stoStandDiff)
                {
                    bResult = true;
                }
            }
            catch (Exception )
            {
                
            }
            return bResult;
        }

        /// <summary>
        /// Dispatches a PLC reply on byte 2: 0x02 goes to handleBarcodeCheckContent and 0x08 goes
        /// to handlePackOff. The result only says whether the type was recognised; it stays true
        /// even when the handler skipped a frame for another platform or failed. Unknown types, and
        /// frames under three bytes, return false and leave sortInfo untouched.
        /// </summary>
        public bool getSortMessage(byte[] content, SortInfo sortInfo)
        {
            bool bResult = false;
            try
            {
                int iTagRspType = content[2];
                switch (iTagRspType)
                {
                    case 0x02:
                        bResult = true;
                        handleBarcodeCheckContent(content,sortInfo);
                        break;
                    case 0x08:
                        bResult = true;
                        handlePackOff(content,sortInfo);
                        break;
                }
            }
            catch (Exception)
            {

            }
            return bResult;
        }

        /// <summary>
        /// Frame layout: bytes 3-4 hold the car ID big-endian, byte 5 the platform ID, bytes 6-7
        /// the slot, byte 8 the barcode length, and the UTF-8 barcode follows. Car bytes 00 07 and
        /// slot bytes 01 2C give car 7 and slot 300. A frame for another platform is only logged,
        /// and a frame shorter than it claims throws and is dropped silently; in both cases
        /// sortInfo is left unchanged.
        /// </summary>
        private void handlePackOff(byte[] content,SortInfo sortInfo)
        {
            try
            {
                string strHexData = "";
                int iPlatId = content[5];
                strHexData = getHexString(content);
                if (iPlatId != Convert.ToInt32(RenbeviaParams.Instance.PlatID))
                {
                    writeLog("供件台ID" + RenbeviaParams.Instance.PlatID + " 不等于ID：" + iPlatId.ToString() + " content:" + strHexData);
                    return;
                }
                strHexData = getHexString(content);
                Logger.LogInfo("recv packoff:", strHexData);
                int iCarId = GetShortBigEndian(3, content);
                int i = 5;
                i++;
                int iSlot = GetShortBigEndian(i, content);
                i += 2;
                int iCodeLen = content[i];
                i++;
                string strBarcode = Encoding.UTF8.GetString(content, i,iCodeLen);
                Logger.LogDebug("recv packoff:", "barcode:" + strBarcode +" carID:"+iCarId.ToString()+" slot:"+iSlot.ToString());
                writeLog("收到落格数据:" + strHexData);
                sortInfo.platID = iPlatId.ToString();
                sortInfo.carID = iCarId.ToString();
                sortInfo.barcodeList = strBarcode;
                sortInfo.dropSlot = iSlot.ToString();
                sortInfo.messageKey = "PackOff";
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Frame layout: byte 3 holds the platform ID, byte 4 a flag, byte 5 the barcode length,
        /// and the UTF-8 barcode starts at byte 6. When byte 4 is nonzero, it sends a frame through
        /// handleBarcodeValid and sets checkResult and barcodeList. messageKey is set for any frame
        /// for this platform, even when byte 4 is 0.
        /// </summary>
        private void handleBarcodeCheckContent(byte[] content, SortInfo sortInfo)
        {
            try
            {
                int iPlatID = content[3];
                string strHexTmp = getHexString(content);
                if (iPlatID != Convert.ToInt32(RenbeviaParams.Instance.PlatID))
                {
                    writeLog("供件台ID" + RenbeviaParams.Instance.PlatID + " 不等于ID：" + iPlatID.ToString() + " content:" + strHexTmp);
                    return;
                }
               
                if (content[4] > 0)
                {
                    int ibarCodeLen = content[5];
                    int i = 6;
                    string strBarcode = Encoding.UTF8.GetString(content, i, ibarCodeLen);
                    // Falls back to "1" when sendBarcodeToPlc never recorded this barcode;
                    // getWeightg turns that into 1000, which gives the bytes 03 E8.
                    string strKg = "1";
                    if (htbarcodeMap.ContainsKey(strBarcode))
                    {
                        strKg = htbarcodeMap[strBarcode] as string;
                    }
                    handleBarcodeValid(strBarcode, strKg);
                    sortInfo.checkResult = true;
                    sortInfo.barcodeList = strBarcode;
                }
                sortInfo.messageKey = "barcodeCheck";
                writeLog("收到检验数据:" + strHexTmp);
            }
            catch (Exception )
            {
            }    
        }

        /// <summary>
        /// Same layout as sendBarcodeToPlc except that byte 4 is 0x04 instead of 0x02, and
        /// htbarcodeMap is not touched. Exceptions are swallowed without logging.
        /// </summary>
        private void handleBarcodeValid(string barcode, string weight)
        {
            try
            {
                
                byte[] packet = new byte[11 + barcode.Length];
                packet[1] = (byte)(9 + barcode.Length);
                packet[2] = 0x02;
                packet[3] = 0x01;
                packet[4] = 0x04;
                string platID = RenbeviaParams.Instance.PlatID;
                packet[5] = (byte)(Convert.ToInt32(platID) );
                packet[6] = (byte)(barcode.Length);
                byte[] bBarcode = Encoding.Default.GetBytes(barcode);
                Array.Copy(bBarcode, 0, packet, 7, bBarcode.Length);
                int copyedLen = 7 + bBarcode.Length;
                byte[] bWeight = getWeightg (weight);
                Array.Copy(bWeight, 0, packet, copyedLen, bWeight.Length);
                copyedLen += 2;

                Array.Copy(enderByte, 0, packet, copyedLen, enderByte.Length);
                string strContent = PacketInfo.Instance.getHexString(packet);

                PacketInfo.Instance.writeLog(strContent);
                AlleRel.Common.Log.Logger.LogDebug("", "send pack on to plc: " + strContent);
                MessageHKProClient.Instance.SendContent(packet);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads two bytes as a signed big-endian short: 01 2C gives 300, but 80 00 gives -32768,
        /// so values above 0x7FFF come back negative. index + 1 must lie inside the array.
        /// </summary>
        private short GetShortBigEndian(int index, byte[] array)
        {
            return (short)((array[index] << 8) | (array[index + 1] & 0xFF));
        }

        /// <summary>
        /// Random.Next excludes its upper bound, so this returns "0.01" to "0.04", formatted with
        /// the current culture.
        /// </summary>
        public string getRandomWeight()
        {
            Random myrnd = new Random();
            int maxRand = 5;
            int minRand = 1;
            double weight = myrnd.Next(minRand, maxRand) / 100d;
            return weight.ToString();
        }

        #region 海康摄像头操作
        /// <summary>
        /// Frame layout: 00, length, 01 03 01, hubCode length and bytes, lineCode length and bytes,
        /// then platID in 2 bytes, the serial in 4 bytes and the weight in 2 bytes, all big-endian,
        /// then CR LF. Byte 1 is the total minus 2. For example, a 2-byte hubCode and a 1-byte
        /// lineCode give a 20-byte frame with byte 1 = 18 (0x12).
        /// </summary>
        public void handleHKTriggerToMonitor(string barcode, int weight, int platID)
        {
            try
            {
                if (seriaNum > 32767)
                {
                    seriaNum = 1;
                }
                byte[] byFactoryFlag = Encoding.Default.GetBytes(RenbeviaParams.Instance.hubCode);
                byte[] byAssemblyFlag = Encoding.Default.GetBytes(RenbeviaParams.Instance.lineCode);
                //こ04║类型版本号601║strLen1║工厂标识(strLen1)║装配线标识(strLen2)║供件台02║流水号4║重量2
                byte[] packet = new byte[17 + byAssemblyFlag.Length + byFactoryFlag.Length ];
                packet[1] = (byte)(17 + byAssemblyFlag.Length + byFactoryFlag.Length - 2);
                int copyedLen = 2;
    
                byte[] byVersion = { 0x01,0x03,0x01};
                Array.Copy(byVersion, 0, packet, copyedLen, byVersion.Length);
                copyedLen += byVersion.Length;
                packet[copyedLen++] = (byte)(byFactoryFlag.Length);
                Array.Copy(byFactoryFlag, 0, packet, copyedLen, byFactoryFlag.Length);
                copyedLen += byFactoryFlag.Length;
                packet[copyedLen++] = (byte)(byAssemblyFlag.Length);
                Array.Copy(byAssemblyFlag, 0, packet, copyedLen, byAssemblyFlag.Length);
                copyedLen += byAssemblyFlag.Length;
                byte[] byPlatId = ToBytes((UInt32)platID, 2);
                Array.Copy(byPlatId, 0, packet, copyedLen, byPlatId.Length);
                copyedLen += byPlatId.Length;
                byte[] bySeriaNum = ToBytes((UInt32)seriaNum, 4);
                Array.Copy(bySeriaNum, 0, packet, copyedLen, bySeriaNum.Length);
                copyedLen += bySeriaNum.Length ;
                byte[] byWeight = ToBytes((UInt32)weight, 2);
                Array.Copy(byWeight, 0, packet, copyedLen, byWeight.Length);
                copyedLen += byWeight.Length;
                byte[] byEndFlag = { 0x0d, 0x0a };
                Array.Copy(byEndFlag, 0, packet, copyedLen, byEndFlag.Length);
                copyedLen += byPlatId.Length;
                // The serial is recorded before it is incremented, so handlePackoffToMonitor later
                // sends the same number for this barcode. A repeated barcode overwrites its
                // earlier serial.
                htSerialBarcode[barcode] = seriaNum;
                seriaNum += 1;
                string strContent = PacketInfo.Instance.getHexString(packet);
                PacketInfo.Instance.writeLog(strContent);
                Logger.LogDebug("", "send triger to duan: " + strContent);
                // Each frame goes out on its own thread after the 50 ms pause in sendHkCommand.
                // This method returns before the send happens, and frames from calls made close
                // together are not guaranteed to leave in order.
                Thread t = new Thread(new ParameterizedThreadStart(sendHkCommand));
                t.Start(packet);
            }
            catch (Exception)
            {
            }
        }
      
        /// <summary>
        /// The header and fields follow handleHKTriggerToMonitor but with version 01 03 02, then
        /// come the stored serial, a 2-byte field that is always 0, the slot, the car ID, the
        /// barcode length and the barcode, then CR LF. The buffer is 22 bytes plus the three
        /// variable parts, and byte 1 is that total minus 2.
        /// </summary>
        public void handlePackoffToMonitor(string barcode,int carID,int dropSlot)
        {
            try
            {
                if (seriaNum > 32767)
                {
                    seriaNum = 1;
                }
                byte[] byBarcode = System.Text.Encoding.Default.GetBytes(barcode);
                byte[] byFactoryFlag = Encoding.Default.GetBytes(RenbeviaParams.Instance.hubCode);
                byte[] byAssemblyFlag = Encoding.Default.GetBytes(RenbeviaParams.Instance.lineCode);
                //こ04║类型版本号600║strLen1║工厂标识(strLen1)║装配线标识(strLen2)║供件台02║流水号4║I/0 2║格口2║车厢2║长度1║条码N║
                byte[] packet = new byte[22 + byAssemblyFlag.Length + byFactoryFlag.Length + byBarcode.Length ];
                packet[1] = (byte)(22 + byAssemblyFlag.Length + byFactoryFlag.Length + byBarcode.Length-2);
                int copyedLen = 2;

                byte[] byVersion = { 0x01, 0x03, 0x02 };
                Array.Copy(byVersion, 0, packet, copyedLen, byVersion.Length);
                copyedLen += byVersion.Length;
                packet[copyedLen++] = (byte)(byFactoryFlag.Length);
                Array.Copy(byFactoryFlag, 0, packet, copyedLen, byFactoryFlag.Length);
                copyedLen += byFactoryFlag.Length;
                packet[copyedLen++] = (byte)(byAssemblyFlag.Length);
                Array.Copy(byAssemblyFlag, 0, packet, copyedLen, byAssemblyFlag.Length);
                copyedLen += byAssemblyFlag.Length;
                byte[] byPlatId = ToBytes((UInt32)Convert.ToInt32(RenbeviaParams.Instance.PlatID), 2);
                Array.Copy(byPlatId, 0, packet, copyedLen, byPlatId.Length);
                copyedLen += byPlatId.Length;
                // Nothing is sent unless handleHKTriggerToMonitor recorded a serial for this
                // barcode.
                if (!htSerialBarcode.ContainsKey(barcode))
                {
                    return;
                }
                // The entry is left in the map, so another pack-off for the same barcode reuses
                // the same serial.
                int intSeria = Convert.ToInt32(htSerialBarcode[barcode].ToString());
                byte[] bySeria = ToBytes((UInt32)intSeria, 4);
                Array.Copy(bySeria, 0, packet, copyedLen, bySeria.Length);
                copyedLen += bySeria.Length;
                int iInO = 0;
                byte[] byIO = ToBytes((UInt32)iInO, 2);
                Array.Copy(byIO, 0, packet, copyedLen, byIO.Length);
                copyedLen += byIO.Length;

                // Slot and car ID keep only their low 16 bits.
                byte[] byDropSlot = ToBytes((UInt32)dropSlot , 2);
                Array.Copy(byDropSlot, 0, packet, copyedLen, byDropSlot.Length);
                copyedLen += byDropSlot.Length;
                byte[] byCarId = ToBytes((UInt32)carID , 2);
                Array.Copy(byCarId, 0, packet, copyedLen, byCarId.Length);
                copyedLen += byCarId.Length;
                packet[copyedLen++] = (byte)(byBarcode.Length);
                Array.Copy(byBarcode, 0, packet, copyedLen, byBarcode.Length);
                copyedLen += byBarcode.Length;

                byte[] byEndFlag = { 0x0d, 0x0a };
                Array.Copy(byEndFlag, 0, packet, copyedLen, byEndFlag.Length);
                string strContent = PacketInfo.Instance.getHexString(packet);
                PacketInfo.Instance.writeLog(strContent);
                Logger.LogDebug("", "send packoff to duan: " + strContent);
                Thread t = new Thread(new ParameterizedThreadStart(sendHkCommand));
                t.Start(packet);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fixed 26-byte frame with no CR LF trailer: an 8-byte marker, then 00 1A (26, the frame
        /// length), the serial in 2 bytes, six fixed bytes, platID and layer as one byte each, the
        /// serial again in 4 bytes, and the weight in 2 bytes.
        /// </summary>
        public void handleHKTrigger(string barcode, int weight, int platID,int layer)
        {
            try
            {
                if (seriaNum > 32767)
                {
                    seriaNum = 1;
                }
                byte[] packet = new byte[26 ];
                byte[] byHKFlag = { 0x48, 0x49, 0x4b, 0x52, 0x4f, 0x42, 0x4f, 0x54};
                Array.Copy(byHKFlag, 0, packet, 0, byHKFlag.Length);
                int copyLen = 8;
                packet[copyLen++] = 0x00;
                packet[copyLen++] = 0x1a;
                byte[] byPackSeria = ToBytes((UInt32)seriaNum, 2);
                Array.Copy(byPackSeria,0, packet, copyLen, byPackSeria.Length);
                copyLen +=  byPackSeria.Length;

                packet[copyLen++] = 0x00;
                packet[copyLen++] = 0x01;
                packet[copyLen++] = 0x00;
                packet[copyLen++] = 0x0c;
                packet[copyLen++] = 0x00;
                packet[copyLen++] = 0x01;
                packet[copyLen++] = (byte)platID;
                packet[copyLen++] = (byte)layer;
                byte[] bySeriaNum = ToBytes((UInt32)seriaNum, 4);
                Array.Copy(bySeriaNum, 0, packet, copyLen, bySeriaNum.Length);
                // The counter moves on before the bookkeeping below, so the file prefix and
                // sortInfo.seriaNum carry the serial one above the one in the frame. For example,
                // serial 5 with platID 3 and layer 1 sends 5 but stores the prefix "03_01_6" and
                // seriaNum "00000006".
                seriaNum += 1;
                copyLen += bySeriaNum.Length;
                byte[] byWeight = ToBytes((UInt32)weight, 2);
                Array.Copy(byWeight, 0, packet, copyLen, byWeight.Length);

                // The d2 format pads to at least two digits, so 3 becomes "03" while 123 stays
                // "123".
                string strPreFileFixFormat = string.Format("{0:d2}", platID);
                string strPreFileFixFormatLayer = string.Format("{0:d2}", layer);
                string strPreFileSeria = seriaNum.ToString();
                string strPreFileFix = strPreFileFixFormat + "_" + strPreFileFixFormatLayer + "_" + strPreFileSeria;
                string strTimeStamp = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                SortInfo sortInfo = new SortInfo();
                sortInfo.barcodeList = barcode;
                sortInfo.preFileFix = strPreFileFix;
                sortInfo.timeStamp = strTimeStamp;
                sortInfo.seriaNum = seriaNum.ToString("00000000");
                // A repeated barcode replaces its earlier SortInfo here, while its old prefix
                // entry stays in htHKPrefixMap.
                htHKSeria[barcode] = sortInfo;
                htHKPrefixMap[strPreFileFix] = barcode;

                string strContent = Instance.getHexString(packet);
                Instance.writeLog(strContent);
                Logger.LogDebug("", "send triger to hk: " + strContent);
                Thread t = new Thread(new ParameterizedThreadStart(sendHkCommand));
                t.Start(packet);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Thread entry for the HK senders: it waits 50 ms and then sends. Any exception is
        /// swallowed, including the cast failure for an argument that is not a byte[].
        /// </summary>
        private void sendHkCommand(object obj)
        {
            try
            {
                byte[] packet = (byte[])obj;
                Thread.Sleep(50);
                MessageHKProClient.Instance.SendContent(packet);
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
