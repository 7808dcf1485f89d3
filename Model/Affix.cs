/*
 * Row shape for a stored file, holding its current, original and thumbnail names, its type, a
 * BIZID, the owning user and timestamps.
 */
using System;
using Futil;

namespace Model
{
	public class Affix
	{
		public Affix()
		{
		}
        [DbKey]
		public Int64 ID{ set; get; }
		public string AFFIXGUID{ set; get; }
		public Int32? BIZID{ set; get; }
		public string CURNAME{ set; get; }
		public string ORINAME{ set; get; }
		public string THUNAME{ set; get; }
		public string AFFIXTYPE{ set; get; }
		public Int32? USERID{ set; get; }
		public DateTime? ADDTIME{ set; get; }
		public DateTime? EDITTIME{ set; get; }

	}
}
