/*
 * Row shape for a dictionary type, with a name and code, numeric and GUID parent links, an
 * ISCUSTOM flag, owner and timestamps.
 */
using System;
using Futil;

namespace Model
{
	public class Dictype
	{
		public Dictype()
		{
		}
        [DbKey]
		public Int64 ID{ set; get; }
		public Int32? PID{ set; get; }
		public string DICTYPE_NAME{ set; get; }
		public string DICTYPE_CODE{ set; get; }
		public string DICGUID{ set; get; }
		public string PDICGUID{ set; get; }
		public Int32? ISCUSTOM{ set; get; }
		public Int32? USERID{ set; get; }
		public DateTime? ADDTIME{ set; get; }
		public DateTime? EDITTIME{ set; get; }

	}
}
