/*
 * Represents one calendar cell as a list of event entries, each with its display values.
 */
using System;
using System.Collections.Generic;

namespace Model
{
    public class EventCldCell
    {
        /// <summary>
        /// The list starts empty rather than null, so a new cell can take entries without a null
        /// check.
        /// </summary>
        public List<EventCldCellData> eventCldCellDataList = new List<EventCldCellData>();
    }

    public class EventCldCellData {
        public String GUID { get; set; }
        public String TITLE { get; set; }
        public int STAR { get; set; }
        public int ISTX { get; set; }
        public int ROWINDEX { get; set; }
        public bool ISSHOW { get; set; }
    }
}
