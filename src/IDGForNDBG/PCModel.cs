/*
 * Two int keys, one string and two doubles; numbers start at zero, the string at null.
 */
namespace IDGForNDBG
{
    public class PCModel
    {
        public int OID { get; set; } = 0;
        public int NMKOID { get; set; } = 0;
        public string NMKBSM { get; set; }
        public double TBMJ { get; set; } = 0;
        public double JSMJ { get; set; } = 0;
    }
}
