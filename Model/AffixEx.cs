/*
 * Extends an Affix with a BIZNAME and a RecordID, copying the base values from an existing Affix.
 */
namespace Model
{
    public class AffixEx : Affix
    {
        public string BIZNAME { get; set; }
        public long? RecordID { get; set; }
        /// <summary>
        /// Copies each of the ten Affix properties from the given object. BIZNAME and RecordID
        /// start null. A null affix throws NullReferenceException.
        /// </summary>
        public AffixEx(Affix affix)
        {
            this.ID = affix.ID;
            this.AFFIXGUID = affix.AFFIXGUID;
            this.BIZID = affix.BIZID;
            this.CURNAME = affix.CURNAME;
            this.ORINAME = affix.ORINAME;
            this.THUNAME = affix.THUNAME;
            this.AFFIXTYPE = affix.AFFIXTYPE;
            this.USERID = affix.USERID;
            this.ADDTIME = affix.ADDTIME;
            this.EDITTIME = affix.EDITTIME;   
        }
    }
}
