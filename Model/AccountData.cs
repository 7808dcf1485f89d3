/*
 * Groups income, expense and net income totals with a list of AccountEX rows.
 */
using System.Collections.Generic;

namespace Model
{
    public class AccountData
    {
        public int INCOME { get; set; }
        public int EXPENSE { get; set; }
        public int NETINCOME { get; set; }
        public List<AccountEX> LIST { get; set; }
    }
}
