/*
 * Row shape for an event, holding big and small types, a time, content, the ISTX flag with TXTYPE,
 * TXREP, TXTIME and TXENDTIME, linked persons and plan, attachments and access settings.
 */
using System;
using Futil;

namespace Model
{
	public class Events
	{
		public Events()
		{
		}
        [DbKey]
		public Int64 ID{ set; get; }
		public string EVEGUID{ set; get; }
		public string BIGTYPE{ set; get; }
		public string SMALLTYPE{ set; get; }
		public DateTime? WHENTIME{ set; get; }
		public string CONTENT{ set; get; }
		public string CONTENT2{ set; get; }
		public Int32? ISTX{ set; get; }
		public string TXTYPE{ set; get; }
		public string TXREP{ set; get; }
		public DateTime? TXTIME{ set; get; }
		public DateTime? TXENDTIME{ set; get; }
		/// <summary>
		/// PERSONIDS holds any number of person ids in one string, while PLANID is a single
		/// nullable int.
		/// </summary>
		public string PERSONIDS{ set; get; }
		public Int32? PLANID{ set; get; }
		public Int32? STAR{ set; get; }
		public string AFFIXGUID{ set; get; }
		public Int32? AUTHTYPE{ set; get; }
		public Int32? ISDEFAULTAUTH{ set; get; }
		public Int32? USERID{ set; get; }
		public DateTime? ADDTIME{ set; get; }
		public DateTime? EDITTIME{ set; get; }

	}
}
