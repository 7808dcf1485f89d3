/*
 * Holds one suggestion record with a name, email, content text and nullable add time, and ID
 * marked DbKey.
 */
using Futil;
using System;

namespace Model
{
    public class Suggestion
    {
        [DbKey]
        public long ID { get; set; }
        public string USERNAME { get; set; }
        public string EMAIL { get; set; }
        public string CONTENT { get; set; }
        public DateTime? ADDTIME { get; set; }
    }
}
