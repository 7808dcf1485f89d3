/*
 * Small name-value pairs. IKey maps a name to an int, IKey2 adds a parent name, CKey holds a
 * string value plus an obj string, and TKey adds a type and an optional time.
 */
using System;

namespace Model
{
    public class IKey
    {
        public String name { get; set; }
        public int value { get; set; }
    }

    public class IKey2
    {
        public String pname { get; set; }
        public String name { get; set; }
        public int value { get; set; }
    }

    public class CKey
    {
        public String name { get; set; }
        public String value { get; set; }
        public String obj { get; set; }
    }

    public class TKey
    {
        public String name { get; set; }
        public String value { get; set; }
        public String type { get; set; }
        public DateTime? time { get; set; }
    }
}
