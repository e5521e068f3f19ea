/*
 * Plain data holder for one packet row; every property is a string except the integer id, so
 * weight and date arrive as text.
 */
namespace AlleRel.Database.Beans
{
    public class BeanPacketInfo
    {
        public int id { set; get; }

        public string guid { set; get; }

        public string barcode { set; get; }

        public string weight { set; get; }

        public string picPath { set; get; }

        public string recordDate { set; get; }

        public string nextStaCode { get; set; }
    }
}
