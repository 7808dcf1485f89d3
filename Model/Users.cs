/*
 * Holds one user account record as plain properties with no behavior, and ID marked DbKey. It
 * keeps its own TOKEN string next to login names, the password, email code fields and the last and
 * previous login times.
 */
using Futil;
using System;

namespace Model
{
    public class Users
    {
        [DbKey]
        public long ID { get; set; }
        public string USERGUID { get; set; }
        public string USERNAME { get; set; }
        public string LOGINNAME { get; set; }
        public string USERCODE { get; set; }
        /// <summary>
        /// GRADE is a non-nullable int, unlike every other numeric field except ID, so it reads 0
        /// rather than null when unset.
        /// </summary>
        public int GRADE { get; set; }
        public string EMAIL { get; set; }
        public string PASSWORD { get; set; }
        public string EMAILTESTCODE { get; set; }
        public DateTime? EMAILTESTTIME { get; set; }
        public int? USERTYPE { get; set; }
        public string PROVICE { get; set; }
        public int? REGSOURCE { get; set; }
        public string DIYCODE { get; set; }
        public DateTime? LASTLOGINTIME { get; set; }
        public DateTime? BEFORELOGINTIME { get; set; }
        public string TOKEN { get; set; }
        public int? ISACTIVE { get; set; }
        public DateTime? ADDTIME { get; set; }
        public DateTime? EDITTIME { get; set; }
    }
}
