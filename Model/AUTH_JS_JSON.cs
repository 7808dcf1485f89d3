/*
 * Carries a person's id and name with an integer operation type as one flat record.
 */
namespace Model
{
    public class AUTH_JS_JSON
    {
        public int PERSONID { get; set; }
        public string PERSONNAME { get; set; }
        public int OPTYPE { get; set; }
    }
}
