using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using KGIS.Framework.AE;

namespace IDGForNDBG
{
    /// <summary>
    /// 三库（变更库、增量库、年末库）及 OpenDB 打开的各图层
    /// </summary>
    public class DBLayerSourceHelper
    {
        /// <summary>
        /// 变更库
        /// </summary>
        public IWorkspaceAPI BgWsAPI { get; set; }
        /// <summary>
        /// 增量库
        /// </summary>
        public IWorkspaceAPI ZlWsAPI { get; set; }
        /// <summary>
        /// 年末库
        /// </summary>
        public IWorkspaceAPI NmWsAPI { get; set; }
        /// <summary>
        /// 变更库地类图斑（DLTBBG）
        /// </summary>
        public IFeatureLayer BgTbLayer { get; set; }
        /// <summary>
        /// 增量村级调查区界线（CJDCQJXGX）
        /// </summary>
        public IFeatureLayer GxCjdcqJxLayer { get; set; }
        /// <summary>
        /// 增量村级调查区（CJDCQGX）
        /// </summary>
        public IFeatureLayer GxCjdcqLayer { get; set; }
        /// <summary>
        /// 增量坡度图（PDTGX）
        /// </summary>
        public IFeatureLayer GxPdtLayer { get; set; }
        /// <summary>
        /// 增量地类图斑（DLTBGX）
        /// </summary>
        public IFeatureLayer GxTbLayer { get; set; }
        /// <summary>
        /// 增量行政区界线（XZQJXGX）
        /// </summary>
        public IFeatureLayer GxXzqJxLayer { get; set; }
        /// <summary>
        /// 增量行政区（XZQGX）
        /// </summary>
        public IFeatureLayer GxXzqLayer { get; set; }
        /// <summary>
        /// 村级调查区更新过程（CJDCQGXGC）
        /// </summary>
        public IFeatureLayer GxgcCjdcqLayer { get; set; }
        /// <summary>
        /// 地类图斑更新过程（DLTBGXGC）
        /// </summary>
        public IFeatureLayer GxgcTBLayer { get; set; }
        /// <summary>
        /// 行政区更新过程（XZQGXGC）
        /// </summary>
        public IFeatureLayer GxgcXzqLayer { get; set; }
        /// <summary>
        /// 年初村级调查区界线
        /// </summary>
        public IFeatureLayer JcCjdcqJxLayer { get; set; }
        /// <summary>
        /// 年初村级调查区
        /// </summary>
        public IFeatureLayer JcCjdcqLayer { get; set; }
        /// <summary>
        /// 年初坡度图
        /// </summary>
        public IFeatureLayer JcPdtLayer { get; set; }
        /// <summary>
        /// 年初地类图斑
        /// </summary>
        public IFeatureLayer JcTbLayer { get; set; }
        /// <summary>
        /// 年初行政区界线
        /// </summary>
        public IFeatureLayer JcXzqJxLayer { get; set; }
        /// <summary>
        /// 年初行政区
        /// </summary>
        public IFeatureLayer JcXzqLayer { get; set; }
        /// <summary>
        /// 年末地类图斑（DLTB_NMK）
        /// </summary>
        public IFeatureLayer NmTbLayer { get; set; }

        /// <summary>
        /// 打开工作空间中的要素类；工作空间未打开或要素类不存在时返回 null。
        /// </summary>
        public IFeatureLayer OpenLayer(IWorkspaceAPI workspaceAPI, string featureClassName)
        {
            return OpenFeatureLayer(workspaceAPI, featureClassName);
        }

        internal static IFeatureLayer OpenFeatureLayer(IWorkspaceAPI workspaceAPI, string featureClassName)
        {
            if (workspaceAPI == null || workspaceAPI.CurrentWorkspace == null || string.IsNullOrWhiteSpace(featureClassName))
                return null;
            if (!(workspaceAPI.CurrentWorkspace as IWorkspace2).get_NameExists(esriDatasetType.esriDTFeatureClass, featureClassName))
                return null;
            return new FeatureLayerClass() { FeatureClass = workspaceAPI.OpenFeatureClass(featureClassName).FeatureClass };
        }
    }
}
