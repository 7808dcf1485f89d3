/*
 * Row shape linking a person to a plan, with a MEMBERTYPE, the adding user and the time.
 */
using System;
using Futil;

namespace Model
{
	public class PlanMember
	{
		public PlanMember()
		{
		}
        [DbKey]
		public Int64 ID{ set; get; }
		public Int32? PLANID{ set; get; }
		public Int32? PERSONID{ set; get; }
		public Int32? MEMBERTYPE{ set; get; }
		public Int32? ADDUSERID{ set; get; }
		public DateTime? ADDTIME{ set; get; }

	}
}
