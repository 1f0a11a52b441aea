using System;
using System.Collections.Generic;
using Kingo.PluginServiceInterface.Model;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using KGIS.Framework.AE;
using KGIS.Framework.Utils;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.Geoprocessing;
using System.Data.SQLite;
using System.Data;
using KGIS.Framework.DBOperator;
using ESRI.ArcGIS.esriSystem;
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
    }
}
