/*
 * Row shape linking a person to one data item by DATATYPE and DATAID, with an OPTYPE, the adding
 * user and the time.
 */
using System;
using Futil;

namespace Model
{
	public class Auth
	{
		public Auth()
		{
		}
        [DbKey]
		public Int64 ID{ set; get; }
		public Int32? PERSONID{ set; get; }
		public Int32? DATATYPE{ set; get; }
		public Int32? DATAID{ set; get; }
		public Int32? OPTYPE{ set; get; }
		public Int32? ADDUSERID{ set; get; }
		public DateTime? ADDTIME{ set; get; }

	}
}
