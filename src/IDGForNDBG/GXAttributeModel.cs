/*
 * Holds two strings, initially null, and a double defaulting to zero.
 */
namespace IDGForNDBG
{
    public class GXAttributeModel
    {
        public string BSM { get; set; }
        public string TBBH { get; set; }
        public double TBMJ { get; set; } = 0;
    }
}
