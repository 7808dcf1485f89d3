/*
 * Row shape for a document, holding a title, a DOCTYPE string, text content, a linked plan, a star
 * value, attachments, access settings, owner and timestamps.
 */
using System;
using Futil;

namespace Model
{
	public class Doc
	{
		public Doc()
		{
		}
        [DbKey]
		public Int64 ID{ set; get; }
		public string DOCGUID{ set; get; }
		public string TITLE{ set; get; }
		public string DOCTYPE{ set; get; }
		public string CONTENT{ set; get; }
		public string CONTENT2{ set; get; }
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
