/*
 * Row shape for a message, holding content, a BIZID and TYPE, a STATUS, the receiver, and who
 * added and last edited it and when.
 */
using System;
using Futil;

namespace Model
{
	public class Message
	{
		public Message()
		{
		}
        [DbKey]
		public Int64 ID{ set; get; }
		public string CONTENT{ set; get; }
		public Int32? BIZID{ set; get; }
		public Int32? TYPE{ set; get; }
		public Int32? STATUS{ set; get; }
		public Int32? RECEIVER_ID{ set; get; }
		public Int32? ADDUSERID{ set; get; }
		public DateTime? ADDTIME{ set; get; }
		public Int32? EDITUSERID{ set; get; }
		public DateTime? EDITTIME{ set; get; }

	}
}
