/*
 * Links a nullable USERID to a TOKEN string with an add time; ID carries the DbKey attribute.
 */
using Futil;
using System;

namespace Model
{
    /// <summary>
    /// 用户授权
    /// </summary>
    public class UserToken
    {
        [DbKey]
        public long ID { get; set; }
        public int? USERID { get; set; }
        public string TOKEN { get; set; }
        public DateTime? ADDTIME { get; set; }
    }
}
