/*
 * Extends a Doc with type text and GUID, plan GUID and name, user name and OPTYPE, and builds
 * itself from a stored Doc.
 */
using Galritix;

namespace Model
{
    public class DocEX : Doc
    {
        public string DOCTYPEGUID { get; set; }
        public string DOCTYPETEXT { get; set; }
        public string PLANGUID { get; set; }
        public string PLANNAME { get; set; }
        public string USERNAME { get; set; }
        public int OPTYPE { get; set; }

        /// <summary>
        /// Copies each of the fourteen Doc properties. The added fields stay null or 0, and a null
        /// doc throws NullReferenceException.
        /// </summary>
        public DocEX(Doc doc)
        {
            this.ID=doc.ID;
			this.DOCGUID=doc.DOCGUID;
			this.TITLE=doc.TITLE;
			this.DOCTYPE=doc.DOCTYPE;
			this.CONTENT=doc.CONTENT;
			this.CONTENT2=doc.CONTENT2;
			this.PLANID=doc.PLANID;
			this.STAR=doc.STAR;
			this.AFFIXGUID=doc.AFFIXGUID;
			this.AUTHTYPE=doc.AUTHTYPE;
			this.ISDEFAULTAUTH=doc.ISDEFAULTAUTH;
			this.USERID=doc.USERID;
			this.ADDTIME=doc.ADDTIME;
			this.EDITTIME=doc.EDITTIME;  
        }
    }

}
