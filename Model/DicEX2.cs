/*
 * Pairs a dictionary code with its parent's code and numeric parent id.
 */
namespace Model
{
    public class DicEX2
    {
        public string DICCODE { get; set; }
        public string PDICCODE { get; set; }
        public long PID { get; set; }  
    }
}
