/*
 * Row shape for a dictionary entry. It can sit under a parent and belongs to a dictionary type,
 * and both links are stored twice, as a number and as a GUID.
 */
using System;
using Futil;

namespace Model
{
	public class Dic
	{
		public Dic()
		{
		}
        [DbKey]
		public Int64 ID{ set; get; }
		/// <summary>
		/// Nothing here keeps PID and PDICGUID, or DICTYPEID and DICTYPEGUID, in agreement, so code
		/// that writes one of a pair must also set the other.
		/// </summary>
		public Int32? PID{ set; get; }
		public string DICGUID{ set; get; }
		public string PDICGUID{ set; get; }
		public string DICNAME{ set; get; }
		public string DICCODE{ set; get; }
		public Int32? DICTYPEID{ set; get; }
		public string DICTYPEGUID{ set; get; }
		public Int32? ISSYS{ set; get; }
		public Int32? DICORDER{ set; get; }
		public string DICDESC{ set; get; }
		public Int32? DICSTATUS{ set; get; }
		public Int32? ISSTAR{ set; get; }
		public Int32? USERID{ set; get; }
		public DateTime? ADDTIME{ set; get; }
		public DateTime? EDITTIME{ set; get; }

	}
}
