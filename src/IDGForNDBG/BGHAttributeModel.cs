/*
 * Plain property bag: the int and double start at zero, the four strings at null.
 */
namespace IDGForNDBG
{
    public class BGHAttributeModel
    {
        public int BGHOID { get; set; } = 0;
        public string BGHBSM { get; set; }
        public string BGHTBBH { get; set; }
        public double BGMJ { get; set; } = 0;
        public string BGXW { get; set; }
        public string XZQTZLX { get; set; }
    }
}
