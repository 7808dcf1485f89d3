/*
 * Plain data holder that pairs a Code string with a Name string.
 */
namespace Business
{
    /// <summary>
    /// 代码及名称，如页面地址及页面名称
    /// </summary>
    public class Key
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
