/*
 * Extends a plan with display fields and builds itself from an existing Plan. The constructor
 * copies every base property, then turns the gap between ENDTIME and the current local time into a
 * countdown text and a Status code: 1 while time remains, 2 once due or overdue. The ID and name
 * list fields and OPTYPE are only stored and are not filled here.
 */
using Futil;
using System;

namespace Model
{
    public class PlanEx : Plan
    {
        /// <summary>
        /// 时间倒计时
        /// </summary>
        public string CountTime { get; set; }

        /// <summary>
        /// 时间状态
        /// </summary>
        public int Status { get; set; }

        /// <summary>
        /// 任务类型文本
        /// </summary>
        public string PLANTYPETEXT { get; set; }

        /// <summary>
        /// 执行人id列表
        /// </summary>
        public string ZXRIDS { get; set; }

        /// <summary>
        /// 执行人名称列表
        /// </summary>
        public string ZXRNAMES { get; set; }

        /// <summary>
        /// 参与人id列表
        /// </summary>
        public string CYRIDS { get; set; }

        /// <summary>
        /// 参与人名称列表
        /// </summary>
        public string CYRNAMES { get; set; }

        /// <summary>
        /// 操作类型 0 非负责人 1 负责人
        /// </summary>
        public int OPTYPE { get; set; }

        /// <summary>
        /// plan must not be null, since the first copy reads plan.ID. The JsonIgnore attributes on
        /// inherited properties still apply to this type.
        /// </summary>
        public PlanEx(Plan plan)
        {
            this.ID = plan.ID;
            this.PLANGUID = plan.PLANGUID;
            this.PPLANGUID = plan.PPLANGUID;
            this.PID = plan.PID;
            this.PLANNAME = plan.PLANNAME;
            this.CONTENT = plan.CONTENT;
            this.CONTENT2 = plan.CONTENT2;
            this.ISTX = plan.ISTX;
            this.STAR = plan.STAR;
            this.ISLABEL = plan.ISLABEL;
            this.STARTTIME = plan.STARTTIME;
            this.ENDTIME = plan.ENDTIME;
            this.REALSTARTTIME = plan.REALSTARTTIME;
            this.REALENDTIME = plan.REALENDTIME;
            this.PRIORIRY_CODE = plan.PRIORIRY_CODE;
            this.PLANTYPE = plan.PLANTYPE;
            this.PLANSTATUS = plan.PLANSTATUS;
            this.WORKTIME = plan.WORKTIME;
            this.AFFIXGUID = plan.AFFIXGUID;
            this.USERID = plan.USERID;
            this.ADDTIME = plan.ADDTIME;
            this.EDITTIME = plan.EDITTIME;

            // With no end time there is nothing to count down to, and the early return leaves
            // Status at its default 0.
            if (this.ENDTIME == null)
            {
                this.CountTime = string.Empty;
                return;
            }

            // Days, Hours and Minutes of a TimeSpan are each truncated toward zero and share the
            // sign of the whole span, which is why each branch below tests its sign.
            var ts = Futil.ConvertExt.ToDateTime(this.ENDTIME).Subtract(DateTime.Now);
            int days = ts.Days;
            int hours = ts.Hours;
            int minutes = ts.Minutes;

            // Whole days win: 2 days 5 hours ahead gives days 2 and Status 1, and the hours are
            // ignored.
            if (days > 0)
            {
                this.CountTime = "剩余" + days + "天";
                this.Status = 1;
            }
            else if (days < 0)
            {
                // The sign is flipped so the text shows a positive count: 3 days 4 hours past
                // gives days -3, shown as 3 overdue days.
                days = days * (-1);
                this.CountTime = "超期" + days + "天";
                this.Status = 2;
            }
            else
            {
                // Under one day on either side, so hours decide, and minutes only matter when
                // hours is 0. For example, 45 minutes left gives 45 remaining minutes.
                if(hours == 0)
                {
                    if(minutes > 0)
                    {
                        this.CountTime = "剩余" + minutes + "分钟";
                        this.Status = 1;
                    }
                    else if(minutes == 0)
                    {
                        // Less than a minute on either side counts as due, including up to 59
                        // seconds overdue.
                        this.CountTime = "到期";
                        this.Status = 2;
                    }
                    else
                    {
                        minutes = minutes * (-1);
                        this.CountTime = "超期" + minutes + "分钟";
                        this.Status = 2;
                    }
                }
                else if(hours < 0)
                {
                    // 2 hours 30 minutes past gives hours -2, shown as 2 overdue hours.
                    hours = hours * (-1);
                    this.CountTime = "超期" + hours + "小时";
                    this.Status = 2;
                }
                else
                {
                    // Between 1 and 23 hours left, the minutes are dropped, so 5 hours 50 minutes
                    // shows as 5 hours.
                    this.CountTime = "剩余" + hours + "小时";
                    this.Status = 1;
                }
            }
        }
    }
}
