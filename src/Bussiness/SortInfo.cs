/*
 * @API: SortInfo
 * @describe: 分拣线相关的信息
 */

namespace AlleRel.Bussiness
{
    /// <summary>
    /// Data holder for one sorting-line record. All text fields default to empty strings instead of
    /// null.
    /// </summary>
    public class SortInfo
    {
        public bool checkResult = false;
        public string barcodeList="";
        public string resBarcode = "";
        public string plcID = "";
        public string chuteList = "";
        public string dropSlot = "";
        public string message = "";
        public string weight = "";
        public string messageKey="";
        public string platID="";
        //车
        public string carID="";


        public string preFileFix="";
        public string timeStamp="";
        /// <summary>
        /// The serial number starts at eight digits, "00000001".
        /// </summary>
        public string seriaNum = "00000001";
    }
}
