/*
 * Flat dictionary item with its type code, code and name plus numeric and GUID parent links. Here
 * ID and PID are non-nullable longs.
 */
namespace Model
{
    public class DicEX
    {
        public string DICTYPECODE { get; set; }
        public string DICCODE { get; set; }
        public string DICNAME { get; set; }
        public long ID { get; set; }
        public long PID { get; set; }
        public string DICGUID { get; set; }
        public string PDICGUID { get; set; }
    }
}
