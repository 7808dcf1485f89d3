/*
 * Row shape tying a TEAMCODE to a PERSONID, with a STATUS and timestamps.
 */
using System;
using Futil;

namespace Model
{
	public class Team
	{
		public Team()
		{
		}
        [DbKey]
		public Int64 ID{ set; get; }
		public string TEAMCODE{ set; get; }
		public Int32? STATUS{ set; get; }
		public Int32? PERSONID{ set; get; }
		public DateTime? ADDTIME{ set; get; }
		public DateTime? EDITTIME{ set; get; }

	}
}
