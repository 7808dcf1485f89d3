/*
 * File descriptor with an id, current, original and thumbnail names, a URL, a width, an int isimg
 * flag and an extension.
 */
namespace Model
{
    public class FileURL
    {
        public int id  { get; set; }
        public string currname { get; set; }
        public string origname { get; set; }
        public string thuname  { get; set; }
        public string url  { get; set; }
        public int width  { get; set; }
        public int isimg { get; set; }
        public string ext { get; set; }
    }
}
