/*
 * Bundles data for one portal response. It holds registration days and the previous login time,
 * and lists of plans, tasks, starred plans, events, accounts, docs, persons and latest items. It
 * also holds chart data already serialized to JSON strings, character counts, money totals as text
 * and a message count.
 */
using System.Collections.Generic;

namespace Model
{
    public class PortalOBJ
    {
        public int RegDays { get; set; }
        public string BeforeLoginTime { get; set; }
        public List<PlanEx> planlist { get; set; }
        public List<PlanEx> tasklist { get; set; }
        public List<Plan> starplanlist { get; set; }
        public List<Events> eventlist { get; set; }
        public List<Account> accountlist { get; set; }
        public List<Doc> doclist { get; set; }
        public List<Person> personlist { get; set; }
        public List<TKey> lastest_list { get; set; }
        /// <summary>
        /// Chart data is kept as ready-made JSON strings rather than objects. Serializing this
        /// class again writes them as quoted string values, which the reader must parse a second
        /// time.
        /// </summary>
        public string jh_legend_json { get; set; }
        public string jh_series_data_json { get; set; }
        public string sj_legend_code_json { get; set; }
        public string sj_legend_json { get; set; }
        public string sj_series_data_json { get; set; }
        public string zc_legend_code_json { get; set; }
        public string zc_legend_json { get; set; }
        public string zc_series_data_json { get; set; }
        public string sl_x_data_json { get; set; }
        public string sl_series_data_json { get; set; }
        public string sjxl_x_code_json { get; set; }
        public string sjxl_x_data_json { get; set; }
        public string sjxl_series_data_json { get; set; }
        public string wd_x_code_json { get; set; }
        public string wd_x_data_json { get; set; }
        public string wd_series_data_json { get; set; }
        public int DiaryCharNum { get; set; }
        public string PlanWorkTime { get; set; }

        /// <summary>
        /// Money totals are strings, so any number formatting happens before they are set, and they
        /// cannot be summed here without parsing.
        /// </summary>
        public string TodayIn { get; set; }
        public string TodayPay { get; set; }
        public string ThisMonthIn { get; set; }
        public string ThisMonthPay { get; set; }
        public string ThisYearIn { get; set; }
        public string ThisYearPay { get; set; }
        public string TotalIn { get; set; }
        public string TotalPay { get; set; }
        public string TotalBalance { get; set; }

        public int DocCharNum { get; set; }

        public int MsgCount { get; set; }

    }
}
