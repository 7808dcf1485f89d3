/*
 * Row shape linking USERID to FRIENDID, with a STATUS value and timestamps.
 */
using System;
using Futil;

namespace Model
{
	public class Friend
	{
		public Friend()
		{
		}
        [DbKey]
		public Int64 ID{ set; get; }
		public Int32? USERID{ set; get; }
		public Int32? FRIENDID{ set; get; }
		public Int32? STATUS{ set; get; }
		public DateTime? ADDTIME{ set; get; }
		public DateTime? EDITTIME{ set; get; }

	}
}
