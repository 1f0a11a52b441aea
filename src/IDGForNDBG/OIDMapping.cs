/*
 * Mutable record pairing identifiers and codes prefixed bgq with those prefixed bgh, plus flags
 * and values; it computes nothing itself.
 */
namespace IDGForNDBG
{
    public class OIDMapping
    {
        public int gcOID { get; set; } = 0;
        public int bgqOID { get; set; } = 0;
        public string bgqTBBSM { get; set; }
        public string bgqTBBH { get; set; }

        public int bghOID { get; set; } = 0;
        public string bghTBBSM { get; set; }
        public string bghZLDWDM { get; set; }
        public string bghTBBH { get; set; }

        /// <summary>
        /// Both flags default to false and must be set explicitly.
        /// </summary>
        public bool IsTXBG { get; set; } = false;
        public double BGMJ { get; set; } = 0;
        public string XZQTZLX { get; set; }
        public bool IsSplit { get; set; } = false;
    }
}
