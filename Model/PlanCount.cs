/*
 * Integer counts for plans: all records, not started, going, done and to do today.
 */
namespace Model
{
    public class PlanCount
    {
        public int RecordCount { get; set; }
        public int NoStartCount { get; set; }
        public int GoingCount { get; set; }
        public int DoneCount { get; set; }
        public int TodayTodoCount { get; set; }
    }
}
