using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using KGIS.Framework.AE;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IDEParameter
{
    /// <summary>
    /// GP参数类
    /// </summary>
    public class GPParamClass
    {
        /// <summary>
        /// 输入要素类路径列表
        /// </summary>
        public List<string> ListInFeatureClassPath { get; set; }
        /// <summary>
        /// 输入要素类路径1
        /// </summary>
        public string FirstFeatureClassPath { get; set; }
        /// <summary>
        /// 输入要素类路径2
        /// </summary>
        public string SecondFeatureClassPath { get; set; }


        /// <summary>
        /// Excluded from XML serialization; reads through FirstFeatureLayer, so each access
        /// deserializes the layer string again.
        /// </summary>
        /// <summary>
        /// 输入要素类1
        /// </summary>
        [XmlIgnore]
        public IFeatureClass FirstFeatureClass
        {
            get
            {
                // Throws NullReferenceException when StrFirstFeatureLayer does not deserialize to
                // an IFeatureLayer, because the as-cast then yields null.
                return FirstFeatureLayer.FeatureClass;
            }
        }

        /// <summary>
        /// Same as FirstFeatureClass: every read rebuilds the layer from StrSecondFeatureLayer.
        /// </summary>
        /// <summary>
        /// 输入要素类2
        /// </summary>
        [XmlIgnore]
        public IFeatureClass SecondFeatureClass
        {
            get
            {
                return SecondFeatureLayer.FeatureClass;
            }
        }

        /// <summary>
        /// 输入要素图层1
        /// </summary>
        private string strFirstFeatureLayer;
        /// <summary>
        /// 输入要素类图层1
        /// </summary>
        public string StrFirstFeatureLayer
        {
            // This string is the serialized copy of FirstFeatureLayer; it is what XML
            // serialization writes out and reads back.
            get { return strFirstFeatureLayer; }
            set { strFirstFeatureLayer = value; }
        }

        /// <summary>
        /// Cache of the last layer set or read; the getter overwrites it on every access, so it
        /// never short-cuts the deserialization.
        /// </summary>
        private IFeatureLayer firstFeatureLayer;
        /// <summary>
        /// 输入要素类图层1
        /// </summary>
        [XmlIgnore]
        public IFeatureLayer FirstFeatureLayer
        {
            get
            {
                // A fresh object is deserialized on each get, so two reads return different
                // instances and changes made to one are not seen by the next read.
                firstFeatureLayer = KGIS.Framework.AE.GeoDBAPI.DeSerialzedPersist(strFirstFeatureLayer) as IFeatureLayer;
                return firstFeatureLayer;
            }
            set
            {
                // Only this setter catches failures; on failure the field already holds the new
                // layer while StrFirstFeatureLayer keeps its old value, so the next get returns
                // the old layer.
                try
                {
                    firstFeatureLayer = value;
                    StrFirstFeatureLayer = KGIS.Framework.AE.GeoDBAPI.SerialzedPersist(value);
                }
                catch (System.Exception ex)
                {
                    System.Console.WriteLine("qqq");
                    System.Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Plain in-memory layer with no string backing, so it is lost when the object goes through
        /// XML.
        /// </summary>
        /// <summary>
        /// 输入要素类图层1
        /// </summary>
        [XmlIgnore]
        public IFeatureLayer FirstFeatureLayer2 { get; set; }

        /// <summary>
        /// 输入要素类图层2
        /// </summary>
        private string strSecondFeatureLayer;
        /// <summary>
        /// 输入要素类图层2
        /// </summary>
        public string StrSecondFeatureLayer
        {
            get { return strSecondFeatureLayer; }
            set { strSecondFeatureLayer = value; }
        }

        /// <summary>
        /// Overwritten on every get, like firstFeatureLayer.
        /// </summary>
        private IFeatureLayer secondFeatureLayer;
        /// <summary>
        /// 输入要素类图层2
        /// </summary>
        [XmlIgnore]
        public IFeatureLayer SecondFeatureLayer
        {
            get
            {
                // Null when StrSecondFeatureLayer is null or does not deserialize to a feature
                // layer.
                secondFeatureLayer = KGIS.Framework.AE.GeoDBAPI.DeSerialzedPersist(strSecondFeatureLayer) as IFeatureLayer;
                return secondFeatureLayer;
            }
            set
            {
                // No try/catch here, unlike FirstFeatureLayer, so serialization errors reach the
                // caller.
                secondFeatureLayer = value;
                StrSecondFeatureLayer = KGIS.Framework.AE.GeoDBAPI.SerialzedPersist(value);
            }
        }

        /// <summary>
        /// 输入要素类图层3
        /// </summary>
        private string strThirdFeatureLayer;
        /// <summary>
        /// 输入要素类图层3
        /// </summary>
        public string StrThirdFeatureLayer
        {
            get { return strThirdFeatureLayer; }
            set { strThirdFeatureLayer = value; }
        }


        /// <summary>
        /// Overwritten on every get, like firstFeatureLayer.
        /// </summary>
        private IFeatureLayer thirdFeatureLayer;
        /// <summary>
        /// 输入要素类图层3
        /// </summary>
        [XmlIgnore]
        public IFeatureLayer ThirdFeatureLayer
        {
            get
            {
                // Each read deserializes StrThirdFeatureLayer again.
                thirdFeatureLayer = KGIS.Framework.AE.GeoDBAPI.DeSerialzedPersist(strThirdFeatureLayer) as IFeatureLayer;
                return thirdFeatureLayer;
            }
            set
            {
                thirdFeatureLayer = value;
                StrThirdFeatureLayer = KGIS.Framework.AE.GeoDBAPI.SerialzedPersist(value);
            }
        }

        /// <summary>
        /// 输出要素类路径
        /// </summary>
        public string OutFeatureClassPath { get; set; }
        /// <summary>
        /// 容差
        /// </summary>
        public string Tolerance { get; set; }
        /// <summary>
        ///用于指定一个或多个属性字段，这些字段中的值将从参考输出要素中输出。
        /// </summary>
        public string PreserveAttributes { get; set; }
        /// <summary>
        /// 保留要素部分保留源要素类的哪个部分 用于面保留规则：CLIP - 将保留源要素类中插入面要素相交区域内的部分。 INTERIORS - 将保留源要素类中每个插入面要素内的部分。 DARE_INTERIORS - 将保留源要素类中插入面要素之上或之内的部分。
        /// </summary>
        public string LableFeature { get; set; }
        /// <summary>
        /// 融合属性
        /// </summary>
        public List<string> ListDissolveFiledName { get; set; }
        /// <summary>
        /// 输入投影坐标系Code
        /// </summary>
        public int InputCoordinateSystemCode { get; set; }
        /// <summary>
        /// 输入投影坐标系路径
        /// </summary>
        public string InputCoordinateSystem { get; set; }

        /// <summary>
        /// 输入投影坐标系内存对象
        /// </summary>
        [XmlIgnore]
        public ESRI.ArcGIS.Geometry.ISpatialReference InputSpatialReference { get; set; }

        /// <summary>
        /// 输出投影坐标系路径
        /// </summary>
        public string OutputCoordinateSystem { get; set; }

        /// <summary>
        /// 匹配方式 用于指定一个连接选项，该选项用于标识如何将输入特征与连接特征进行匹配。 如果目标中的属性已存在，则可以选择是否覆盖或用连接特征中的属性值更新值。
        /// </summary>
        public string Match_option { get; set; }

        /// <summary>
        /// 是否获取输出结果
        /// </summary>
        public bool IsGetOutPutFeature { get; set; }
        /// <summary>
        /// 投影参数
        /// </summary>
        public ProjectParamtersClass ParamtersClass { get; set; }
        /// <summary>
        /// 是否拓扑去除线段重叠
        /// </summary>
        public bool quxiaoxianfenge { get; set; }

        /// <summary>
        /// 用以判断被裁切要素是否在裁切要素内部的方式 - CLIP 栅格中的各单元将被裁切。 这是此参数的默认选项。 - INTERSECT 在掩膜外部的任何单元内插入新的值。 - OUTSIDE 在掩膜外部的任何单元内插入新的值。
        /// </summary>
        public string Inside { get; set; }

        /// <summary>
        /// 参数统计计算字段。
        /// </summary>
        public object Statistics_Fields { get; set; }

        /// <summary>
        /// 条件SQL语句
        /// </summary>
        public string Where_clause { get; set; }

        /// <summary>
        /// GP工具类型
        /// </summary>
        public EnumGPType GPType { get; set; }

        /// <summary>
        /// 要素类名
        /// </summary>
        public string FcName { get; set; }

        /// <summary>
        ///   空间叠加分析OVERLAP_TYPE
        /// ONLY_FIRST - 首先输入要素类中的所有特征与输入叠加的第一个要素类的一个特征相交。
        /// ONLY_SECOND - 输入要素类中的所有特征与输入叠加的所有要素类的一个特征相交。
        /// ALL - 第一个输入要素集并集第二个输入要素集。
        /// ONLY_CLOSEST - 输入的第一个要素类中的所有特征与输入叠加的第一个要素类的最近特征相交。
        /// BOTH - 两个输入要素类中的各要素都将写入输出要素类。
        /// </summary>
        public string Overlap_type { get; set; }

        /// <summary>
        /// searchdistance半径范围
        /// </summary>
        public string Search_radius { get; set; }

        /// <summary>
        /// 空间连接JOIN_TYPE参数
        /// KEEP_ALL - 目标要素将被保留，
        /// KEEP_COMMON - 仅保留具有连接要素的结果。
        /// </summary>
        public string Join_type { get; set; }

        /// <summary>
        /// MATCH_OPTION参数
        /// ONE_TO_ONE - 目标要素将与一个或多个连接要素进行匹配，且将为每个匹配要素创建一项。
        /// ONE_TO_MANY - 目标要素将与一个或多个连接要素进行匹配，并将值复制到单个输出要素。
        /// MANY_TO_MANY - 根据给定的搜索条件，每个输入要素将匹配一个或多个连接要素。 输出将仅包含具有匹配项的连接要素，并将为每个匹配项创建一个单独的要素。
        /// CLOSEST - 输出要素将被写入到与输入要素最接近的要素。
        /// </summary>
        public bool JOIN_ONE_TO_ONE { get; set; }
        /// <summary>
        /// 面转面MULTI_PART参数 SINGLE_PART MULTI_PART
        /// </summary>
        public bool Multi_part { get; set; }
        /// <summary>
        /// 临时GDB路径
        /// </summary>
        public string TempGDBPath { get; set; }
        /// <summary>
        /// 行政区代码
        /// </summary>
        public string XZQDM { get; set; }
    }

    /// <summary>
    /// Carries layer names or paths as strings only, so the whole object serializes to XML without
    /// ArcObjects references.
    /// </summary>
    public class ParmForDLTB
    {
        /// <summary>
        /// 变更地类图斑图层
        /// </summary>
        public string StrBG_TBLay { get; set; }

        /// <summary>
        /// 年初地类图斑图层
        /// </summary>
        public string StrJC_TBLay { get; set; }

        /// <summary>
        /// 年初行政区图层
        /// </summary>
        public string StrJC_XZQLay { get; set; }

        /// <summary>
        /// 年初村级调查区图层
        /// </summary>
        public string StrJC_CJDCQLay { get; set; }
        /// <summary>
        /// 年初城镇村等用地图层
        /// </summary>
        public string StrJC_CZCLay { get; set; }

        /// <summary>
        /// 年初行政区界线图层
        /// </summary>
        public string StrJC_XZQJXLay { get; set; }

        /// <summary>
        /// 年初村级调查区界线图层
        /// </summary>
        public string StrJC_CJDCQJXLay { get; set; }

        /// <summary>
        /// 年初耕地等别图层
        /// </summary>
        public string StrJC_GDDBLay { get; set; }

        /// <summary>
        /// 更新地类图斑图层
        /// </summary>
        public string StrGX_TBLay { get; set; }
        /// <summary>
        /// 地类图斑更新过程图层
        /// </summary>
        public string StrGXGC_TBLay { get; set; }

        /// <summary>
        /// 更新行政区图层
        /// </summary>
        public string StrGX_XZQLay { get; set; }
        /// <summary>
        /// 行政区更新过程图层
        /// </summary>
        public string StrGXGC_XZQLay { get; set; }
        /// <summary>
        /// 更新村级调查区图层
        /// </summary>
        public string StrGX_CJDCQLay { get; set; }
        /// <summary>
        /// 村级调查区更新过程图层
        /// </summary>
        public string StrGXGC_CJDCQLay { get; set; }
        /// <summary>
        /// 更新城镇村等用地图层
        /// </summary>
        public string StrGX_CZCLay { get; set; }
        /// <summary>
        /// 城镇村等用地更新过程图层
        /// </summary>
        public string StrGXGC_CZCLay { get; set; }
        /// <summary>
        /// 更新耕地等别图层
        /// </summary>
        public string StrGX_GDDBLay { get; set; }
        /// <summary>
        /// 更新行政区界线图层
        /// </summary>
        public string StrGX_XZQJXLay { get; set; }
        /// <summary>
        /// 更新村级调查区界线图层
        /// </summary>
        public string StrGX_CJDCQJXLay { get; set; }

        /// <summary>
        /// 坐落单位变更信息
        /// </summary>
        public string StrListZLXXInfo { get; set; }

        /// <summary>
        /// 年末数据图层
        /// </summary>
        public string StrNMLayer { get; set; }

        /// <summary>
        /// 年末地类图斑图层
        /// </summary>
        public string StrNMTBLayer { get; set; }

        /// <summary>
        /// 工程目录
        /// </summary>
        public string ProjDir { get; set; }

        /// <summary>
        /// 变更前行政区代码
        /// </summary> 
        public string XZQDM { get; set; }
    }

    public class ParmConvert
    {
        /// <summary>
        /// The constructor copies nothing from parm, so every property starts null; it dereferences
        /// parm, so a null argument throws.
        /// </summary>
        public ParmConvert(ParmForDLTB parm) 
        {
            if(!string.IsNullOrWhiteSpace(parm.StrBG_TBLay))
            {
            }
        }

        public string StrBGLayer { get; set; }

        public string StrJCLayer { get; set; }

        public string StrJCJXLayer { get; set; }

        public string StrGXLayer { get; set; }
        public string StrGXGCLay { get; set; }

        public string StrJXGXLayer { get; set; }

        public string StrNMLayer { get; set; }

        public string StrNMTBLayer { get; set; }

        public string ProjDir { get; set; }

        public string XZQDM { get; set; }
    }


    public class ParmForGP
    {
        /// <summary>
        /// 输入要素类路径1
        /// </summary>
        public string InFeaturePath { get; set; }
        /// <summary>
        /// 输入要素类路径2
        /// </summary>
        public string InFeaturePath2 { get; set; }
        /// <summary>
        /// 输出要素类路径
        /// </summary>
        public string OutFeaturePath { get; set; }
        /// <summary>
        /// feild列名
        /// </summary>
        public string Columns { get; set; }
        /// <summary>
        /// gp类型
        /// </summary>
        public string GPType { get; set; }

    }

    /// <summary>
    /// 投影参数结构定义
    /// </summary>
    public class ProjectParamtersClass
    {
        /// <summary>
        /// Plain serializable values describing a projection and its datum shift; nothing in this
        /// class checks or applies them.
        /// </summary>
        public string CustomGeographicTransformationName { get; set; }
        public string CustomGeographicTransformationMethod { get; set; }
        public int Code { get; set; }
        public string Name { get; set; }
        /// <summary>
        ///X平移
        /// </summary>
        public double XTranslation { get; set; }
        /// <summary>
        /// Y平移
        /// </summary>
        public double YTranslation { get; set; }
        /// <summary>
        /// Z平移
        /// </summary>
        public double ZTranslation { get; set; }
        public double XRotate { get; set; }
        public double YRotate { get; set; }
        public double ZRotate { get; set; }
        public double ScaleFactor { get; set; }
    }

}
