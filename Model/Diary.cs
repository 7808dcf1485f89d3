/*
 * Row shape for one diary entry, holding a date, week and lunar date text, weather and mood codes,
 * text content, attachments, access settings, owner and timestamps.
 */
using System;
using Futil;

namespace Model
{
	public class Diary
	{
		public Diary()
		{
		}
        [DbKey]
		public Int64 ID{ set; get; }
		public string DIAGUID{ set; get; }
		public DateTime? DATE{ set; get; }
		public string WEEK{ set; get; }
		public string LUNARDATE{ set; get; }
		public Int32? WEATHER{ set; get; }
		public Int32? MOOD{ set; get; }
		public string CONTENT{ set; get; }
		public string CONTENT2{ set; get; }
		public string AFFIXGUID{ set; get; }
		/// <summary>
		/// This is the same AUTHTYPE and ISDEFAULTAUTH pair that Account, Doc and Events carry.
		/// </summary>
		public Int32? AUTHTYPE{ set; get; }
		public Int32? ISDEFAULTAUTH{ set; get; }
		public Int32? USERID{ set; get; }
		public DateTime? ADDTIME{ set; get; }
		public DateTime? EDITTIME{ set; get; }

	}
}
