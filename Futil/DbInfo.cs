namespace Futil
{
    /// <summary>
    /// 数据库连接参数，DatabaseType为mysql、access、sqlite、sqlserver或oracle
    /// </summary>
    public class DbInfo
    {
        /// <summary>
        /// 数据库名
        /// </summary>
        public string DatabaseName { get; set; }

        /// <summary>
        /// 数据库种类
        /// </summary>
        public string DatabaseType { get; set; }

        /// <summary>
        /// 服务器地址，sqlite和access为数据库文件
        /// </summary>
        public string IP { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }
    }
}
