namespace Business
{
    /// <summary>
    /// 分类业务，设置模块只持有其实例，不调用成员
    /// </summary>
    public class DicBIZ
    {
    }
}
