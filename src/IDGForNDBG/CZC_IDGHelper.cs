/*
 * Builds yearly update records for urban-village land (CZCDYD) from base-year layers and
 * incremental geodatabase layers, all through ArcObjects and geoprocessing. OpenDB decodes a layer
 * configuration and opens the base, incremental and other workspaces and layers. The other methods
 * then write process records (GXGC) and update features (GX) into the incremental layers.
 * ZLBGTBExt rewrites the after-change unit of urban-village land touched by parcels whose only
 * change is their location unit. GenerateGXGC and GenerateXz203GXGC number overlay pieces with one
 * running BSM counter, GenerateGX copies process records into the update layer, and ResultPress
 * removes pairs that record no change. These methods share the pParm and TempGDBPath fields and
 * the AreaList cache.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using KGIS.Framework.AE;
using KGIS.Framework.AE.Authorize;
using KGIS.Framework.AE.Enum;
using KGIS.Framework.AE.ExtensionMethod;
using KGIS.Framework.AE.GaussCalculate;
using IDEParameter;
using KGIS.Framework.DBOperator;
using KGIS.Framework.Platform;
using KGIS.Framework.Utils;
using KGIS.Framework.Utils.Utility;
using Kingo.PluginServiceInterface;
using Kingo.PluginServiceInterface.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace IDGForNDBG
{
    /// <summary>
    /// 城镇村等用地处理
    /// </summary>
    public partial class CZC_IDGHelper : BaseIDG
    {
        /// <summary>
        /// 字典名称
        /// </summary>
        public string IDataChangeName
        {
            // Fixed key for this helper, returned as it stands.
            get { return "CZCDYDHelper"; }
        }
        #region 系统参数定义
        /// <summary>
        /// Output geodatabase for the Sort run in GenerateGX and for the overlay run in Get20XDLTB,
        /// which reopens it by the same path, so it must be set before either runs.
        /// </summary>
        string TempGDBPath = string.Empty;
        string TempDBPath = string.Empty;
        #endregion
        /// <summary>
        /// Cache of ellipsoid areas keyed by feature OID. CalculateArea fills it, possibly from
        /// several work items at once, and GenerateGXGC and GenerateXz203GXGC read it, computing an
        /// area themselves for any OID it lacks. Entries are added with Add, so one OID may appear
        /// only once.
        /// </summary>
        Dictionary<int, double> AreaList = new Dictionary<int, double>();
        /// <summary>
        /// 执行提取方法
        /// </summary>
        /// <param name="pParm"></param>
        public void Execute(IDGParameter pParm)
        {
            try
            {
                // Returns at once. ExtractExe runs later on a ThreadManager worker with pParm as
                // its state, so this catch sees only failures to queue the work, never errors
                // raised inside ExtractExe.
                KGIS.Framework.ThreadManager.ThreadManager.Instance.QueueUserWorkItem(ExtractExe, pParm, null, 10000);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Run parameters read by ZLBGTBExt (ProjDir, CODE, XZQDMChange), by the Generate methods
        /// (CODE) and by Get20XDLTB. OpenDB takes its own argument and does not set this field, so
        /// it must be assigned before any of those methods run, or they fail on a null reference.
        /// </summary>
        IDGParameter pParm = null;
        /// <summary>
        /// 工作库
        /// </summary>
        /// <param name="parm"></param>
        public void OpenDB(IDGParameter parm)
        {
            try
            {
                LayerCfg pldm = null;
                // TempData holds Base64 text whose bytes are decoded with the system default code
                // page into XML for a LayerCfg tree. Without TempData, pldm stays null and the
                // next line throws.
                if (parm.PrjInfo != null && !string.IsNullOrWhiteSpace(parm.PrjInfo.TempData))
                {
                    var strConfigArray = Convert.FromBase64String(parm.PrjInfo.TempData);
                    var strConfigXml = System.Text.Encoding.Default.GetString(strConfigArray);
                    pldm = SerializeAPI.DeserializeToObject<LayerCfg>(strConfigXml);
                }
                if (pldm == null) throw new Exception("Err:获取图层信息失败！");
                string strBGDBFile = parm.PrjInfo.BGDatabase;
                string strZLDBFile = parm.PrjInfo.ZLDatabase;
                string strNMDBFile = parm.PrjInfo.NMDatabase;
                // When the change or incremental database cannot be opened, the method prints a
                // message and returns without an exception, so the layer fields keep whatever they
                // held before the call.
                BgWsAPI = new WorkspaceAPI(strBGDBFile, WorkspaceTypeEnum.FileGDB);
                if (BgWsAPI.CurrentWorkspace == null)
                {
                    Console.WriteLine(@"打开变更数据库失败！");
                    return;
                }
                ZlWsAPI = new WorkspaceAPI(strZLDBFile, WorkspaceTypeEnum.FileGDB);
                if (ZlWsAPI.CurrentWorkspace == null)
                {
                    Console.WriteLine(@"打开增量数据库失败！");
                    return;
                }
                NmWsAPI = new WorkspaceAPI(strNMDBFile, WorkspaceTypeEnum.FileGDB);
                // Layers are found by their configured display names: the group 年初数据 is flattened
                // with GetAllItem and the parcel layer 地类图斑 is taken from it. A missing group or
                // layer throws with an Err: message.
                LayerCfg layer = pldm.Layers.FirstOrDefault(f => f.LayerName == "年初数据");
                if (layer == null) throw new Exception("Err:获取年初数据库失败！");
                List<LayerCfg> lstLayer = layer.GetAllItem();
                LayerCfg jctbLayer = lstLayer.FirstOrDefault(f => f.LayerName == "地类图斑");
                _jcTbLayer = OpenLayer(jctbLayer);
                if (_jcTbLayer == null) throw new Exception("Err:获取年初地类图斑数据失败！");

                #region 获取用地变更地类图斑
                //年初城镇村等用地
                LayerCfg czcLayerCfg = lstLayer.FirstOrDefault(f => f.LayerName == "城镇村等用地");
                _jcCzcLayer = OpenLayer(czcLayerCfg);
                if (czcLayerCfg == null) throw new Exception("Err:获取年初城镇村等用地数据失败！");
                // The four incremental layers are opened by their fixed class names from the
                // incremental workspace, and none of them is checked for null here. ZLBGTBExt
                // returns early only when the parcel process layer is missing.
                _gxCzcLayer = OpenLayer(ZlWsAPI, "CZCDYDGX");
                _gxgcCzcLayer = OpenLayer(ZlWsAPI, "CZCDYDGXGC");
                _gxTbLayer = OpenLayer(ZlWsAPI, "DLTBGX");
                _gxgcTBLayer = OpenLayer(ZlWsAPI, "DLTBGXGC");
                #endregion 获取用地变更地类图斑
            }
            catch (Exception ex)
            {
                LogAPI.Debug(ex);
                throw ex;
            }
        }
        /// <summary>
        /// 地类图斑权属变更扩展处理
        /// </summary>
        private void ZLBGTBExt()
        {
            // Finds parcels whose only change is their location unit, merges their base-year
            // shapes into one change extent, and gives every urban-village feature overlapping
            // that extent the parcel's new unit code and name in the process layer. Existing
            // process records are edited in place. Base features not yet in that layer get new
            // records split into changed and unchanged pieces.
            IFeatureCursor featurecursor = null;
            try
            {
                if (GxgcTBLayer == null) return;
                Dictionary<string, string> dicQSZLDW = new Dictionary<string, string>();
                Dictionary<string, int> dicBG203DM = new Dictionary<string, int>();
                List<string> listBghBsm = new List<string>();
                // The filter keeps parcels flagged ONLYZLBG='1' whose XZQTZLX is empty, null, '0'
                // or '5'. The cursor recycles one feature object, so each value is copied out
                // before the next NextFeature call.
                featurecursor = GxgcTBLayer.FeatureClass.Search(new QueryFilterClass()
                {
                    WhereClause = "ONLYZLBG='1' and (XZQTZLX='' or XZQTZLX='0' or XZQTZLX='5' or XZQTZLX is NULL)",
                    SubFields = "BGQTBBSM,BGQZLDWDM,BGHZLDWDM,BGQZLDWMC,BGHZLDWMC"
                }, true);
                IFeature feature = null;
                int iQTBBSM_Index = GxgcTBLayer.FeatureClass.FindField("BGQTBBSM");
                int iBGQZLDWDM_Index = GxgcTBLayer.FeatureClass.FindField("BGQZLDWDM");
                int iBGHZLDWDM_Index = GxgcTBLayer.FeatureClass.FindField("BGHZLDWDM");
                int iBGQZLDWMC_Index = GxgcTBLayer.FeatureClass.FindField("BGQZLDWMC");
                int iBGHZLDWMC_Index = GxgcTBLayer.FeatureClass.FindField("BGHZLDWMC");
                while ((feature = featurecursor.NextFeature()) != null)
                {
                    string strBGQZLDWDM = feature.get_Value(iBGQZLDWDM_Index).ToTrim();
                    string strBGHZLDWDM = feature.get_Value(iBGHZLDWDM_Index).ToTrim();
                    string strBGQZLDWMC = feature.get_Value(iBGQZLDWMC_Index).ToTrim();
                    string strBGHZLDWMC = feature.get_Value(iBGHZLDWMC_Index).ToTrim();
                    string StrTBBSM = feature.get_Value(iQTBBSM_Index).ToTrim();
                    // A unit is compared as "code_name", so a change of either the code or the
                    // name counts. dicQSZLDW keeps the first new unit seen for each old one, and
                    // dicBG203DM keeps the first 9 characters of each changed old code, so old
                    // codes are expected to have at least 9 characters.
                    string strBGQMC = strBGQZLDWDM + "_" + strBGQZLDWMC;
                    string strBGHMC = strBGHZLDWDM + "_" + strBGHZLDWMC;
                    if (strBGQMC != strBGHMC)
                    {
                        if (!dicQSZLDW.ContainsKey(strBGQMC))
                        {
                            dicQSZLDW.Add(strBGQMC, strBGHMC);
                            if (!dicBG203DM.ContainsKey(strBGQZLDWDM.Substring(0, 9))) dicBG203DM.Add(strBGQZLDWDM.Substring(0, 9), 0);
                        }
                    }
                    // listBghBsm gathers the distinct BGQTBBSM values of those parcels. The
                    // base-year shapes with these BSMs make up the change extent.
                    if (strBGQMC != strBGHMC)
                    {
                        if (!listBghBsm.Contains(StrTBBSM))
                        {
                            listBghBsm.Add(StrTBBSM);
                        }
                    }
                }
                // When no parcel changed its unit, nothing below runs and no temporary data is
                // created.
                if (dicBG203DM.Count == 0 && listBghBsm.Count == 0) return;
                ESRI.ArcGIS.Geometry.IGeometry unitGeoExt = null;
                int iBSM_Index = JcTbLayer.FeatureClass.FindField("BSM");
                //加载数据到临时工作空间中[扩展图斑集]
                var outWorkspaceExt = Directory.GetCurrentDirectory() + "\\" + "Temp\\CZC\\ZLBG";
                if (!Directory.Exists(outWorkspaceExt))
                {
                    Directory.CreateDirectory(outWorkspaceExt);
                }
                try
                {
                    DelectDir(outWorkspaceExt);
                }
                catch
                {
                }
                IWorkspaceFactory outWorkspaceFactoryExt = new FileGDBWorkspaceFactoryClass();
                string gdbName = Guid.NewGuid().ToString();
                string path = System.IO.Path.Combine(outWorkspaceExt, gdbName);
                outWorkspaceFactoryExt.Create(path, "TempGDB", null, 0);
                string strDBPathExt = System.IO.Path.Combine(path, "TempGDB.gdb");
                IWorkspaceAPI outWsApiExt = new WorkspaceAPI(strDBPathExt, WorkspaceTypeEnum.FileGDB);
                // The scratch class takes the base parcel schema and spatial reference, but only
                // shapes are copied into it. Attributes stay empty, since only the merged outline
                // is needed.
                IFeatureClassAPI newFcApiExt = outWsApiExt.CreateFeatureClass("CZCDYDBGTemp", (JcTbLayer.FeatureClass as IGeoDataset).SpatialReference, JcTbLayer.FeatureClass.Fields);
                IFeatureCursor insertCursorExt = newFcApiExt.FeatureClass.Insert(true);

                // Scans every base parcel and keeps those whose BSM is in listBghBsm. The BSM
                // index comes from the full field list, which still matches the record because
                // SubFields only limits what is fetched.
                IFeatureCursor qfcursorExt = JcTbLayer.FeatureClass.Search(new QueryFilterClass()
                {
                    SubFields = "BSM,Shape",
                }, true);
                while ((feature = qfcursorExt.NextFeature()) != null)
                {
                    string pBSM = feature.get_Value(iBSM_Index).ToTrim();
                    if (!listBghBsm.Contains(pBSM)) continue;
                    IFeatureBuffer insertFeatureBufferExt = newFcApiExt.FeatureClass.CreateFeatureBuffer();
                    insertFeatureBufferExt.Shape = feature.ShapeCopy;
                    insertCursorExt.InsertFeature(insertFeatureBufferExt);
                }
                insertCursorExt.Flush();
                //运行GP工具,调用多部件转单部件工具[扩展]
                GPParamClass param = new GPParamClass()
                {
                    FirstFeatureLayer = new FeatureLayerClass() { FeatureClass = newFcApiExt.FeatureClass },
                    OutFeatureClassPath = strDBPathExt,
                    FcName = "ZLBGTB",
                    IsGetOutPutFeature = true,
                    GPType = EnumGPType.MultipartToSinglePath
                };
                // Multipart parcels are first split into single parts and then dissolved into
                // NewCZCDYD. The code reads only the first dissolved feature below as the whole
                // change extent.
                IFeatureLayer pResultLayerExt = null;
                GPHelper.Instance.ExeGPForProces(param, ref pResultLayerExt);

                param = new GPParamClass()
                {
                    FirstFeatureLayer = pResultLayerExt,
                    OutFeatureClassPath = strDBPathExt + @"\NewCZCDYD",
                    IsGetOutPutFeature = true,
                    GPType = EnumGPType.Dissolve
                };
                IFeatureLayer pResultLayerExt2 = null;
                GPHelper.Instance.ExeGPForProces(param, ref pResultLayerExt2);

                // The process parcels are copied into the scratch database so the Intersect below
                // can take them as a plain second input.
                IFeatureClassAPI tempGxgcTb = outWsApiExt.CreateFeatureClass("DLTBGXGC", (GxgcTBLayer.FeatureClass as IGeoDataset).SpatialReference, GxgcTBLayer.FeatureClass.Fields);
                FeatureClassAPI gxgcTbApi = new FeatureClassAPI(GxgcTBLayer.FeatureClass);
                IQueryFilter qfMC = new QueryFilterClass();
                qfMC.WhereClause = "ONLYZLBG='1'";
                // Only the parcels that change their location unit alone are copied, so each
                // urban-village BSM below takes the unit of such a parcel.
                gxgcTbApi.FcToFc(tempGxgcTb.FeatureClass, qfMC, false);

                // The Intersect keeps all attributes of both inputs. The first input's BSM keeps
                // its name and so identifies the urban-village feature, while FID_DLTBGXGC points
                // to the parcel that overlaps it.
                param = new GPParamClass()
                {
                    FirstFeatureLayer = JcCzcLayer,
                    SecondFeatureLayer = new FeatureLayerClass() { FeatureClass = tempGxgcTb.FeatureClass },
                    OutFeatureClassPath = strDBPathExt + "\\CZC_TBGXGCUnion",
                    IsGetOutPutFeature = true,
                    PreserveAttributes = "ALL",
                    GPType = EnumGPType.Intersect
                };
                IFeatureLayer pUnionUnitLayerExt = null;
                GPHelper.Instance.ExeGPForProces(param, ref pUnionUnitLayerExt);
                IFeatureCursor qfcursor = pUnionUnitLayerExt.FeatureClass.Search(null, true);
                int iBSM_IndexGxgc = pUnionUnitLayerExt.FeatureClass.FindField("BSM");
                int iFID_DLTBGXGC_Index = pUnionUnitLayerExt.FeatureClass.FindField("FID_DLTBGXGC");
                int iBGHZLDWDM_Index2 = pUnionUnitLayerExt.FeatureClass.FindField("BGHZLDWDM");
                int iBGHZLDWMC_Index2 = pUnionUnitLayerExt.FeatureClass.FindField("BGHZLDWMC");
                IFeature unionFeature = null;
                // Maps each urban-village BSM to "code_name" of the new unit of the first parcel
                // it meets. Rows with an empty BSM or a parcel FID of -1 are skipped, and later
                // parcels for the same BSM are ignored.
                Dictionary<string, string> dicGxgc = new Dictionary<string, string>();
                while ((unionFeature = qfcursor.NextFeature()) != null)
                {
                    string strBsm = unionFeature.get_Value(iBSM_IndexGxgc).ToTrim();
                    if (string.IsNullOrWhiteSpace(strBsm)) continue;
                    int iFID_DLTBGXGC = unionFeature.get_Value(iFID_DLTBGXGC_Index).ToInt();
                    if (iFID_DLTBGXGC == -1)
                    {
                        continue;
                    }
                    string pBGHZLDWDM = unionFeature.get_Value(iBGHZLDWDM_Index2).ToTrim();
                    string pBGHZLDWMC = unionFeature.get_Value(iBGHZLDWMC_Index2).ToTrim();
                    if (!dicGxgc.ContainsKey(strBsm)) dicGxgc.Add(strBsm, pBGHZLDWDM + "_" + pBGHZLDWMC);
                }

                //取融合后的变更范围
                IFeatureCursor qfcursorExt2 = pResultLayerExt2.FeatureClass.Search(null, true);
                // With no dissolved feature there is no extent, so the method ends before any
                // process record is touched.
                IFeature dissolveFeature = qfcursorExt2.NextFeature();
                if (dissolveFeature == null)
                {
                    return;
                }
                unitGeoExt = dissolveFeature.ShapeCopy;
                IFeatureClass gxgcCzcFc = GxgcCzcLayer.FeatureClass;
                ITable czcTableExt = (gxgcCzcFc as ITable);
                // Groups the OIDs of existing process records by BGQBSM, so a base feature that
                // already has records is edited in place rather than written again. Records with
                // an empty BGQBSM collect under the empty key.
                ICursor tableCursorExt = czcTableExt.Search(new QueryFilterClass()
                {
                    SubFields = "OBJECTID,BGQBSM",
                }, true);
                int iBGQBSM_Index2 = czcTableExt.FindField("BGQBSM");
                IRow rowExt = null;
                Dictionary<string, List<int>> dicBGQBSM_Czc = new Dictionary<string, List<int>>();
                while ((rowExt = tableCursorExt.NextRow()) != null)
                {
                    string strBGQBSM = rowExt.get_Value(iBGQBSM_Index2).ToTrim();
                    if (!dicBGQBSM_Czc.ContainsKey(strBGQBSM))
                    {
                        dicBGQBSM_Czc.Add(strBGQBSM, new List<int>() { rowExt.OID });
                    }
                    else
                    {
                        dicBGQBSM_Czc[strBGQBSM].Add(rowExt.OID);
                    }
                }
                if (Marshal.IsComObject(tableCursorExt)) Marshal.ReleaseComObject(tableCursorExt);
                IFeatureClass fc = JcCzcLayer.FeatureClass;
                IFeatureClass insertfc = GxCzcLayer.FeatureClass;

                IFeatureCursor fcursor = gxgcCzcFc.Insert(true);
                IFeatureCursor insertcursor = insertfc.Insert(true);
                IFeatureBuffer pFeatureBuffer = null;
                IFeatureBuffer insertpFeatureBuffer = null;
                // Maps each editable, non-shape process field to a base field by deleting "BGQ"
                // and "BGH" from its name. For example BGQCZCDM and BGHCZCDM both map to CZCDM,
                // and BGHBSM maps to BSM. A new record therefore starts with equal before and
                // after values, and any difference comes only from the rewrites below.
                Dictionary<int, int> dicFieldCzcIdx = new Dictionary<int, int>();
                for (int i = 0; i < gxgcCzcFc.Fields.FieldCount; i++)
                {
                    IField cField = gxgcCzcFc.Fields.get_Field(i);
                    if (cField.Name.ToUpper().Contains("SHAPE") || !cField.Editable)
                    {
                        continue;
                    }
                    int idx = fc.FindField(cField.Name.ToUpper().Replace("BGQ", "").Replace("BGH", ""));
                    if (idx == -1)
                    {
                        continue;
                    }
                    dicFieldCzcIdx.Add(i, idx);
                }
                // Same-name field map from the incremental update layer to the base urban-village
                // layer. Fields absent from the base layer are left out.
                Dictionary<int, int> dicFieldGxLayerIdx = new Dictionary<int, int>();
                for (int i = 0; i < insertfc.Fields.FieldCount; i++)
                {
                    IField cField = insertfc.Fields.get_Field(i);
                    if (cField.Name.ToUpper().Contains("SHAPE") || !cField.Editable)
                    {
                        continue;
                    }
                    int idx = fc.FindField(cField.Name);
                    if (idx == -1)
                    {
                        continue;
                    }
                    dicFieldGxLayerIdx.Add(i, idx);
                }

                //与变更范围相交的年初城镇村等用地
                IFeatureCursor czcCursor = fc.Search(new SpatialFilterClass()
                {
                    WhereClause = "CZCLX<>'201'",
                    Geometry = unitGeoExt,
                    SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects
                }, true);
                // The cursor opened just above returns base urban-village features that intersect
                // the change extent and whose CZCLX is not '201'.
                feature = null;
                int iBSM_IndexCzc = fc.FindField("BSM");
                int iBGXW_Index = gxgcCzcFc.FindField("BGXW");
                int iBGHBSM_Index = gxgcCzcFc.FindField("BGHBSM");
                int iBGHCZCLX_Index = gxgcCzcFc.FindField("BGHCZCLX");
                int iBGHCZCDM_Index = gxgcCzcFc.FindField("BGHCZCDM");
                int iBGHCZCMC_Index = gxgcCzcFc.FindField("BGHCZCMC");
                int iBGQCZCLX_Index = gxgcCzcFc.FindField("BGQCZCLX");
                int iBGQCZCDM_Index = gxgcCzcFc.FindField("BGQCZCDM");
                int iBGQCZCMC_Index = gxgcCzcFc.FindField("BGQCZCMC");
                int iBGMJ_Index = gxgcCzcFc.FindField("BGMJ");
                int iGXSJ_Index = gxgcCzcFc.FindField("GXSJ");
                int iCZCMJ_Index = fc.FindField("CZCMJ");
                // GXSJ is set to 31 December of the year before the current clock year and stored
                // as a short date string in the current culture.
                DateTime dtGXSJ = DateTime.Now;
                dtGXSJ = new DateTime(dtGXSJ.Year - 1, 12, 31);
                string strGXSJ = dtGXSJ.ToShortDateString();
                List<DataDicTionary> pQSDic = null;
                IRDBHelper rdbHelper = null;
                try
                {
                    // Loads the unit dictionary (rows with OWNERDIC=1) from BGTJ.sqlite in the
                    // project folder. If that fails, the error is logged, pQSDic stays null, and
                    // codes are still rewritten but no names are looked up.
                    rdbHelper = RDBFactory.CreateDbHelper(System.IO.Path.Combine(pParm.PrjInfo.ProjDir, "BGTJ.sqlite"), DatabaseType.SQLite);
                    DataTable dtDic = rdbHelper.ExecuteDatatable("Dic", "SELECT * from Sys_Dicdetail where OWNERDIC=1", true);
                    pQSDic = TBToList.ToList<DataDicTionary>(dtDic);
                }
                catch (Exception exDic)
                {
                    Console.WriteLine("Err:获取权属字典失败！" + exDic.Message);
                    LogAPI.Debug(exDic);
                }
                finally
                {
                    if (rdbHelper != null) rdbHelper.DisConnect();
                }
                // The project's district code. Record identifiers whose prefix differs from it get
                // their first six characters replaced below.
                string strXZQDM = pParm.PrjInfo.CODE;
                while ((feature = czcCursor.NextFeature()) != null)
                {
                    string strCzcBSM = feature.get_Value(iBSM_IndexCzc).ToTrim();
                    // Only features that met an ONLYZLBG parcel in the Intersect are handled. All
                    // other intersecting features are passed over.
                    if (!dicGxgc.ContainsKey(strCzcBSM)) continue;
                    if (dicBGQBSM_Czc.ContainsKey(strCzcBSM))
                    {
                        //已存在更新过程的图斑，直接更新变更后坐落单位
                        foreach (int iOid in dicBGQBSM_Czc[strCzcBSM])
                        {
                            IFeature gxgcFeature = gxgcCzcFc.GetFeature(iOid);
                            // Only process pieces that share area with the change extent get the new
                            // unit; a piece that merely borders it keeps its unit.
                            if (FeatureAPI.InterSect(gxgcFeature.ShapeCopy, unitGeoExt).IsEmpty) continue;
                            // Types starting with 202 take a derived code plus a dictionary name,
                            // types starting with 203 take the unit's own code and name, and other
                            // types are stored unchanged.
                            string strGxgcCZCLX = gxgcFeature.get_Value(iBGHCZCLX_Index).ToTrim();
                            string[] zldwArr = dicGxgc[strCzcBSM].Split('_');
                            if (strGxgcCZCLX.StartsWith("202"))
                            {
                                if (zldwArr[0].Length < 9)
                                {
                                    continue;
                                }
                                // The 202 code keeps the first 9 characters of the unit code and
                                // pads them with '0' to 19 characters; for example "123456789012"
                                // becomes "123456789" followed by ten zeros. Shorter codes were
                                // skipped just above.
                                string strCZCDM2 = zldwArr[0].Substring(0, 9).PadRight(19, '0');
                                gxgcFeature.set_Value(iBGHCZCDM_Index, strCZCDM2);
                                if (pQSDic != null)
                                {
                                    // The name comes from the first dictionary row whose CODE
                                    // equals the padded code or starts with its first 9
                                    // characters, in table order. Without a match, the previous
                                    // after-change name is kept.
                                    DataDicTionary findDic = pQSDic.FirstOrDefault(qs => qs.CODE == strCZCDM2 || qs.CODE.StartsWith(strCZCDM2.Substring(0, 9)));
                                    if (findDic != null)
                                    {
                                        gxgcFeature.set_Value(iBGHCZCMC_Index, findDic.NAME);
                                    }
                                }
                            }
                            else if (strGxgcCZCLX.StartsWith("203"))
                            {
                                gxgcFeature.set_Value(iBGHCZCDM_Index, zldwArr[0]);
                                gxgcFeature.set_Value(iBGHCZCMC_Index, zldwArr[1]);
                            }
                            // The record is stored even when its type matched neither branch,
                            // which writes back unchanged values.
                            gxgcFeature.Store();
                        }
                    }
                    else
                    {
                        // Unless the district code changes, features with no shared area with the
                        // extent are skipped. With XZQDMChange set, every feature from the cursor
                        // is processed, even one whose intersection is empty.
                        if (!pParm.PrjInfo.XZQDMChange && !FeatureAPI.IsInterSect(feature.ShapeCopy, unitGeoExt))
                        {
                            continue;
                        }
                        ESRI.ArcGIS.Geometry.IGeometry interGeo = FeatureAPI.InterSect(feature.ShapeCopy, unitGeoExt);
                        if (!pParm.PrjInfo.XZQDMChange && interGeo.IsEmpty)
                        {
                            continue;
                        }
                        // The intersection is split by ring into changed (BG) pieces and the
                        // remainder into unchanged (WBG) pieces. BGXW "1" marks a feature lying
                        // wholly inside the extent and "2" a feature that has to be split.
                        List<ESRI.ArcGIS.Geometry.IGeometry> bgGeoList = FeatureAPI.DissolveGeometryByRing(interGeo);
                        List<ESRI.ArcGIS.Geometry.IGeometry> wbgGeoList = new List<ESRI.ArcGIS.Geometry.IGeometry>();
                        ESRI.ArcGIS.Geometry.IGeometry diffGeo = FeatureAPI.Difference(feature.ShapeCopy, unitGeoExt);
                        string strBGXW = "1";
                        double dCZCMJ = feature.get_Value(iCZCMJ_Index).ToDouble(2);
                        if (!diffGeo.IsEmpty)
                        {
                            strBGXW = "2";
                            wbgGeoList = FeatureAPI.DissolveGeometryByRing(diffGeo);
                        }
                        Dictionary<string, ESRI.ArcGIS.Geometry.IGeometry> dicGeo = new Dictionary<string, ESRI.ArcGIS.Geometry.IGeometry>();
                        Dictionary<int, double> dicMJ = new Dictionary<int, double>();
                        int iNum = 0;
                        double dSumMJ = 0;
                        // Keys "n_BG" and "n_WBG" take a running number n that also indexes dicMJ,
                        // so keys never collide. When a feature is not split, a piece gets the
                        // feature's CZCMJ; a split piece gets its ellipsoid area rounded to 2
                        // places.
                        foreach (ESRI.ArcGIS.Geometry.IGeometry geo in bgGeoList)
                        {
                            iNum++;
                            double dMJ = dCZCMJ;
                            if (strBGXW == "2") dMJ = IPolygonExtension.GetEllipseArea(geo).ToDouble(2);
                            dicMJ.Add(iNum, dMJ);
                            dSumMJ += dMJ;
                            string key = iNum.ToString() + "_BG";
                            if (!dicGeo.ContainsKey(key)) dicGeo.Add(key, geo);
                        }
                        foreach (ESRI.ArcGIS.Geometry.IGeometry geo in wbgGeoList)
                        {
                            iNum++;
                            double dMJ = dCZCMJ;
                            if (strBGXW == "2") dMJ = IPolygonExtension.GetEllipseArea(geo).ToDouble(2);
                            dicMJ.Add(iNum, dMJ);
                            dSumMJ += dMJ;
                            string key = iNum.ToString() + "_WBG";
                            if (!dicGeo.ContainsKey(key)) dicGeo.Add(key, geo);
                        }
                        //面积差值平差到最大的图斑上
                        double dDiffMJ = (dCZCMJ - dSumMJ).ToDouble(2);
                        // The rounding gap goes onto the largest piece only, with ties going to
                        // the earlier piece. Example: CZCMJ 100.00 with pieces 60.00 and 39.99
                        // gives a difference of 0.01, so the 60.00 piece becomes 60.01 and the
                        // pieces add up to 100.00.
                        if (dDiffMJ != 0)
                        {
                            foreach (KeyValuePair<int, double> item in dicMJ.OrderByDescending(o => o.Value))
                            {
                                dicMJ[item.Key] = (dicMJ[item.Key] + dDiffMJ).ToDouble(2);
                                break;
                            }
                        }
                        //统计属性发生变化的图斑个数
                        int iChangeCount = 0;
                        // First pass: count the pieces whose after-change code or name would
                        // differ from the before-change value. If none would, the feature gets no
                        // records. The buffer is shared across pieces and features, and its shape
                        // is not set in this pass.
                        foreach (string key in dicGeo.Keys)
                        {
                            string[] keyArr = key.Split('_');
                            // A single feature buffer is reused for every record this method
                            // inserts. Each mapped field is overwritten each time, while BGXW,
                            // BGMJ and GXSJ carry the previous record's values until they are set
                            // again in the second pass.
                            if (pFeatureBuffer == null) pFeatureBuffer = gxgcCzcFc.CreateFeatureBuffer();
                            foreach (KeyValuePair<int, int> item in dicFieldCzcIdx)
                            {
                                pFeatureBuffer.set_Value(item.Key, feature.get_Value(item.Value));
                            }
                            string strBGHCZCLX = pFeatureBuffer.get_Value(iBGHCZCLX_Index).ToTrim();
                            string strBGHCZCDM = pFeatureBuffer.get_Value(iBGHCZCDM_Index).ToTrim();
                            string strBGHCZCMC = pFeatureBuffer.get_Value(iBGHCZCMC_Index).ToTrim();
                            string strBGQCZCDM = pFeatureBuffer.get_Value(iBGQCZCDM_Index).ToTrim();
                            string strBGQCZCMC = pFeatureBuffer.get_Value(iBGQCZCMC_Index).ToTrim();
                            string strCZCDM = strBGHCZCDM;
                            string strCZCMC = strBGHCZCMC;
                            if (keyArr[1] == "BG")
                            {
                                // Types 203, 203A, 204 and 205 on a changed piece take the unit
                                // code and name from dicGxgc as they stand.
                                if (strBGHCZCLX == "203" || strBGHCZCLX == "203A" || strBGHCZCLX == "204" || strBGHCZCLX == "205")
                                {
                                    string[] zldwArr = dicGxgc[strCzcBSM].Split('_');
                                    strCZCDM = zldwArr[0];
                                    strCZCMC = zldwArr[1];
                                    pFeatureBuffer.set_Value(iBGHCZCDM_Index, zldwArr[0]);
                                    pFeatureBuffer.set_Value(iBGHCZCMC_Index, zldwArr[1]);
                                }
                                else if ((strBGHCZCLX == "202" || strBGHCZCLX == "202A") && dicGxgc[strCzcBSM].Split('_')[0].Length >= 9)
                                {
                                    // The 202 code comes from the first 9 characters of the unit code
                                    // in the stored "code_name" string. A shorter code leaves the piece
                                    // its pre-change code and name, as for pieces already in the layer.
                                    strCZCDM = dicGxgc[strCzcBSM].Substring(0, 9).PadRight(19, '0');
                                    pFeatureBuffer.set_Value(iBGHCZCDM_Index, strCZCDM);
                                    if (pQSDic != null)
                                    {
                                        DataDicTionary findDic = pQSDic.FirstOrDefault(qs => qs.CODE == strCZCDM || qs.CODE.StartsWith(strCZCDM.Substring(0, 9)));
                                        if (findDic != null)
                                        {
                                            strCZCMC = findDic.NAME;
                                            pFeatureBuffer.set_Value(iBGHCZCMC_Index, strCZCMC);
                                        }
                                    }
                                    // In this counting pass, a 202 piece whose derived code and
                                    // name equal the before-change values is not counted.
                                    if (strBGQCZCDM == strCZCDM && strBGQCZCMC == strCZCMC)
                                    {
                                        continue;
                                    }
                                }
                                strBGHCZCDM = pFeatureBuffer.get_Value(iBGHCZCDM_Index).ToTrim();
                                strBGHCZCMC = pFeatureBuffer.get_Value(iBGHCZCMC_Index).ToTrim();
                            }
                            // Since the field map filled the BGQ and BGH fields from the same base
                            // field, they start equal. Only a changed piece whose code or name was
                            // rewritten above adds to the count, so unchanged pieces never do.
                            if (strBGHCZCDM.Trim() != strBGQCZCDM.Trim() || strBGHCZCMC.Trim() != strBGQCZCMC.Trim())
                            {
                                iChangeCount++;
                            }
                        }
                        if (iChangeCount == 0)
                        {
                            continue;
                        }
                        //写入更新过程
                        foreach (string key in dicGeo.Keys)
                        {
                            // Second pass: writes the records. Each piece receives its shape and
                            // adjusted area from dicGeo and dicMJ under the same key.
                            string[] keyArr = key.Split('_');
                            double dMJ = dicMJ[keyArr[0].ToInt()];
                            if (pFeatureBuffer == null) pFeatureBuffer = gxgcCzcFc.CreateFeatureBuffer();
                            pFeatureBuffer.Shape = dicGeo[key];
                            foreach (KeyValuePair<int, int> item in dicFieldCzcIdx)
                            {
                                pFeatureBuffer.set_Value(item.Key, feature.get_Value(item.Value));
                            }
                            string strBGHCZCLX = pFeatureBuffer.get_Value(iBGHCZCLX_Index).ToTrim();
                            string strBGHCZCDM = pFeatureBuffer.get_Value(iBGHCZCDM_Index).ToTrim();
                            string strBGHCZCMC = pFeatureBuffer.get_Value(iBGHCZCMC_Index).ToTrim();
                            string strBGQCZCLX = pFeatureBuffer.get_Value(iBGQCZCLX_Index).ToTrim();
                            string strBGQCZCDM = pFeatureBuffer.get_Value(iBGQCZCDM_Index).ToTrim();
                            string strBGQCZCMC = pFeatureBuffer.get_Value(iBGQCZCMC_Index).ToTrim();
                            string strCZCDM = strBGHCZCDM;
                            string strCZCMC = strBGHCZCMC;
                            if (keyArr[1] == "BG")
                            {
                                if (strBGHCZCLX == "203" || strBGHCZCLX == "203A" || strBGHCZCLX == "204" || strBGHCZCLX == "205")
                                {
                                    string[] zldwArr = dicGxgc[strCzcBSM].Split('_');
                                    strCZCDM = zldwArr[0];
                                    strCZCMC = zldwArr[1];
                                    pFeatureBuffer.set_Value(iBGHCZCDM_Index, zldwArr[0]);
                                    pFeatureBuffer.set_Value(iBGHCZCMC_Index, zldwArr[1]);
                                }
                                else if ((strBGHCZCLX == "202" || strBGHCZCLX == "202A") && dicGxgc[strCzcBSM].Split('_')[0].Length >= 9)
                                {
                                    strCZCDM = dicGxgc[strCzcBSM].Substring(0, 9).PadRight(19, '0');
                                    pFeatureBuffer.set_Value(iBGHCZCDM_Index, strCZCDM);
                                    if (pQSDic != null)
                                    {
                                        DataDicTionary findDic = pQSDic.FirstOrDefault(qs => qs.CODE == strCZCDM || qs.CODE.StartsWith(strCZCDM.Substring(0, 9)));
                                        if (findDic != null)
                                        {
                                            strCZCMC = findDic.NAME;
                                            pFeatureBuffer.set_Value(iBGHCZCMC_Index, strCZCMC);
                                        }
                                    }
                                    // An unchanged 202 piece is skipped only when the feature is
                                    // not split. With BGXW "2", every piece is written so that
                                    // together they cover the whole base feature.
                                    if (strBGXW == "1" && strBGQCZCDM == strCZCDM && strBGQCZCMC == strCZCMC)
                                    {
                                        continue;
                                    }
                                }
                                strBGHCZCDM = pFeatureBuffer.get_Value(iBGHCZCDM_Index).ToTrim();
                                strBGHCZCMC = pFeatureBuffer.get_Value(iBGHCZCMC_Index).ToTrim();
                            }
                            // The same rule applies to the other types: a whole, unsplit feature
                            // with no change in type, code or name is skipped, while a split
                            // feature keeps all its pieces.
                            if (strBGXW == "1" && strBGHCZCLX.Trim() == strBGQCZCLX.Trim() && strBGHCZCDM.Trim() == strBGQCZCDM.Trim() && strBGHCZCMC.Trim() == strBGQCZCMC.Trim())
                            {
                                continue;
                            }
                            // BGHBSM was copied from the base BSM. When it does not start with the
                            // project code, its first six characters are replaced; String.Replace
                            // swaps every occurrence of those six characters, and the value needs
                            // at least six characters.
                            string strBGHBSM = pFeatureBuffer.get_Value(iBGHBSM_Index).ToTrim();
                            if (!strBGHBSM.StartsWith(strXZQDM))
                            {
                                string strOldXZQDM = strBGHBSM.Substring(0, 6);
                                pFeatureBuffer.set_Value(iBGHBSM_Index, strBGHBSM.Replace(strOldXZQDM, strXZQDM));
                            }
                            pFeatureBuffer.set_Value(iBGXW_Index, strBGXW);
                            pFeatureBuffer.set_Value(iBGMJ_Index, dMJ);
                            pFeatureBuffer.set_Value(iGXSJ_Index, strGXSJ);
                            fcursor.InsertFeature(pFeatureBuffer);
                        }
                    }
                }
                // Flushes the buffered inserts before the table is read again below, so records
                // written above count as existing.
                fcursor.Flush();
                //行政区代码调整时，未参与变更的图斑也写入更新过程
                if (pParm.PrjInfo.XZQDMChange)
                {
                    // With the district code changing, every base urban-village feature, of any
                    // type and anywhere, that no process record names in BGQBSM gets a
                    // whole-feature record. The BGQBSM set is read after the flush, so features
                    // recorded above are excluded.
                    tableCursorExt = czcTableExt.Search(new QueryFilterClass()
                    {
                        SubFields = "BGQBSM",
                    }, true);
                    iBGQBSM_Index2 = czcTableExt.FindField("BGQBSM");
                    rowExt = null;
                    Dictionary<string, int> dicExistBGQBSM = new Dictionary<string, int>();
                    while ((rowExt = tableCursorExt.NextRow()) != null)
                    {
                        string strBGQBSM = rowExt.get_Value(iBGQBSM_Index2).ToTrim();
                        if (!dicExistBGQBSM.ContainsKey(strBGQBSM))
                        {
                            dicExistBGQBSM.Add(strBGQBSM, 0);
                        }
                    }
                    if (Marshal.IsComObject(tableCursorExt)) Marshal.ReleaseComObject(tableCursorExt);
                    czcCursor = fc.Search(null, true);
                    feature = null;
                    while ((feature = czcCursor.NextFeature()) != null)
                    {
                        string strCzcBSM = feature.get_Value(iBSM_IndexCzc).ToTrim();
                        if (dicExistBGQBSM.ContainsKey(strCzcBSM)) continue;
                        if (pFeatureBuffer == null) pFeatureBuffer = gxgcCzcFc.CreateFeatureBuffer();
                        pFeatureBuffer.Shape = feature.ShapeCopy;
                        foreach (KeyValuePair<int, int> item in dicFieldCzcIdx)
                        {
                            pFeatureBuffer.set_Value(item.Key, feature.get_Value(item.Value));
                        }
                        string strBGHBSM = pFeatureBuffer.get_Value(iBGHBSM_Index).ToTrim();
                        string strBGHCZCDM = pFeatureBuffer.get_Value(iBGHCZCDM_Index).ToTrim();
                        if (!strBGHBSM.StartsWith(strXZQDM))
                        {
                            string strOldXZQDM = strBGHBSM.Substring(0, 6);
                            pFeatureBuffer.set_Value(iBGHBSM_Index, strBGHBSM.Replace(strOldXZQDM, strXZQDM));
                        }
                        // Besides BGHBSM, the after-change urban-village code also gets the
                        // project code in place of its first six characters when its prefix
                        // differs, and it needs at least six characters too.
                        if (!strBGHCZCDM.StartsWith(strXZQDM))
                        {
                            string strOldXZQDM = strBGHCZCDM.Substring(0, 6);
                            pFeatureBuffer.set_Value(iBGHCZCDM_Index, strBGHCZCDM.Replace(strOldXZQDM, strXZQDM));
                        }
                        // These records mark the feature as kept whole (BGXW "1") and use its
                        // stored CZCMJ as the change area, with no geometric recalculation.
                        pFeatureBuffer.set_Value(iBGXW_Index, "1");
                        pFeatureBuffer.set_Value(iBGMJ_Index, feature.get_Value(iCZCMJ_Index));
                        pFeatureBuffer.set_Value(iGXSJ_Index, strGXSJ);
                        fcursor.InsertFeature(pFeatureBuffer);
                    }
                    fcursor.Flush();
                }
                // Releases the two insert cursors opened above. The search cursors are left to the
                // runtime.
                if (Marshal.IsComObject(fcursor)) Marshal.ReleaseComObject(fcursor);
                if (Marshal.IsComObject(insertcursor)) Marshal.ReleaseComObject(insertcursor);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        ///  处理二次压盖结果数据的款编号
        /// </summary>
        /// <param name="pGxgcLayer"></param>
        /// <param name="pGxLayer"></param>
        private void ResultPress(IFeatureLayer pGxgcLayer, IFeatureLayer pGxLayer)
        {
            // Removes process records that change nothing together with their update features.
            // Counts first, so that only records standing alone for both their before and after
            // BSM can be dropped.
            IFeatureCursor featurecursor = null;
            try
            {
                // Counts how often each BGQBSM and each BGHBSM occurs across all process records.
                // Every value read by the update pass below is therefore a key in these
                // dictionaries.
                featurecursor = pGxgcLayer.FeatureClass.Search(null, true);
                //统计出现各权属变更编辑的次数
                Dictionary<string, int> dicBGQBSM = new Dictionary<string, int>();
                Dictionary<string, int> dicBGHBSM = new Dictionary<string, int>();
                IFeature feature = null;
                int iBGQBSM_Index = pGxgcLayer.FeatureClass.FindField("BGQBSM");
                int iBGHBSM_Index = pGxgcLayer.FeatureClass.FindField("BGHBSM");
                while ((feature = featurecursor.NextFeature()) != null)
                {
                    string strBGQBSM = feature.get_Value(iBGQBSM_Index).ToTrim();
                    string strBGHBSM = feature.get_Value(iBGHBSM_Index).ToTrim();
                    if (dicBGQBSM.ContainsKey(strBGQBSM)) dicBGQBSM[strBGQBSM] = dicBGQBSM[strBGQBSM] + 1; else dicBGQBSM.Add(strBGQBSM, 1);
                    if (dicBGHBSM.ContainsKey(strBGHBSM)) dicBGHBSM[strBGHBSM] = dicBGHBSM[strBGHBSM] + 1; else dicBGHBSM.Add(strBGHBSM, 1);
                }
                if (Marshal.IsComObject(featurecursor)) Marshal.ReleaseComObject(featurecursor);
                IQueryFilter qf = new QueryFilterClass();
                // SQL compares column to column, so a record with NULL in any of these pairs does
                // not match and is kept.
                qf.WhereClause = "BGQCZCLX = BGHCZCLX and BGQCZCDM = BGHCZCDM and BGQCZCMC = BGHCZCMC";
                featurecursor = pGxgcLayer.FeatureClass.Update(qf, true);
                int iBGXW_Index = pGxgcLayer.FeatureClass.FindField("BGXW");
                List<string> listBSM = new List<string>();
                while ((feature = featurecursor.NextFeature()) != null)
                {
                    string strBGQBSM = feature.get_Value(iBGQBSM_Index).ToTrim();
                    string strBGHBSM = feature.get_Value(iBGHBSM_Index).ToTrim();
                    // Only one-to-one records, whose BGQBSM and BGHBSM each occur once, are
                    // marked. A split feature has its BGQBSM counted two or more times, so its
                    // unchanged pieces stay, e.g. two pieces of one feature give a count of 2 and
                    // neither is marked.
                    if (dicBGQBSM[strBGQBSM] == 1 && dicBGHBSM[strBGHBSM] == 1)
                    {
                        feature.set_Value(iBGXW_Index, "9");
                        listBSM.Add(strBGHBSM);
                        featurecursor.UpdateFeature(feature);
                    }
                }
                featurecursor.Flush();
                if (Marshal.IsComObject(featurecursor)) Marshal.ReleaseComObject(featurecursor);

                // Deletes every record with BGXW '9', including any that held that value before
                // this method ran.
                qf.WhereClause = "BGXW='9'";
                (pGxgcLayer.FeatureClass as ITable).DeleteSearchedRows(qf);

                // Update features whose BSM belongs to a deleted record get BSM '-1' and are then
                // deleted in one statement. The match relies on GenerateGX copying BGHBSM into
                // BSM.
                featurecursor = pGxLayer.FeatureClass.Update(null, true);
                int iBsm_Index = pGxLayer.FeatureClass.FindField("BSM");
                while ((feature = featurecursor.NextFeature()) != null)
                {
                    string strBsm = feature.get_Value(iBsm_Index).ToTrim();
                    if (listBSM.Contains(strBsm))
                    {
                        feature.set_Value(iBsm_Index, "-1");
                        featurecursor.UpdateFeature(feature);
                    }
                }
                featurecursor.Flush();
                if (Marshal.IsComObject(featurecursor)) Marshal.ReleaseComObject(featurecursor);

                qf.WhereClause = "BSM='-1'";
                (pGxLayer.FeatureClass as ITable).DeleteSearchedRows(qf);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// 生成城镇村等用地更新工程图层
        /// </summary>
        /// <param name="pGXGCLayer"></param>
        /// <param name="pUnion20XLayer"></param>
        private void GenerateGXGC(IFeatureLayer pGXGCLayer, IFeatureLayer pUnion20XLayer, List<DataDicTionary> pQSDic)
        {
            // Turns an overlay of base and updated urban-village land into process records in two
            // passes: lost or new pieces first, then pieces that persist. Both passes reuse one
            // buffer and one BSM counter.
            IFeatureCursor featurecursor = null;
            IFeatureCursor insertCursor = null;
            try
            {
                IQueryFilter qfilter = new QueryFilterClass();
                string strSQL = "FID_CZCDYD = -1 AND CZCSXM IS NOT NULL AND CZCSXM <> ''";
                // The first assignment is overwritten. The filter picks pieces outside any base
                // feature that carry a CZCSXM value, and pieces inside a base feature whose CZCSXM
                // is empty.
                strSQL = "(FID_CZCDYD = -1 AND CZCSXM IS NOT NULL AND CZCSXM <> '') OR (FID_CZCDYD <> -1 AND (CZCSXM IS NULL OR CZCSXM =''))";
                qfilter.WhereClause = strSQL;

                // Without an overlay layer nothing is written. The cursors are still released in
                // the finally block.
                if (pUnion20XLayer == null) return;
                // The base-side and updated-side FID fields are looked up under several names, so
                // overlays built from differently named inputs can be read. A name that is not
                // found leaves the index at -1 and its FID is treated as -1.
                int iJC_CZC20X_Index = pUnion20XLayer.FeatureClass.FindField("FID_JC_CZC20X");
                if (iJC_CZC20X_Index == -1) iJC_CZC20X_Index = pUnion20XLayer.FeatureClass.FindField("FID_JC_CZC203");
                if (iJC_CZC20X_Index == -1) iJC_CZC20X_Index = pUnion20XLayer.FeatureClass.FindField("FID_CZCDYD");
                int iBGH_CZC20X_Index = pUnion20XLayer.FeatureClass.FindField("FID_CZC20X");
                if (iBGH_CZC20X_Index == -1) iBGH_CZC20X_Index = pUnion20XLayer.FeatureClass.FindField("FID_CZC203");
                if (iBGH_CZC20X_Index == -1) iBGH_CZC20X_Index = pUnion20XLayer.FeatureClass.FindField("FID_TempDLTBGX");
                int iCZCLX_Index = pUnion20XLayer.FeatureClass.FindField("CZCLX");
                int iCZCDM_Index = pUnion20XLayer.FeatureClass.FindField("CZCDM");
                int iZLDWDM_Index = pUnion20XLayer.FeatureClass.FindField("ZLDWDM");
                int iCZCSXM_Index = pUnion20XLayer.FeatureClass.FindField("CZCSXM");
                int iBGQBSM_Index = pUnion20XLayer.FeatureClass.FindField("BSM");
                int iCZCMC_Index = pUnion20XLayer.FeatureClass.FindField("CZCMC");
                int iCZCMJ_Index = pUnion20XLayer.FeatureClass.FindField("CZCMJ");

                IFeature feature = null;
                // fid20xCount holds the number of pieces per base feature FID across the whole
                // overlay. A count of 1 means that base feature was not split, which decides the
                // area and BGXW below.
                Dictionary<int, int> fid20xCount = new Dictionary<int, int>();
                Dictionary<int, int> fid203Count = new Dictionary<int, int>();
                List<int> missOIDList = new List<int>();
                int iShape_Area_Index = pUnion20XLayer.FeatureClass.FindField("Shape_Area");
                featurecursor = pUnion20XLayer.FeatureClass.Search(null, true);
                while ((feature = featurecursor.NextFeature()) != null)//统计相同FID个数
                {
                    // If neither FID field exists the scan stops at once, the counts stay empty,
                    // and the dictionary lookups on base FIDs below would find no keys.
                    if (iJC_CZC20X_Index == -1 && iBGH_CZC20X_Index == -1) break;
                    double pMJ = feature.get_Value(iShape_Area_Index).ToDouble(2) ;
                    missOIDList.Add(feature.OID);
                    int iFID20X = (iJC_CZC20X_Index == -1 ? -1 : feature.get_Value(iJC_CZC20X_Index).ToInt());
                    int iFID203 = (iBGH_CZC20X_Index == -1 ? -1 : feature.get_Value(iBGH_CZC20X_Index).ToInt());
                    if (iFID20X != -1)
                    {
                        if (!fid20xCount.ContainsKey(iFID20X)) fid20xCount.Add(iFID20X, 1); else  fid20xCount[iFID20X] = fid20xCount[iFID20X] + 1;
                    }
                    if (iFID203 != -1)
                    {
                        if (!fid203Count.ContainsKey(iFID203)) fid203Count.Add(iFID203, 1); else  fid203Count[iFID203] = fid203Count[iFID203] + 1;
                    }
                }
                featurecursor = pUnion20XLayer.FeatureClass.Search(qfilter, true);
                insertCursor = pGXGCLayer.FeatureClass.Insert(true);
                // A single buffer is reused for every insert in both passes. Every field that is
                // written is set again on each piece, so no value carries over from the previous
                // piece.
                IFeatureBuffer pFeatureBuffer = pGXGCLayer.FeatureClass.CreateFeatureBuffer();
                int iBg_BXW_Index = pFeatureBuffer.Fields.FindField("BGXW");
                int iBGQ_CZCLX_Index = pFeatureBuffer.Fields.FindField("BGQCZCLX");
                int iBGQ_CZCDM_Index = pFeatureBuffer.Fields.FindField("BGQCZCDM");
                int iBGH_CZCDM_Index = pFeatureBuffer.Fields.FindField("BGHCZCDM");
                int iBGH_CZCLX_Index = pFeatureBuffer.Fields.FindField("BGHCZCLX");
                int iBGQ_CZCBSM_Index = pFeatureBuffer.Fields.FindField("BGQBSM");
                int iBGH_CZCBSM_Index = pFeatureBuffer.Fields.FindField("BGHBSM");
                int iBGQ_CZCMC_Index = pFeatureBuffer.Fields.FindField("BGQCZCMC");
                int iBGH_CZCMC_Index = pFeatureBuffer.Fields.FindField("BGHCZCMC");
                int iBGMJ_Index = pFeatureBuffer.Fields.FindField("BGMJ");
                int iBSM_Index = pFeatureBuffer.Fields.FindField("BSM");
                // Running number shared by both passes. BSM is the project CODE, then "2932", then
                // the count left-padded with zeros to 8 digits; the 15th record gets CODE + "2932"
                // + "00000015".
                int bsmCount = 0;
                while ((feature = featurecursor.NextFeature()) != null)
                {
                    int iJC_CZC20X_Value = iJC_CZC20X_Index == -1 ? -1 : feature.get_Value(iJC_CZC20X_Index).ToInt();
                    int iBGH_CZC20X_Value = iBGH_CZC20X_Index == -1 ? -1 : feature.get_Value(iBGH_CZC20X_Index).ToInt();
                    string strCZCLX_Value = iCZCLX_Index == -1 ? "" : feature.get_Value(iCZCLX_Index).ToTrim();
                    string strCZCSXM_Value = feature.get_Value(iCZCSXM_Index).ToTrim();
                    string strCZCDM_Vlaue = feature.get_Value(iZLDWDM_Index).ToTrim();
                    string strBGQBSM_Value = iBGQBSM_Index == -1 ? "" : feature.get_Value(iBGQBSM_Index).ToTrim();
                    string strBGQCZCDM_Value = iCZCDM_Index == -1 ? "" : feature.get_Value(iCZCDM_Index).ToTrim();
                    string strBGQCZCMC_Value = iCZCMC_Index == -1 ? "" : feature.get_Value(iCZCMC_Index).ToTrim();
                    double dMJ = 0;
                    // Uses the area from AreaList when it holds this OID, otherwise computes the
                    // ellipsoid area at once. Either way the area is in hand even when
                    // CalculateArea failed.
                    if (AreaList.ContainsKey(feature.OID))
                        dMJ = AreaList[feature.OID];
                    else
                        dMJ = IPolygonExtension.GetEllipseArea(feature.ShapeCopy);
                    // With no base FID the piece is new land (BGXW "3"). Otherwise it is base land
                    // that lost its after-change attributes (BGXW "0"), and the after-change type
                    // and unit are cleared.
                    string strBXW = iJC_CZC20X_Value == -1 ? "3" : "0";
                    if (strBXW == "0")
                    {
                        strCZCSXM_Value = "";
                        strCZCDM_Vlaue = "";
                        // A base feature that stays whole reports its stored CZCMJ instead of a
                        // geometric area, so the recorded area matches the base value exactly.
                        if (fid20xCount[iJC_CZC20X_Value] == 1)
                        {
                            dMJ = feature.get_Value(iCZCMJ_Index).ToDouble();
                        }
                    }
                    string strBGHBSM_Value = "";
                    bsmCount++;
                    pFeatureBuffer.Shape = feature.ShapeCopy;
                    if (iBSM_Index != -1)
                        pFeatureBuffer.set_Value(iBSM_Index, pParm.PrjInfo.CODE + "2932" + bsmCount.ToString().PadLeft(8, '0'));
                    if (iBg_BXW_Index != -1) pFeatureBuffer.set_Value(iBg_BXW_Index, strBXW);
                    if (iBGQ_CZCLX_Index != -1) pFeatureBuffer.set_Value(iBGQ_CZCLX_Index, strCZCLX_Value);
                    // The after-change type comes from CZCSXM and the after-change code from
                    // ZLDWDM. The before-change fields come from the base attributes in the
                    // overlay.
                    if (iBGH_CZCLX_Index != -1) pFeatureBuffer.set_Value(iBGH_CZCLX_Index, strCZCSXM_Value);
                    if (iBGQ_CZCDM_Index != -1) pFeatureBuffer.set_Value(iBGQ_CZCDM_Index, strBGQCZCDM_Value);
                    if (iBGH_CZCDM_Index != -1) pFeatureBuffer.set_Value(iBGH_CZCDM_Index, strCZCDM_Vlaue);
                    if (iBGQ_CZCBSM_Index != -1) pFeatureBuffer.set_Value(iBGQ_CZCBSM_Index, strBGQBSM_Value);
                    if (iBGH_CZCBSM_Index != -1) pFeatureBuffer.set_Value(iBGH_CZCBSM_Index, strBGHBSM_Value);
                    if (iBGQ_CZCMC_Index != -1) pFeatureBuffer.set_Value(iBGQ_CZCMC_Index, strBGQCZCMC_Value);
                    if (iBGMJ_Index != -1) pFeatureBuffer.set_Value(iBGMJ_Index, dMJ);
                    // No code, or one the dictionary lacks, gives no name rather than the last piece's.
                    if (iBGH_CZCMC_Index != -1) pFeatureBuffer.set_Value(iBGH_CZCMC_Index, "");
                    if (iBGH_CZCMC_Index != -1 && !String.IsNullOrWhiteSpace(strCZCDM_Vlaue))
                    {

                        DataDicTionary odft = null;
                        if (pQSDic != null)
                        {
                            // The code is matched after removing a run of 13 zeros, or else a run
                            // of 10. For example "123456789" plus ten zeros matches dictionary
                            // code "123456789". Replace removes every such run, not only a
                            // trailing one.
                            odft = pQSDic.FirstOrDefault(d => d.CODE == strCZCDM_Vlaue.Replace("0000000000000", "") || d.CODE == strCZCDM_Vlaue.Replace("0000000000", ""));//转化205的代码为203的代码
                        }

                        if (odft != null)
                        {
                            pFeatureBuffer.set_Value(iBGH_CZCMC_Index, odft.NAME);
                        }
                    }
                    else
                    {
                        pFeatureBuffer.set_Value(iBGH_CZCMC_Index, "");
                    }
                    insertCursor.InsertFeature(pFeatureBuffer);
                }
                insertCursor.Flush();
                // Second pass: pieces inside a base feature that still carry a CZCSXM value,
                // meaning land that stays urban-village land but may have been split.
                qfilter.WhereClause = "FID_CZCDYD <> -1 AND CZCSXM IS NOT NULL AND CZCSXM <>''";
                featurecursor = pUnion20XLayer.FeatureClass.Search(qfilter, true);
                while ((feature = featurecursor.NextFeature()) != null)
                {
                    int iJC_CZC20X_Value = iJC_CZC20X_Index == -1 ? -1 : feature.get_Value(iJC_CZC20X_Index).ToInt();
                    int iBGH_CZC20X_Value = iBGH_CZC20X_Index == -1 ? -1 : feature.get_Value(iBGH_CZC20X_Index).ToInt();
                    string strCZCLX_Value = iCZCLX_Index == -1 ? "" : feature.get_Value(iCZCLX_Index).ToTrim();
                    string strCZCSXM_Value = feature.get_Value(iCZCSXM_Index).ToTrim();
                    // The before-change code is the base CZCDM, while the after-change code is
                    // ZLDWDM from the updated side of the overlay.
                    string strCZCDM_Vlaue = feature.get_Value(iCZCDM_Index).ToTrim();
                    string bghCZCDM = feature.get_Value(iZLDWDM_Index).ToTrim();
                    string strBGQBSM_Value = iBGQBSM_Index == -1 ? "" : feature.get_Value(iBGQBSM_Index).ToTrim();
                    string strBGQCZCMC_Value = iCZCMC_Index == -1 ? "" : feature.get_Value(iCZCMC_Index).ToTrim();
                    double CZCMJ_Value = iCZCMJ_Index == -1 ? 0 : feature.get_Value(iCZCMJ_Index).ToDouble();
                    double dMJ = 0;
                    if (AreaList.ContainsKey(feature.OID))
                        dMJ = AreaList[feature.OID];
                    else
                        dMJ = IPolygonExtension.GetEllipseArea(feature.ShapeCopy);

                    string strBXW = "";
                    string strBGHBSM_Value = "";
                    // An unsplit base feature becomes BGXW "1" with its CZCMJ as area and keeps
                    // its base BSM as BGHBSM. A split one becomes "2" with a geometric area and an
                    // empty BGHBSM.
                    if (fid20xCount[iJC_CZC20X_Value] == 1)
                    {
                        strBXW = "1";
                        dMJ = feature.get_Value(iCZCMJ_Index).ToDouble();
                        strBGHBSM_Value = strBGQBSM_Value;
                    }
                    else
                    {
                        strBXW = "2";
                    }

                    bsmCount++;
                    pFeatureBuffer.Shape = feature.ShapeCopy;
                    if (iBSM_Index != -1)
                        pFeatureBuffer.set_Value(iBSM_Index, pParm.PrjInfo.CODE + "2932" + bsmCount.ToString().PadLeft(8, '0'));

                    if (iBg_BXW_Index != -1) pFeatureBuffer.set_Value(iBg_BXW_Index, strBXW);
                    if (iBGQ_CZCLX_Index != -1) pFeatureBuffer.set_Value(iBGQ_CZCLX_Index, strCZCLX_Value);
                    if (iBGQ_CZCDM_Index != -1) pFeatureBuffer.set_Value(iBGQ_CZCDM_Index, strCZCDM_Vlaue);
                    if (iBGH_CZCLX_Index != -1) pFeatureBuffer.set_Value(iBGH_CZCLX_Index, strCZCSXM_Value);
                    if (iBGQ_CZCBSM_Index != -1) pFeatureBuffer.set_Value(iBGQ_CZCBSM_Index, strBGQBSM_Value);
                    if (iBGQ_CZCMC_Index != -1) pFeatureBuffer.set_Value(iBGQ_CZCMC_Index, strBGQCZCMC_Value);
                    if (iBGMJ_Index != -1)
                    {
                        if (strBXW == "1" && (CZCMJ_Value != 0))
                        {
                            pFeatureBuffer.set_Value(iBGMJ_Index, CZCMJ_Value);
                        }
                        else
                        {
                            pFeatureBuffer.set_Value(iBGMJ_Index, dMJ);
                        }
                    }
                    if (iBGH_CZCDM_Index != -1) pFeatureBuffer.set_Value(iBGH_CZCDM_Index, bghCZCDM);
                    if (iBGH_CZCBSM_Index != -1) pFeatureBuffer.set_Value(iBGH_CZCBSM_Index, strBGHBSM_Value);
                    // No code, or one the dictionary lacks, gives no name rather than the last piece's.
                    if (iBGH_CZCMC_Index != -1) pFeatureBuffer.set_Value(iBGH_CZCMC_Index, "");
                    if (iBGH_CZCMC_Index != -1 && !String.IsNullOrWhiteSpace(bghCZCDM))
                    {

                        DataDicTionary odft = null;
                        if (pQSDic != null)
                        {
                            odft = pQSDic.FirstOrDefault(d => d.CODE == bghCZCDM.Replace("0000000000000", "") || d.CODE == bghCZCDM.Replace("0000000000", ""));//转化205的代码为203的代码
                        }

                        if (odft != null)
                        {
                            pFeatureBuffer.set_Value(iBGH_CZCMC_Index, odft.NAME);
                        }
                    }
                    insertCursor.InsertFeature(pFeatureBuffer);
                }
                insertCursor.Flush();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (featurecursor != null)
                    if (Marshal.IsComObject(featurecursor)) Marshal.ReleaseComObject(featurecursor);
                if (insertCursor != null)
                    if (Marshal.IsComObject(insertCursor)) Marshal.ReleaseComObject(insertCursor);
            }
        }


        /// <summary>
        /// 生成城镇村等用地更新工程图层
        /// </summary>
        /// <param name="pGXGCLayer"></param>
        /// <param name="pUnion20XLayer"></param>
        private void GenerateXz203GXGC(IFeatureLayer pGXGCLayer, IFeatureLayer pUnion20XLayer, List<DataDicTionary> pQSDic)
        {
            // Writes every piece of the new-land overlay with a nonzero area as a BGXW "3" record.
            // BSM numbering continues after the records already in the layer.
            IFeatureCursor featurecursor = null;
            IFeatureCursor insertCursor = null;
            try
            {
                IQueryFilter qfilter = new QueryFilterClass();
                string strSQL = "";
                // An empty where clause selects every feature in the overlay.
                qfilter.WhereClause = strSQL;

                if (pUnion20XLayer == null) return;
                featurecursor = pUnion20XLayer.FeatureClass.Search(qfilter, true);
                IFeature feature = null;
                int iZLDWDM_Index = pUnion20XLayer.FeatureClass.FindField("ZLDWDM");
                int iCZCSXM_Index = pUnion20XLayer.FeatureClass.FindField("CZCSXM");
                Dictionary<int, int> fid20xCount = new Dictionary<int, int>();
                Dictionary<int, int> fid203Count = new Dictionary<int, int>();
                List<int> missOIDList = new List<int>();
                int iShape_Area_Index = pUnion20XLayer.FeatureClass.FindField("Shape_Area");
                insertCursor = pGXGCLayer.FeatureClass.Insert(true);
                IFeatureBuffer pFeatureBuffer = pGXGCLayer.FeatureClass.CreateFeatureBuffer();
                int iBg_BXW_Index = pFeatureBuffer.Fields.FindField("BGXW");
                int iBGQ_CZCLX_Index = pFeatureBuffer.Fields.FindField("BGQCZCLX");
                int iBGH_CZCDM_Index = pFeatureBuffer.Fields.FindField("BGHCZCDM");
                int iBGH_CZCLX_Index = pFeatureBuffer.Fields.FindField("BGHCZCLX");
                int iBGQ_CZCBSM_Index = pFeatureBuffer.Fields.FindField("BGQBSM");
                int iBGH_CZCBSM_Index = pFeatureBuffer.Fields.FindField("BGHBSM");

                int iBGQ_CZCMC_Index = pFeatureBuffer.Fields.FindField("BGQCZCMC");
                int iBGH_CZCMC_Index = pFeatureBuffer.Fields.FindField("BGHCZCMC");
                int iBGMJ_Index = pFeatureBuffer.Fields.FindField("BGMJ");
                int iBSM_Index = pFeatureBuffer.Fields.FindField("BSM");
                // Numbering goes on after the records GenerateGXGC wrote, so no BSM is given twice.
                int bsmCount = pGXGCLayer.FeatureClass.FeatureCount(null);
                while ((feature = featurecursor.NextFeature()) != null)
                {
                    string strCZCSXM_Value = feature.get_Value(iCZCSXM_Index).ToTrim();
                    string strCZCDM_Vlaue = feature.get_Value(iZLDWDM_Index).ToTrim();
                    double dMJ = 0;
                    if (AreaList.ContainsKey(feature.OID))
                        dMJ = AreaList[feature.OID];
                    else
                        dMJ = IPolygonExtension.GetEllipseArea(feature.ShapeCopy);
                    // Pieces of zero area, whether cached or computed, are left out and use no BSM
                    // number.
                    if (dMJ == 0) continue;
                    string strBXW = "3";
                    string strBGHBSM_Value = "";
                    pFeatureBuffer.Shape = feature.ShapeCopy;
                    bsmCount++;
                    if (iBSM_Index != -1)
                        pFeatureBuffer.set_Value(iBSM_Index, pParm.PrjInfo.CODE + "2932" + bsmCount.ToString().PadLeft(8, '0'));

                    // Only the after-change fields, BGXW, BGMJ and BSM are set. The buffer is
                    // created for this call, so the before-change fields keep the buffer's default
                    // values.
                    if (iBg_BXW_Index != -1) pFeatureBuffer.set_Value(iBg_BXW_Index, strBXW);
                    if (iBGH_CZCLX_Index != -1) pFeatureBuffer.set_Value(iBGH_CZCLX_Index, strCZCSXM_Value);
                    if (iBGH_CZCDM_Index != -1) pFeatureBuffer.set_Value(iBGH_CZCDM_Index, strCZCDM_Vlaue);
                    if (iBGH_CZCBSM_Index != -1) pFeatureBuffer.set_Value(iBGH_CZCBSM_Index, strBGHBSM_Value);
                    if (iBGMJ_Index != -1) pFeatureBuffer.set_Value(iBGMJ_Index, dMJ);
                    // No code, or one the dictionary lacks, gives no name rather than the last piece's.
                    if (iBGH_CZCMC_Index != -1) pFeatureBuffer.set_Value(iBGH_CZCMC_Index, "");
                    if (iBGH_CZCMC_Index != -1 && !String.IsNullOrWhiteSpace(strCZCDM_Vlaue))
                    {

                        DataDicTionary odft = null;
                        if (pQSDic != null)
                        {
                            odft = pQSDic.FirstOrDefault(d => d.CODE == strCZCDM_Vlaue.Replace("0000000000000", "") || d.CODE == strCZCDM_Vlaue.Replace("0000000000", ""));//转化205的代码为203的代码
                        }

                        if (odft != null)
                        {
                            pFeatureBuffer.set_Value(iBGH_CZCMC_Index, odft.NAME);
                        }
                    }
                    insertCursor.InsertFeature(pFeatureBuffer);
                }
                insertCursor.Flush();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (featurecursor != null)
                    if (Marshal.IsComObject(featurecursor)) Marshal.ReleaseComObject(featurecursor);
                if (insertCursor != null)
                    if (Marshal.IsComObject(insertCursor)) Marshal.ReleaseComObject(insertCursor);
            }
        }
        /// <summary>
        /// 生成城镇村等用地更新层
        /// </summary>
        /// <param name="pGxgcLayer"></param>
        /// <param name="pGXLayer"></param>
        private void GenerateGX(IFeatureLayer pGxgcLayer, IFeatureLayer pGXLayer)
        {
            // Copies process records into the update layer. The GP Sort writes TempCZCGX into
            // TempGDBPath first, so features are inserted in the sorted order.
            IFeatureCursor featurecursor = null;
            IFeatureCursor insertCursor = null;
            try
            {
                IFeatureLayer resultLayer = null;
                GPParamClass param = new GPParamClass()
                {
                    FirstFeatureLayer = pGxgcLayer,
                    GPType = EnumGPType.Sort,
                    IsGetOutPutFeature = true,
                    FcName = "TempCZCGX",
                    TempGDBPath = TempGDBPath
                };
                GPHelper.Instance.ExeGPForProces(param, ref resultLayer);
                IQueryFilter qf = new QueryFilterClass();
                // Records with an empty after-change type, such as the lost-land BGXW "0" records
                // from GenerateGXGC, produce no update feature.
                qf.WhereClause = "BGHCZCLX IS NOT NULL and BGHCZCLX <> ''";
                featurecursor = resultLayer.FeatureClass.Search(qf, true);
                int iCZCLX_Index = resultLayer.FeatureClass.FindField("BGHCZCLX");
                int iCZCDM_Index = resultLayer.FeatureClass.FindField("BGHCZCDM");
                int iCZCMC_Index = resultLayer.FeatureClass.FindField("BGHCZCMC");
                int iBGHBSM_Index = resultLayer.FeatureClass.FindField("BGHBSM");
                IFeature feature = null;
                insertCursor = pGXLayer.FeatureClass.Insert(true);
                IFeatureBuffer pFeatureBuffer = pGXLayer.FeatureClass.CreateFeatureBuffer();
                int iLX_Index = pFeatureBuffer.Fields.FindField("CZCLX");
                int iDM_Index = pFeatureBuffer.Fields.FindField("CZCDM");
                int iMC_Index = pFeatureBuffer.Fields.FindField("CZCMC");
                int iBsm_Index = pFeatureBuffer.Fields.FindField("BSM");
                int iYSDM_Index = pFeatureBuffer.Fields.FindField("YSDM");
                while ((feature = featurecursor.NextFeature()) != null)
                {
                    string strCZCLX_Value = feature.get_Value(iCZCLX_Index).ToTrim();
                    string strCZCDM_Value = feature.get_Value(iCZCDM_Index).ToTrim();
                    string strCZCMC_Value = feature.get_Value(iCZCMC_Index).ToTrim();
                    pFeatureBuffer.Shape = feature.ShapeCopy;
                    if (iYSDM_Index != -1) pFeatureBuffer.set_Value(iYSDM_Index, "2099030100");
                    // Type, code and name come from the after-change process fields. YSDM gets a
                    // fixed code.
                    if (iLX_Index != -1) pFeatureBuffer.set_Value(iLX_Index, strCZCLX_Value);
                    if (iDM_Index != -1) pFeatureBuffer.set_Value(iDM_Index, strCZCDM_Value);
                    if (iMC_Index != -1) pFeatureBuffer.set_Value(iMC_Index, strCZCMC_Value);
                    // ResultPress finds the update features of removed no-op records by this BSM.
                    if (iBsm_Index != -1) pFeatureBuffer.set_Value(iBsm_Index, feature.get_Value(iBGHBSM_Index));
                    insertCursor.InsertFeature(pFeatureBuffer);
                }
                insertCursor.Flush();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (featurecursor != null)
                    if (Marshal.IsComObject(featurecursor)) Marshal.ReleaseComObject(featurecursor);
                if (insertCursor != null)
                    if (Marshal.IsComObject(insertCursor)) Marshal.ReleaseComObject(insertCursor);
            }
        }

        /// <summary>
        /// 面积平差
        /// </summary>
        /// <param name="shpList"></param>
        /// <param name="pKZMJ">控制面积</param>
        public void AreaAdjustment(List<Adjustment> shpList, double pKZMJ)
        {
            // Spreads the gap between the summed bgmj values and the control area pKZMJ in 0.01
            // steps, largest items first. A single item simply receives the control area.
            try
            {
                if (shpList.Count == 1)
                {
                    shpList[0].bgmj = pKZMJ;
                    return;
                }
                shpList = shpList.OrderByDescending(o => o.bgmj).ToList();
                double dDiffMJ = Math.Round(shpList.Sum(s => s.bgmj) - pKZMJ, 2);
                // Each round splits the remaining gap into whole 0.01 units. The first iRemain
                // items take one unit more than the rest, e.g. a gap of 0.05 over three items
                // takes 0.02, 0.02 and 0.01. Truncating the binary division can leave a unit over,
                // which the next round handles.
                while (Math.Round(dDiffMJ, 2) != 0)
                {
                    int iCount = (int)(Math.Abs(Math.Round(dDiffMJ, 2)) / 0.01);
                    int iAvg = iCount / shpList.Count;
                    int iRemain = iCount % shpList.Count;
                    if (iRemain != 0)
                    {
                        double dStep = (iAvg + 1) * 0.01;
                        for (int i = 0; i < iRemain; i++)
                        {
                            if (dDiffMJ < 0) shpList[i].bgmj = shpList[i].bgmj + dStep; else shpList[i].bgmj = shpList[i].bgmj - dStep;
                        }
                    }
                    if (iAvg != 0)
                    {
                        double dStep = iAvg * 0.01;
                        for (int i = iRemain; i < shpList.Count; i++)
                        {
                            if (dDiffMJ < 0) shpList[i].bgmj = shpList[i].bgmj + dStep; else shpList[i].bgmj = shpList[i].bgmj - dStep;
                        }
                    }
                    // The gap is recomputed from the rounded sum. There is no round limit, so the
                    // loop runs until the rounded gap reaches zero.
                    dDiffMJ = Math.Round(shpList.Sum(s => s.bgmj), 2) - pKZMJ;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 打开SQLite数据库工作空间
        /// </summary>
        /// <param name="pDbPath"></param>
        /// <returns></returns>
        private IWorkspace CreateDBWorkspace(string pDbPath)
        {
            // A missing file gives null after a console message. Otherwise the file is opened
            // through the SQL workspace factory.
            if (!File.Exists(pDbPath))
            {
                Console.WriteLine(string.Format("指定的文件路径{0}不存在！", pDbPath));
                return null;
            }
            IWorkspaceFactory pFactory = new SqlWorkspaceFactoryClass();
            IWorkspace pWorkspace = pFactory.OpenFromFile(pDbPath, 0);
            return pWorkspace;
        }

        /// <summary>
        /// 表复制
        /// </summary>
        /// <param name="pInWork"></param>
        /// <param name="pOutWork"></param>
        /// <param name="tableName"></param>
        /// <param name="queryFilter"></param>
        /// <returns></returns>
        public bool TableToTable(IFeatureWorkspace pInWork, IWorkspace pOutWork, string tableName, IQueryFilter queryFilter = null)
        {
            try
            {
                // Returns false on a null workspace, an empty name, a name the input does not
                // have, or a table that does not open. Conversion errors are thrown.
                if (pInWork == null || pOutWork == null || string.IsNullOrEmpty(tableName)) return false;
                IWorkspace2 pInWorkspace2 = pInWork as IWorkspace2;
                if (pInWorkspace2 != null)
                {
                    // Any dataset type is accepted: a plain table as well as a feature class is
                    // copied as a table.
                    if (!pInWorkspace2.get_NameExists(esriDatasetType.esriDTAny, tableName))
                    {
                        return false;
                    }
                }
                ITable pInTable = pInWork.OpenTable(tableName);
                if (pInTable == null) return false;
                IDataset pInDataset = (IDataset)pInTable;
                IDatasetName pInDatasetName = (IDatasetName)pInDataset.FullName;
                // An existing output table with the same name is deleted first. Names are compared
                // case-insensitively on the part after the last dot, so owner-qualified names also
                // match.
                IEnumDataset pEnumDataset = pOutWork.get_Datasets(esriDatasetType.esriDTTable);
                pEnumDataset.Reset();
                IDataset pDataset;
                while ((pDataset = pEnumDataset.Next()) != null)
                {
                    string[] nameArr = pDataset.Name.Split('.');
                    if (string.Equals(nameArr[nameArr.Length - 1], tableName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        pDataset.Delete();
                        break;
                    }
                }
                IDataset pOutDataset = (IDataset)pOutWork;
                IDatasetName pOutDatasetName = new TableNameClass();
                pOutDatasetName.WorkspaceName = (IWorkspaceName)pOutDataset.FullName;
                pOutDatasetName.Name = tableName;
                // FieldChecker adapts the input fields to the rules of the output workspace,
                // replacing pOutFields with the checked set before the conversion.
                IFieldChecker pFieldChecker = new FieldCheckerClass();
                IFields pOutFields = pInTable.Fields;
                IFields pInFields = pInTable.Fields;
                IEnumFieldError pFieldError;
                pFieldChecker.InputWorkspace = pInWork as IWorkspace;
                pFieldChecker.ValidateWorkspace = pOutWork;
                pFieldChecker.Validate(pInFields, out pFieldError, out pOutFields);
                IFeatureDataConverter pConverter = new FeatureDataConverterClass();
                try
                {
                    // The whole table, or just the rows matching queryFilter, is converted,
                    // flushing every 1000 rows. The converter is released even when the conversion
                    // throws.
                    pConverter.ConvertTable(pInDatasetName, queryFilter, pOutDatasetName, pOutFields, "", 1000, 0);
                }
                finally
                {
                    if (Marshal.IsComObject(pConverter)) Marshal.ReleaseComObject(pConverter);
                }
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 修复几何
        /// </summary>
        /// <param name="pFc"></param>
        public void RepairGeo(IFeatureClass pFc)
        {
            // Runs Repair Geometry directly on the class, so features are changed in place.
            // delete_null "TRUE" removes features whose geometry is empty.
            ESRI.ArcGIS.Geoprocessor.Geoprocessor gp = new ESRI.ArcGIS.Geoprocessor.Geoprocessor();
            try
            {
                RepairGeometry repairGeometry = new RepairGeometry();
                repairGeometry.in_features = pFc;
                repairGeometry.delete_null = "TRUE";
                IGeoProcessorResult result = (IGeoProcessorResult)gp.Execute(repairGeometry, null);
                if (result == null || result.Status != ESRI.ArcGIS.esriSystem.esriJobStatus.esriJobSucceeded)
                {
                    throw new Exception(ReturnMessages(gp));
                }
            }
            catch (Exception)
            {
                // Any failure, including the status check above, is rethrown as a new exception
                // carrying only the geoprocessor messages.
                throw new Exception(ReturnMessages(gp));
            }
        }

        /// <summary>
        /// 获取GP执行消息
        /// </summary>
        /// <param name="gp"></param>
        /// <returns></returns>
        private string ReturnMessages(ESRI.ArcGIS.Geoprocessor.Geoprocessor gp)
        {
            // Joins all geoprocessor messages, each prefixed with "$" and followed by a blank
            // line. With no messages the result is an empty string.
            string strMessage = "";
            if (gp.MessageCount > 0)
            {
                for (int i = 0; i <= gp.MessageCount - 1; i++)
                {
                    strMessage = strMessage + "$" + gp.GetMessage(i) + "\n\n";
                }
            }
            return strMessage;
        }

        /// <summary>
        /// 获取城镇村范围数据
        /// </summary>
        /// <param name="pJCTBLayer"></param>
        /// <param name="pGXTBLayer"></param>
        /// <param name="Union20XLayer"></param>
        private void Get20XDLTB(IFeatureLayer pJCTBLayer, IFeatureLayer pGXTBLayer, IFeatureLayer pJCCZCLayer, ref IFeatureLayer Union20XLayer, ref IFeatureLayer Union203Layer)
        {

            try
            {
                // The district code comes from the run parameters, and the outputs go to
                // TempGDBPath. The pJCTBLayer argument is not passed to this request.
                GPParamClass param = new GPParamClass()
                {
                    FirstFeatureLayer = pJCCZCLayer,
                    SecondFeatureLayer = pGXTBLayer,
                    XZQDM = pParm.PrjInfo.CODE,
                    GPType = EnumGPType.Get20XDLTB,
                    IsGetOutPutFeature = true,
                    FcName = "Xz203",
                    TempGDBPath = TempGDBPath
                };
                // The child overlays base-year urban-village land with the updated parcels: the
                // new 203 land goes to Xz203, the rest of the overlay to JC20X_20X beside it.
                GPHelper.Instance.ExeGPForProces(param, ref Union203Layer);

                // Reads JC20X_20X, which the request above wrote, from the same temporary database.
                IWorkspaceAPI gx20XWsApi = new WorkspaceAPI(TempGDBPath, WorkspaceTypeEnum.FileGDB);
                IFeatureClassAPI gx20X20X = gx20XWsApi.OpenFeatureClass("JC20X_20X");
                Union20XLayer = new FeatureLayerClass() { FeatureClass = gx20X20X.FeatureClass };
                IFeatureLayer pDissolveLayer = null;
                // A Union request on the base-year overlay. Its output layer stays local to this
                // method.
                param = new GPParamClass()
                {
                    FirstFeatureLayer = Union20XLayer,
                    GPType = EnumGPType.Union,
                };
                GPHelper.Instance.ExeGPForProces(param, ref pDissolveLayer);
            }
            catch (Exception ex)
            {
                // A failure goes on to ExtractExe, which reports it, rather than leaving the ref
                // layers null for a run that writes nothing.
                LogAPI.Debug("获取城镇村范围数据失败：" + ex.Message);
                LogAPI.Debug(ex);
                throw;
            }
        }
        /// <summary>
        /// Work-item callback that caches ellipsoid areas for the OIDs in a CalcAreaParm. The
        /// argument pParm hides the field of the same name. Any exception is swallowed, so AreaList
        /// may end up partly filled and the Generate methods compute the missing areas.
        /// </summary>
        public void CalculateArea(object pParm)
        {
            try
            {
                var param = pParm as CalcAreaParm;
                var layer = GeoDBAPI.DeSerialzedPersist(param.StrLayer) as IFeatureLayer;
                var qfcursor = layer.FeatureClass.Search(new QueryFilterClass()
                {
                    SubFields = "OBJECTID,SHAPE",
                }, true);
                IFeature feature = null;
                while ((feature = qfcursor.NextFeature()) != null)
                {
                    // The layer is deserialised from its persisted string, and every feature is
                    // read; only OIDs in OidList get an area.
                    if (!param.OidList.Contains(feature.OID))
                    {
                        continue;
                    }
                    var pMJ = GetEllipseArea(feature.ShapeCopy);
                    // Calls may run at once on several workers, so adds to the shared dictionary
                    // are serialised. A repeated OID makes Add throw and ends this call's loop.
                    lock (AreaList)
                    {
                        AreaList.Add(feature.OID, pMJ.ToDouble());
                    }
                }
            }
            catch (Exception ex)
            {

            }
            finally
            {

            }
        }

        /// <summary>
        /// 获取面积
        /// </summary>
        /// <param name="polygon"></param>
        /// <returns></returns>
        private double GetEllipseArea(ESRI.ArcGIS.Geometry.IGeometry polygon)
        {
            try
            {
                // The spheroid is chosen from the spatial reference name, matched with or without
                // underscores: Xian 1980, Beijing 1954, WGS 1984 or CGCS 2000.
                string strName = polygon.SpatialReference.Name.ToString().ToUpper();
                ICoordinate paramCal = CoordinateFactory.CreateCoordinate();
                if (strName.Contains("XIAN_1980") || strName.Contains("XIAN1980"))
                {
                    paramCal = CoordinateFactory.CreateCoordinate(Spheroid.Xian1980);
                }
                else if (strName.Contains("BEIJING_1954") || strName.Contains("BEIJING1954"))
                {
                    paramCal = CoordinateFactory.CreateCoordinate(Spheroid.Beijing1954);
                }
                else if (strName.Contains("WGS_1984") || strName.Contains("WGS1984"))
                {
                    paramCal = CoordinateFactory.CreateCoordinate(Spheroid.Wgs1984);
                }
                else if (strName.Contains("CGCS_2000") || strName.Contains("CGCS2000"))
                {
                    paramCal = CoordinateFactory.CreateCoordinate(Spheroid.Cgcs2000);
                }
                else
                {
                    // A spatial reference not among those four yields -1 instead of an area.
                    return -1;
                }

                // The terrain area is rounded to 2 places, with midpoints rounded away from zero.
                return Math.Round(paramCal.CalculateTerranArea(polygon), 2, MidpointRounding.AwayFromZero);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 删除文件夹
        /// </summary>
        /// <param name="srcPath"></param>
        public static void DelectDir(string srcPath)
        {
            try
            {
                // Deletes the folder's contents and keeps the folder itself. The first error is
                // logged and stops any deletions still pending.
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
            catch (Exception ex)
            {
                LogAPI.Debug(ex.ToString() + ":删除错误不处理");
            }
        }
        /// <summary>
        /// Copies only the top-level files of sourceDir into toDir, creating toDir when needed and
        /// overwriting files of the same name. A missing source throws ApplicationException.
        /// </summary>
        private void CopyDirectInfo(string sourceDir, string toDir)
        {
            if (!Directory.Exists(sourceDir))
            {
                throw new ApplicationException("未找到文件：" + sourceDir);
            }
            if (!Directory.Exists(toDir))
            {
                Directory.CreateDirectory(toDir);
            }
            //获取目录下（不包含子目录）的文件并复制
            DirectoryInfo di = new DirectoryInfo(sourceDir);
            FileInfo[] fileInfo = di.GetFiles();
            foreach (FileInfo nextFile in fileInfo)
            {
                string fileName = nextFile.Name;
                File.Copy(nextFile.FullName, toDir + "/" + fileName, true);
            }
        }

        /// <summary>
        /// 平差模型
        /// </summary>
        public class PCModel
        {
            public string BGQBSM { get; set; }
            public string BGHBSM { get; set; }
            public double BGHMJ { get; set; }
            /// <summary>
            /// KZMJ is the control area that the GCData areas must add up to after adjustment.
            /// </summary>
            public double KZMJ { get; set; }
            public List<GCMJModel> GCData { get; set; }
            public PCModel()
            {
                GCData = new List<GCMJModel>();
            }
            /// <summary>
            /// 按差值平均分摊平差
            /// </summary>
            public void PC()
            {
                // Like AreaAdjustment, but capped at 10 rounds. A piece at or below 0.01 is not
                // reduced, so its share of a reduction stays in the gap for the next round.
                GCData = GCData.OrderByDescending(o => o.MJ).ToList();
                double dSumMJ = GCData.Sum(s => s.MJ);
                double dDiffMJ = Math.Round(dSumMJ - KZMJ, 2);
                if (Math.Round(dDiffMJ, 2) == 0) return;
                int iLoop = 0;
                while (Math.Round(dDiffMJ, 2) != 0 && iLoop < 10)
                {
                    iLoop++;
                    // Whole 0.01 units in the gap, truncated. The first iRemain pieces take one
                    // unit more than the others.
                    int iCount = (int)(Math.Abs(Math.Round(dDiffMJ, 2)) / 0.01);
                    int iAvg = iCount / GCData.Count;
                    int iRemain = iCount % GCData.Count;
                    if (iRemain != 0)
                    {
                        double dStep = (iAvg + 1) * 0.01;
                        for (int i = 0; i < iRemain; i++)
                        {
                            if (dDiffMJ < 0) GCData[i].MJ = GCData[i].MJ + dStep; else if (GCData[i].MJ > 0.01) GCData[i].MJ = GCData[i].MJ - dStep;
                        }
                    }
                    if (iAvg != 0)
                    {
                        double dStep = iAvg * 0.01;
                        for (int i = iRemain; i < GCData.Count; i++)
                        {
                            if (dDiffMJ < 0) GCData[i].MJ = GCData[i].MJ + dStep; else if (GCData[i].MJ > 0.01) GCData[i].MJ = GCData[i].MJ - dStep;
                        }
                    }
                    dSumMJ = GCData.Sum(s => s.MJ);
                    dDiffMJ = Math.Round(dSumMJ - KZMJ, 2);
                }
            }
            /// <summary>
            /// 逐个0.01平差
            /// </summary>
            public void PC2()
            {
                // Moves one 0.01 step per piece, largest first, until the gap is zero. With ten
                // passes at most, no more than 0.01 × piece count × 10 can be moved.
                GCData = GCData.OrderByDescending(o => o.MJ).ToList();
                double dSumMJ = GCData.Sum(s => s.MJ);
                double dDiffMJ = Math.Round(dSumMJ - KZMJ, 2);
                // Nothing is done when the gap is already zero, or when every area is zero and an
                // increase is needed, since zero pieces are skipped.
                if (Math.Round(dDiffMJ, 2) == 0 || (dSumMJ == 0 && dDiffMJ < 0)) return;
                int iLoop = 0;
                while (Math.Round(dDiffMJ, 2) != 0 && iLoop < 10)
                {
                    iLoop++;
                    foreach (GCMJModel item in GCData)
                    {
                        if (Math.Round(dDiffMJ, 2) == 0)
                        {
                            break;
                        }
                        // Pieces at or below 0.01 are skipped. Example: areas 10.00 and 5.00 with
                        // KZMJ 14.98 become 9.99 and 4.99 in one pass.
                        if (item.MJ <= 0.01)
                        {
                            continue;
                        }
                        if (dDiffMJ < 0)
                            item.MJ = Math.Round(item.MJ + 0.01, 2);
                        else
                            item.MJ = Math.Round(item.MJ - 0.01, 2);
                        dSumMJ = GCData.Sum(s => s.MJ);
                        dDiffMJ = Math.Round(dSumMJ - KZMJ, 2);
                    }
                }
            }
        }

        /// <summary>
        /// Area of one process piece, identified by its OID, as adjusted by PCModel.
        /// </summary>
        public class GCMJModel
        {
            public int OID { get; set; }
            public double MJ { get; set; }
        }

        /// <summary>
        /// Groups the update, process, parcel, base and change layers used together in one run.
        /// </summary>
        public class CZC_Param
        {
            public IFeatureLayer GXCZCLayer { get; set; }
            public IFeatureLayer GXGCCZCLayer { get; set; }
            public IFeatureLayer GXTBLayer { get; set; }
            public IFeatureLayer JCCZCLayer { get; set; }
            public IFeatureLayer JCTBLayer { get; set; }
            public IFeatureLayer BGTBLayer { get; set; }
        }

        public class CalcAreaParm
        {
            public string StrLayer { get; set; }
            public int StartIndex { get; set; }
            /// <summary>
            /// OIDs whose area CalculateArea computes. Features of the layer that are not listed
            /// are read but skipped.
            /// </summary>
            public List<int> OidList { get; set; }
        }
    }
}
