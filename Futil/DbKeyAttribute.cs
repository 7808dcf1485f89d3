using System;

namespace Futil
{
    /// <summary>
    /// 标记实体的主键属性，主键由数据库自动编号，新增时不写入
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DbKeyAttribute : Attribute
    {
    }
}
