/*
 * Keeps the state shared by the increment-extraction classes: wrappers for three workspaces, plus
 * a set of feature layers. Each layer sits in a protected field that derived classes assign, and a
 * matching property exposes it. The two OpenLayer overloads open a feature class in one of two
 * ways: from a layer configuration, which is treated as a file geodatabase and renamed after the
 * configuration, or from a workspace wrapper the caller already holds. CreateTempDB builds a fresh
 * scratch directory for each run from template files. GetTime reports the seconds elapsed since a
 * start time, as text.
 */
using System;
using System.Collections.Generic;
using Kingo.PluginServiceInterface.Model;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using KGIS.Framework.AE;
using KGIS.Framework.AE.Enum;
using KGIS.Framework.Utils;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.Geoprocessing;
using System.Data.SQLite;
using System.Data;
using KGIS.Framework.DBOperator;
using ESRI.ArcGIS.esriSystem;
using Kingo.PluginServiceInterface;
using System.IO;
namespace IDGForNDBG
{
    /// <summary>
    /// 地区拆分ID工作生成基类
    /// </summary>
    public abstract class BaseIDG
    {
        /// <summary>
        /// 按坐落单位拆分子工作线程委托
        /// </summary>
        public Delegate2<IWorkspace, string, IWorkspace, string, Func<SQLiteDataReader, Dictionary<string, string>>> ZLWDParentProcessPartDataEvent;

        /// <summary>
        /// 国有地区数据处理后事件
        /// </summary>
        public Action<DataTable , SQLiteDataReader, string, string, string, Dictionary<string, string>> GYDDataProcessedEvent;

        /// <summary>
        /// 集体地区数据处理后事件
        /// </summary>
        public Action<DataTable , SQLiteDataReader, string, string, string, Dictionary<string, string>> JTDDataProcessedEvent;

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
        protected IFeatureLayer _bgTbLayer;
        /// <summary>
        /// Most layer properties have only a getter, so these layers can only be set by derived
        /// classes writing the protected field, for example with the result of OpenLayer.
        /// </summary>
        public IFeatureLayer BgTbLayer
        {
            get { return _bgTbLayer; }
        }

        /// <summary>
        /// 增量村级调查区界线（CJDCQJXGX）
        /// </summary>
        protected IFeatureLayer _gxCjdcqJxLayer;
        public IFeatureLayer GxCjdcqJxLayer
        {
            get { return _gxCjdcqJxLayer; }
        }

        /// <summary>
        /// 增量村级调查区（CJDCQGX）
        /// </summary>
        protected IFeatureLayer _gxCjdcqLayer;
        public IFeatureLayer GxCjdcqLayer
        {
            get { return _gxCjdcqLayer; }
        }

        /// <summary>
        /// 增量城镇村等用地（CZCDYDGX）
        /// </summary>
        protected IFeatureLayer _gxCzcLayer;
        public IFeatureLayer GxCzcLayer
        {
            get { return _gxCzcLayer; }
        }

        /// <summary>
        /// 增量耕地等别（GDDBGX）
        /// </summary>
        protected IFeatureLayer _gxGddbLayer;
        public IFeatureLayer GxGddbLayer
        {
            get { return _gxGddbLayer; }
        }

        /// <summary>
        /// 增量坡度图（PDTGX）
        /// </summary>
        protected IFeatureLayer _gxPdtLayer;
        public IFeatureLayer GxPdtLayer
        {
            get { return _gxPdtLayer; }
        }

        /// <summary>
        /// 增量地类图斑（DLTBGX）
        /// </summary>
        protected IFeatureLayer _gxTbLayer;
        public IFeatureLayer GxTbLayer
        {
            get { return _gxTbLayer; }
        }

        /// <summary>
        /// 增量行政区界线（XZQJXGX）
        /// </summary>
        protected IFeatureLayer _gxXzqJxLayer;
        public IFeatureLayer GxXzqJxLayer
        {
            get { return _gxXzqJxLayer; }
        }

        /// <summary>
        /// 增量行政区（XZQGX）
        /// </summary>
        protected IFeatureLayer _gxXzqLayer;
        public IFeatureLayer GxXzqLayer
        {
            get { return _gxXzqLayer; }
        }

        /// <summary>
        /// 村级调查区更新过程（CJDCQGXGC）
        /// </summary>
        protected IFeatureLayer _gxgcCjdcqLayer;
        public IFeatureLayer GxgcCjdcqLayer
        {
            get { return _gxgcCjdcqLayer; }
        }

        /// <summary>
        /// 城镇村等用地更新过程（CZCDYDGXGC）
        /// </summary>
        protected IFeatureLayer _gxgcCzcLayer;
        public IFeatureLayer GxgcCzcLayer
        {
            get { return _gxgcCzcLayer; }
        }

        /// <summary>
        /// 地类图斑更新过程（DLTBGXGC）
        /// </summary>
        protected IFeatureLayer _gxgcTBLayer;
        public IFeatureLayer GxgcTBLayer
        {
            get { return _gxgcTBLayer; }
        }

        /// <summary>
        /// 行政区更新过程（XZQGXGC）
        /// </summary>
        protected IFeatureLayer _gxgcXzqLayer;
        public IFeatureLayer GxgcXzqLayer
        {
            get { return _gxgcXzqLayer; }
        }

        /// <summary>
        /// 年初村级调查区界线
        /// </summary>
        protected IFeatureLayer _jcCjdcqJxLayer;
        public IFeatureLayer JcCjdcqJxLayer
        {
            get { return _jcCjdcqJxLayer; }
        }

        /// <summary>
        /// 年初村级调查区
        /// </summary>
        protected IFeatureLayer _jcCjdcqLayer;
        /// <summary>
        /// This property and JcXzqLayer are the only layers with a setter, so a caller outside the
        /// class hierarchy can supply them directly.
        /// </summary>
        public IFeatureLayer JcCjdcqLayer
        {
            get { return _jcCjdcqLayer; }
            set { _jcCjdcqLayer = value; }
        }

        /// <summary>
        /// 年初城镇村等用地
        /// </summary>
        protected IFeatureLayer _jcCzcLayer;
        public IFeatureLayer JcCzcLayer
        {
            get { return _jcCzcLayer; }
        }

        /// <summary>
        /// 年初耕地等别
        /// </summary>
        protected IFeatureLayer _jcGddbLayer;
        public IFeatureLayer JcGddbLayer
        {
            get { return _jcGddbLayer; }
        }

        /// <summary>
        /// 年初坡度图
        /// </summary>
        protected IFeatureLayer _jcPdtLayer;
        public IFeatureLayer JcPdtLayer
        {
            get { return _jcPdtLayer; }
        }

        /// <summary>
        /// 年初地类图斑
        /// </summary>
        protected IFeatureLayer _jcTbLayer;
        public IFeatureLayer JcTbLayer
        {
            get { return _jcTbLayer; }
        }

        /// <summary>
        /// 年初行政区界线
        /// </summary>
        protected IFeatureLayer _jcXzqJxLayer;
        public IFeatureLayer JcXzqJxLayer
        {
            get { return _jcXzqJxLayer; }
        }

        /// <summary>
        /// 年初行政区
        /// </summary>
        protected IFeatureLayer _jcXzqLayer;
        public IFeatureLayer JcXzqLayer
        {
            get { return _jcXzqLayer; }
            set { _jcXzqLayer = value; }
        }

        /// <summary>
        /// 年末地类图斑（DLTB_NMK）
        /// </summary>
        protected IFeatureLayer _nmTbLayer;
        public IFeatureLayer NmTbLayer
        {
            get { return _nmTbLayer; }
        }

        /// <summary>
        /// 按图层配置打开图层；配置为空或要素类不存在时返回 null。
        /// </summary>
        public IFeatureLayer OpenLayer(LayerCfg layerCfg)
        {
            // A missing configuration or a blank FcPath returns null before any workspace is
            // opened, so callers must check the result.
            if (layerCfg == null || string.IsNullOrWhiteSpace(layerCfg.FcPath))
                return null;
            // The configured path is always opened as a file geodatabase. When a layer comes back,
            // its name is replaced with the configuration's LayerName, so the displayed name comes
            // from the configuration, not from the feature class.
            IFeatureLayer layer = OpenLayer(new WorkspaceAPI(layerCfg.FcPath, WorkspaceTypeEnum.FileGDB), layerCfg.FcName);
            if (layer != null)
                layer.Name = layerCfg.LayerName;
            return layer;
        }

        /// <summary>
        /// 打开工作空间中的要素类；工作空间未打开或要素类不存在时返回 null。
        /// </summary>
        public IFeatureLayer OpenLayer(IWorkspaceAPI workspaceAPI, string featureClassName)
        {
            return DBLayerSourceHelper.OpenFeatureLayer(workspaceAPI, featureClassName);
        }

        /// <summary>
        /// 在程序的 Temp 目录（pParentDir 不为空时在该目录）下新建本次运行的临时目录，
        /// 内含模板复制来的 TempGDB.gdb 与 Temp.sqlite，返回该目录。
        /// </summary>
        public string CreateTempDB(string pName, string pParentDir)
        {
            // With no parent given, runs are created under a Temp folder beside the application.
            string parent = string.IsNullOrWhiteSpace(pParentDir) ? Path.Combine(SysAppPath.GetCurrentAppPath(), "Temp") : pParentDir;
            // The folder name joins pName, the local time as yyyyMMddHHmmss and the first 8 hex
            // characters of a new GUID. For example, pName "DLTB" gives "DLTB_<timestamp>_<8
            // hex>". The GUID part keeps two calls made in the same second apart.
            string dir = Path.Combine(parent, pName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            string template = Path.Combine(SysAppPath.GetCurrentAppPath(), "Template");
            string gdb = Path.Combine(dir, "TempGDB.gdb");
            // One call creates the run directory, any missing parents and the TempGDB.gdb
            // subfolder.
            Directory.CreateDirectory(gdb);
            // GetFiles is not recursive, so only the template geodatabase's top-level files are
            // copied. File.Copy does not overwrite, which is fine here because the folder is new.
            // A missing Template folder makes this throw.
            foreach (string file in Directory.GetFiles(Path.Combine(template, "TempGDB.gdb")))
                File.Copy(file, Path.Combine(gdb, Path.GetFileName(file)));
            // The template is named Temp.db but is copied as Temp.sqlite. The returned directory
            // is the parent of both copies.
            File.Copy(Path.Combine(template, "Temp.db"), Path.Combine(dir, "Temp.sqlite"));
            return dir;
        }

        /// <summary>
        /// 从 timeA 到现在的秒数
        /// </summary>
        public string GetTime(DateTime timeA)
        {
            // TotalSeconds is a double formatted with the current culture. For example, two and a
            // half seconds gives "2.5", or "2,5" in cultures that use a decimal comma.
            return (DateTime.Now - timeA).TotalSeconds.ToString();
        }
    }
}
