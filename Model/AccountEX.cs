/*
 * Extends an account row with display fields (type and book texts, person and plan names, user
 * name and OPTYPE) and builds itself from an existing Account.
 */
namespace Model
{
    public class AccountEX : Account
    {
        public string BIGTYPETEXT { get; set; }
        public string BIGTYPEGUID { get; set; }
        public string SMALLTYPETEXT { get; set; }
        public string SMALLTYPEGUID { get; set; }
        public string BOOKTEXT { get; set; }
        public long BOOKID { get; set; }
        public string PERSONNAMES { get; set; }
        public string PLANGUID { get; set; }
        public string PLANNAME { get; set; }
        public string USERNAME { get; set; }
        public int OPTYPE { get; set; }

        /// <summary>
        /// Copies the Account values assigned below onto the new object. The added display fields
        /// stay null or 0 until the caller sets them. A null account throws NullReferenceException
        /// on the first read.
        /// </summary>
        public AccountEX(Account account)
        {
            this.ID=account.ID;
			this.ACCGUID=account.ACCGUID;
			this.BIGTYPE=account.BIGTYPE;
			this.SMALLTYPE=account.SMALLTYPE;
			this.WHENTIME=account.WHENTIME;
			this.MONEY=account.MONEY;
			this.BOOKCODE=account.BOOKCODE;
			this.BALANCE=account.BALANCE;
			this.CONTENT=account.CONTENT;
			this.CONTENT2=account.CONTENT2;
			this.PERSONIDS=account.PERSONIDS;
			this.PLANID=account.PLANID;
			this.STAR=account.STAR;
			this.NOJRSZ=account.NOJRSZ;
			this.AUTHTYPE=account.AUTHTYPE;
			this.ISDEFAULTAUTH=account.ISDEFAULTAUTH;
			this.USERID=account.USERID;
			this.ADDTIME=account.ADDTIME;
			this.EDITTIME=account.EDITTIME;   
        }
    }

}
