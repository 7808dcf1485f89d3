using System.Data.Common;

namespace Futil
{
    /// <summary>
    /// 数据库操作的执行结果，默认成功，出错时由调用方置为失败
    /// </summary>
    public class ExecuteResult
    {
        private bool _Success = true;

        /// <summary>
        /// 是否成功
        /// </summary>
        public bool Success
        {
            get { return _Success; }
            set { _Success = value; }
        }

        /// <summary>
        /// 结果说明或错误信息
        /// </summary>
        public string ResultString { get; set; }

        /// <summary>
        /// 执行的SQL语句
        /// </summary>
        public string Sql { get; set; }

        /// <summary>
        /// 新增或修改记录的主键值
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 是否为新增操作
        /// </summary>
        public bool IsAdd { get; set; }

        /// <summary>
        /// 事务对象
        /// </summary>
        public DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// 连接对象
        /// </summary>
        public DbConnection DbConnection { get; set; }
    }
}
