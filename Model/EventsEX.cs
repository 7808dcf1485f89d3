/*
 * Extends an Events row with display texts and GUIDs for its types and TXTYPE, person, plan and
 * user names, and an optional OPTYPE. It can be built empty or copied from a stored event.
 */
using System;

namespace Model
{
    public class EventsEX:Events
    {
        public String BIGTYPETEXT { get; set; }
        public String BIGTYPEGUID { get; set; }
        public String SMALLTYPETEXT { get; set; }
        public String SMALLTYPEGUID { get; set; }
        public String TXTYPETEXT { get; set; }
        public long? TXTYPEID { get; set; }
        public String PERSONNAMES { get; set; }
        public String PLANNAME { get; set; }
        public String USERNAME { get; set; }
        /// <summary>
        /// Unlike the plain int on AccountEX and DocEX, OPTYPE is an int? here, so it stays null
        /// until someone sets it.
        /// </summary>
        public int? OPTYPE { get; set; }

        /// <summary>
        /// Lets callers create an empty instance and fill its fields one by one.
        /// </summary>
        public EventsEX() { }

        /// <summary>
        /// Copies each of the 21 Events properties. A null events argument throws
        /// NullReferenceException.
        /// </summary>
        public EventsEX(Events events)
        {
            this.ID = events.ID;
            this.EVEGUID = events.EVEGUID;
            this.BIGTYPE = events.BIGTYPE;
            this.SMALLTYPE = events.SMALLTYPE;
            this.WHENTIME = events.WHENTIME;
            this.CONTENT = events.CONTENT;
            this.CONTENT2 = events.CONTENT2;
            this.ISTX = events.ISTX;
            this.TXTYPE = events.TXTYPE;
            this.TXREP = events.TXREP;
            this.TXTIME = events.TXTIME;
            this.TXENDTIME = events.TXENDTIME;
            this.PERSONIDS = events.PERSONIDS;
            this.PLANID = events.PLANID;
            this.STAR = events.STAR;
            this.AFFIXGUID = events.AFFIXGUID;
            this.AUTHTYPE = events.AUTHTYPE;
            this.ISDEFAULTAUTH = events.ISDEFAULTAUTH;
            this.USERID = events.USERID;
            this.ADDTIME = events.ADDTIME;
            this.EDITTIME = events.EDITTIME;   
        }
    }
}
