/*
 * Holds one plan record as plain properties with no behavior. The JsonIgnore fields are skipped by
 * Newtonsoft.Json in both directions, so serialized output carries only the unmarked fields.
 * PlanEx copies every property here in its constructor, so a property added here must also be
 * copied there.
 */
using Futil;
using Newtonsoft.Json;
using System;

namespace Model
{
    public class Plan
    {
        /// <summary>
        /// The key is hidden from JSON, so a plan read back from JSON keeps ID at 0 and is
        /// identified only through PLANGUID.
        /// </summary>
        [DbKey]
        [JsonIgnore]
        public long ID { get; set; }
        public string PLANGUID { get; set; }
        public string PPLANGUID { get; set; }
        [JsonIgnore]
        public int? PID { get; set; }
        public string PLANNAME { get; set; }
        public string CONTENT { get; set; }
        [JsonIgnore]
        public string CONTENT2 { get; set; }
        [JsonIgnore]
        public int? ISTX { get; set; }
        [JsonIgnore]
        public int? STAR { get; set; }
        public int? ISLABEL { get; set; }
        /// <summary>
        /// PlanEx computes its countdown from ENDTIME, not from the start time.
        /// </summary>
        public DateTime? STARTTIME { get; set; }
        public DateTime? ENDTIME { get; set; }
        [JsonIgnore]
        public DateTime? REALSTARTTIME { get; set; }
        [JsonIgnore]
        public DateTime? REALENDTIME { get; set; }
        public string PRIORIRY_CODE { get; set; }
        public string PLANTYPE { get; set; }
        public string PLANSTATUS { get; set; }
        [JsonIgnore]
        public int? WORKTIME { get; set; }
        [JsonIgnore]
        public string AFFIXGUID { get; set; }
        [JsonIgnore]
        public int? USERID { get; set; }
        public DateTime? ADDTIME { get; set; }
        public DateTime? EDITTIME { get; set; }
    }
}
