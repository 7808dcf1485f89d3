/*
 * Holds usage statistics as integer counters whose names end in NUM, plus the strings
 * MClickNUMUSER, TUSERS and LUSERS. Each int starts at 0 and each string starts at null until set.
 */
namespace Model
{
    public class UserCountOBJ
    {
        public int VisitorNUM { get; set; }
        public int RegNUM { get; set; }
        public int DYNUM { get; set; }
        public int TClickNUM { get; set; }
        public int ADDTClickNUM { get; set; }
        public int NClickNUM { get; set; }
        public int WClickNUM { get; set; }
        public int ReturnNUM { get; set; }
        public int MClickNUM { get; set; }
        public string MClickNUMUSER { get; set; }
        public int AClickNUM { get; set; }
        public string TUSERS { get; set; }
        public string LUSERS { get; set; }
        public int ADOWNNUM { get; set; }
        public int ASETUPNUM { get; set; }
        public int PDOWNNUM { get; set; }
        public int PSETUPNUM { get; set; }
        public int COMMENTNUM { get; set; }
    }
}
