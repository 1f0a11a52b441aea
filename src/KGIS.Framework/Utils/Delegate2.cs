namespace KGIS.Framework.Utils
{
    /// <summary>
    /// 五个参数、无返回值的委托（BaseIDG 的事件字段类型）
    /// </summary>
    public delegate void Delegate2<T1, T2, T3, T4, T5>(T1 arg1, T2 arg2, T3 arg3, T4 arg4, T5 arg5);
}
