/*
 * Carries one search result, with an int ID and both times held as strings rather than DateTime
 * values.
 */
namespace Model
{
    public class SearchItem
    {
        public int ID { get; set; }
        public string GUID { get; set; }
        public string Module { get; set; }
        public string Content { get; set; }
        public string AddTime { get; set; }
        public string EditTime { get; set; }
    }
}
