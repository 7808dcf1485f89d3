/*
 * Holds one person record as plain public properties with no behavior; ID carries the DbKey
 * attribute from Futil, and every value-type field other than ID is nullable.
 */
using Futil;
using System;

namespace Model
{
    public class Person
    {
        /// <summary>
        /// ID is a non-nullable long, so a new instance reads 0 until it is set, while the nullable
        /// fields below stay null.
        /// </summary>
        [DbKey]
        public long ID { get; set; }
        public string PERGUID { get; set; }
        public string PERSONNAME { get; set; }
        public int? SEX { get; set; }
        public string PHONE { get; set; }
        public string EMAIL { get; set; }
        public DateTime? BIRTHDAY { get; set; }
        public string PERSONTYPE { get; set; }
        public string USERCODE { get; set; }
        public int? STATUS { get; set; }
        public string INTRO { get; set; }
        public int? STAR { get; set; }
        public int? USERID { get; set; }
        public DateTime? ADDTIME { get; set; }
        public DateTime? EDITTIME { get; set; }
    }
}
