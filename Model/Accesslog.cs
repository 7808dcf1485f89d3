/*
 * Row shape for one recorded request, holding the user, the URL and its referrer, the client IP, a
 * module number, the access time and a FROMSS value.
 */
using System;
using Futil;

namespace Model
{
	public class Accesslog
	{
		public Accesslog()
		{
		}
        [DbKey]
		public Int64 ID{ set; get; }
		public Int32? USERID{ set; get; }
		public string URL{ set; get; }
		public Int32? MODULE{ set; get; }
		public string IP{ set; get; }
		public DateTime? ACCESSTIME{ set; get; }
		public string REFER_URL{ set; get; }
		public Int32? FROMSS{ set; get; }

	}
}
