/*
 * Builds an Accesslog copy from an existing instance by copying eight properties, and adds a
 * PAGENAME property that the constructor leaves null.
 */
namespace Model
{
    public class AccesslogEX : Accesslog
    {
        public string PAGENAME { get; set; }

        public AccesslogEX(Accesslog accesslog)
        {
            this.ID = accesslog.ID;
            this.USERID = accesslog.USERID;
            this.URL = accesslog.URL;
            this.MODULE = accesslog.MODULE;
            this.IP = accesslog.IP;
            this.ACCESSTIME = accesslog.ACCESSTIME;
            this.REFER_URL = accesslog.REFER_URL;
            this.FROMSS = accesslog.FROMSS;
        }
    }
}
