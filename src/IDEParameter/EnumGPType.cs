namespace IDEParameter
{
    /// <summary>
    /// GP模型枚举
    /// </summary>
    public enum EnumGPType
    {
        /// <summary>
        /// 默认模型
        /// </summary>
        Default = 0,
        /// <summary>
        /// 融合
        /// </summary>
        Dissolve = 1,
        /// <summary>
        /// 联合
        /// </summary>
        Union = 2,
        /// <summary>
        /// 要素复制
        /// </summary>
        FcToFc = 3,
        /// <summary>
        /// 相交
        /// </summary>
        Intersect = 4,
        /// <summary>
        /// 删除
        /// </summary>
        Erase = 5,
        /// <summary>
        /// 面转线
        /// </summary>
        PolygonToLine = 6,
        /// <summary>
        /// 消除冗余点
        /// </summary>
        UnsplitLine = 7,
        /// <summary>
        /// 按位置选择
        /// </summary>
        SelectLayerByLocation = 8,
        /// <summary>
        /// 按属性选择
        /// </summary>
        SelectLayerByAttribute = 9,
        /// <summary>
        /// 多部件转单部件
        /// </summary>
        MultipartToSinglePath = 10,
        /// <summary>
        /// 创建空间连接
        /// </summary>
        SpatialJoin = 11,
        /// <summary>
        /// 获取20年地类图斑
        /// </summary>
        Get20XDLTB = 12,
        /// <summary>
        /// Identify runs the identity overlay.
        /// </summary>
        Identify = 13,
        /// <summary>
        /// 变更图斑要素类处理
        /// </summary>
        BGTBYCL = 14,
        /// <summary>
        /// 预变更图斑属性批量维护
        /// </summary>
        YBG = 15,
        /// <summary>
        /// The values from 16 to 21 pair a preparation step (YCL) with a change step (BG) for CZC,
        /// XZQ and CJDCQ.
        /// </summary>
        CZCYCL = 16,
        CZCBG = 17,
        XZQYCL = 18,
        XZQBG = 19,
        CJDCQYCL = 20,
        /// <summary>
        /// The numeric values are explicit. Changing or reusing one changes which model any stored
        /// or passed integer selects.
        /// </summary>
        CJDCQBG = 21,
        /// <summary>
        /// 更新
        /// </summary>
        Update = 22,
        /// <summary>
        /// 排序
        /// </summary>
        Sort = 23,
        /// <summary>
        /// 匹配表
        /// </summary>
        MatchTabel = 24,
    }
}
