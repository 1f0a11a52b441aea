/*
 * Builds the region update data in the ZL workspace by comparing year-end region polygons against
 * the start-of-year regions. Execute queues ExeXZQ on a worker thread. ExeXZQ calls OpenDB to open
 * the workspaces and layers, dissolves the year-end parcel layer into region polygons, names them
 * from a code dictionary and copies them into XZQGX. It then calls GenerateGxgcDataForXZQ, which
 * fills XZQGXGC through SetAttribueForXZQ, and finally XZQExtractExe, which rebuilds the boundary
 * layer XZQJXGX around the changed area. Intermediate classes live in a scratch file geodatabase
 * at TempGDBPath. The identifier helpers read the project CODE from IDGParm, which ExeXZQ sets
 * first, and boundary numbering runs through strXZQJXMaxBSM.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.esriSystem;
using System.IO;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Kingo.PluginServiceInterface;
using System.Data;
using System.Xml.Linq;
using System.Linq;
using System;
using KGIS.Framework.ThreadManager;
using Kingo.ThreadManager;
using KGIS.Framework.AE;
using Kingo.PluginServiceInterface.Model;
using KGIS.Framework.Platform;
using KGIS.Framework.DBOperator;
using IDEParameter;
using KGIS.Framework.AE.Enum;
using KGIS.Framework.AE.ExtensionMethod;
using KGIS.Framework.Utils;
using System.Data.SQLite;
using System.Diagnostics;
using KGIS.Framework.Utils.Const;
using KGIS.Framework.Utils.Utility;

namespace IDGForNDBG
{
    /// <summary>
    /// The layer and workspace members used here, such as JcXzqLayer, GxXzqLayer, GxgcXzqLayer and
    /// NmTbLayer, come from BaseIDG, and OpenDB assigns them through its underscore fields. Each
    /// run overwrites the scratch paths and IDGParm on the instance, so two runs that share an
    /// instance also share that state.
    /// </summary>
    public class XZQ_IDGHelper2 : BaseIDG
    {
        public string IDataChangeName
        {
            get { return "XZQ_IDGHelper"; }
        }

        /// <summary>
        /// Scratch file geodatabase inside TempDir. TempXZQGX, JC_XZQ, XZQGX_TEMP, the scratch
        /// XZQGX, XZQGX_JC, XZQGX_JX and XZQGXJX_Unsplit are all written here, and
        /// GenerateGxgcDataForXZQ passes the same path on to its helper.
        /// </summary>
        private string TempGDBPath = string.Empty;
        private string TempDBPath = string.Empty;
        private string TempDir = string.Empty;
        /// <summary>
        /// Parameter of the current run, stored by ExeXZQ. InsertXZQGXFeature, SetMaxBSM,
        /// SetAttribueForXZQ and GetNewBSM read IDGParm.PrjInfo.CODE from it when they build
        /// identifiers. They therefore throw a NullReferenceException if they reach that code
        /// before ExeXZQ has set this field.
        /// </summary>
        IDGParameter IDGParm = null;

        #region 提取行政区差异
        /// <summary>
        /// 行政区初始化
        /// </summary>
        /// <param name="pParm"></param>
        public void Execute(IDGParameter pParm)
        {
            // Returns immediately and runs ExeXZQ on the framework thread manager. Exceptions
            // raised inside ExeXZQ surface on that worker, not to the caller of Execute.
            KGIS.Framework.ThreadManager.ThreadManager.Instance.QueueUserWorkItem(new WaitCallback(ExeXZQ), pParm, null, 10000);
        }

        public void ExeXZQ(object obj)
        {
            // ExeXZQ reads its parameter back from TaskParameter.Data, so the object it receives
            // must be a TaskParameter. With any other type the as-cast yields null and reading
            // Data throws before any work starts.
            IDGParameter pParm = (obj as TaskParameter).Data as IDGParameter;
            IDGParm = pParm;
            Console.WriteLine("Log:正在进行行政区数据提取，请稍候...");
            IFeatureLayer nmJC = null;
            try
            {
                GPParamClass gpParam = new GPParamClass();

                // The scratch folder comes from CreateTempDB, and both scratch paths are derived
                // from it. This must happen before any geoprocessing output path below is built
                // from TempGDBPath.
                TempDir = CreateTempDB("XZQ", "");
                TempGDBPath = Path.Combine(TempDir, "TempGDB.gdb");
                TempDBPath = TempDir + "\\Temp.sqlite";

                // OpenDB must run before anything reads NmTbLayer, JcXzqLayer, GxXzqLayer or the
                // other layer members. It throws when the layer configuration or a required layer
                // is missing, and the outer catch passes that on.
                OpenDB(pParm);

                #region 获取权属字典
                IRDBHelper helper = null;
                List<KGIS.Framework.Platform.DataDicTionary> XZQDic = null;
                // The code dictionary is optional. Any failure while reading the Sys_Dicdetail
                // rows with OWNERDIC=1 from BGTJ.sqlite in the project folder is logged and leaves
                // XZQDic null, and the only effect later is that XZQMC is not filled.
                try
                {
                    helper = RDBFactory.CreateDbHelper(Path.Combine(pParm.PrjInfo.ProjDir, "BGTJ.sqlite"), DatabaseType.SqlitePath);
                    DataTable dt = helper.ExecuteDatatable("Dic", string.Format("SELECT * from Sys_Dicdetail where OWNERDIC=1"), true);
                    XZQDic = dt.ToList<KGIS.Framework.Platform.DataDicTionary>();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Err:获取权属字典失败！" + ex.Message);
                    LogAPI.Debug(ex);
                }
                finally
                {
                    // DisConnect runs in finally, so the SQLite connection is closed whether the
                    // query succeeded or failed. helper is still null here if CreateDbHelper
                    // itself threw.
                    if (helper != null)
                        helper.DisConnect();
                }
                #endregion

                // The dissolve keeps one polygon for each distinct pair of XZQDM and MSSM among
                // the year-end parcels. Two parcels with the same XZQDM but different MSSM
                // therefore stay as separate polygons.
                List<string> fieldNames = new List<string>() { "XZQDM" ,"MSSM"};

                #region 新生成行政区数据 临时库
                // Dissolves the year-end parcel layer into TempXZQGX in the scratch GDB. nmJC is
                // passed by ref and is used afterwards as the output layer, so the loop below
                // edits this scratch result and not the parcel data.
                GPParamClass gpParmClass = new GPParamClass();
                gpParmClass.FirstFeatureLayer = NmTbLayer;
                gpParmClass.OutFeatureClassPath = TempGDBPath + "\\TempXZQGX";
                gpParmClass.IsGetOutPutFeature = true;
                gpParmClass.ListDissolveFiledName = fieldNames;
                gpParmClass.GPType = EnumGPType.Dissolve;
                GPHelper gpHelper = GPHelper.Instance;
                gpHelper.ExeGPForProces(gpParmClass, ref nmJC);
                #endregion

                #region 年初行政区导出至临时库
                // Copies the start-of-year regions into the scratch GDB as JC_XZQ and points
                // JcXzqLayer at that copy. GenerateGxgcDataForXZQ and XZQExtractExe then work
                // against the copy, while JcXzqJxLayer still refers to the boundary layer opened
                // by OpenDB.
                IFeatureLayer pJCLayerUnsplit = null;
                gpParmClass = new GPParamClass();
                gpParmClass.FirstFeatureLayer = JcXzqLayer;
                gpParmClass.OutFeatureClassPath = TempGDBPath;
                gpParmClass.IsGetOutPutFeature = true;
                gpParmClass.FcName = "JC_XZQ";
                gpParmClass.GPType = EnumGPType.FcToFc;
                gpHelper.ExeGPForProces(gpParmClass, ref pJCLayerUnsplit);
                JcXzqLayer = pJCLayerUnsplit;
                #endregion

                #region 行政区数据处理

                IFeature nmJCFeature = null;
                IFeature pJCFeature = null;

                // FindField returns -1 for a missing field, and get_Value(-1) would throw in the
                // loop below. The dissolve output carries XZQDM because it is one of the dissolve
                // fields.
                int nmXzqdm = nmJC.FeatureClass.FindField("XZQDM");
                int nmMs = nmJC.FeatureClass.FindField("MSSM");
                int nmHdmc = nmJC.FeatureClass.FindField("HDMC");
                int nmmj = nmJC.FeatureClass.FindField("SHAPE_AREA");
                int nmFacelength = nmJC.FeatureClass.FindField("SHAPE_LENGTH");

                int pXzqdm = JcXzqLayer.FeatureClass.FindField("XZQDM");
                int pMs = JcXzqLayer.FeatureClass.FindField("MSSM");
                int pHdmc = JcXzqLayer.FeatureClass.FindField("HDMC");
                int pmj = JcXzqLayer.FeatureClass.FindField("SHAPE_AREA");
                int pFacelength = JcXzqLayer.FeatureClass.FindField("SHAPE_LENGTH");

                int gxTZLX = nmJC.FeatureClass.FindField("XZQTZLX");

                string xzqdm = string.Empty;
                string tbbh = string.Empty;
                string bsm = string.Empty;
                string bghbsm = string.Empty;

                List<string> BSMList = new List<string>();

                int oid = 0;
                ITable gxTable = GxXzqLayer.FeatureClass as ITable;
                // Empties XZQGX in the ZL workspace before it is refilled from the dissolve
                // result, so a rerun does not append a second copy of the year-end regions.
                gxTable.DeleteSearchedRows(null);
                FeatureClassAPI nmJCAPI = new FeatureClassAPI(nmJC.FeatureClass);
                // A dissolve output holds only the dissolve fields and the shape fields. These
                // fields are added so its schema matches more of XZQGX before FcToFc copies it
                // there, and XZQMC has to exist before the loop below writes names into it.
                nmJCAPI.AddField("BSM", esriFieldType.esriFieldTypeString, "标识码");
                nmJCAPI.AddField("GXSJ", esriFieldType.esriFieldTypeDate, "更新时间");
                nmJCAPI.AddField("XZQMC", esriFieldType.esriFieldTypeString, "行政区名称");
                nmJCAPI.AddField("HDMC", esriFieldType.esriFieldTypeString, "海岛名称");
                nmJCAPI.AddField("DCMJ", esriFieldType.esriFieldTypeDouble ,"调查面积");
                // This is an update cursor with recycling on. nmJCFeature is the same object on
                // every pass, so it is written back with UpdateFeature inside the loop and is
                // never kept after NextFeature.
                IFeatureCursor nmJCCursor = nmJC.FeatureClass.Update(null, true);
                int nmXZQMCIndex = nmJC.FeatureClass.FindField("XZQMC");
                while ((nmJCFeature = nmJCCursor.NextFeature()) != null)
                {
                    string nmJCXzqdm = nmJCFeature.get_Value(nmXzqdm).ToTrim();
                    if (XZQDic != null)
                    {
                        // The lookup matches CODE exactly against the trimmed XZQDM. A code that
                        // is not in the dictionary leaves XZQMC empty, and when several dictionary
                        // rows share a CODE, the first one wins.
                        KGIS.Framework.Platform.DataDicTionary pDDic = XZQDic.FirstOrDefault(d => d.CODE == nmJCXzqdm);
                        if (pDDic != null)
                        {
                            nmJCFeature.set_Value(nmXZQMCIndex, pDDic.NAME);
                        }
                    }
                    nmJCCursor.UpdateFeature(nmJCFeature);
                }
                // Flush pushes any buffered edits into the dissolved class before FcToFc copies
                // it, with a null filter, into the now empty XZQGX.
                nmJCCursor.Flush();
                nmJCAPI.FcToFc(GxXzqLayer.FeatureClass, null, false);

                GenerateGxgcDataForXZQ(pParm);

                // XZQGXGC is filled by GenerateGxgcDataForXZQ. When it holds no features, XZQGX is
                // emptied again and XZQExtractExe is not called, so XZQJXGX is not rebuilt in that
                // case.
                int count = GxgcXzqLayer.FeatureClass.FeatureCount(null);
                if (count == 0)
                {
                    (GxXzqLayer.FeatureClass as ITable).DeleteSearchedRows(null);
                }
                else
                {
                    XZQExtractExe(pParm);
                }
                #endregion
                Console.WriteLine("Log:行政区数据提取完成。");
            }
            catch (Exception ex)
            {
                // Prints a short failure line and rethrows, so the exception reaches the worker
                // thread that runs ExeXZQ.
                Console.WriteLine("Log:行政区数据提取失败");
                throw ex;
            }

        }

        /// <summary>
        /// Loads the layer configuration and opens every workspace and layer the extraction uses.
        /// The first missing piece throws an exception whose message starts with Err:, and nothing
        /// opened before that point is closed here.
        /// </summary>
        public void OpenDB(IDGParameter parm)
        {
            try
            {
                LayerCfg layerCfg = null;
                // PrjInfo.TempData holds the layer configuration as Base64 text. The bytes are
                // decoded with the system default code page before deserialising, so they must
                // have been encoded with that same code page.
                if (parm.PrjInfo!=null&&!string.IsNullOrWhiteSpace(parm.PrjInfo.TempData))
                {
                    byte[] outputb = Convert.FromBase64String(parm.PrjInfo.TempData);
                    string orgStr = System.Text.Encoding.Default.GetString(outputb);
                    layerCfg = SerializeAPI.DeserializeToObject<Kingo.PluginServiceInterface.LayerCfg>(orgStr);
                }
                // A null PrjInfo or an empty TempData leaves layerCfg null and ends the method
                // here, so the PrjInfo reads below never meet a null PrjInfo.
                if (layerCfg == null)
                {
                    throw new Exception("Err:获取图层信息失败！");
                }

                string bgDataBaseDir = parm.PrjInfo.BGDatabase;
                string zlDataBaseDir = parm.PrjInfo.ZLDatabase;
                string nmDataBaseDir = parm.PrjInfo.NMDatabase;

                // BGDatabase and ZLDatabase must open as file geodatabases. NMDatabase is opened
                // without this null check, and NmWsAPI is only used when NmTbLayer still has to be
                // opened.
                BgWsAPI = new WorkspaceAPI(bgDataBaseDir, WorkspaceTypeEnum.FileGDB);
                if (BgWsAPI.CurrentWorkspace == null)
                {
                    throw new Exception("Err:打开变更数据库失败！");
                }

                ZlWsAPI = new WorkspaceAPI(zlDataBaseDir, WorkspaceTypeEnum.FileGDB);
                if (ZlWsAPI.CurrentWorkspace == null)
                {
                    throw new Exception("Err:打开增量数据库失败！");
                }

                NmWsAPI = new WorkspaceAPI(nmDataBaseDir, WorkspaceTypeEnum.FileGDB);


                // Start-of-year layers are found by matching LayerName on the result of GetAllItem
                // under the 年初数据 group. A renamed layer in the configuration therefore no longer
                // matches the names used below.
                LayerCfg nmc = layerCfg.Layers.FirstOrDefault(f => f.LayerName == "年初数据");
                if (nmc == null)
                {
                    throw new Exception("Err:获取年初数据库失败！");
                }
                var pLayerCgfs = nmc.GetAllItem();

                // The start-of-year parcel layer is opened, and required, only when ExeDLTB is
                // set. The region layer and the region-boundary layer are required on every run.
                if (parm.ExeDLTB)
                {
                    var JCTB = pLayerCgfs.FirstOrDefault(f => f.LayerName == "地类图斑");
                    _jcTbLayer = OpenLayer(JCTB);
                    if(_jcTbLayer ==null)
                    {
                        throw new Exception("Err:获取年初地类图斑数据失败！");
                    }
                }


                var JCXZQ = pLayerCgfs.FirstOrDefault(f => f.LayerName == "行政区");
                _jcXzqLayer = OpenLayer(JCXZQ);
                if (_jcXzqLayer == null)
                    throw new Exception("Err:获取年初行政区数据失败！");


                var JCXZQJX = pLayerCgfs.FirstOrDefault(f => f.LayerName == "行政区界线");
                _jcXzqJxLayer = OpenLayer(JCXZQJX);
                if (_jcXzqJxLayer == null)
                    throw new Exception("Err:获取年初行政区界线数据失败！");

                // The four update layers are opened from the ZL workspace by class name and are
                // not null-checked here.
                _gxXzqLayer = OpenLayer(ZlWsAPI, "XZQGX");

                _gxgcXzqLayer = OpenLayer(ZlWsAPI, "XZQGXGC");

                _gxXzqJxLayer = OpenLayer(ZlWsAPI, "XZQJXGX");

                _gxgcTBLayer = OpenLayer(ZlWsAPI, "DLTBGXGC");

                // An NmTbLayer that was already set before OpenDB runs is kept. DLTB_NMK is opened
                // from NmWsAPI only when no layer is set.
                if(_nmTbLayer ==null)
                    _nmTbLayer = OpenLayer(NmWsAPI, "DLTB_NMK");

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion


        #region Old
        /// <summary>
        /// Rebuilds XZQJXGX from the changed area in several steps. The process polygons are
        /// merged, and the start-of-year regions they touch are cut around the changed polygons to
        /// form a closed patch. The patch outlines become lines tagged with their left and right
        /// polygon OIDs. Each line is then compared with the start-of-year boundaries and written
        /// with BGXW 0, 3 or 4 through InsertXZQGXFeature.
        /// </summary>
        public void XZQExtractExe(IDGParameter pParm)
        {
            bool isSkip = false;
            IFeatureClass pGXFC = null;
            IFeatureClass pGXGCFC = null;
            IFeatureLayer pJCLayer = null;
            IFeatureLayer pJCJXLayer = null;
            FeatureClassAPI pFcAPI = null;
            IFeatureLayer pGXLayer = null;
            IFeatureLayer pGXGCLayer = null;
            IFeatureLayer pGXJXLayer = null;
            try
            {

                pGXLayer = GxXzqLayer;
                pGXGCLayer = GxgcXzqLayer;
                pGXJXLayer = GxXzqJxLayer;
                pGXFC = pGXLayer.FeatureClass;
                pGXGCFC = pGXGCLayer.FeatureClass;
                pJCLayer = JcXzqLayer;
                pJCJXLayer = JcXzqJxLayer;
                // Returns before XZQJXGX is cleared, so with no process features the boundary
                // update layer keeps whatever it already held.
                if (pGXGCFC.FeatureCount(null) == 0)
                {
                    return;
                }
                pFcAPI = new FeatureClassAPI(pGXGCFC);
                List<IFeature> pWHFGXGCList = pFcAPI.QueryFeatures(null);


                // All process polygons are merged into one feature so that a single Identify finds
                // every start-of-year region touching any change. A null merge result is logged
                // and ends the method.
                IFeature pGXGCFeature = FeatureAPI.MergeFeature(pWHFGXGCList);
                if (pGXGCFeature == null)
                {
                    LogAPI.Debug("行政区更新过程层数据为空!");
                    return;
                }


                // Identify, with a 0.0001 tolerance, returns the JC_XZQ copy features that meet
                // the merged shape. These are the regions whose surroundings are rebuilt below.
                List<IFeature> pCJFeaures = FeatureAPI.Identify(pGXGCFeature.ShapeCopy, pJCLayer, 0.0001);
                IWorkspaceAPI pTmpWsAPI = new WorkspaceAPI(TempGDBPath, WorkspaceTypeEnum.FileGDB);
                // XZQGX_TEMP and the scratch XZQGX both take the spatial reference and fields of
                // XZQGX and gain IsJCTB. JCXZQInsertGX sets IsJCTB to 1 on each touched
                // start-of-year region, while rows copied from XZQGX leave it empty. Later, that
                // flag tells whether a side of a boundary line is unchanged base area.
                IFeatureClassAPI pTmpJCGXFcAPI = pTmpWsAPI.CreateFeatureClass("XZQGX_TEMP", (pGXFC as IGeoDataset).SpatialReference, pGXFC.Fields);
                pTmpJCGXFcAPI.AddField("IsJCTB", esriFieldType.esriFieldTypeString, "基础图斑");
                JCXZQInsertGX(pCJFeaures, pTmpJCGXFcAPI.FeatureClass, null);


                IFeatureClassAPI pTmpGXFcAPI = pTmpWsAPI.CreateFeatureClass("XZQGX", (pGXFC as IGeoDataset).SpatialReference, pGXFC.Fields);
                pTmpGXFcAPI.AddField("IsJCTB", esriFieldType.esriFieldTypeString, "基础图斑");

                FeatureClassAPI pGXFCAPI = new FeatureClassAPI(pGXFC);
                // Copies the changed year-end polygons into the scratch XZQGX. Together with the
                // filtered process pieces added next and the erase remainder appended afterwards,
                // this class becomes the patch whose outlines are the candidate boundaries.
                pGXFCAPI.FcToFc(pTmpGXFcAPI.FeatureClass, null, false);

                IQueryFilter pFilter = new QueryFilterClass();
                // Selects process pieces that have no after-change code. XZQGXMSInsertGX fills
                // their XZQDM from BGHXZQDM, so XZQDM stays null on these rows, and IsJCTB is
                // never written for them.
                pFilter.WhereClause = string.Format(@" BGHXZQDM is  null or BGHXZQDM =''");
                XZQGXMSInsertGX(pGXGCFC, pTmpGXFcAPI.FeatureClass, pFilter);


                IFeatureLayer pXZQGXJC = null;
                GPParamClass gpParamClass = new GPParamClass();
                // GPHelper takes layers, so both Erase inputs are wrapped in new FeatureLayer
                // objects around the scratch classes.
                gpParamClass.FirstFeatureLayer = new FeatureLayerClass()
                {
                    FeatureClass = pTmpJCGXFcAPI.FeatureClass
                };
                gpParamClass.SecondFeatureLayer = new FeatureLayerClass()
                {
                    FeatureClass = pTmpGXFcAPI.FeatureClass
                };
                gpParamClass.OutFeatureClassPath = Path.Combine(TempGDBPath, "XZQGX_JC");
                gpParamClass.IsGetOutPutFeature = true;
                // Erase keeps the parts of the touched start-of-year regions that lie outside
                // every polygon of the scratch XZQGX, and writes them to XZQGX_JC with their
                // IsJCTB value of 1.
                gpParamClass.GPType = EnumGPType.Erase;
                GPHelper gpHelper = GPHelper.Instance;
                gpHelper.ExeGPForProces(gpParamClass, ref pXZQGXJC);
                pFcAPI = new FeatureClassAPI(pXZQGXJC.FeatureClass);
                pFcAPI.AddField("IsJCTB", esriFieldType.esriFieldTypeString, "基础图斑");

                pFcAPI = new FeatureClassAPI(pXZQGXJC.FeatureClass);
                // Appends that remainder to the scratch XZQGX. The patch now holds changed
                // polygons with IsJCTB empty beside unchanged base parts with IsJCTB 1.
                pFcAPI.FcToFc(pTmpGXFcAPI.FeatureClass, null, false);

                //删除面积过小的数据
                IQueryFilter queryFilter = new QueryFilterClass();
                // Drops polygons whose SHAPE_AREA, in the units of the class's spatial reference,
                // is below 0.1, so that tiny erase leftovers do not take part in the outlines
                // built next.
                queryFilter.WhereClause = "SHAPE_AREA<0.1";
                (pTmpGXFcAPI.FeatureClass as ITable).DeleteSearchedRows(queryFilter);

                //生成行政区FeatureToLine
                IFeatureLayer pXZQGXJX = null;
                gpParamClass = new GPParamClass();
                gpParamClass.FirstFeatureLayer = new FeatureLayerClass()
                {
                    FeatureClass = pTmpGXFcAPI.FeatureClass
                };
                gpParamClass.OutFeatureClassPath = Path.Combine(TempGDBPath, "XZQGX_JX");
                gpParamClass.IsGetOutPutFeature = true;
                // PolygonToLine writes each edge once, with LEFT_FID and RIGHT_FID set to the OIDs
                // of the scratch XZQGX polygons on either side, or -1 where no polygon lies on
                // that side.
                gpParamClass.GPType = EnumGPType.PolygonToLine;
                gpHelper = GPHelper.Instance;
                gpHelper.ExeGPForProces(gpParamClass, ref pXZQGXJX);


                IFeatureLayer pGXDLJXJXjoin = null;
                gpParamClass = new GPParamClass();
                gpParamClass.FirstFeatureLayer = pXZQGXJX;
                gpParamClass.OutFeatureClassPath = Path.Combine(TempGDBPath, "XZQGXJX_Unsplit");
                gpParamClass.IsGetOutPutFeature = true;
                // Unsplit Line joins connected segments that have the same LEFT_FID and RIGHT_FID
                // pair. Each line in XZQGXJX_Unsplit is therefore one continuous stretch between
                // the same two sides.
                gpParamClass.ListDissolveFiledName = new List<string>() { "LEFT_FID", "RIGHT_FID" };
                gpParamClass.GPType = EnumGPType.UnsplitLine;
                gpHelper = GPHelper.Instance;
                gpHelper.ExeGPForProces(gpParamClass, ref pGXDLJXJXjoin);

                // These maps link each scratch XZQGX OID to its XZQDM and to its IsJCTB, read once
                // so every boundary line can look up both of its sides. A DBNull value becomes an
                // empty string through ToString, and OID 0 is not stored.
                Dictionary<int, string> pJC_XZQDMDic = new Dictionary<int, string>();
                Dictionary<int, string> pIsJCTBDic = new Dictionary<int, string>();

                int jcoid = pTmpGXFcAPI.FeatureClass.Fields.FindField("OBJECTID");
                int jcxzqdm = pTmpGXFcAPI.FeatureClass.Fields.FindField("XZQDM");
                int jctbIndex = pTmpGXFcAPI.FeatureClass.Fields.FindField("IsJCTB");

                IFeatureCursor jcCursor = pTmpGXFcAPI.FeatureClass.Search(null, true);
                IFeature jcFeature = null;

                while ((jcFeature = jcCursor.NextFeature()) != null)
                {
                    if (jcoid == -1)
                        continue;
                    int oid = int.Parse(jcFeature.get_Value(jcoid).ToString());
                    if (jcxzqdm != -1)
                    {
                        string xzqdm = jcFeature.get_Value(jcxzqdm).ToString();
                        if (oid !=0)
                            pJC_XZQDMDic.Add(oid, xzqdm);
                    }

                    if (jctbIndex != -1)
                    {
                        string isJCTB = jcFeature.get_Value(jctbIndex).ToString();
                        if (oid != 0)
                            pIsJCTBDic.Add(oid, isJCTB);
                    }
                    if (Marshal.IsComObject(jcFeature)) Marshal.ReleaseComObject(jcFeature);
                }

                //重置行政区界线更新层
                IFeatureClass pTMPXZQJX = pGXJXLayer.FeatureClass;
                ITable pTempTable = pTMPXZQJX as ITable;
                // Empties XZQJXGX in the ZL workspace. Everything from here on rebuilds it through
                // InsertXZQGXFeature.
                pTempTable.DeleteSearchedRows(null);

                int leftfidIndex = pGXDLJXJXjoin.FeatureClass.Fields.FindField("LEFT_FID");
                int rightfidIndex = pGXDLJXJXjoin.FeatureClass.Fields.FindField("RIGHT_FID");
                int lengthIndex = pGXDLJXJXjoin.FeatureClass.Fields.FindField("SHAPE_LENGTH");

                IFeatureCursor pGxDLJXJXCursor = pGXDLJXJXjoin.Search(null, true);
                IFeature pGxDLJXJXFeature = null;

                // isJbxzqJxids holds the OIDs of start-of-year boundaries already written, so none
                // is written twice. isJCXzqJxIds holds those still pending, and whatever remains
                // in it at the end is written with BGXW 0.
                List<int> isJbxzqJxids = new List<int>();
                List<int> isJCXzqJxIds = new List<int>();

                //行政区更新层所压盖的基础行政区界线
                IFeatureCursor pJCJXCursor = pGXFC.Search(null, true);
                // Fills the pending list with every start-of-year boundary that touches a polygon
                // of the ZL XZQGX. The pending list lets the final loop carry over boundaries that
                // no branch below handles.
                IFeature pJCJXFeature = null;
                while ((pJCJXFeature = pJCJXCursor.NextFeature()) != null)
                {
                    var linq = FeatureAPI.Identify2(pJCJXFeature.ShapeCopy, pJCJXLayer);
                    foreach (var item in linq)
                    {
                        if (!isJCXzqJxIds.Contains(item.OID))
                            isJCXzqJxIds.Add(item.OID);
                    }
                }

                // Splits lines at the start points of other lines. The cursor walks the unsplit
                // lines and identifies, at each line's FromPoint, the unsplit lines that touch it.
                // Split exceptions are caught and ignored.
                while ((pGxDLJXJXFeature = pGxDLJXJXCursor.NextFeature()) != null)
                {
                    var pPolygonline = pGxDLJXJXFeature.ShapeCopy as IPolyline;
                    var fPoint = pPolygonline.FromPoint;

                    var linq = FeatureAPI.Identify2(fPoint, pGXDLJXJXjoin);

                    // Fewer than three hits, counting the current line, means that at most one
                    // other line touches this point. That other line is split there. For example,
                    // if line A starts at point P lying inside line B, Identify returns A and B,
                    // so B is split at P into two features.
                    if (linq.Count < 3)
                    {
                        foreach (var f in linq)
                        {
                            if (f.OID == pGxDLJXJXFeature.OID)
                                continue;

                            try
                            {
                                IFeatureEdit featureEdit = f as IFeatureEdit;
                                featureEdit.Split(fPoint);
                            }
                            catch (Exception)
                            { }

                        }
                    }
                }

                if (isSkip)
                {
                    pGxDLJXJXCursor = pJCJXLayer.FeatureClass.Search(null, true);
                    while ((pGxDLJXJXFeature = pGxDLJXJXCursor.NextFeature()) != null)
                    {
                        string jcLX = pGxDLJXJXFeature.get_Value(pGxDLJXJXFeature.Fields.FindField("JXLX")).ToString();
                        string jcXZ = pGxDLJXJXFeature.get_Value(pGxDLJXJXFeature.Fields.FindField("JXXZ")).ToString();
                        InsertXZQGXFeature(pGxDLJXJXFeature, 0, jcLX, jcXZ, pJCJXLayer.FeatureClass, pTMPXZQJX);
                        if (isJCXzqJxIds.Contains(pGxDLJXJXFeature.OID))
                            isJCXzqJxIds.Remove(pGxDLJXJXFeature.OID);
                    }
                }


                // Main pass: a fresh cursor classifies each unsplit line by the region codes on
                // its two sides and by the start-of-year boundaries it overlaps, collected in
                // pIDFeatures.
                pGxDLJXJXCursor = pGXDLJXJXjoin.Search(null, true);
                while ((pGxDLJXJXFeature = pGxDLJXJXCursor.NextFeature()) != null)
                {
                    if (leftfidIndex == -1 || rightfidIndex == -1)
                        continue;


                    List<IFeature> pIDFeatures = FeatureAPI.Identify2(pGxDLJXJXFeature.ShapeCopy, pJCJXLayer);

                    // A LEFT_FID or RIGHT_FID of -1 means that side is outside the patch, so that
                    // side gets an empty code and an IsJCTB of 0.
                    int left_fid = int.Parse(pGxDLJXJXFeature.get_Value(leftfidIndex).ToString());
                    int right_fid = int.Parse(pGxDLJXJXFeature.get_Value(rightfidIndex).ToString());

                    double lineLength = pGxDLJXJXFeature.get_Value(lengthIndex).ToDouble(2);
                    string xzq_left = left_fid == -1 ? "" : pJC_XZQDMDic[left_fid];
                    string xzq_right = right_fid == -1 ? "" : pJC_XZQDMDic[right_fid];
                    string jctb_left = left_fid == -1 ? "0" : pIsJCTBDic[left_fid];
                    string jctb_right = right_fid == -1 ? "0" : pIsJCTBDic[right_fid];

                    string isChanged = string.Empty;
                    // Neither side is a changed polygon: both IsJCTB values are non-empty, 1 for
                    // base parts and 0 for outside. If the line also overlaps several
                    // start-of-year boundaries, those boundaries are removed from the pending list
                    // and nothing is written for this line.
                    if (!string.IsNullOrWhiteSpace(jctb_left) && !string.IsNullOrWhiteSpace(jctb_right) && pIDFeatures.Count > 1)
                    {
                        //界线属于新增界线内部
                        foreach (var f in pIDFeatures)
                        {
                            if (isJCXzqJxIds.Contains(f.OID))
                                isJCXzqJxIds.Remove(f.OID);
                        }
                        continue;
                    }

                    // isChanged becomes the new JXLX from the two side codes. Unequal lengths, or
                    // a different first 6 characters, give 650200. An identical first 9 characters
                    // gives an empty value. Same first 6 but different first 9 gives 660200, so
                    // 111111222000 against 111111333000 gives 660200. Equal-length non-empty codes
                    // need at least 9 characters for these Substring calls.
                    if (xzq_left.Length == xzq_right.Length)
                    {
                        //判断镇级是否发生变更
                        if (xzq_left.Length == 0)
                        {
                            isChanged = "";
                        }
                        else if (xzq_left.Substring(0, 6) != xzq_right.Substring(0, 6))
                        {
                            isChanged = "650200";
                        }
                        else if (xzq_left.Substring(0, 9) == xzq_right.Substring(0, 9))
                        {
                            isChanged = "";
                        }
                        else
                        {
                            isChanged = "660200";
                        }
                    }
                    else
                    {
                        isChanged = "650200";
                    }

                    if (isSkip)
                    {
                        InsertXZQGXFeature(pGxDLJXJXFeature, 3, isChanged, "600001", pJCJXLayer.FeatureClass, pTMPXZQJX);
                        continue;
                    }

                    // The line overlaps several start-of-year boundaries. Each one not yet written
                    // goes out with BGXW 0 and its own JXLX and JXXZ. The line itself is added
                    // with BGXW 3 and JXXZ 600001 only when isChanged is set.
                    if (pIDFeatures.Count > 1)
                    {
                        foreach (var f in pIDFeatures)
                        {
                            if (isJbxzqJxids.Contains(f.OID))
                                continue;

                            isJbxzqJxids.Add(f.OID);
                            string ljlx = f.get_Value(f.Fields.FindField("JXLX")).ToString();
                            string ljxz = f.get_Value(f.Fields.FindField("JXXZ")).ToString();

                            InsertXZQGXFeature(f, 0, ljlx, ljxz, pJCJXLayer.FeatureClass, pTMPXZQJX);
                            if (isJCXzqJxIds.Contains(f.OID))
                                isJCXzqJxIds.Remove(f.OID);
                        }
                        if (!string.IsNullOrWhiteSpace(isChanged))
                            InsertXZQGXFeature(pGxDLJXJXFeature, 3, isChanged, "600001", pJCJXLayer.FeatureClass, pTMPXZQJX);
                        continue;
                    }
                    else if (pIDFeatures.Count == 0)
                    {
                        // No start-of-year boundary lies under the line. It is written with BGXW 3
                        // and JXXZ 600001 only when isChanged is non-empty.
                        if (!string.IsNullOrWhiteSpace(isChanged))
                            InsertXZQGXFeature(pGxDLJXJXFeature, 3, isChanged, "600001", pJCJXLayer.FeatureClass, pTMPXZQJX);
                        continue;
                    }

                    // Exactly one start-of-year boundary overlaps the line. Its JXLX, JXXZ and
                    // SHAPE_LENGTH decide what is written below.
                    IFeature xzqFeture = pIDFeatures[0];
                    string ljlx_xzq = xzqFeture.get_Value(xzqFeture.Fields.FindField("JXLX")).ToString();
                    string ljxz_xzq = xzqFeture.get_Value(xzqFeture.Fields.FindField("JXXZ")).ToString();
                    double len = xzqFeture.get_Value(xzqFeture.Fields.FindField("SHAPE_LENGTH")).ToDouble(2);

                    // When isChanged is empty, only the old boundary is written, once, with BGXW
                    // 0, and no new line is added.
                    if (string.IsNullOrWhiteSpace(isChanged))
                    {

                        if (!isJbxzqJxids.Contains(xzqFeture.OID))
                        {
                            isJbxzqJxids.Add(xzqFeture.OID);
                            InsertXZQGXFeature(xzqFeture, 0, ljlx_xzq, ljxz_xzq, pJCJXLayer.FeatureClass, pTMPXZQJX);
                            if (isJCXzqJxIds.Contains(xzqFeture.OID))
                                isJCXzqJxIds.Remove(xzqFeture.OID);
                        }
                        continue;
                    }

                    if (lineLength == len)
                    {
                        if (!string.IsNullOrWhiteSpace(jctb_left) && !string.IsNullOrWhiteSpace(jctb_right))
                            continue;

                        if (isChanged == ljlx_xzq)
                        {
                            InsertXZQGXFeature(xzqFeture, 4, ljlx_xzq, ljxz_xzq, pJCJXLayer.FeatureClass, pTMPXZQJX);
                            if (isJCXzqJxIds.Contains(xzqFeture.OID))
                                isJCXzqJxIds.Remove(xzqFeture.OID);
                            continue;
                        }
                        else
                        {
                            if (!isJbxzqJxids.Contains(xzqFeture.OID))
                            {
                                isJbxzqJxids.Add(xzqFeture.OID);
                                InsertXZQGXFeature(xzqFeture, 0, ljlx_xzq, ljxz_xzq, pJCJXLayer.FeatureClass, pTMPXZQJX);
                                if (isJCXzqJxIds.Contains(xzqFeture.OID))
                                    isJCXzqJxIds.Remove(xzqFeture.OID);

                            }
                            InsertXZQGXFeature(pGxDLJXJXFeature, 3, isChanged, ljxz_xzq, pJCJXLayer.FeatureClass, pTMPXZQJX);

                        }
                    }
                    else
                    {
                        // Different lengths: the old boundary is written once with BGXW 0, and the
                        // line is added with BGXW 3, the new JXLX and the old JXXZ.
                        if (!isJbxzqJxids.Contains(xzqFeture.OID))
                        {
                            isJbxzqJxids.Add(xzqFeture.OID);
                            InsertXZQGXFeature(xzqFeture, 0, ljlx_xzq, ljxz_xzq, pJCJXLayer.FeatureClass, pTMPXZQJX);
                            if (isJCXzqJxIds.Contains(xzqFeture.OID))
                                isJCXzqJxIds.Remove(xzqFeture.OID);
                        }
                        InsertXZQGXFeature(pGxDLJXJXFeature, 3, isChanged, ljxz_xzq, pJCJXLayer.FeatureClass, pTMPXZQJX);
                    }
                }

                // Start-of-year boundaries touched by XZQGX that no branch above wrote or removed
                // are copied into XZQJXGX with BGXW 0 and their own JXLX and JXXZ.
                foreach (var oid in isJCXzqJxIds)
                {
                    IFeature jxFeature = pJCJXLayer.FeatureClass.GetFeature(oid);
                    string ljlx = jxFeature.get_Value(jxFeature.Fields.FindField("JXLX")).ToString();
                    string ljxz = jxFeature.get_Value(jxFeature.Fields.FindField("JXXZ")).ToString();
                    InsertXZQGXFeature(jxFeature, 0, ljlx, ljxz, pJCJXLayer.FeatureClass, pTMPXZQJX);
                }
            }
            catch (Exception ex)
            {
                // Logs the exception, then rethrows it with a bare throw, so ExeXZQ's catch
                // receives the same exception object.
                LogAPI.Debug("行政区数据提取发生异常！异常信息如下：");
                LogAPI.Debug(ex);
                LogAPI.Debug("异常信息结束");
                throw;
            }
        }



        /// <summary>
        /// 将基础行政区要素插入至临时更新层
        /// </summary>
        /// <param name="jcfeatures">被处理的基础行政区要素</param>
        /// <param name="gxfeatureClass">临时更新层行政区面</param>
        /// <param name="pFilter">过滤器</param>
        private void JCXZQInsertGX(List<IFeature> jcfeatures, IFeatureClass gxfeatureClass, IQueryFilter pFilter)
        {
            // Copies attributes by matching each editable target field, other than the shape and
            // OID fields, to a source field of the same name or, failing that, the same alias. The
            // schema of jcfeatures[0] is used for every feature. An empty list makes jcfeatures[0]
            // throw, which is logged and swallowed like any other failure here. A target with no
            // matching field ends the method before anything is inserted.
            IFeatureCursor featureCursor = null;
            try
            {
                Dictionary<int, int> dicField = new Dictionary<int, int>();
                for (int i = 0; i < gxfeatureClass.Fields.FieldCount; i++)
                {
                    IField field = gxfeatureClass.Fields.get_Field(i);
                    // Fields whose name contains the shape field name, such as SHAPE_Length and
                    // SHAPE_Area when the shape field is SHAPE, are skipped along with the OID and
                    // read-only fields.
                    if (field.Name == gxfeatureClass.ShapeFieldName || field.Name.Contains(gxfeatureClass.ShapeFieldName) || field.Name == gxfeatureClass.OIDFieldName || !field.Editable)
                        continue;
                    int findIndex = -1;
                    findIndex = jcfeatures[0].Fields.FindField(field.Name);
                    if (findIndex == -1)
                        findIndex = jcfeatures[0].Fields.FindField(field.AliasName);
                    if (findIndex == -1)
                        continue;
                    dicField.Add(i, findIndex);
                }
                if (dicField.Count == 0)
                    return;
                var buffer = gxfeatureClass.CreateFeatureBuffer();

                featureCursor = gxfeatureClass.Insert(true);
                int jctbIndex = gxfeatureClass.FindField("IsJCTB");
                for (int i = 0; i < jcfeatures.Count; i++)
                {
                    IFeature feature = jcfeatures[i];
                    buffer.Shape = feature.ShapeCopy;
                    foreach (var key in dicField.Keys)
                    {
                        // Empty or whitespace-only source values are stored as DBNull rather than
                        // blank text. The one buffer is reused, and every mapped field is
                        // rewritten on each pass, so no mapped value carries over from the
                        // previous feature.
                        if (string.IsNullOrWhiteSpace(feature.get_Value(dicField[key]).ToTrim()))
                            buffer.set_Value(key, DBNull.Value);
                        else
                            buffer.set_Value(key, feature.get_Value(dicField[key]));


                    }
                    if (jctbIndex != -1)
                    {
                        // Every inserted feature gets IsJCTB 1. The Erase output inherits this
                        // marker, and XZQExtractExe later reads it to recognise base-area sides.
                        buffer.set_Value(jctbIndex, "1");
                    }
                    featureCursor.InsertFeature(buffer);
                }
                // Flush writes the buffered inserts before the cursor is released. Without it,
                // rows still held in the buffer would not reach the class.
                featureCursor.Flush();
                if (Marshal.IsComObject(featureCursor)) Marshal.ReleaseComObject(featureCursor);
            }
            catch (Exception ex)
            {
                LogAPI.Debug("基础村级调查区向临时库村级调查区更新层插入数据失败:" + ex.Message);
            }
        }


        /// <summary>
        /// 将变更后行政区面要素插入至临时更新层
        /// </summary>
        /// <param name="gxgcfeatureClass">过程层行政区</param>
        /// <param name="gxfeatureClass">临时更新层行政区面</param>
        /// <param name="pFilter">过滤器</param>
        private void XZQGXMSInsertGX(IFeatureClass gxgcfeatureClass, IFeatureClass gxfeatureClass, IQueryFilter pFilter)
        {
            // Fills the target from the process class's after-change columns. Target field X is
            // read from process field BGHX, for example XZQDM from BGHXZQDM. Target fields with no
            // BGH counterpart stay unset. Only rows passing pFilter are copied, and any failure is
            // logged and swallowed.
            IFeatureCursor featureCursor = null;
            IFeatureCursor featureSearch = null;
            try
            {
                Dictionary<int, int> dicField = new Dictionary<int, int>();
                for (int i = 0; i < gxfeatureClass.Fields.FieldCount; i++)
                {
                    IField field = gxfeatureClass.Fields.get_Field(i);
                    if (field.Name == gxfeatureClass.ShapeFieldName || field.Name.Contains(gxfeatureClass.ShapeFieldName) || field.Name == gxfeatureClass.OIDFieldName || !field.Editable)
                        continue;
                    int findIndex = -1;
                    // A target with no BGH-prefixed counterpart for any field ends the method at
                    // the count check below, before anything is inserted.
                    string tmpName = "BGH" + field.Name;
                    findIndex = gxgcfeatureClass.Fields.FindField(tmpName);

                    if (findIndex == -1)
                        continue;
                    dicField.Add(i, findIndex);
                }
                if (dicField.Count == 0)
                    return;
                var buffer = gxfeatureClass.CreateFeatureBuffer();

                featureCursor = gxfeatureClass.Insert(true);
                int jctbIndex = gxfeatureClass.FindField("IsJCTB");
                IFeature gxgcFeature = null;
                featureSearch = gxgcfeatureClass.Search(pFilter, true);
                while ((gxgcFeature = featureSearch.NextFeature()) != null)
                {
                    buffer.Shape = gxgcFeature.ShapeCopy;

                    foreach (var key in dicField.Keys)
                    {
                        if (string.IsNullOrWhiteSpace(gxgcFeature.get_Value(dicField[key]).ToTrim()))
                            buffer.set_Value(key, DBNull.Value);
                        else
                            buffer.set_Value(key, gxgcFeature.get_Value(dicField[key]));
                    }
                    featureCursor.InsertFeature(buffer);
                    if (Marshal.IsComObject(gxgcFeature)) Marshal.ReleaseComObject(gxgcFeature);
                }
                if (Marshal.IsComObject(featureSearch)) Marshal.ReleaseComObject(featureSearch);
                featureCursor.Flush();
                if (Marshal.IsComObject(featureCursor)) Marshal.ReleaseComObject(featureCursor);
            }
            catch (Exception ex)
            {
                LogAPI.Debug("基础行政区向临时库行政区更新层插入数据失败:" + ex.Message);
            }
        }

        /// <summary>
        /// 插入行政区界线更新层
        /// </summary>
        /// <param name="pGXJX">线</param>
        /// <param name="BGXW">变更行为</param>
        /// <param name="JXLX">界线类型</param>
        /// <param name="JXXZ">界线性质</param>
        /// <param name="JC_XZQJX">基础行政区界线</param>
        /// <param name="XZQJXGX">行政区界线更新层</param>
        public void InsertXZQGXFeature(IFeature pGXJX, int BGXW, string JXLX, string JXXZ, IFeatureClass JC_XZQJX, IFeatureClass XZQJXGX)
        {
            // Writes one line into XZQJXGX unless a geometrically equal line is already there. A
            // BGXW of 3 bypasses that check, so lines written with BGXW 3 are inserted even when
            // an equal line exists. Exceptions are logged and rethrown.
            IFeatureCursor featureCursor = null;
            IFeatureBuffer featureBuffer = null;
            try
            {
                bool needInsert = true;
                IGeometry pGemetry = pGXJX.Shape;

                //重叠、包含
                FeatureLayerClass pGXXzJxLayerClass = new FeatureLayerClass();
                pGXXzJxLayerClass.FeatureClass = XZQJXGX;
                List<IFeature> pGXXZJList = FeatureAPI.Identify2(pGemetry, pGXXzJxLayerClass);
                if (pGXXZJList.Count > 0)
                {
                    foreach (var jxGxFeature in pGXXZJList)
                    {
                        // A line counts as a duplicate only when GetEqual holds in both directions
                        // between the existing geometry and the new one.
                        if (FeatureAPI.GetEqual(jxGxFeature.ShapeCopy, pGXJX.Shape) && FeatureAPI.GetEqual(pGXJX.Shape, jxGxFeature.ShapeCopy))
                        {
                            if (BGXW != 3)
                            {
                                needInsert = false;
                                break;
                            }
                        }
                    }
                }

                // Every accepted insert advances strXZQJXMaxBSM, even when BGXW is not 3 and the
                // row keeps the source BSM instead. The first call seeds it from SetMaxBSM, and a
                // seed that does not start with CODE becomes CODE, then 1220, then 00000001. Later
                // calls add one: with CODE 123456 and 123456122000000005, Substring(6,4) gives
                // 1220 and Substring(9) parses as 5, producing 123456122000000006.
                if (needInsert)
                {
                    if (string.IsNullOrWhiteSpace(strXZQJXMaxBSM))
                    {
                        strXZQJXMaxBSM = SetMaxBSM(JC_XZQJX, XZQJXGX);
                        if (!strXZQJXMaxBSM.StartsWith(IDGParm.PrjInfo.CODE))
                            strXZQJXMaxBSM = IDGParm.PrjInfo.CODE + "1220" + "1".PadLeft(8, '0');
                    }
                    else
                    {
                        string fCODE = IDGParm.PrjInfo.CODE + strXZQJXMaxBSM.Substring(6, 4);
                        int maxCode = Convert.ToInt32(strXZQJXMaxBSM.Substring(9));
                        strXZQJXMaxBSM = fCODE + (maxCode + 1).ToString().PadLeft(8, '0');
                    }


                    featureCursor = XZQJXGX.Insert(true);
                    featureBuffer = XZQJXGX.CreateFeatureBuffer();

                    featureBuffer.Shape = pGXJX.Shape;
                    // A BGXW 3 row gets the newly allocated BSM and empty JXSM and BZ. Any other
                    // BGXW copies BSM, JXSM and BZ from the source feature, so that feature must
                    // have those three fields.
                    featureBuffer.set_Value(featureBuffer.Fields.FindField("BSM"), BGXW == 3 ? strXZQJXMaxBSM : pGXJX.get_Value(pGXJX.Fields.FindField("BSM")));
                    featureBuffer.set_Value(featureBuffer.Fields.FindField("JXLX"), JXLX);
                    featureBuffer.set_Value(featureBuffer.Fields.FindField("JXXZ"), JXXZ);
                    featureBuffer.set_Value(featureBuffer.Fields.FindField("JXSM"), BGXW == 3 ? string.Empty : pGXJX.get_Value(pGXJX.Fields.FindField("JXSM")));
                    featureBuffer.set_Value(featureBuffer.Fields.FindField("BZ"), BGXW == 3 ? string.Empty : pGXJX.get_Value(pGXJX.Fields.FindField("BZ")));
                    featureBuffer.set_Value(featureBuffer.Fields.FindField("BGXW"), BGXW);
                    // GXSJ is always 31 December of the year before the current system date; a run
                    // during year N stamps 31 December of year N−1.
                    featureBuffer.set_Value(featureBuffer.Fields.FindField("GXSJ"), new DateTime(DateTime.Now.Year - 1, 12, 31));
                    featureCursor.InsertFeature(featureBuffer);
                    featureCursor.Flush();
                    if (Marshal.IsComObject(featureBuffer)) Marshal.ReleaseComObject(featureBuffer);
                }
            }
            catch (Exception ex)
            {
                LogAPI.Debug("写入村级调查区界线更新层数据时发生异常，异常信息如下：");
                LogAPI.Debug(ex);
                LogAPI.Debug("异常信息结束");
                throw;
            }
            finally
            {
                // Releases the insert cursor and the feature buffer even when the insert failed.
                if (featureCursor != null)
                    if (Marshal.IsComObject(featureCursor)) Marshal.ReleaseComObject(featureCursor);
                if (featureBuffer != null)
                    if (Marshal.IsComObject(featureBuffer)) Marshal.ReleaseComObject(featureBuffer);
            }
        }
        #endregion

        /// <summary>
        /// The last boundary BSM handed out by InsertXZQGXFeature. It is empty until the first
        /// insert seeds it, and nothing in this class resets it, so a reused instance continues
        /// numbering from the previous run.
        /// </summary>
        private string strXZQJXMaxBSM = string.Empty;
        /// <summary>
        /// 权属界线最大BSM
        /// </summary>
        /// <param name="JC_XZQJX">基础权属界线要素集合</param>
        /// <param name="XZQJXGC">过程层权属界线要素集合</param>
        /// <returns>基础权属界线与过程层权属界线匹配的最大BSM</returns>
        private string SetMaxBSM(IFeatureClass JC_XZQJX, IFeatureClass XZQJXGC)
        {
            // Returns the next BSM after the highest one found in both classes, with its first 6
            // characters replaced by the project CODE. For example, 999999122000000041 with CODE
            // 123456 gives 123456122000000042. A result that is not 18 characters long, such as
            // when none was found, is returned unchanged.
            string MaxBSM = GetMaxBSM(new List<IFeatureClass>() { JC_XZQJX, XZQJXGC });
            if (MaxBSM.Length != 18) return MaxBSM;
            string fCODE = IDGParm.PrjInfo.CODE + MaxBSM.Substring(6, 4);
            int maxCODE = Convert.ToInt32(MaxBSM.Substring(9));
            MaxBSM = fCODE + (maxCODE + 1).ToString().PadLeft(8, '0');
            return MaxBSM;
        }

        /// <summary>
        /// 获取图层最大BSM
        /// </summary>
        /// <param name="fcList">图层要素类集合</param>
        /// <returns>图层最大BSM</returns>
        private string GetMaxBSM(List<IFeatureClass> fcList)
        {
            // For each class, the top row of a descending sort on the BSM text is taken, so the
            // ordering is textual, which matches numeric order for 18-character values with the
            // same prefix. A class with no rows is skipped. A class without a BSM field, or whose
            // top value is not 18 characters or has a non-numeric last nine characters, makes the
            // whole method return empty at once, even if an earlier class produced a value.
            int fMaxBSM = 0;
            string feBSM = "";
            string commonCode = string.Empty;
            foreach (IFeatureClass fc in fcList)
            {
                string maxBSM = string.Empty;
                int filed = fc.FindField("BSM");
                if (filed == -1)
                    return maxBSM;
                ITable table = (ITable)fc;
                ITableSort tableSort = new TableSortClass();
                tableSort.Table = table;
                tableSort.Fields = "BSM";
                tableSort.set_Ascending("BSM", false);
                tableSort.Sort(null);
                ICursor cursor = tableSort.Rows;
                IRow row = cursor.NextRow();
                int BSM;
                if (row != null)
                {
                    //条码已经降序排列
                    int max = 0;
                    int suffix = 0;
                    string obj = row.get_Value(filed).ToString();
                    if (obj.Length != 18)
                        return maxBSM;
                    string end_A = obj.Substring(9);
                    try
                    {
                        suffix = Convert.ToInt32(end_A);
                    }
                    catch (Exception)
                    {
                        return maxBSM;
                    }
                    if (suffix > max)
                        max = suffix;
                    if (obj.Length != 18)
                        return maxBSM;
                    string strSuffix = max.ToString();
                    int compareNum = 9 - strSuffix.Length;
                    for (int j = 0; j < compareNum; j++)
                    {
                        strSuffix = "0" + strSuffix;
                    }
                    // Re-padding the parsed last nine digits to nine places rebuilds the same
                    // 18-character value from its first nine characters.
                    maxBSM = obj.Substring(0, 9) + strSuffix;

                }
                if (maxBSM.Length != 18)
                {
                    continue;
                }
                // Only the last eight digits are compared, so values with different prefixes
                // compete on that serial alone, and the winner is returned in full.
                BSM = Convert.ToInt32(maxBSM.Substring(10));
                commonCode = maxBSM.Substring(0, 10);
                if (fMaxBSM < BSM)
                {
                    fMaxBSM = BSM;
                    feBSM = maxBSM;
                }
            }
            return feBSM;
        }

        /// <summary>
        /// 清空文件夹
        /// </summary>
        /// <param name="srcPath">文件夹</param>
        public static void DelectDir(string srcPath)
        {
            // Deletes every file and subfolder of srcPath but keeps srcPath itself. The first
            // failure, for example a locked file or a missing folder, is logged and stops the
            // remaining deletions without throwing.
            try
            {
                DirectoryInfo dir = new DirectoryInfo(srcPath);
                FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();  //返回目录中所有文件和子目录
                foreach (FileSystemInfo i in fileinfo)
                {
                    if (i is DirectoryInfo)            //判断是否文件夹
                    {
                        DirectoryInfo subdir = new DirectoryInfo(i.FullName);
                        subdir.Delete(true);          //删除子目录和文件
                    }
                    else
                    {
                        File.Delete(i.FullName);      //删除指定文件
                    }
                }
            }
            catch (Exception e)
            {
                KGIS.Framework.Utils.LogAPI.Debug(e + ":删除错误不处理");
            }
        }

        /// <summary>
        /// 自定义属性表复制方法
        /// </summary>
        /// <param name="pInWork">输入工作空间</param>
        /// <param name="pOutWork">输出工作空间</param>
        /// <param name="tableName">要复制的属性表名称</param>
        /// <returns>true:成功  false:失败</returns>
        public static bool TableToTable(IFeatureWorkspace pInWork, IWorkspace pOutWork, string tableName, IQueryFilter queryFilter = null)
        {
            // Copies tableName from pInWork to pOutWork under the same name, replacing an existing
            // table. Returns false for a null workspace, an empty name, a name the input lacks
            // (checked only when the input implements IWorkspace2) or a null table, and true after
            // ConvertTable. Any exception is logged and rethrown.
            try
            {
                if (pInWork == null || pOutWork == null || string.IsNullOrEmpty(tableName))
                    return false;

                IWorkspace2 tmpInwork = pInWork as IWorkspace2;
                if (tmpInwork != null)
                {
                    // Any dataset type is accepted: a plain table as well as a feature class is
                    // copied as a table.
                    if (!tmpInwork.get_NameExists(esriDatasetType.esriDTAny, tableName))
                    {
                        return false;
                    }
                }
                //打开源数据
                ITable pInFeatureTable = pInWork.OpenTable(tableName);  //pInFeatureTable 默认为只打开
                if (pInFeatureTable == null)
                    return false;
                IDataset pInDataset = pInFeatureTable as IDataset;
                IDatasetName pInDsName = pInDataset.FullName as IDatasetName;

                // Only table datasets in the output workspace are enumerated, so a feature class
                // with the same name there is not deleted before the copy.
                IEnumDataset pEnumDataSet = pOutWork.get_Datasets(esriDatasetType.esriDTTable);//遍历输出工作空间中的属性表
                pEnumDataSet.Reset();
                IDataset pDataset;
                while ((pDataset = pEnumDataSet.Next()) != null)       //source name 可能为 XXX.SDE.XXXX / XXXX.XXX
                {
                    // Only the part after the last dot is compared, ignoring case, and only the
                    // first matching table is deleted.
                    string[] tempname = pDataset.Name.Split('.');
                    if (string.Equals(tempname[tempname.Length - 1], tableName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        pDataset.Delete();
                        break;
                    }
                }

                IDataset pOutDataset = pOutWork as IDataset;
                IDatasetName desDSName = new TableNameClass();
                desDSName.WorkspaceName = pOutDataset.FullName as IWorkspaceName;
                desDSName.Name = tableName;

                //确定属性表结构
                IFieldChecker pFC = new FieldCheckerClass();
                IFields pFields = pInFeatureTable.Fields;
                IFields pFielddes = pInFeatureTable.Fields;
                IEnumFieldError pErrorFiled;
                pFC.InputWorkspace = pInWork as IWorkspace;
                pFC.ValidateWorkspace = pOutWork;
                // Validate checks the source fields against the output workspace and returns the
                // adjusted set through pFields, replacing the source fields assigned to it
                // earlier. Those adjusted fields define the new table.
                pFC.Validate(pFielddes, out pErrorFiled, out pFields);

                //复制属性表
                IFeatureDataConverter fatureDataConverter = new FeatureDataConverterClass();
                try
                {
                    // ConvertTable copies the rows that match queryFilter, or every row when it is
                    // null, and flushes every 1000 rows. The converter is released in finally even
                    // when the conversion throws.
                    fatureDataConverter.ConvertTable(pInDsName, queryFilter, desDSName, pFields, "", 1000, 0);
                }
                finally
                {
                    if (Marshal.IsComObject(fatureDataConverter)) Marshal.ReleaseComObject(fatureDataConverter);
                }
                return true;
            }
            catch (Exception e)
            {
                KGIS.Framework.Utils.LogAPI.Debug(e);
                throw e;
            }
        }


        #region 行政区汇总

        /// <summary>
        /// 生成行政区更新过程数据：增量库 XZQGX（年末行政区）对年初副本 JC_XZQ 的变化写入增量库 XZQGXGC，
        /// XZQGX 只留有变化的行政区，写上标识码与调查面积（标识码、变更行为由 SetAttribueForXZQ 给出）
        /// </summary>
        public void GenerateGxgcDataForXZQ(IDGParameter pParm)
        {
            // JcXzqLayer here is the scratch JC_XZQ copy made in ExeXZQ. The callback binds that
            // copy and XZQGX to SetAttribueForXZQ, which only adds entries to the dictionaries it
            // receives, so its results land in the same dictionary objects the helper passed in.
            AreaGXGCHelper.GenerateGxgc(GxXzqLayer, "XZQGX", JcXzqLayer, GxgcTBLayer, GxgcXzqLayer.FeatureClass, TempGDBPath, new[] { "XZQDM", "XZQMC", "MSSM", "HDMC" },
                (gc, bghAttr, gxAttr) => SetAttribueForXZQ(gc, JcXzqLayer.FeatureClass, GxXzqLayer.FeatureClass, ref bghAttr, ref gxAttr));
        }

        /// <summary>
        /// 行政区属性赋值
        /// </summary>
        /// <param name="pGxgcFc">过程层行政区</param>
        /// <param name="pJCFc">基础行政区</param>
        /// <param name="pGxFc">更新层行政区</param>
        /// <param name="bghAttr">变更后属性</param>
        /// <param name="gxAttr">最后属性</param>
        public void SetAttribueForXZQ(IFeatureClass pGxgcFc, IFeatureClass pJCFc, IFeatureClass pGxFc, ref Dictionary<int, BGHAttributeModel> bghAttr, ref Dictionary<int, GXAttributeModel> gxAttr)
        {
            // Builds a mapping for each process polygon from FID_JC_XZQ, its before OID with -1
            // when there is none, FID_XZQGX, its after OID with -1 when there is none, and BSM_1,
            // its before BSM. It then renumbers BSMs for split and merged pieces and fills bghAttr
            // keyed by process OID and gxAttr keyed by after OID. Any failure is logged and
            // swallowed, which can leave the dictionaries partly filled.
            try
            {
                IFeatureLayer pGxgLayer = new FeatureLayerClass()
                {
                    FeatureClass = pGxFc
                };

                IFeatureClass pJC_XZQFcClass = pJCFc;
                // SubFields limits the search to these columns and leaves out the shape, which is
                // why the areas below are read through GetFeature. Any further field read from
                // this cursor must be added to the list.
                IQueryFilter pFilter = new QueryFilterClass()
                {
                    SubFields = "OBJECTID,FID_JC_XZQ,BSM_1,FID_XZQGX,XZQDM,XZQTZLX"
                };

                IFeatureCursor pGXCursor = pGxgcFc.Search(pFilter, true);
                IFeature pGXFeature = null;
                int jcoidIndex = pGxgcFc.FindField("FID_JC_XZQ");
                int jcbsmIndex = pGxgcFc.FindField("BSM_1");
                int gxTZLX = pGxgcFc.FindField("XZQTZLX");
                int xzqoidIndex = pGxgcFc.FindField("FID_XZQGX");
                int xzqdmIndex = pGxgcFc.FindField("XZQDM");

                List<OIDMapping> list = new List<OIDMapping>();
                List<OIDMapping> oidList = new List<OIDMapping>();
                while ((pGXFeature = pGXCursor.NextFeature()) != null)
                {

                    // The (int) casts need integer values in FID_JC_XZQ and FID_XZQGX. A null
                    // value there throws and ends the method through the catch.
                    int jcoid = (int)pGXFeature.get_Value(jcoidIndex);
                    OIDMapping model = new OIDMapping();
                    int xzqoid = (int)pGXFeature.get_Value(xzqoidIndex);
                    model.gcOID = pGXFeature.OID;
                    model.bgqOID = jcoid;
                    model.bgqTBBSM = pGXFeature.get_Value(jcbsmIndex).ToTrim();
                    model.bghTBBSM = model.bgqTBBSM;
                    model.bghTBBH = model.bgqTBBH;
                    model.bghOID = xzqoid;
                    model.bghZLDWDM = pGXFeature.get_Value(xzqdmIndex).ToTrim();
                    model.XZQTZLX = pGXFeature.get_Value(gxTZLX).ToTrim();
                    oidList.Add(model);
                }
                // MaxBSM starts as the next free BSM of JC_XZQ. If its prefix is not the project
                // CODE, the first six characters are replaced, so 999999121000000042 becomes
                // 123456121000000042 for CODE 123456.
                string MaxBSM = string.Empty;
                if (string.IsNullOrWhiteSpace(MaxBSM))
                    MaxBSM = GetNewBSM(new List<IFeatureClass>() { pJC_XZQFcClass });
                if (!MaxBSM.StartsWith(IDGParm.PrjInfo.CODE))
                {
                    MaxBSM = IDGParm.PrjInfo.CODE + MaxBSM.Substring(6);
                }

                //按行政区变更前的OID分组

                foreach (var linq in oidList.GroupBy(g => g.bgqOID))
                {
                    // Pieces that share a before OID form a split region: each gets its own new
                    // BSM and its own area and is flagged IsTXBG and IsSplit. Pieces added from
                    // nothing all have a before OID of -1, so they form one group as well, and
                    // when there are two or more of them each gets a new BSM here.
                    var list1 = linq.ToList();
                    if (list1.Count > 1)
                    {
                        double maxArea = list1[0].BGMJ;
                        list1.ForEach(o =>
                        {
                            string MaxBSMCurrent = string.Empty;
                            string MaxBSM_New = string.Empty;
                            // Moves the serial forward by one. From 123456121000000042 this yields
                            // 123456121000000043, and MaxBSM keeps the new value, so the next
                            // piece gets 123456121000000044.
                            string fCODE = IDGParm.PrjInfo.CODE + MaxBSM.Substring(6, 4);
                            int maxCode = Convert.ToInt32(MaxBSM.Substring(9));
                            MaxBSM_New = fCODE + (maxCode + 1).ToString().PadLeft(8, '0');
                            MaxBSM = MaxBSM_New;

                            o.IsTXBG = true;
                            o.bghTBBSM = MaxBSM;
                            o.IsSplit = true;
                            IFeature pGXFeature1 = pGxgcFc.GetFeature(o.gcOID);
                            o.BGMJ = (pGXFeature1.ShapeCopy as IPolygon).GetEllipseArea();
                            if (Marshal.IsComObject(pGXFeature1)) Marshal.ReleaseComObject(pGXFeature1);
                        });
                    }
                    else
                    {
                        IFeature pGXFeature1 = pGxgcFc.GetFeature(list1[0].gcOID);
                        list1[0].BGMJ = (pGXFeature1.ShapeCopy as IPolygon).GetEllipseArea();
                        if (Marshal.IsComObject(pGXFeature1)) Marshal.ReleaseComObject(pGXFeature1);
                        // A lone piece keeps its before BSM unless that BSM does not start with
                        // the project CODE. In that case it takes the next BSM, with the serial
                        // read from the last eight digits.
                        if (!list1[0].bgqTBBSM.StartsWith(IDGParm.PrjInfo.CODE))
                        {
                            string fCODE = IDGParm.PrjInfo.CODE + MaxBSM.Substring(6, 4);
                            int maxCode = Convert.ToInt32(MaxBSM.Substring(10));
                            string MaxBSM_New = fCODE + (maxCode + 1).ToString().PadLeft(8, '0');
                            MaxBSM = MaxBSM_New;
                            list1[0].bghTBBSM = MaxBSM;
                        }

                    }
                }

                //按行政区变更后的OID分组

                foreach (var linq in oidList.GroupBy(g => g.bghOID))
                {
                    // Pieces that share an after OID were merged into one region. They all receive
                    // one and the same new BSM, replacing any value from the split pass, are
                    // flagged IsTXBG, and their bghTBBH is set to an empty string. Deleted pieces,
                    // whose after OID is -1, likewise form one group.
                    var list1 = linq.ToList();
                    if (list1.Count > 1)
                    {
                        string MaxBSMSmallCurrent = string.Empty;
                        string MaxBSM_New = string.Empty;
                        if (string.IsNullOrWhiteSpace(MaxBSM))
                            MaxBSM = GetNewBSM(new List<IFeatureClass>() { pJC_XZQFcClass });
                        string fCODE = IDGParm.PrjInfo.CODE + MaxBSM.Substring(6, 4);
                        int maxCode = Convert.ToInt32(MaxBSM.Substring(9));
                        MaxBSM_New = fCODE + (maxCode + 1).ToString().PadLeft(8, '0');
                        MaxBSM = MaxBSM_New;

                        string TBBHMaxBSMSmallCurrent = string.Empty;
                        string TBBHMaxBSM_Next = string.Empty;
                        string xzqdm = linq.ToList()[0].bghZLDWDM;

                        list1.ForEach(o =>
                        {
                            o.IsTXBG = true;
                            o.bghTBBSM = MaxBSM;
                            o.bghTBBH = TBBHMaxBSM_Next;
                        });
                    }
                    else
                    {
                        // As in the split pass, a lone piece whose before BSM lacks the project
                        // CODE prefix receives another new BSM, replacing any it was given above.
                        if (!list1[0].bgqTBBSM.StartsWith(IDGParm.PrjInfo.CODE))
                        {
                            string fCODE = IDGParm.PrjInfo.CODE + MaxBSM.Substring(6, 4);
                            int maxCode = Convert.ToInt32(MaxBSM.Substring(10));
                            string MaxBSM_New = fCODE + (maxCode + 1).ToString().PadLeft(8, '0');
                            MaxBSM = MaxBSM_New;
                            list1[0].bghTBBSM = MaxBSM;
                        }

                    }
                }

                int fieldBSM = pGxgcFc.FindField("BSM_1");
                int fieldXZQDM = pGxgcFc.FindField("XZQDM");
                List<IFeatureClass> pReFcList = new List<IFeatureClass>() { pJC_XZQFcClass };
                foreach (OIDMapping item in oidList)
                {
                    //0：删除 1：属性变更 2：拆分合并 3：增加
                    string changeType = item.IsTXBG ? "2" : "1";
                    // An add or a deletion overrides the split-or-merge flag. A piece with a
                    // before OID of -1 becomes 3, and one with an after OID of -1 becomes 0, even
                    // when it was numbered in a split or merge group.
                    if (item.bgqOID == -1)
                    {
                        changeType = "3";

                    }
                    else if (item.bghOID == -1)
                    {
                        changeType = "0";
                    }

                    // bghAttr has one entry per process polygon, and an existing entry for the
                    // same OID is replaced whole.
                    if (!bghAttr.ContainsKey(item.gcOID))
                    {
                        bghAttr.Add(item.gcOID, new BGHAttributeModel()
                        {
                            BGHOID = item.bghOID,
                            BGHTBBH = item.bghTBBH,
                            BGHBSM = item.bghTBBSM,
                            BGMJ = item.BGMJ,
                            BGXW = changeType,
                            XZQTZLX = item.XZQTZLX
                        });
                    }
                    else
                    {
                        bghAttr[item.gcOID] = new BGHAttributeModel()
                        {
                            BGHOID = item.bghOID,
                            BGHTBBH = item.bghTBBH,
                            BGHBSM = item.bghTBBSM,
                            BGMJ = item.BGMJ,
                            BGXW = changeType,
                            XZQTZLX = item.XZQTZLX
                        };
                    }

                    // gxAttr has one entry per after region. The first piece sets TBBH, BSM and
                    // TBMJ, and later pieces only add their area. For example, pieces of 100.5 and
                    // 20.25 with the same after OID give a TBMJ of 120.75 and keep the first
                    // piece's BSM. Deleted pieces accumulate under key -1.
                    if (!gxAttr.ContainsKey(item.bghOID))
                    {
                        gxAttr.Add(item.bghOID, new GXAttributeModel()
                        {
                            TBBH = item.bghTBBH,
                            BSM = item.bghTBBSM,
                            TBMJ = item.BGMJ
                        });
                    }
                    else
                    {
                        gxAttr[item.bghOID].TBMJ += item.BGMJ;
                    }
                }
            }
            catch (Exception ex)
            {
                LogAPI.Debug("属性赋值失败：");
                LogAPI.Debug(ex);
            }

        }

        /// <summary>
        /// 获取新的BSM
        /// </summary>
        /// <param name="fcList">图层要素类集合</param>
        /// <returns>图层新增BSM</returns>
        public string GetNewBSM(List<IFeatureClass> fcList)
        {
            // Returns one more than the largest last-eight-digit serial among the classes' top
            // BSMs. It keeps the first ten characters of the last class that produced an
            // 18-character value, so a top value of 123456121000000041 gives 123456121000000042.
            string newMaxBSM = string.Empty;
            int MaxBSM = 0;
            string commonCode = string.Empty;
            foreach (IFeatureClass fc in fcList)
            {
                string feBSM = GetMaxBSM(fc);
                if (feBSM.Length != 18)
                {
                    continue;
                }
                int BSM = Convert.ToInt32(feBSM.Substring(10));
                commonCode = feBSM.Substring(0, 10);
                if (MaxBSM < BSM)
                    MaxBSM = BSM;
            }
            MaxBSM = MaxBSM + 1;
            // When no class produced an 18-character BSM, the prefix becomes CODE followed by
            // 1210, and the serial starts at 1, so the result ends in 00000001.
            if (string.IsNullOrWhiteSpace(commonCode))
                commonCode = IDGParm.PrjInfo.CODE + "1210";
            newMaxBSM = commonCode + MaxBSM.ToString().PadLeft(8, '0');
            return newMaxBSM;
        }

        /// <summary>
        /// 获取图层最大BSM
        /// </summary>
        /// <param name="fc">图层要素类</param>
        /// <returns>图层BSM</returns>
        private string GetMaxBSM(IFeatureClass fc)
        {
            // Returns the class's highest BSM in text order, rebuilt from its first nine
            // characters and its numeric last nine. It returns empty when the class has no BSM
            // field, has no rows, or has a top value that is not 18 characters long or whose tail
            // is not numeric. Only one row is read from the sorted cursor.
            string maxBSM = string.Empty;
            int filed = fc.FindField("BSM");
            if (filed == -1)
                return maxBSM;
            ITable table = (ITable)fc;
            ITableSort tableSort = new TableSortClass();
            tableSort.Table = table;
            tableSort.Fields = "BSM";
            tableSort.set_Ascending("BSM", false);
            tableSort.Sort(null);
            ICursor cursor = tableSort.Rows;
            IRow row = cursor.NextRow();
            if (row != null)
            {
                //条码已经降序排列
                int max = 0;
                int suffix = 0;
                string obj = row.get_Value(filed).ToString();
                if (obj.Length != 18)
                    return maxBSM;
                string end_A = obj.Substring(9);
                try
                {
                    suffix = Convert.ToInt32(end_A);
                }
                catch (Exception)
                {
                    return maxBSM;
                }
                if (suffix > max)
                    max = suffix;
                if (obj.Length != 18)
                    return maxBSM;
                string strSuffix = max.ToString();
                int compareNum = 9 - strSuffix.Length;
                for (int j = 0; j < compareNum; j++)
                {
                    strSuffix = "0" + strSuffix;
                }
                maxBSM = obj.Substring(0, 9) + strSuffix;
            }
            return maxBSM;
        }

        /// <summary>
        /// 错误信息
        /// </summary>
        private static string ReturnMessages(ESRI.ArcGIS.Geoprocessor.Geoprocessor gp)
        {
            // Joins every geoprocessor message in index order, each prefixed with $ and followed
            // by two newlines. Returns an empty string when there are no messages.
            string strMsg = "";
            if (gp.MessageCount > 0)
            {
                for (int Count = 0; Count <= gp.MessageCount - 1; Count++)
                {
                    strMsg = strMsg + "$" + gp.GetMessage(Count) + "\n\n";
                }
            }
            return strMsg;
        }


        /// <summary>
        /// Holds eight layer references together under the role names used by this extraction:
        /// start-of-year, update, process and boundary layers and the parcel layers.
        /// </summary>
        public class XZQ_Param
        {
            public IFeatureLayer JCLayer { get; set; }
            public IFeatureLayer JCJXLayer { get; set; }
            public IFeatureLayer GXLayer { get; set; }
            public IFeatureLayer GXGCLayer { get; set; }
            public IFeatureLayer GXJXLayer { get; set; }
            public IFeatureLayer NMTBLayer { get; set; }
            public IFeatureLayer GXGCTBLayer { get; set; }
            public IFeatureLayer JCTBLayer { get; set; }
        }
        #endregion
    }
}
