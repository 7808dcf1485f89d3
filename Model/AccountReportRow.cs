/*
 * Report row for one year or month label, with a net income figure, income and expense amount
 * lists, and a Dic list for each side.
 */
using System.Collections.Generic;

namespace Model
{
    public class AccountReportRow
    {
        public string YearORMonth { get; set; }
        public int NetIncome { get; set; }
        public List<int> IncomeList { get; set; }
        public List<Dic> IncomeDicList { get; set; }
        public List<int> ExpenseList { get; set; }
        public List<Dic> ExpenseDicList { get; set; }
    }
}
