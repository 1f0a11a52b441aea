/*
 * Helpers for a land-change workflow over parcel layers. OpenDB reads the layer configuration,
 * opens the change and incremental databases and assigns the inherited layer fields. GDPDExcute
 * overlays change parcels with a slope layer and writes slope grade, cultivated-land type and
 * coefficient onto cultivated parcels, using the coefficient table in Parm. GetEllipseArea
 * measures shapes on the spheroid named by their spatial reference; CalculateArea runs it over a
 * layer into the shared AreaList, and AreaAdjustment spreads rounding differences so parts match a
 * control area. The rest derives new identifiers and copies features or tables with field mapping.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessor;
using KGIS.Framework.AE;
using KGIS.Framework.AE.Enum;
using KGIS.Framework.DBOperator;
using System;
using System.Collections.Generic;
using System.Data;
using IDEParameter;
using System.IO;
using System.Linq;
using System.Text;
using Kingo.PluginServiceInterface;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;
using System.Runtime.InteropServices;
using KGIS.Framework.AE.GaussCalculate;
using KGIS.Framework.Utils;
using Spheroid = KGIS.Framework.AE.GaussCalculate.Spheroid;

namespace IDGForNDBG
{
    /// <summary>
    /// Keeps per-run state next to the inherited layers: the scratch database path for
    /// geoprocessing output, the project parameters and the collected areas.
    /// </summary>
    public class DLTB_IDGHelper : BaseIDG
    {
        private IFeatureClass BGFeatureClass = null;
        private IFeatureLayer JCFeatureLayer = null;
        /// <summary>
        /// Scratch location for overlay output: GDPDExcute writes TB_PD under it, and
        /// GenerateTempGXGC opens GXGC_Multipart from it.
        /// </summary>
        private string TempDbPath = string.Empty;
        private IWorkspace pOutWork = null;
        /// <summary>
        /// Maps feature OID to its spheroid area rounded to two decimals, filled by CalculateArea;
        /// -1 marks a shape whose spatial reference matched none of the supported datums.
        /// </summary>
        private Dictionary<int, double> AreaList = new Dictionary<int, double>();
        /// <summary>
        /// Project parameters: PrjInfo.CODE prefixes new identifiers and unit codes, and KCXSDic
        /// holds coefficients keyed as type-grade, for example "TT-2".
        /// </summary>
        private Kingo.PluginServiceInterface.Model.IDGParameter Parm = null;

        /// <summary>
        /// Input of one CalculateArea call: the layer as a persisted string and the BSM values
        /// whose features are to be measured.
        /// </summary>
        public class CalcAreaParm
        {
            /// <summary>
            /// 图层名称
            /// </summary>
            public string StrLayer { get; set; }

            /// <summary>
            /// 图斑起始编号
            /// </summary>
            public int StartIndex { get; set; }
            /// <summary>
            /// 血缘关系BSM集合
            /// </summary>
            public List<string> BsmList { get; set; }
        }

        /// <summary>
        /// 计算图斑面积
        /// </summary>
        /// <param name="pParm"></param>
        public void CalculateArea(object pParm)
        {
            // Takes object so the signature fits ParameterizedThreadStart; the argument must be a
            // CalcAreaParm, because otherwise oParm is null and the first member access throws.
            try
            {
                CalcAreaParm oParm = pParm as CalcAreaParm;
                // The layer arrives as a persisted string and is rebuilt into a feature layer
                // before it is queried.
                IFeatureLayer oFLayer = GeoDBAPI.DeSerialzedPersist(oParm.StrLayer) as IFeatureLayer;
                // Only the needed fields are fetched, and the recycling cursor reuses one feature
                // object for every row, so the shape is taken with ShapeCopy before it is
                // measured.
                IFeatureCursor oFCursor = oFLayer.FeatureClass.Search(new QueryFilterClass() { SubFields = "OBJECTID,BSM,TBMJ,SHAPE" }, true);
                int tbmjindex = oFLayer.FeatureClass.FindField("TBMJ");
                int bsmIndex = oFLayer.FeatureClass.FindField("BSM");

                IFeature pFeature = null;
                while ((pFeature = oFCursor.NextFeature()) != null)
                {
                    string bsm = pFeature.get_Value(bsmIndex).ToTrim();
                    // Only features whose trimmed BSM appears in BsmList are measured;
                    // List.Contains scans the whole list for each row.
                    if (!oParm.BsmList.Contains(bsm))
                        continue;
                    double pTBMJ = GetEllipseArea(pFeature.ShapeCopy);
                    // AreaList is shared between threads running this method, so adds are
                    // serialized. A duplicate OID throws, and the catch below passes it on to the
                    // caller.
                    lock (AreaList)
                    {
                        AreaList.Add(pFeature.OID, pTBMJ.ToDouble());
                    }
                }
                // Releasing the COM cursor ends its hold on the source data without waiting for
                // garbage collection.
                if (Marshal.IsComObject(oFCursor)) Marshal.ReleaseComObject(oFCursor);
            }
            catch (Exception ee)
            {
                throw;
            }
        }

        /// <summary>
        /// Paths and layer configuration both come from parm.PrjInfo; a missing configuration or
        /// base-year parcel layer raises an Err: exception.
        /// </summary>
        public void OpenDB(Kingo.PluginServiceInterface.Model.IDGParameter parm)
        {
            try
            {
                LayerCfg oLayerCfg = null;

                // TempData holds the layer configuration as Base64 text in the system default
                // encoding; it is decoded and deserialized into a LayerCfg tree.
                if (parm.PrjInfo != null && !string.IsNullOrWhiteSpace(parm.PrjInfo.TempData))
                {
                    byte[] bytes = Convert.FromBase64String(parm.PrjInfo.TempData);
                    string result = Encoding.Default.GetString(bytes);
                    oLayerCfg = SerializeAPI.DeserializeToObject<LayerCfg>(result);
                }

                // Without a configuration no layer can be located, so the method stops with an
                // Err: message.
                if (oLayerCfg == null)
                {
                    throw new Exception("Err:获取图层信息失败！");
                }

                string strJCGDBPath = parm.PrjInfo.BGDatabase;
                string strZLGDBPath = parm.PrjInfo.ZLDatabase;
                string strNMGDBPath = parm.PrjInfo.NMDatabase;

                // The change and incremental databases are required: if either fails to open, the
                // method logs and returns without throwing, and none of the layer fields below are
                // assigned.
                BgWsAPI = new WorkspaceAPI(strJCGDBPath, WorkspaceTypeEnum.AccessDateBase);
                if (BgWsAPI.CurrentWorkspace == null)
                {
                    Console.WriteLine("打开变更数据库失败！");
                    return;
                }
                ZlWsAPI = new WorkspaceAPI(strZLGDBPath, WorkspaceTypeEnum.AccessDateBase);
                if (ZlWsAPI.CurrentWorkspace == null)
                {
                    Console.WriteLine("打开增量数据库失败！");
                    return;
                }

                // The third database is opened without a check on its workspace.
                NmWsAPI = new WorkspaceAPI(strNMGDBPath, WorkspaceTypeEnum.AccessDateBase);

                // The top-level entry named "年初数据" groups the base-year layers; GetAllItem returns
                // its items, which are then searched by layer name.
                LayerCfg oTmpLayerCfg = oLayerCfg.Layers.FirstOrDefault(f => f.LayerName == "年初数据");
                if (oTmpLayerCfg == null)
                {
                    throw new Exception("Err:获取年初数据库失败！");
                }
                List<LayerCfg> lsJCLayerCfg = oTmpLayerCfg.GetAllItem();

                LayerCfg oTbLayerCfg = lsJCLayerCfg.FirstOrDefault(f => f.LayerName == "地类图斑");
                // The base-year parcel layer is mandatory, while the base-year slope layer below
                // may come back null without an error.
                _jcTbLayer = OpenLayer(oTbLayerCfg);
                if (_jcTbLayer == null)
                {
                    throw new Exception("Err:获取年初地类图斑数据失败！");
                }

                LayerCfg oPdtLayerCfg = lsJCLayerCfg.FirstOrDefault(f => f.LayerName == "坡度图");
                _jcPdtLayer = OpenLayer(oPdtLayerCfg);

                // Change-year layers are opened by class name: DLTBBG from the change database,
                // and DLTBGX, DLTBGXGC and PDTGX from the incremental one.
                _bgTbLayer = OpenLayer(BgWsAPI, "DLTBBG");
                _gxTbLayer = OpenLayer(ZlWsAPI, "DLTBGX");
                _gxgcTBLayer = OpenLayer(ZlWsAPI, "DLTBGXGC");
                _gxPdtLayer = OpenLayer(ZlWsAPI, "PDTGX");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// 创建数据库临时工作空间
        /// </summary>
        /// <param name="pDbPath"></param>
        /// <returns></returns>
        private IWorkspace CreateDBWorkspace(string pDbPath)
        {
            try
            {
                // A missing file yields null rather than an exception, so callers have to check
                // the result; errors while opening are logged and rethrown.
                if (!File.Exists(pDbPath))
                {
                    Console.WriteLine($"指定的文件路径{pDbPath}不存在！");
                    return null;
                }
                IWorkspaceFactory factory = null;
                // The second argument of OpenFromFile is a parent window handle, and 0 passes
                // none.
                factory = new SqlWorkspaceFactoryClass();
                IWorkspace pWorkSpace = factory.OpenFromFile(pDbPath, 0);
                return pWorkSpace;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Log:CreateDBWorkspace错误：" + ex.Message);
                throw;
            }
        }


        /// <summary>
        /// Unions the base-year parcels with the given change layer, writing into TempDbPath, then
        /// opens the class GXGC_Multipart from that same database and wraps it in a new feature
        /// layer named after its alias. Any error is logged and rethrown.
        /// </summary>
        private IFeatureLayer GenerateTempGXGC(IFeatureLayer pTempBgTbLayer, string pTempAttrDBPath)
        {
            IFeatureLayer pGXGCLayer = null;
            try
            {
                IFeatureLayer pOutLayer = null;
                GPParamClass pGpParamClass = new GPParamClass();
                pGpParamClass.FirstFeatureLayer = JcTbLayer;
                pGpParamClass.SecondFeatureLayer = pTempBgTbLayer;
                pGpParamClass.TempGDBPath = TempDbPath ?? "";
                pGpParamClass.Tolerance = "-0.001";
                pGpParamClass.IsGetOutPutFeature = true;
                pGpParamClass.GPType = EnumGPType.Union;
                GPHelper.Instance.ExeGPForProces(pGpParamClass, ref pOutLayer);

                IWorkspaceAPI pTempWsAPI = new WorkspaceAPI(TempDbPath, WorkspaceTypeEnum.AccessDateBase);
                IFeatureClassAPI pGXGCFcAPI = pTempWsAPI.OpenFeatureClass("GXGC_Multipart");

                pGXGCLayer = new FeatureLayerClass()
                {
                    FeatureClass = pGXGCFcAPI.FeatureClass,
                    Name = pGXGCFcAPI.FeatureClass.AliasName
                };
                return pGXGCLayer;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Log:生成临时更新过程层数据失败：" + ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// 格式化椭球面积
        /// </summary>
        /// <param name="polygon"></param>
        /// <returns></returns>
        public double GetEllipseArea(IGeometry polygon)
        {
            try
            {
                //取得图层的空间参考名称
                string strSpatialReference = polygon.SpatialReference.Name.ToString().ToUpper();
                // A default calculator is created first but replaced in every branch that goes on
                // to measure, so the spatial reference name alone decides the spheroid.
                ICoordinate pGaussCalc = CoordinateFactory.CreateCoordinate();

                // Matching runs on the upper-cased spatial reference name, with or without the
                // underscore, in the order Xian 1980, Beijing 1954, WGS 1984, CGCS 2000; the first
                // match wins.
                if (strSpatialReference.Contains("XIAN_1980") ||
                    strSpatialReference.Contains("XIAN1980"))//西安80
                {
                    pGaussCalc = CoordinateFactory.CreateCoordinate(Spheroid.China_Total_In_1980);
                }
                else if (strSpatialReference.Contains("BEIJING_1954") ||
                    strSpatialReference.Contains("BEIJING1954"))//北京54
                {
                    pGaussCalc = CoordinateFactory.CreateCoordinate(Spheroid.China_Total_In_1954);
                }
                else if (strSpatialReference.Contains("WGS_1984") ||
                    strSpatialReference.Contains("WGS1984"))//WGS84
                {
                    pGaussCalc = CoordinateFactory.CreateCoordinate(Spheroid.China_Total_In_WGS84);
                }
                else if (strSpatialReference.Contains("CGCS_2000") ||
                    strSpatialReference.Contains("CGCS2000"))//CGCS2000
                {
                    pGaussCalc = CoordinateFactory.CreateCoordinate(Spheroid.CHINA_TOTAL_IN_2000);
                }
                else
                    return -1;
                double drTbmj = 0;

                // Rounding to two decimals away from zero turns 0.125 into 0.13, where banker's
                // rounding would give 0.12.
                drTbmj = Math.Round(pGaussCalc.CalculateTerranArea(polygon), 2, MidpointRounding.AwayFromZero);
                return drTbmj;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region 给更新中的地类图斑坡度级别属性赋值


        /// <summary>
        /// 给坡度级别属性赋值
        /// </summary>
        /// <returns></returns>
        public void GDPDExcute()
        {
            // Works in two passes: an identity overlay of the change parcels with a slope layer,
            // summed per parcel and slope grade, then an update pass over cultivated parcels.
            // Every failure is caught and logged as a Warning, so the caller carries on even when
            // nothing was written.
            IFeature pFeature = null;
            IFeatureCursor pFeatCursor = null;

            IWorkspaceFactory pTmpWorkSpaceFac = null;
            IWorkspaceName pNewWorkspaceName = null;
            IFeatureLayer pResultFeatureLayer = null;
            try
            {
                System.Console.WriteLine("Msg:正在进行耕地坡度级别赋值，请稍后...");
                // The incremental slope layer is preferred; the base-year one is used when the
                // former is null or empty, and the step is skipped with a warning when neither
                // holds features.
                IFeatureLayer PdtLayer = GxPdtLayer;
                if (GxPdtLayer == null && JcPdtLayer == null)
                {
                    Console.WriteLine("Warning:当前工程不存在坡度图图层！");
                    return;
                }
                if (PdtLayer == null || !(PdtLayer.FeatureClass.FeatureCount(null) > 0))
                    PdtLayer = JcPdtLayer;

                if (PdtLayer == null || !(PdtLayer.FeatureClass.FeatureCount(null) > 0))
                {
                    System.Console.WriteLine("Warning:当前工程中未导入坡度数据！");
                    return;
                }
                #region 1.图层交差操作

                // Identity splits each change parcel along the slope polygons; the pieces are read
                // back from TB_PD by their OLDOBJECTID, SHAPE_AREA and PDJB fields.
                GPParamClass pGpParamClass = new GPParamClass();
                pGpParamClass.FirstFeatureLayer = BgTbLayer;
                pGpParamClass.SecondFeatureLayer = PdtLayer;
                pGpParamClass.OutFeatureClassPath = TempDbPath + "\\TB_PD"; //boundary_A交集 输出要素类
                pGpParamClass.IsGetOutPutFeature = true;
                pGpParamClass.GPType = EnumGPType.Identify;

                GPHelper.Instance.ExeGPForProces(pGpParamClass, ref pResultFeatureLayer);
                IFeatureClassAPI pFeatureClassAPI = new FeatureClassAPI(pResultFeatureLayer.FeatureClass);
                pFeatCursor = pFeatureClassAPI.FeatureClass.Search(null, true);
                pFeature = null;
                Dictionary<int, string> pflToPDJB = new Dictionary<int, string>();
                Dictionary<int, double> pflTotData = new Dictionary<int, double>();
                Dictionary<int, List<PDJBModel>> resultDic = new Dictionary<int, List<PDJBModel>>();

                int oidIndex = pFeatureClassAPI.FeatureClass.FindField("OLDOBJECTID");
                // Without OLDOBJECTID the pieces cannot be tied back to parcels, so the method
                // returns and the finally block releases the cursor.
                if (oidIndex == -1)
                    return;
                int shapeAreaIndex = pFeatureClassAPI.FeatureClass.FindField("SHAPE_AREA");
                int pdjbIndex = pFeatureClassAPI.FeatureClass.FindField("PDJB");

                while ((pFeature = pFeatCursor.NextFeature()) != null)
                {
                    int oID = Convert.ToInt32(pFeature.get_Value(oidIndex).ToTrim());
                    double pMJ = pFeature.get_Value(shapeAreaIndex).ToDouble(2);
                    string pdjb = pFeature.get_Value(pdjbIndex).ToTrim();

                    // resultDic groups the pieces by parcel OID and sums area per grade; pieces of
                    // grade 2 with 120.5 and 30 and of grade 3 with 80 give grade 2 at 150.5 and
                    // grade 3 at 80.
                    if (!resultDic.ContainsKey(oID))
                    {
                        resultDic.Add(oID, new List<PDJBModel>() { new PDJBModel { PDJB = pdjb, MJ = pMJ } });
                    }
                    else
                    {
                        List<PDJBModel> tmpList = resultDic[oID];
                        PDJBModel opdjbModel = tmpList.FirstOrDefault(f => f.PDJB == pdjb);
                        if (opdjbModel == null)
                        {
                            tmpList.Add(new PDJBModel { PDJB = pdjb, MJ = pMJ });
                        }
                        else
                        {
                            opdjbModel.MJ += pMJ;
                        }
                        resultDic[oID] = tmpList;
                    }
                    if (!pflTotData.ContainsKey(oID))
                    {
                        pflTotData.Add(oID, pMJ);
                        pflToPDJB.Add(oID, pdjb);
                    }
                    else if (pflTotData[oID] < pMJ)
                    {
                        pflTotData[oID] = pMJ;
                        pflToPDJB[oID] = pdjb;
                    }
                }
                #endregion

                #region 2.属性赋值

                IFeatureClass pBgTbFeatureClass = BgTbLayer.FeatureClass;
                QueryFilterClass queryFilter = new QueryFilterClass();
                // Only parcels whose DLBM starts with 01 are updated, matching the cultivated
                // classes 0101, 0102 and 0103 tested further down.
                queryFilter.WhereClause = "DLBM like '01%' ";
                // The overlay cursor is released before a non-recycling update cursor is opened on
                // the change parcels, so each feature can be written back with UpdateFeature.
                if (Marshal.IsComObject(pFeatCursor)) Marshal.ReleaseComObject(pFeatCursor);
                pFeatCursor = pBgTbFeatureClass.Update(queryFilter, false);
                int objIndex = BgTbLayer.FeatureClass.FindField("objectid");
                int bsmindex = BgTbLayer.FeatureClass.FindField("BSM");
                int gdpdjbIndex = BgTbLayer.FeatureClass.FindField("GDPDJB");
                int gdlxIdx = BgTbLayer.FeatureClass.FindField("GDLX");
                int kcxsIdx = BgTbLayer.FeatureClass.FindField("KCXS");
                int dlbmIdx = BgTbLayer.FeatureClass.FindField("DLBM");
                int pdjbIndex1 = PdtLayer.FeatureClass.FindField("PDJB");
                int tmpCount = BgTbLayer.FeatureClass.FeatureCount(queryFilter);
                int i = 0;
                while ((pFeature = pFeatCursor.NextFeature()) != null)
                {
                    i++;
                    // Progress is printed every 500 features against the count taken with the same
                    // filter.
                    if (i % 500 == 0)
                    {
                        Console.WriteLine($"Msg:正在进行耕地坡度赋值...【{i}/{tmpCount}】");
                    }
                    string tmpPdjb = string.Empty;
                    // Parcels that no overlay piece refers to are neither changed nor written
                    // back.
                    if (!resultDic.ContainsKey(pFeature.OID))
                    {
                    }
                    else
                    {
                        double shapeArea = pFeature.get_Value(pFeature.Fields.FindField("SHAPE_AREA")).ToDouble(0);
                        List<PDJBModel> tmpList = resultDic[pFeature.OID];
                        // Sorting by summed area makes the grade covering most of the parcel win:
                        // in the example above grade 2 at 150.5 beats grade 3 at 80.
                        // OrderByDescending is stable, so on a tie the grade seen first stays
                        // first.
                        tmpList = tmpList.OrderByDescending(o => o.MJ).ToList();
                        tmpPdjb = tmpList[0].PDJB;

                        #region 1、赋值更新图斑地类的坡度属性
                        //1、赋值更新图斑地类的坡度属性
                        pFeature.set_Value(gdpdjbIndex, tmpPdjb);
                        #endregion

                        #region 2、赋值地类系数和耕地类型
                        string dlbm = pFeature.get_Value(dlbmIdx).ToString();
                        string bsm = pFeature.get_Value(bsmindex).ToString();
                        string pdjb1 = string.Empty;
                        string gdlxTmp = pFeature.get_Value(gdlxIdx).ToTrim();
                        // Grade 1 clears GDLX; for grades 2 to 5 an existing GDLX is kept and only
                        // an empty one is derived below.
                        if (tmpPdjb == "1")
                        {
                            gdlxTmp = "";
                        }
                        else if (!string.IsNullOrWhiteSpace(dlbm) && "2,3,4,5".Contains(tmpPdjb) && string.IsNullOrWhiteSpace(gdlxTmp))
                        {

                            string complexValueKeyTT = $"TT-{tmpPdjb}";
                            double coefficientValueTT = 0;
                            if (Parm.KCXSDic.ContainsKey(complexValueKeyTT))
                            {
                                coefficientValueTT = Parm.KCXSDic[complexValueKeyTT].ToDouble();
                            }
                            string complexValueKeyPD = $"PD-{tmpPdjb}";
                            double coefficientValuePD = 0;
                            if (Parm.KCXSDic.ContainsKey(complexValueKeyPD))
                            {
                                coefficientValuePD = Parm.KCXSDic[complexValueKeyPD].ToDouble();
                            }
                            // If the table has a non-zero coefficient for only one of TT-n and
                            // PD-n, that type is chosen; when both or neither are non-zero, DLBM
                            // decides: 0101 gives TT, 0102 or 0103 gives PD, anything else leaves
                            // GDLX empty.
                            if (coefficientValueTT == 0 && coefficientValuePD != 0)
                            {
                                gdlxTmp = "PD";
                            }
                            else if (coefficientValueTT != 0 && coefficientValuePD == 0)
                            {
                                gdlxTmp = "TT";
                            }
                            else
                            {
                                if (dlbm == "0101")
                                {
                                    gdlxTmp = "TT";
                                }
                                else if ("0102,0103".Contains(dlbm))
                                {
                                    gdlxTmp = "PD";
                                }

                            }
                        }
                        // The coefficient key is GDLX-PDJB, such as "PD-3", or "-1" for grade 1;
                        // when the key is absent KCXS keeps its old value while GDPDJB and GDLX
                        // are still written.
                        string complexValueKey = $"{gdlxTmp}-{tmpPdjb}";
                        if (Parm.KCXSDic.ContainsKey(complexValueKey))
                        {
                            pFeature.set_Value(kcxsIdx, Parm.KCXSDic[complexValueKey].ToDouble());
                        }
                        pFeature.set_Value(gdlxIdx, gdlxTmp);

                        #endregion
                        pFeatCursor.UpdateFeature(pFeature);
                        // Each written feature is released at once so COM objects do not pile up
                        // on large layers.
                        if (Marshal.IsComObject(pFeature)) Marshal.ReleaseComObject(pFeature);
                    }
                }
                #endregion

            }
            catch (Exception ex)
            {
                Console.WriteLine("Warning:耕地坡度级别赋值异常:" + ex.Message);
                Console.WriteLine("Warning:耕地坡度级别赋值异常:" + ex?.ToString());
            }
            finally
            {
                // Cleanup runs after early returns and errors alike; each reference is released
                // only if it was set.
                if (pFeature != null)
                    if (Marshal.IsComObject(pFeature)) Marshal.ReleaseComObject(pFeature);
                if (pFeatCursor != null)
                    if (Marshal.IsComObject(pFeatCursor)) Marshal.ReleaseComObject(pFeatCursor);
                if (pTmpWorkSpaceFac != null)
                    if (Marshal.IsComObject(pTmpWorkSpaceFac)) Marshal.ReleaseComObject(pTmpWorkSpaceFac);
                if (pNewWorkspaceName != null)
                    if (Marshal.IsComObject(pNewWorkspaceName)) Marshal.ReleaseComObject(pNewWorkspaceName);
                if (pResultFeatureLayer != null)
                    if (Marshal.IsComObject(pResultFeatureLayer)) Marshal.ReleaseComObject(pResultFeatureLayer);
            }
        }





        /// <summary>
        /// 获取各坐落单位的最大图斑编号
        /// </summary>
        /// <param name="fc"></param>
        /// <param name="result"></param>
        private void GetMaxTBBH(IFeatureClass fc, ref Dictionary<string, int> result)
        {
            // Keeps the highest TBBH per unit code and adds to the caller's dictionary, so
            // repeated calls over several classes merge into one result.
            ICursor pCursor = (fc as ITable).Search(new QueryFilterClass() { SubFields = "ZLDWDM,TBBH" }, true);
            IRow pRow = null;
            int zldwdmIndex = -1;
            int tbbhIndex = -1;
            while ((pRow = pCursor.NextRow()) != null)
            {
                // Field indexes are resolved from the first row; if either field is missing, every
                // row is skipped and the dictionary stays as it was.
                if (zldwdmIndex == -1) zldwdmIndex = pRow.Fields.FindField("ZLDWDM");
                if (tbbhIndex == -1) tbbhIndex = pRow.Fields.FindField("TBBH");

                if (zldwdmIndex == -1 || tbbhIndex == -1) continue;

                string zldwdm = pRow.get_Value(zldwdmIndex).ToTrim();
                // The first six characters of the unit code are replaced by the project code, so
                // project 110102 turns 110101001001 into 110102001001; a code shorter than six
                // characters makes Substring throw.
                zldwdm = Parm.PrjInfo.CODE + zldwdm.Substring(6);

                int tbbh = 0;
                // A TBBH that does not parse as an integer counts as 0.
                int.TryParse(pRow.get_Value(tbbhIndex).ToString(), out tbbh);

                if (result.ContainsKey(zldwdm))
                {
                    if (result[zldwdm] < tbbh)
                        result[zldwdm] = tbbh;
                }
                else
                {
                    result.Add(zldwdm, tbbh);
                }
            }
            if (Marshal.IsComObject(pCursor)) Marshal.ReleaseComObject(pCursor);

        }


        /// <summary>
        /// 多图层获取最大标识码
        /// </summary>
        /// <param name="fcList"></param>
        /// <returns></returns>
        public string GetNewBSM(List<IFeatureClass> fcList)
        {
            // Takes the largest BSM of each class, keeps only 18-character values and reads their
            // last eight characters as a sequence; the result is the highest sequence plus one
            // behind the ten-character prefix of the last qualifying class.
            string maxBSM = string.Empty;

            int maxIndex = 0;
            string TBBH = string.Empty;
            foreach (IFeatureClass fc in fcList)
            {
                string strBSM = GetMaxBSM(fc);

                if (strBSM.Length != 18)
                    continue;

                // Example: 110102121000000042 gives prefix 1101021210 and sequence 42, so the new
                // BSM is 110102121000000043. The suffix must be numeric, because Convert.ToInt32
                // throws otherwise.
                int idx = Convert.ToInt32(strBSM.Substring(10));
                TBBH = strBSM.Substring(0, 10);
                if (maxIndex < idx)
                    maxIndex = idx;
            }
            maxIndex++;
            // When no class yields a usable BSM, the prefix is the project code plus 1210 and the
            // sequence starts at 00000001.
            if (string.IsNullOrWhiteSpace(TBBH))
                TBBH = Parm.PrjInfo.CODE + "1210";

            maxBSM = TBBH + maxIndex.ToString().PadLeft(8, '0');

            return maxBSM;
        }

        /// <summary>
        /// 单图层获取最大标识码
        /// </summary>
        /// <param name="fc"></param>
        /// <returns></returns>
        private static string GetMaxBSM(IFeatureClass fc)
        {
            // Sorts the table on BSM descending and reads the first row, so the maximum is by text
            // order, which matches numeric order only for values of equal length.
            string maxBSM = string.Empty;
            int index = fc.FindField("BSM");
            if (index == -1)
                return maxBSM;
            ITable oTable = (ITable)fc;
            //排序
            ITableSort tabSort = new TableSortClass();
            tabSort.Table = oTable;
            tabSort.Fields = "BSM";

            tabSort.set_Ascending("BSM", false);
            tabSort.Sort(null);

            ICursor pCursor = tabSort.Rows;

            // Only the first row is needed, so the cursor is released right after fetching it.
            IRow tmpRow = pCursor.NextRow();
            if (Marshal.IsComObject(pCursor)) Marshal.ReleaseComObject(pCursor);
            if (tmpRow != null)
            {
                int maxIndex = 0;
                int tmpIndex = 0;
                string strBSM = tmpRow.get_Value(index).ToString();
                // An empty string comes back when the BSM field is missing, the table is empty,
                // the value is not 18 characters long or its last nine characters are not numeric.
                if (strBSM.Length != 18)
                    return maxBSM;
                string str0 = strBSM.Substring(9);
                try
                {
                    tmpIndex = Convert.ToInt32(str0);
                }
                catch (Exception)
                {
                    return maxBSM;
                }


                if (tmpIndex > maxIndex) maxIndex = tmpIndex;

                if (strBSM.Length != 18)
                    return maxBSM;
                // The last nine characters are parsed and padded back to nine digits behind the
                // first nine, so 110102121000000042 comes back unchanged.
                string str1 = maxIndex.ToString();
                int padLength = 9 - str1.Length;
                for (int i = 0; i < padLength; i++)
                {
                    str1 = "0" + str1;
                }
                maxBSM = strBSM.Substring(0, 9) + str1;
            }
            return maxBSM;
        }


        #endregion


        #region 更新面积平差


        /// <summary>
        /// 调整图斑面积与控制面积一致
        /// </summary>
        /// <param name="shpList"></param>
        /// <param name="pKZMJ"></param>
        /// <returns></returns>
        public void AreaAdjustment(List<Adjustment> shpList, double pKZMJ)
        {
            try
            {
                // Changes bgmj on the given objects so they add up to pKZMJ in hundredths; a
                // single item simply takes the control area.
                if (shpList.Count == 1)
                {
                    shpList[0].bgmj = pKZMJ;
                    return;
                }

                // Largest first means the biggest items absorb the extra hundredth when the
                // difference does not divide evenly. The sorted list is new but holds the caller's
                // objects, so the changes still reach them.
                shpList = shpList.OrderByDescending(o => o.bgmj).ToList();

                double diffArea = Math.Round((shpList.Sum(s => s.bgmj) - pKZMJ), 2);

                while (Math.Round(diffArea, 2) != 0)
                {
                    // The difference is counted in hundredths: every item gets yu of them, and the
                    // first jiaShao items one more. Five hundredths over three items give yu 1 and
                    // jiaShao 2, so the two largest change by 0.02 and the third by 0.01.
                    int loopCount = (int)(Math.Abs(Math.Round(diffArea, 2)) / 0.01);
                    int yu = loopCount / shpList.Count;

                    int jiaShao = loopCount % shpList.Count;

                    if (jiaShao != 0)
                    {
                        double mj = (yu + 1) * 0.01;
                        for (int i = 0; i < jiaShao; i++)
                        {
                            // A negative difference means the parts fall short of the control
                            // area, so they grow; otherwise they shrink.
                            if (diffArea < 0)
                                shpList[i].bgmj = shpList[i].bgmj + mj;
                            else
                                shpList[i].bgmj = shpList[i].bgmj - mj;
                        }
                    }

                    if (yu != 0)
                    {
                        double mj = yu * 0.01;

                        for (int i = jiaShao; i < shpList.Count; i++)
                        {
                            if (diffArea < 0)
                                shpList[i].bgmj = shpList[i].bgmj + mj;
                            else
                                shpList[i].bgmj = shpList[i].bgmj - mj;
                        }
                    }
                    // The sum is recomputed and rounded, and the loop repeats until the rounded
                    // difference is zero, which also absorbs a hundredth lost when loopCount is
                    // truncated.
                    diffArea = Math.Round(shpList.Sum(s => s.bgmj), 2) - pKZMJ;
                }
            }
            catch (Exception ee)
            {
                throw ee;
            }
        }






        /// <summary>
        /// gx图层转化为临时工程中的dltbbg图层(带增量地类图斑图层结构)
        /// </summary>
        /// <param name="FeatureClass"></param>
        /// <param name="pFc"></param>
        /// <param name="pFilter"></param>
        /// <returns></returns>
        public bool GXFcToFc(IFeatureClass FeatureClass, IFeatureClass pFc, IQueryFilter pFilter)
        {
            IFeatureCursor pFeatureCursor = null;
            IFeatureCursor pInsertFeatureCursor = null;

            try
            {
                // Returns false only when a class is null; otherwise it returns true after copying
                // or rethrows the error.
                if (FeatureClass == null || pFc == null)
                    return false;
                //fromfield为源字段，tofield为目标字段 
                Dictionary<int, int> oSymbolFieldList = new Dictionary<int, int>();
                int fromindex = -1;
                // Each editable target field other than the shape, shape-derived and OID fields is
                // looked up in the source as BGH plus its name, then BGHTB plus its name, then the
                // plain name; target DLBM thus takes BGHDLBM when it exists. Target fields without
                // a match are never filled.
                for (int i = 0; i < pFc.Fields.FieldCount; i++)
                {
                    //过滤不可编辑、shape、objectid字段 
                    IField oField = pFc.Fields.get_Field(i);
                    if (oField.Name == pFc.ShapeFieldName || oField.Name.Contains(pFc.ShapeFieldName) || oField.Name == pFc.OIDFieldName || !oField.Editable)
                        continue;
                    fromindex = FeatureClass.Fields.FindField("BGH" + oField.Name);
                    if (fromindex == -1) fromindex = FeatureClass.Fields.FindField("BGHTB" + oField.Name);
                    if (fromindex == -1) fromindex = FeatureClass.Fields.FindField(oField.Name);

                    if (fromindex == -1) continue;
                    oSymbolFieldList.Add(i, fromindex);
                }

                IFeatureClassLoad featureClassLoad = pFc as IFeatureClassLoad;
                // Load-only mode speeds up bulk inserts. It is switched off again after the copy,
                // and by the catch when the copy fails.
                if (featureClassLoad != null) featureClassLoad.LoadOnlyMode = true;

                // Rows come through a recycling cursor and go out through one buffered insert
                // cursor with a single reused buffer, so the shape is copied and every mapped
                // field is overwritten per row.
                pFeatureCursor = FeatureClass.Search(pFilter, true);
                IFeature pFeature = null;
                pInsertFeatureCursor = pFc.Insert(true);
                IFeatureBuffer inFeatureBuffer = pFc.CreateFeatureBuffer();
                while ((pFeature = pFeatureCursor.NextFeature()) != null)
                {
                    inFeatureBuffer.Shape = pFeature.ShapeCopy;
                    foreach (int toindex in oSymbolFieldList.Keys)
                    {
                        inFeatureBuffer.set_Value(toindex, pFeature.get_Value(oSymbolFieldList[toindex]));
                    }
                    pInsertFeatureCursor.InsertFeature(inFeatureBuffer);
                }
                if (Marshal.IsComObject(pFeatureCursor)) Marshal.ReleaseComObject(pFeatureCursor);
                // Flush pushes the buffered inserts into the class before the insert cursor is
                // released and load-only mode ends.
                pInsertFeatureCursor.Flush();
                if (Marshal.IsComObject(pInsertFeatureCursor)) Marshal.ReleaseComObject(pInsertFeatureCursor);
                if (featureClassLoad != null) featureClassLoad.LoadOnlyMode = false;
                return true;
            }
            catch (Exception ee1)
            {
                if (pFc is IFeatureClassLoad) ((IFeatureClassLoad)pFc).LoadOnlyMode = false;
                throw;
            }
        }







        /// <summary>
        /// 要素类数据导入要素类
        /// </summary>
        /// <param name="FeatureClass"></param>
        /// <param name="pFc"></param>
        /// <param name="pFilter"></param>
        /// <returns></returns>
        public bool FcToFc(IFeatureClass FeatureClass, IFeatureClass pFc, IQueryFilter pFilter)
        {
            IFeatureCursor pFeatureCursor = null;
            IFeatureCursor pInsertFeatureCursor = null;
            try
            {

                // Same copy as GXFcToFc, but fields match by identical name only, so a source
                // field BGHDLBM would not fill a target DLBM.
                if (FeatureClass == null || pFc == null)
                    return false;
                //fromfield为源字段，tofield为目标字段 
                Dictionary<int, int> oSymbolFieldList = new Dictionary<int, int>();
                int fromindex = -1;
                for (int i = 0; i < pFc.Fields.FieldCount; i++)
                {
                    //过滤不可编辑、shape、objectid字段 
                    IField oField = pFc.Fields.get_Field(i);
                    if (oField.Name == pFc.ShapeFieldName || oField.Name.Contains(pFc.ShapeFieldName) || oField.Name == pFc.OIDFieldName || !oField.Editable)
                        continue;
                    fromindex = FeatureClass.Fields.FindField(oField.Name ?? "");
                    if (fromindex == -1) continue;
                    oSymbolFieldList.Add(i, fromindex);
                }

                IFeatureClassLoad featureClassLoad = pFc as IFeatureClassLoad;
                if (featureClassLoad != null) featureClassLoad.LoadOnlyMode = true;

                pFeatureCursor = FeatureClass.Search(pFilter, true);
                IFeature pFeature = null;
                IFeatureBuffer inFeatureBuffer = pFc.CreateFeatureBuffer();
                pInsertFeatureCursor = pFc.Insert(true);
                while ((pFeature = pFeatureCursor.NextFeature()) != null)
                {
                    inFeatureBuffer.Shape = pFeature.ShapeCopy;
                    foreach (int toindex in oSymbolFieldList.Keys)
                    {
                        inFeatureBuffer.set_Value(toindex, pFeature.get_Value(oSymbolFieldList[toindex]));
                    }
                    pInsertFeatureCursor.InsertFeature(inFeatureBuffer);
                }
                if (Marshal.IsComObject(pFeatureCursor)) Marshal.ReleaseComObject(pFeatureCursor);
                pInsertFeatureCursor.Flush();
                if (Marshal.IsComObject(pInsertFeatureCursor)) Marshal.ReleaseComObject(pInsertFeatureCursor);
                if (featureClassLoad != null) featureClassLoad.LoadOnlyMode = false;
                return true;
            }
            catch (Exception ee1)
            {
                if (pFc is IFeatureClassLoad) ((IFeatureClassLoad)pFc).LoadOnlyMode = false;
                throw;
            }
        }


        /// <summary>
        /// 表数据导入表
        /// </summary>
        /// <param name="pInWork">源数据工作空间</param>
        /// <param name="pOutWork">目标数据工作空间</param>
        /// <param name="tableName">表名称</param>
        /// <param name="queryFilter">过滤条件</param>
        /// <returns>输出表结果</returns>
        public bool TableToTable(IFeatureWorkspace pInWork, IWorkspace pOutWork, string tableName, IQueryFilter queryFilter = null)
        {
            try
            {
                // Returns false for null workspaces, an empty name or a name absent from the
                // source; errors from the copy itself are rethrown.
                if (!(pInWork != null && pOutWork != null && !string.IsNullOrEmpty(tableName)))
                {
                    return false;
                }
                IWorkspace2 ws = pInWork as IWorkspace2;
                if (ws != null)
                {
                    // Any dataset type is accepted: a plain table as well as a feature class is
                    // copied as a table.
                    if (!ws.NameExists[esriDatasetType.esriDTAny, tableName])
                    {
                        return false;
                    }
                }

                ITable oTable = pInWork.OpenTable(tableName);
                if (oTable == null)
                    return false;

                IDataset orgTableDataset = oTable as IDataset;
                IDatasetName orgTableName = orgTableDataset.FullName as IDatasetName;

                IEnumDataset enumD = pOutWork.get_Datasets(esriDatasetType.esriDTTable);
                enumD.Reset();
                IDataset pDataset;
                // An existing target table whose last dot-separated name part equals tableName,
                // ignoring case, is deleted first, so a qualified owner.XZQ matches XZQ; only the
                // first match is removed.
                while ((pDataset = enumD.Next()) != null)
                {
                    string[] strnames = pDataset.Name.Split('.');
                    if (string.Equals(strnames[strnames.Length - 1], tableName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        pDataset.Delete();
                        break;
                    }
                }
                IDataset tableDataset = pOutWork as IDataset;
                IDatasetName aimTableName = new ESRI.ArcGIS.Geodatabase.TableNameClass();
                aimTableName.WorkspaceName = tableDataset.FullName as IWorkspaceName;
                aimTableName.Name = tableName;
                //创建源和目标的field转换

                IFieldChecker newFieldsChecker = new FieldCheckerClass();
                IFields newFields = oTable.Fields;

                IFields tmpFields = oTable.Fields;
                newFieldsChecker.InputWorkspace = pInWork as IWorkspace;
                newFieldsChecker.ValidateWorkspace = pOutWork;
                newFieldsChecker.Validate(tmpFields, out IEnumFieldError outEnumFieldError, out newFields);

                IFeatureDataConverter tableConversion = new FeatureDataConverterClass();
                try
                {
                    // ConvertTable copies the rows passing queryFilter into the new table with no
                    // configuration keyword, committing every 1000 rows; the converter is released
                    // even when the copy throws.
                    tableConversion.ConvertTable(orgTableName, queryFilter, aimTableName, newFields, "", 1000, 0);
                }
                finally
                {
                    if (Marshal.IsComObject(tableConversion)) Marshal.ReleaseComObject(tableConversion);
                }

                return true;
            }
            catch (Exception ee)
            {
                throw ee;
            }
        }


        #endregion
    }
}
