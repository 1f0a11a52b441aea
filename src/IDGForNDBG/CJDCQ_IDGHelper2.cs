/*
 * Builds the CJDCQ update layers of the increment database on a worker thread. Execute queues
 * ExeCJDCQ, which calls OpenDB to open the workspaces and layers, dissolves the NmTbLayer polygons
 * into new areas in CJDCQGX, and lets GenerateGxgcData and SetAttribue fill the change-process
 * layer. When that layer has rows, CJDCQExtractExe rebuilds the boundary update layer CJDCQJXGX
 * from polygon edges, using InsertCJDCQGXFeature for each line. State shared across these calls
 * lives in fields: IDGParm and the temp paths set by ExeCJDCQ, JCTBName set before SetAttribue
 * runs, and the BSM counters kept between boundary inserts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.Geometry;
using KGIS.Framework.AE;
using KGIS.Framework.AE.ExtensionMethod;
using IDEParameter;
using KGIS.Framework.AE.ModelSpace;
using KGIS.Framework.DBOperator;
using KGIS.Framework.Platform;
using KGIS.Framework.Utils;
using KGIS.Framework.Utils.Utility;
using Kingo.PluginServiceInterface;
using Kingo.PluginServiceInterface.Model;

using System.IO;
using System.Xml.Linq;
using KGIS.Framework.ThreadManager;
using System.Runtime.InteropServices;

namespace IDGForNDBG
{
    /// <summary>
    /// 村级调查区IDG需求helper
    /// </summary>
    public class CJDCQ_IDGHelper2 : BaseIDG
    {
        #region 属性及字段
        public string IDataChangeName { get { return "XZQ_IDGHelper"; } }

        /// <summary>
        /// Set by ExeCJDCQ to TempGDB.gdb inside the run's temp folder; the dissolve and copy steps
        /// write TempCJDCQGX and JC_CJDCQ there, and GenerateGxgcData hands it on as its work
        /// location.
        /// </summary>
        private string TempGDBPath = string.Empty;
        private string TempDBPath = string.Empty;
        private string TempDir = string.Empty;

        /// <summary>
        /// Parameter of the current run, stored by ExeCJDCQ. The BSM helpers read
        /// IDGParm.PrjInfo.CODE from it, so they must not run before ExeCJDCQ has set it.
        /// </summary>
        private IDGParameter IDGParm = null;
        /// <summary>
        /// Last BSM handed out by InsertXZQGXFeature; when empty, the next insert seeds it from
        /// existing data. Nothing in ExeCJDCQ clears it, so a second run on the same instance
        /// continues the old sequence.
        /// </summary>
        private string strXZQJXMaxBSM = string.Empty;
        /// <summary>
        /// Last BSM handed out by InsertCJDCQGXFeature, with the same seeding rule; it also
        /// survives between runs on the same instance because ExeCJDCQ does not reset it.
        /// </summary>
        private string strCJDCQJXMaxBSM = string.Empty;
        /// <summary>
        /// Dataset name of the base CJDCQ class, set by GenerateGxgcData. SetAttribue builds the
        /// field name "FID_" + JCTBName from it, so it must be set before SetAttribue runs.
        /// </summary>
        private string JCTBName = string.Empty;

        public class CJDCQ_Param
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

        #region 接口函数
        /// <summary>
        /// 执行接口
        /// </summary>
        /// <param name="pParm"></param>
        public void Execute(IDGParameter pParm)
        {
            // The work runs on a thread-manager worker, so Execute returns at once and errors from
            // ExeCJDCQ surface on that worker, not in the caller.
            ThreadManager.Instance.QueueUserWorkItem(ExeCJDCQ, pParm, ComplateCallBack, 10000);
        }
        /// <summary>
        /// 回调函数
        /// </summary>
        /// <param name="obj"></param>
        public void ComplateCallBack(object obj)
        {
            Console.WriteLine("Log:村级调查区数据提取完成。");
        }

        /// <summary>
        /// 村级调查区提取，更新层转换
        /// </summary>
        /// <param name="obj"></param>
        public void ExeCJDCQ(object obj)
        {
            // The worker receives a TaskParameter whose Data must be the IDGParameter. If obj is
            // not a TaskParameter, the as-cast gives null and the member access throws here,
            // before the try block, so no error line is printed.
            IDGParameter parm = (obj as Kingo.ThreadManager.TaskParameter).Data as IDGParameter;
            // Stored for the BSM helpers, which read the project CODE from IDGParm during this
            // run.
            IDGParm = parm;
            Console.WriteLine("Log:正在进行村级调查区数据提取，请稍候...");
            IFeatureLayer jcjx = null;
            try
            {
                
                // CreateTempDB gives the folder for this run; TempGDBPath must point into it
                // before the dissolve and copy steps below write there.
                TempDir = CreateTempDB("CJDCQ", "");

                TempGDBPath = Path.Combine(TempDir, "TempGDB.gdb");
                TempDBPath = TempDir + "\\Temp.sqlite";
                // OpenDB must run first: it opens the workspaces and layers every later step
                // reads, and it throws when the layer config or a required layer is missing, which
                // ends the run through the outer catch.
                OpenDB(parm);//打开数据库

                IRDBHelper dBHelper = null;
                List<DataDicTionary> listDicDetail = null;
                try
                {
                    // The ownership dictionary comes from BGTJ.sqlite in the project folder. A
                    // failure here is only logged: listDicDetail stays null and the ZLDWMC fill
                    // further down is skipped, so the run goes on without names.
                    dBHelper = RDBFactory.CreateDbHelper(Path.Combine(parm.PrjInfo.ProjDir, "BGTJ.sqlite"), DatabaseType.SQLite);

                    string sql = string.Format("SELECT * from Sys_Dicdetail where OWNERDIC=1");
                    System.Data.DataTable dt = dBHelper.ExecuteDatatable("Dic", sql, true);
                    listDicDetail = TBToList.ToList<DataDicTionary>(dt);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Err:获取权属字典失败！" + ex.Message);
                    LogAPI.Debug(ex);
                }
                finally
                {
                    // The helper is disconnected in finally whether or not the query worked.
                    if (dBHelper != null) dBHelper.DisConnect();
                }

                // NmTbLayer is dissolved on ZLDWDM, MSSM and HDMC into TempCJDCQGX, one output
                // feature per value combination; the result comes back in jcjx and becomes the set
                // of new areas appended to CJDCQGX below.
                List<string> lstAfterF = new List<string>() { "ZLDWDM", "MSSM", "HDMC" };
                GPParamClass dissolveParam = new GPParamClass()
                {
                    FirstFeatureLayer = NmTbLayer,
                    OutFeatureClassPath = TempGDBPath + "\\TempCJDCQGX",
                    IsGetOutPutFeature = true,
                    ListDissolveFiledName = lstAfterF,
                    GPType = EnumGPType.Dissolve
                };
                GPHelper.Instance.ExeGPForProces(dissolveParam, ref jcjx);

                IFeatureLayer jcCjdcqLayer = null;
                // The base CJDCQ layer is copied to JC_CJDCQ in the temp GDB and JcCjdcqLayer is
                // then pointed at that copy, so GenerateGxgcData, SetAttribue (through JCTBName)
                // and CJDCQExtractExe all read the copy, not the year-start source.
                GPParamClass copyParam = new GPParamClass()
                {
                    FirstFeatureLayer = JcCjdcqLayer,
                    OutFeatureClassPath = TempGDBPath,
                    IsGetOutPutFeature = true,
                    ListDissolveFiledName = new List<string>() { },
                    FcName = "JC_CJDCQ",
                    GPType = EnumGPType.FcToFc
                };
                GPHelper.Instance.ExeGPForProces(copyParam, ref jcCjdcqLayer);
                this.JcCjdcqLayer = jcCjdcqLayer;

                IFeatureCursor jcCjdcqCursor = null;

                // These indexes are read before BSM, GXSJ, DCMJ and ZLDWMC are added. Only ZLDWMC is
                // read again afterwards at the next index lookup, and it is the only index used in the
                // loop.
                int ZLDWDMIndex = jcjx.FeatureClass.FindField("ZLDWDM");
                int ZLDWMCIndex = jcjx.FeatureClass.FindField("ZLDWMC");
                int MSSMIndex = jcjx.FeatureClass.FindField("MSSM");
                int HDMCIndex = jcjx.FeatureClass.FindField("HDMC");
                int shapeareaIndex = jcjx.FeatureClass.FindField("SHAPE_AREA");
                int shapelenIndex = jcjx.FeatureClass.FindField("SHAPE_LENGTH");

                int jcZLDWDMIndex = JcCjdcqLayer.FeatureClass.FindField("ZLDWDM");
                int jcZLDWMCIndex = JcCjdcqLayer.FeatureClass.FindField("ZLDWMC");
                int jcMSSMIndex = JcCjdcqLayer.FeatureClass.FindField("MSSM");
                int jcHDMCIndex = JcCjdcqLayer.FeatureClass.FindField("HDMC");
                int jcshapeareaIndex = JcCjdcqLayer.FeatureClass.FindField("SHAPE_AREA");
                int jcshapelenIndex = JcCjdcqLayer.FeatureClass.FindField("SHAPE_LENGTH");
                int gcXZQTZLXIndex = jcjx.FeatureClass.FindField("XZQTZLX");

                string zldwdm = string.Empty;
                string zldwmc = string.Empty;
                string mssm = string.Empty;
                string hdmc = string.Empty;

                IFeature jcFeat = null;

                // CJDCQGX in the increment database is emptied before anything is appended, so a
                // rerun replaces its content instead of adding to it.
                ITable table = this.GxCjdcqLayer.FeatureClass as ITable;
                table.DeleteSearchedRows(null);

                // The four fields are added to the dissolved class so the append below carries
                // BSM, GXSJ, DCMJ and ZLDWMC columns; of these only ZLDWMC gets values in this
                // method.
                FeatureClassAPI fcAPI = new FeatureClassAPI(jcjx.FeatureClass);
                fcAPI.AddField("BSM", esriFieldType.esriFieldTypeString, "标识码");
                fcAPI.AddField("GXSJ", esriFieldType.esriFieldTypeDate, "更新时间");
                fcAPI.AddField("DCMJ", esriFieldType.esriFieldTypeDouble, "调查面积");
                fcAPI.AddField("ZLDWMC", esriFieldType.esriFieldTypeString, "坐落单位名称");
                
                ZLDWMCIndex = jcjx.FeatureClass.FindField("ZLDWMC");
                // Each dissolved feature looks up its ZLDWDM among the dictionary CODE values and
                // gets the matching NAME in ZLDWMC; a feature whose code has no entry is left
                // unchanged.
                jcCjdcqCursor = jcjx.FeatureClass.Update(null, false);
                while ((jcFeat = jcCjdcqCursor.NextFeature()) != null)
                {
                    if (ZLDWDMIndex != -1)
                        zldwdm = jcFeat.get_Value(ZLDWDMIndex).ToTrim();

                    if (ZLDWMCIndex != -1 && listDicDetail != null)
                    {
                        // FirstOrDefault takes the first entry when a code appears more than once
                        // in Sys_Dicdetail.
                        DataDicTionary newDic = listDicDetail.FirstOrDefault(dic => dic.CODE == zldwdm);
                        if (newDic != null)
                        {
                            jcFeat.set_Value(ZLDWMCIndex, newDic.NAME);
                            jcCjdcqCursor.UpdateFeature(jcFeat);
                            continue;
                        }
                    }
                }
                // Flush writes the pending updates before the cursor is released and the features
                // are appended.
                jcCjdcqCursor.Flush();
                if (Marshal.IsComObject(jcCjdcqCursor)) Marshal.ReleaseComObject(jcCjdcqCursor);

                // The named features go into the emptied CJDCQGX; GenerateGxgcData then compares
                // this content with the JC_CJDCQ copy.
                fcAPI.FcToFc(GxCjdcqLayer.FeatureClass, null, false); //append 
                GenerateGxgcData(parm);

                // When the comparison produced no change rows, CJDCQGX is emptied again so no
                // update is written; otherwise the boundary update layer is rebuilt from the
                // changed areas.
                int count = GxgcCjdcqLayer.FeatureClass.FeatureCount(null);
                if (count == 0)
                {
                    (GxCjdcqLayer.FeatureClass as ITable).DeleteSearchedRows(null);
                }
                else
                {
                    CJDCQExtractExe(parm);
                }
                
                Console.WriteLine("Log:村级调查区数据提取完成。");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Err:村级调查区数据提取失败。");
                // The failure is printed and rethrown to the thread manager; nothing here removes
                // the temp folder or what was already written to the increment database.
                throw ex;
            }
        }

        /// <summary>
        /// 交处理数据库
        /// </summary>
        /// <param name="parm">参数</param>
        public void OpenDB(IDGParameter parm)
        {
            try
            {
                LayerCfg layercfg = null;
                // PrjInfo.TempData holds the layer configuration as Base64 text of an XML
                // document; it is decoded with the system default encoding and then deserialized
                // into LayerCfg.
                if (parm.PrjInfo != null && !string.IsNullOrWhiteSpace(parm.PrjInfo.TempData))
                {
                    byte[] xmlbyte = Convert.FromBase64String(parm.PrjInfo.TempData);
                    string xmlStr = System.Text.Encoding.Default.GetString(xmlbyte);
                    layercfg = SerializeAPI.DeserializeToObject<LayerCfg>(xmlStr);
                }
                if (layercfg == null)
                    throw new Exception("Err:获取图层信息失败！");
                string bgdb = parm.PrjInfo.BGDatabase;//变化图斑库
                string zldb = parm.PrjInfo.ZLDatabase;//增量变化库
                string nmdb = parm.PrjInfo.NMDatabase;//内业数据库
                // The change and increment workspaces stop the run with an error when
                // CurrentWorkspace is null; the NMDatabase workspace opened next is opened without
                // that check.
                BgWsAPI = new WorkspaceAPI(bgdb, KGIS.Framework.AE.Enum.WorkspaceTypeEnum.FileGDBWorkspaceFactory);
                if (this.BgWsAPI.CurrentWorkspace == null)
                {
                    throw new Exception("Err:打开变更数据库失败！");
                }
                ZlWsAPI = new WorkspaceAPI(zldb, KGIS.Framework.AE.Enum.WorkspaceTypeEnum.FileGDBWorkspaceFactory);
                if (this.ZlWsAPI.CurrentWorkspace == null)
                {
                    throw new Exception("Err:打开增量数据库失败！");
                }
                NmWsAPI = new WorkspaceAPI(nmdb, KGIS.Framework.AE.Enum.WorkspaceTypeEnum.FileGDBWorkspaceFactory);
                // Only layers under the node named 年初数据 are searched; GetAllItem gives the list
                // that the lookups below search by LayerName.
                var cfTB = layercfg.Layers.FirstOrDefault(f => f.LayerName == "年初数据");
                if (cfTB == null)
                {
                    throw new Exception("Err:获取年初数据库失败！");
                }
                List<LayerCfg> layers = cfTB.GetAllItem();
                // The DLTB layer is opened only when ExeDLTB is set, the CJDCQ layers only when
                // ExeCJDCQ is set; the ExeCJDCQ method reads the layers of the second block, so
                // that flag must be true for a run through it.
                if (parm.ExeDLTB)
                {
                    LayerCfg tb = layers.FirstOrDefault(f => f.LayerName == "地类图斑");
                    _jcTbLayer = OpenLayer(tb);
                    if (_jcTbLayer == null)
                    {
                        throw new Exception("Err:获取年初地类图斑数据失败！");
                    }
                }

                if(parm.ExeCJDCQ)
                {
                    LayerCfg cjdcq = layers.FirstOrDefault(f => f.LayerName == "村级调查区");
                    _jcCjdcqLayer = OpenLayer(cjdcq);
                    if (_jcCjdcqLayer == null) throw new Exception("Err:获取年初村级调查区数据失败！");
                    LayerCfg cjdcqjx = layers.FirstOrDefault(f => f.LayerName == "村级调查区界线");
                    _jcCjdcqJxLayer = OpenLayer(cjdcqjx);
                    if (_jcCjdcqJxLayer == null) throw new Exception("Err:获取年初村级调查区界线数据失败！");
                    // The update classes CJDCQGX, CJDCQGXGC, CJDCQJXGX and DLTBGXGC are opened
                    // from the increment workspace by their class names.
                    _gxCjdcqLayer = OpenLayer(ZlWsAPI, "CJDCQGX");
                    _gxgcCjdcqLayer = OpenLayer(ZlWsAPI, "CJDCQGXGC");
                    _gxCjdcqJxLayer = OpenLayer(ZlWsAPI, "CJDCQJXGX");
                    _gxgcTBLayer = OpenLayer(ZlWsAPI, "DLTBGXGC");
                    // DLTB_NMK is opened only if no in-house layer is held yet, so a layer kept
                    // from an earlier call on the same instance is reused.
                    if (_nmTbLayer == null)
                        _nmTbLayer = OpenLayer(NmWsAPI, "DLTB_NMK");                    
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region 几何处理
        
        /// <summary>
        /// 处理县级行政界线
        /// </summary>
        public void InsertXZQGXFeature(IFeature pGXJX, int BGXW, string JXLX, string JXXZ, IFeatureClass JC_XZQJX,
                                       IFeatureClass XZQJXGX)
        {
            IFeatureCursor rowCursor = null;
            IFeatureBuffer featureBuffer = null;
            try
            {
                // A line is a duplicate when a feature of XZQJXGX that Identify2 finds at its
                // place has a shape equal to it in both directions. Duplicates are skipped unless
                // BGXW is 3, which is always inserted.
                bool isNew = true;
                
                IGeometry geo = pGXJX.Shape;
                FeatureLayerClass layer = new FeatureLayerClass();
                layer.FeatureClass = XZQJXGX;
                List<IFeature> features = FeatureAPI.Identify2(geo, layer);
                if (features.Count > 0)
                {
                    foreach(IFeature existing in features)
                    {
                        if (FeatureAPI.GetEqual(existing.ShapeCopy, pGXJX.Shape) && FeatureAPI.GetEqual(pGXJX.Shape, existing.ShapeCopy))
                        {
                            if (BGXW != 3)
                            {
                                isNew = false;
                                break;
                            }
                        }
                    }
                }
                if (isNew)
                {
                    // The first new line seeds the counter from the largest BSM of both classes
                    // via SetMaxBSM; a result not starting with the project CODE is replaced by
                    // CODE + "1220" + "00000001". Later lines add 1: with a six-character CODE,
                    // Substring(9) of CODE+"1220"+"00000001" is "000000001", read as 1, giving
                    // CODE+"1220"+"00000002".
                    if (string.IsNullOrWhiteSpace(strXZQJXMaxBSM))
                    {
                        strXZQJXMaxBSM = SetMaxBSM(JC_XZQJX, XZQJXGX);
                        if (!strXZQJXMaxBSM.StartsWith(IDGParm.PrjInfo.CODE))
                            strXZQJXMaxBSM = IDGParm.PrjInfo.CODE + "1220" + "1".PadLeft(8, '0');
                    }
                    else
                    {
                        string prefix = IDGParm.PrjInfo.CODE + strXZQJXMaxBSM.Substring(6, 4);
                        int number = Convert.ToInt32(strXZQJXMaxBSM.Substring(9));
                        strXZQJXMaxBSM = prefix + (number + 1).ToString().PadLeft(8, '0');
                    }
                    // Each inserted line gets its own insert cursor, flushed at once and released
                    // in finally. The counter above has already advanced even when BGXW is not 3
                    // and the source BSM is kept.
                    rowCursor = XZQJXGX.Insert(true);
                    featureBuffer = XZQJXGX.CreateFeatureBuffer();
                    featureBuffer.Shape = pGXJX.Shape;
                    // BGXW 3 marks a new line: it gets the counter BSM and empty JXSM and BZ. Any
                    // other value copies BSM, JXSM and BZ from the source feature, so those fields
                    // must exist there or get_Value fails.
                    featureBuffer.set_Value(featureBuffer.Fields.FindField("BSM"),
                                            BGXW == 3 ? strXZQJXMaxBSM : pGXJX.get_Value(pGXJX.Fields.FindField("BSM")));
                    featureBuffer.set_Value(featureBuffer.Fields.FindField("JXLX"), JXLX);
                    featureBuffer.set_Value(featureBuffer.Fields.FindField("JXXZ"), JXXZ);
                    featureBuffer.set_Value(featureBuffer.Fields.FindField("JXSM"),
                                            BGXW == 3 ? string.Empty : pGXJX.get_Value(pGXJX.Fields.FindField("JXSM")));
                    featureBuffer.set_Value(featureBuffer.Fields.FindField("BZ"),
                                            BGXW == 3 ? string.Empty : pGXJX.get_Value(pGXJX.Fields.FindField("BZ")));
                    featureBuffer.set_Value(featureBuffer.Fields.FindField("BGXW"), BGXW);
                    // GXSJ is December 31 of the year before the current system date: a run during
                    // year Y writes December 31 of year Y-1.
                    featureBuffer.set_Value(featureBuffer.Fields.FindField("GXSJ"), new DateTime(DateTime.Now.Year - 1, 12, 31));
                    rowCursor.InsertFeature(featureBuffer);
                    rowCursor.Flush();
                    if (Marshal.IsComObject(featureBuffer)) Marshal.ReleaseComObject(featureBuffer);
                }
            }
            catch (Exception e)
            {
                LogAPI.Debug("写入村级调查区界线更新层数据时发生异常，异常信息如下：");
                LogAPI.Debug(e);
                LogAPI.Debug("异常信息结束");
                throw;
            }
            finally
            {
                if (rowCursor != null) if (Marshal.IsComObject(rowCursor)) Marshal.ReleaseComObject(rowCursor);
                if (featureBuffer != null) if (Marshal.IsComObject(featureBuffer)) Marshal.ReleaseComObject(featureBuffer);
            }
        }

        private string SetMaxBSM(IFeatureClass JC_XZQJX, IFeatureClass XZQJXGC)
        {
            // The largest valid BSM over both classes is taken, then its counter is increased by 1
            // and it is re-prefixed with the project CODE. An empty result from GetMaxBSM is
            // returned as it is, and the callers then start the numbering from CODE.
            string maxBSM = GetMaxBSM(new List<IFeatureClass> { JC_XZQJX, XZQJXGC });
            if (maxBSM.Length != 18) return maxBSM;
            // For an 18-character maximum the first six characters are replaced by CODE and
            // characters 6 to 9 kept. With maxBSM = CODE+"1250"+"00000041", Substring(9) is
            // "000000041", read as 41, so the result is CODE+"1250"+"00000042".
            string prefix = IDGParm.PrjInfo.CODE + maxBSM.Substring(6, 4);
            int number = Convert.ToInt32(maxBSM.Substring(9));
            maxBSM = prefix + (number + 1).ToString().PadLeft(8, '0');
            return maxBSM;
        }

        private string GetMaxBSM(List<IFeatureClass> fcList)
        {
            // Takes each class's largest BSM by text, checks it, and keeps the one whose last
            // eight characters form the biggest number.
            int max = 0;
            string returnBSM = "";
            string curCodeBSM = string.Empty;
            foreach (IFeatureClass featureClass in fcList)
            {
                string resultBSMStr = string.Empty;
                int index = featureClass.FindField("BSM");
                // A class without a BSM field, or whose top BSM is not 18 characters or not
                // numeric in its last nine, ends the whole search with an empty result, even when
                // an earlier class already gave a value.
                if (index == -1) return resultBSMStr;
                ITable table = (ITable)featureClass;
                // The sort is on the BSM text in descending order, so the first row holds the
                // lexicographically largest value, which is not the numerically largest when
                // lengths differ.
                ITableSort tableSort = new TableSortClass();
                tableSort.Table = table;
                tableSort.Fields = "BSM";
                tableSort.set_Ascending("BSM", false);
                tableSort.Sort(null);
                ICursor cursor = tableSort.Rows;
                IRow row = cursor.NextRow();
                if (row != null)
                {
                    int maxNum = 0;
                    int curNum = 0;
                    string preBSM = row.get_Value(index).ToString();
                    if (preBSM.Length != 18) return resultBSMStr;
                    string strNum = preBSM.Substring(9);
                    try
                    {
                        curNum = Convert.ToInt32(strNum);
                    }
                    catch (Exception)
                    {
                        return resultBSMStr;
                    }
                    if (curNum > maxNum) maxNum = curNum;
                    if (preBSM.Length != 18) return resultBSMStr;
                    // The number is padded back to nine digits and joined to the first nine
                    // characters, which rebuilds the same 18-character BSM: "000000041" gives 41
                    // and then "000000041" again.
                    string strMaxBSM = maxNum.ToString();
                    int padCount = 9 - strMaxBSM.Length;
                    for (int i = 0; i < padCount; ++i)
                    {
                        strMaxBSM = 0.ToString() + strMaxBSM;
                    }
                    resultBSMStr = preBSM.Substring(0, 9) + strMaxBSM;
                }
                if (resultBSMStr.Length != 18)
                {
                    continue;
                }
                // Classes are compared by the number in the last eight characters; on a tie the
                // earlier class's BSM is kept, since only a strictly bigger number replaces it.
                int num = Convert.ToInt32(resultBSMStr.Substring(10));
                curCodeBSM = resultBSMStr.Substring(0, 10);
                if (max < num)
                {
                    max = num;
                    returnBSM = resultBSMStr;
                }
            }
            return returnBSM;
        }
        #endregion



        #region 其他
        


        #region 村级调查区相关操作

        /// <summary>
        /// 村级调查区四个图层（X/X界线 X/X更新）提取
        /// </summary>
        public void CJDCQExtractExe(IDGParameter pParm)
        {
            bool addBsmAttribute = false;
            IFeatureClass gxFeatureClass = null;
            IFeatureClass gxgcFeatureClass = null;
            IFeatureLayer jc = null;
            IFeatureLayer jcjx = null;
            FeatureClassAPI fcAPI = null;
            try
            {
                IFeatureLayer gxCjdcqLayer = GxCjdcqLayer;
                IFeatureLayer gxgcCjdcqLayer = GxgcCjdcqLayer;
                IFeatureLayer gxCjdcqJxLayer = GxCjdcqJxLayer;
                gxFeatureClass = gxCjdcqLayer.FeatureClass;
                gxgcFeatureClass = gxgcCjdcqLayer.FeatureClass;
                jc = JcCjdcqLayer;
                jcjx = JcCjdcqJxLayer;
                
                // With no change rows there is nothing to derive, and CJDCQJXGX is left as it is,
                // since the delete further down is not reached.
                if (gxgcFeatureClass.FeatureCount(null) == 0)
                    return;

                fcAPI = new FeatureClassAPI(gxgcFeatureClass);
                List<IFeature> gxGcfeatures = fcAPI.QueryFeatures(null);
                // All change-process polygons are merged into one shape, and the base CJDCQ
                // polygons Identify returns for it are collected as the base areas the changes
                // reach.
                IFeature mergeFeature = FeatureAPI.MergeFeature(gxGcfeatures);
                List<IFeature> jcFeatures = FeatureAPI.Identify(mergeFeature.ShapeCopy, jc, 0.0001);

                //设置村级调查区界线更新层
                string tempPath = Directory.GetCurrentDirectory() + "\\Temp\\CJDCQJXGX";
                // The temp folder lies under the process's current directory, not under the run's
                // TempDir; its old content is cleared with errors ignored, and a file GDB with a
                // new GUID name is created so each call starts from an empty workspace.
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }
                try
                {
                    DelectDir(tempPath);
                }
                catch (Exception) { }
                string tempName = Guid.NewGuid().ToString() + ".gdb";
                string tempGDB = Path.Combine(tempPath, tempName);

                IWorkspaceFactory workspaceFactory = new FileGDBWorkspaceFactoryClass();
                IWorkspaceName tempWsName = workspaceFactory.Create(tempPath, tempName, null, 0);
                IWorkspaceAPI wsAPI = new WorkspaceAPI(tempGDB, KGIS.Framework.AE.Enum.WorkspaceTypeEnum.FileGDBWorkspaceFactory);
                // CJDCQGX_TEMP takes the CJDCQGX schema plus IsJCTB and receives the collected
                // base polygons, which JCCJDCQInsertGX marks with IsJCTB "1".
                IFeatureClassAPI gxcjdcqFcAPI = wsAPI.CreateFeatureClass("CJDCQGX_TEMP", ((IGeoDataset)gxFeatureClass).SpatialReference, gxFeatureClass.Fields);
                gxcjdcqFcAPI.AddField("IsJCTB", esriFieldType.esriFieldTypeString, "基础图斑");
                JCCJDCQInsertGX(jcFeatures, gxcjdcqFcAPI.FeatureClass, null);
                // The temp CJDCQGX, with the same schema, is filled in two steps: all rows of the
                // increment CJDCQGX, then the change rows whose BGHZLDWDM is null or empty, copied
                // through their BGH-prefixed fields by CJDCQGXMSInsertGX.
                IFeatureClassAPI gxcjdcqsmFcAPI = wsAPI.CreateFeatureClass("CJDCQGX", ((IGeoDataset)gxFeatureClass).SpatialReference, gxFeatureClass.Fields);
                gxcjdcqsmFcAPI.AddField("IsJCTB", esriFieldType.esriFieldTypeString, "基础图斑");
                fcAPI = new FeatureClassAPI(gxFeatureClass);
                fcAPI.FcToFc(gxcjdcqsmFcAPI.FeatureClass, null, false);

                IQueryFilter pFilter = new QueryFilterClass();
                pFilter.WhereClause = string.Format(" BGHZLDWDM is  null or BGHZLDWDM=''");
                CJDCQGXMSInsertGX(gxgcFeatureClass, gxcjdcqsmFcAPI.FeatureClass, pFilter);

                // Erase cuts the temp CJDCQGX out of CJDCQGX_TEMP, so CJDCQGX_JC holds the parts
                // of the collected base polygons not covered by updated areas; appending it back
                // makes the temp CJDCQGX hold the updated areas plus the remaining base parts
                // around them.
                IFeatureLayer outputlayer = null;
                GPParamClass gpParam = new GPParamClass()
                {
                    FirstFeatureLayer = new FeatureLayerClass() { FeatureClass = gxcjdcqFcAPI.FeatureClass },
                    SecondFeatureLayer = new FeatureLayerClass() { FeatureClass = gxcjdcqsmFcAPI.FeatureClass },
                    OutFeatureClassPath = Path.Combine(tempGDB, "CJDCQGX_JC"),
                    IsGetOutPutFeature = true,
                    GPType = EnumGPType.Erase
                };
                GPHelper.Instance.ExeGPForProces(gpParam, ref outputlayer);

                fcAPI = new FeatureClassAPI(outputlayer.FeatureClass);
                fcAPI.AddField("IsJCTB", esriFieldType.esriFieldTypeString, "基础图斑");

                fcAPI = new FeatureClassAPI(outputlayer.FeatureClass);
                fcAPI.FcToFc(gxcjdcqsmFcAPI.FeatureClass, null, false);
                // Rows with SHAPE_AREA below 0.1 are deleted before lines are built, so those
                // small pieces produce no boundary lines.
                pFilter = new QueryFilterClass();
                pFilter.WhereClause = string.Format("SHAPE_AREA<0.1");
                (gxcjdcqsmFcAPI.FeatureClass as ITable).DeleteSearchedRows(pFilter);

                IFeatureLayer lineLayer = null;
                // PolygonToLine turns the polygon edges into lines carrying LEFT_FID and RIGHT_FID
                // of the polygons on each side; UnsplitLine then joins touching lines that share
                // both values, so a stretch of boundary between the same two polygons becomes one
                // feature.
                gpParam = new GPParamClass()
                {
                    FirstFeatureLayer = new FeatureLayerClass() { FeatureClass = gxcjdcqsmFcAPI.FeatureClass },
                    OutFeatureClassPath = Path.Combine(tempGDB, "CJDCQGX_JX"),
                    IsGetOutPutFeature = true,
                    GPType = EnumGPType.PolygonToLine
                };
                GPHelper.Instance.ExeGPForProces(gpParam, ref lineLayer);

                IFeatureLayer unsplitLayer = null;
                gpParam = new GPParamClass()
                {
                    FirstFeatureLayer = lineLayer,
                    OutFeatureClassPath = Path.Combine(tempGDB, "CJDCQGXGCJX_Unsplit"),
                    IsGetOutPutFeature = true,
                    ListDissolveFiledName = new List<string>() { "LEFT_FID", "RIGHT_FID" },
                    GPType = EnumGPType.UnsplitLine
                };
                GPHelper.Instance.ExeGPForProces(gpParam, ref unsplitLayer);

                // The maps take OBJECTID of the temp CJDCQGX to its ZLDWDM and IsJCTB, so the side
                // ids on each boundary line can be turned into codes and flags; an OBJECTID of 0
                // is not added.
                Dictionary<int, string> dicZLDWDM = new Dictionary<int, string>();
                Dictionary<int, string> dicIsJCTB = new Dictionary<int, string>();

                int indexOID = gxcjdcqsmFcAPI.FeatureClass.Fields.FindField("OBJECTID");
                int indexZldwdm = gxcjdcqsmFcAPI.FeatureClass.Fields.FindField("ZLDWDM");
                int indexIsJCTB = gxcjdcqsmFcAPI.FeatureClass.Fields.FindField("IsJCTB");
                IFeatureCursor cursor = gxcjdcqsmFcAPI.FeatureClass.Search(null, true);
                IFeature jcFeature = null;
                while ((jcFeature = cursor.NextFeature()) != null)
                {
                    
                    if (indexOID == -1)
                        continue;
                    int jcFeatureId = int.Parse(jcFeature.get_Value(indexOID).ToString());
                    if (indexZldwdm != -1)
                    {
                        string column = jcFeature.get_Value(indexZldwdm).ToString();
                        if (jcFeatureId != 0)
                            dicZLDWDM.Add(jcFeatureId, column);
                    }
                    if (indexIsJCTB != -1)
                    {
                        string column = jcFeature.get_Value(indexIsJCTB).ToString();
                        if (jcFeatureId != 0)
                            dicIsJCTB.Add(jcFeatureId, column);
                    }
                    if (Marshal.IsComObject(jcFeature)) Marshal.ReleaseComObject(jcFeature);
                }

                IFeatureClass outCjdcqjxLayer = gxCjdcqJxLayer.FeatureClass;
                ITable gxcjdcqjxtable = outCjdcqjxLayer as ITable;

                // CJDCQJXGX is emptied before the rebuild; from here on it only receives lines
                // through InsertCJDCQGXFeature.
                gxcjdcqjxtable.DeleteSearchedRows(null);
                int indexSMLeftFId = unsplitLayer.FeatureClass.Fields.FindField("LEFT_FID");
                int indexSMRightFId = unsplitLayer.FeatureClass.Fields.FindField("RIGHT_FID");
                // This index points at SHAPE_LENGTH. Below it is
                // rounded to 2 decimals and compared with the base boundary length.
                int indexSMLength = unsplitLayer.FeatureClass.Fields.FindField("SHAPE_LENGTH");

                IFeatureCursor bcursor = null;
                IFeature bFeature = null;
                // cjdcqjxgxFid collects the OIDs of base boundary lines that touch any polygon of
                // the increment CJDCQGX. Branches below remove the ones they handle; those still
                // listed at the end are copied unchanged with BGXW 0.
                List<int> cjdcqjxgxFid = new List<int>();
                IFeatureCursor gxCursor = gxFeatureClass.Search(null, true);
                IFeature gxFeature = null;
                while ((gxFeature = gxCursor.NextFeature()) != null)
                {
                    List<IFeature> cjdcqFeatures = FeatureAPI.Identify2(gxFeature.ShapeCopy, jcjx);
                    foreach (IFeature item in cjdcqFeatures)
                    {
                        if (!cjdcqjxgxFid.Contains(item.OID))
                            cjdcqjxgxFid.Add(item.OID);
                    }
                }



                if (addBsmAttribute)
                {
                    bcursor = jcjx.FeatureClass.Search(null, true);
                    while ((bFeature = bcursor.NextFeature()) != null)
                    {
                        string JXLX = bFeature.get_Value(bFeature.Fields.FindField("JXLX")).ToString();
                        string JXXZ = bFeature.get_Value(bFeature.Fields.FindField("JXXZ")).ToString();
                        InsertXZQGXFeature(bFeature, 0, JXLX, JXXZ, jcjx.FeatureClass, outCjdcqjxLayer);//最先更新权属界线，以免插入数据是无法生成起始作号，导致无限循环插入空数据
                        if (cjdcqjxgxFid.Contains(bFeature.OID))
                            cjdcqjxgxFid.Remove(bFeature.OID);
                    }
                }

                // Each unsplit line's start point is checked: when fewer than three lines touch
                // it, every other line there is split at that point if SplitLineAtPoint gives more
                // than one part, so a line ending in the middle of another cuts it at the
                // junction.
                bcursor = unsplitLayer.FeatureClass.Search(null, true);
                while ((bFeature = bcursor.NextFeature()) != null)
                {
                    IPolyline polyline = bFeature.ShapeCopy as IPolyline;
                    IPoint fromPoint = polyline.FromPoint;
                    List<IFeature> touchFeatures = FeatureAPI.Identify2(fromPoint, unsplitLayer);
                    if (touchFeatures.Count < 3)
                    {
                        foreach (IFeature touchFeature in touchFeatures)
                        {
                            if (touchFeature.OID == bFeature.OID)
                                continue;
                            IFeatureEdit featureEdit = touchFeature as IFeatureEdit;
                            List<IPolyline> splitLines = FeatureAPI.SplitLineAtPoint(fromPoint, touchFeature.ShapeCopy as IPolyline);
                            if (splitLines.Count > 1)
                                featureEdit.Split(fromPoint);
                        }
                    }
                }

                bcursor = unsplitLayer.FeatureClass.Search(null, true);
                List<int> fuzzjxBsm = new List<int>();
                while ((bFeature = bcursor.NextFeature()) != null)
                {
                    if (indexSMLeftFId == -1 || indexSMRightFId == -1)
                        continue;
                    // Identify2 returns the base boundary lines at this line's place; their count
                    // decides below whether the line is new, matches one base line or covers
                    // several.
                    List<IFeature> cjdcqFeatures = FeatureAPI.Identify2(bFeature.ShapeCopy, jcjx);
                    int smLeftFID = int.Parse(bFeature.get_Value(indexSMLeftFId).ToString());
                    int smRightFID = int.Parse(bFeature.get_Value(indexSMRightFId).ToString());
                    double xZQGXSMLinelen = bFeature.get_Value(indexSMLength).ToDouble(2);

                    // LEFT_FID and RIGHT_FID come from the polygon-to-line output and refer to
                    // OBJECTIDs in the temporary CJDCQGX class. -1 means no polygon on that side,
                    // which gives an empty code and "0" for the base flag. Any other id must be a
                    // key in dicZLDWDM and dicIsJCTB, or the indexer throws and the whole
                    // extraction fails.
                    string leftColumn = smLeftFID == -1 ? "" : dicZLDWDM[smLeftFID];       //获取当前图斑图斑权属列值
                    string rightColumn = smRightFID == -1 ? "" : dicZLDWDM[smRightFID];
                    string leftIsJCTB = smLeftFID == -1 ? "0" : dicIsJCTB[smLeftFID];
                    string rightIsJCTB = smRightFID == -1 ? "0" : dicIsJCTB[smRightFID];
                    string JXLX = string.Empty;
                    // Both flags are non-blank when neither side is a blank-flag polygon (no
                    // polygon gives "0", base polygons carry "1"). With several base lines at that
                    // place, those lines are struck from the leftover list and nothing is inserted
                    // for this line.
                    if (!string.IsNullOrWhiteSpace(leftIsJCTB) && !string.IsNullOrWhiteSpace(rightIsJCTB) && cjdcqFeatures.Count > 1)
                    {
                        foreach (var item in cjdcqFeatures)
                        {
                            if (cjdcqjxgxFid.Contains(item.OID))
                                cjdcqjxgxFid.Remove(item.OID);
                        }
                        continue;
                    }
                    else
                    {
                        // JXLX comes from the two ZLDWDM codes: equal-length codes are compared on
                        // their first 6, 9 and 12 characters. "123456789001000" and
                        // "123456789002000" agree on 6 and 9 but not 12 and give 670500; a
                        // difference in the first 6, or different lengths such as a code against
                        // "", gives 650200. Equal non-empty codes need enough characters for each
                        // comparison reached, or Substring throws.
                        if (leftColumn.Length == rightColumn.Length)
                        {
                            if (leftColumn.Length == 0)
                            {
                                JXLX = "";
                            }
                            else if (leftColumn.Substring(0, 6) != rightColumn.Substring(0, 6))
                            {
                                JXLX = "650200";
                            }
                            else if (leftColumn.Substring(0, 9) != rightColumn.Substring(0, 9))
                            {
                                JXLX = "660200";
                            }
                            else if (leftColumn.Substring(0, 12) == rightColumn.Substring(0, 12))
                            {
                                JXLX = "";
                            }
                            else
                            {
                                JXLX = "670500";
                            }
                        }
                        else
                        {
                            JXLX = "650200";
                        }
                    }


                    if (addBsmAttribute)
                    {
                        InsertCJDCQGXFeature(bFeature, 3, JXLX, "600001", jcjx.FeatureClass, outCjdcqjxLayer);
                    }
                    else
                    {
                        if (cjdcqFeatures.Count > 1)//先更新分支界线，以免插入数据是无法生成起始作号，导致无限循环插入空数据
                        {
                            // Each base line is carried once with BGXW 0 and its own JXLX and
                            // JXXZ; fuzzjxBsm prevents a second copy when the same base line meets
                            // another unsplit line.
                            foreach (IFeature feature2 in cjdcqFeatures)
                            {
                                if (fuzzjxBsm.Contains(feature2.OID))
                                    continue;

                                fuzzjxBsm.Add(feature2.OID);
                                string JXLX2 = feature2.get_Value(feature2.Fields.FindField("JXLX")).ToString();
                                string JXXZ2 = feature2.get_Value(feature2.Fields.FindField("JXXZ")).ToString();
                                InsertCJDCQGXFeature(feature2, 0, JXLX2, JXXZ2, jcjx.FeatureClass, outCjdcqjxLayer);//最先更新权属界线，以免插入数据是无法生成起始作号，导致无限循环插入空数据
                                if (cjdcqjxgxFid.Contains(feature2.OID))
                                    cjdcqjxgxFid.Remove(feature2.OID);
                            }

                            // The new line is added with BGXW 3 and JXXZ "600001" only when the
                            // two sides give a type; codes equal in their first 12 characters
                            // leave JXLX empty and add no new line.
                            if (!string.IsNullOrWhiteSpace(JXLX))
                                InsertCJDCQGXFeature(bFeature, 3, JXLX, "600001", jcjx.FeatureClass, outCjdcqjxLayer);
                        }
                        else if (cjdcqFeatures.Count == 0)
                        {
                            // No base line lies here, so the line is inserted as new with BGXW 3
                            // even when JXLX is empty.
                            InsertCJDCQGXFeature(bFeature, 3, JXLX, "600001", jcjx.FeatureClass, outCjdcqjxLayer);

                        }
                        else
                        {
                            // Exactly one base line: an empty JXLX only carries that base line
                            // once with BGXW 0. Otherwise the lengths, both rounded to 2 decimals,
                            // are compared. Equal length and the same type give one record with
                            // BGXW 4 when the point counts match, or the base line as 0 plus the
                            // new line as 3 when they differ; a different type or length carries
                            // the base line as 0 and adds the new line as 3.
                            IFeature cjdcqFeature = cjdcqFeatures[0];
                            #region 假想界线
                            string jxlx = cjdcqFeature.get_Value(cjdcqFeature.Fields.FindField("JXLX")).ToString();
                            string jxxz = cjdcqFeature.get_Value(cjdcqFeature.Fields.FindField("JXXZ")).ToString();
                            double imp = cjdcqFeature.get_Value(cjdcqFeature.Fields.FindField("SHAPE_LENGTH")).ToDouble(2);     //获取权属界线线长
                            if (string.IsNullOrWhiteSpace(JXLX))
                            {
                                if (!fuzzjxBsm.Contains(cjdcqFeature.OID))
                                {
                                    fuzzjxBsm.Add(cjdcqFeature.OID);
                                    InsertCJDCQGXFeature(cjdcqFeature, 0, jxlx, jxxz, jcjx.FeatureClass,
                                                         outCjdcqjxLayer);
                                    if (cjdcqjxgxFid.Contains(cjdcqFeature.OID))
                                        cjdcqjxgxFid.Remove(cjdcqFeature.OID);
                                }
                            }
                            else if (xZQGXSMLinelen == imp)
                            {
                                // At equal length, a line with no blank IsJCTB on either side
                                // inserts nothing here and leaves the base line in the leftover
                                // list, so it is copied with BGXW 0 at the end.
                                if (!string.IsNullOrWhiteSpace(leftIsJCTB) && !string.IsNullOrWhiteSpace(rightIsJCTB))
                                    continue;
                                if (JXLX == jxlx)
                                {
                                    IPointCollection gxSmLineFeaturePoints = bFeature.ShapeCopy as IPointCollection;
                                    IPointCollection cjdcqFeaturePoints = cjdcqFeature.ShapeCopy as IPointCollection;
                                    if (gxSmLineFeaturePoints.PointCount != cjdcqFeaturePoints.PointCount)
                                    {
                                        // The base line in this branch is inserted without the
                                        // fuzzjxBsm check; InsertCJDCQGXFeature itself skips a
                                        // BGXW 0 line whose shape equals one already in the layer.
                                        InsertCJDCQGXFeature(cjdcqFeature, 0, jxlx, jxxz, jcjx.FeatureClass,
                                                             outCjdcqjxLayer);
                                        InsertCJDCQGXFeature(bFeature, 3, JXLX, jxxz, jcjx.FeatureClass,
                                                             outCjdcqjxLayer);
                                    }
                                    else
                                    {
                                        InsertCJDCQGXFeature(cjdcqFeature, 4, jxlx, jxxz, jcjx.FeatureClass,
                                                             outCjdcqjxLayer);
                                    }
                                    if (cjdcqjxgxFid.Contains(cjdcqFeature.OID))
                                        cjdcqjxgxFid.Remove(cjdcqFeature.OID);
                                }
                                else
                                {
                                    if (!fuzzjxBsm.Contains(cjdcqFeature.OID))
                                    {
                                        fuzzjxBsm.Add(cjdcqFeature.OID);
                                        InsertCJDCQGXFeature(cjdcqFeature, 0, jxlx, jxxz, jcjx.FeatureClass,
                                                             outCjdcqjxLayer);
                                        if (cjdcqjxgxFid.Contains(cjdcqFeature.OID))
                                            cjdcqjxgxFid.Remove(cjdcqFeature.OID);
                                    }
                                    InsertCJDCQGXFeature(bFeature, 3, JXLX, jxxz, jcjx.FeatureClass,
                                                         outCjdcqjxLayer);
                                }
                            }
                            else
                            {
                                if (!fuzzjxBsm.Contains(cjdcqFeature.OID))
                                {
                                    fuzzjxBsm.Add(cjdcqFeature.OID);
                                    InsertCJDCQGXFeature(cjdcqFeature, 0, jxlx, jxxz, jcjx.FeatureClass,
                                                         outCjdcqjxLayer);
                                    if (cjdcqjxgxFid.Contains(cjdcqFeature.OID))
                                        cjdcqjxgxFid.Remove(cjdcqFeature.OID);
                                }
                                InsertCJDCQGXFeature(bFeature, 3, JXLX, jxxz, jcjx.FeatureClass,
                                                     outCjdcqjxLayer);
                            }
                            #endregion
                        }
                    }
                }

                // Base lines that touch the updated areas but were handled by no branch above are
                // copied with their own JXLX, JXXZ and BGXW 0, so unchanged boundaries next to
                // changed areas still appear in CJDCQJXGX.
                foreach (int oid in cjdcqjxgxFid)
                {
                    IFeature feat = jcjx.FeatureClass.GetFeature(oid);
                    string JXLX = feat.get_Value(feat.Fields.FindField("JXLX")).ToString();
                    string JXXZ = feat.get_Value(feat.Fields.FindField("JXXZ")).ToString();
                    InsertCJDCQGXFeature(feat, 0, JXLX, JXXZ, jcjx.FeatureClass, outCjdcqjxLayer);
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown, so ExeCJDCQ reaches its own catch and reports
                // the failure.
                LogAPI.Debug("图斑变更发生异常！异常信息如下：");
                LogAPI.Debug(ex);
                LogAPI.Debug("异常信息结束");
                throw;
            }
        }

        private void JCCJDCQInsertGX(List<IFeature> jcfeatures, IFeatureClass gxfeatureClass, IQueryFilter pFilter)
        {
            IFeatureCursor rowCursor = null;
            try
            {
                // Target fields are matched to the source by name, then by alias; shape, OID,
                // non-editable fields and any name containing the shape field name (such as
                // SHAPE_Length) are left out. The source schema comes from jcfeatures[0], so an
                // empty list throws, the error is only logged and nothing is inserted.
                Dictionary<int, int> fieldMapping = new Dictionary<int, int>();
                for (int i = 0; i < gxfeatureClass.Fields.FieldCount; i++)
                {
                    IField field = gxfeatureClass.Fields.get_Field(i);
                    if (field.Name == gxfeatureClass.ShapeFieldName || field.Name.Contains(gxfeatureClass.ShapeFieldName) ||
                        field.Name == gxfeatureClass.OIDFieldName ||
                        !field.Editable) continue;
                    int index = -1;
                    index = jcfeatures[0].Fields.FindField(field.Name);
                    if (index == -1)
                        index = jcfeatures[0].Fields.FindField(field.AliasName);
                    if (index == -1)
                        continue;
                    fieldMapping.Add(i, index);
                }
                if (fieldMapping.Count == 0) return;
                // One buffer is reused for every row, and every mapped field is set on each row,
                // blank or whitespace values as DBNull, so mapped values never carry over from the
                // previous row. IsJCTB is written as "1".
                IFeatureBuffer pFeatureBuffer = gxfeatureClass.CreateFeatureBuffer();
                rowCursor = gxfeatureClass.Insert(true);
                int isjctb = gxfeatureClass.FindField("IsJCTB");
                for (int i = 0; i < jcfeatures.Count; i++)
                {
                    IFeature jcfeature = jcfeatures[i];
                    pFeatureBuffer.Shape = jcfeature.ShapeCopy;
                    foreach (var field in fieldMapping.Keys)
                    {
                        if (string.IsNullOrWhiteSpace(jcfeature.get_Value(fieldMapping[field]).ToTrim()))
                            pFeatureBuffer.set_Value(field, System.DBNull.Value);
                        else
                            pFeatureBuffer.set_Value(field, jcfeature.get_Value(fieldMapping[field]));
                    }
                    if (isjctb != -1)
                    {
                        pFeatureBuffer.set_Value(isjctb, "1");
                    }
                    rowCursor.InsertFeature(pFeatureBuffer);
                }
                rowCursor.Flush();
                if (Marshal.IsComObject(rowCursor)) Marshal.ReleaseComObject(rowCursor);
            }
            catch (Exception ex)
            {
                // Failures are only logged, not rethrown, so CJDCQExtractExe goes on with whatever
                // rows were inserted.
                LogAPI.Debug("基础村级调查区向临时库村级调查区更新层插入数据失败:" + ex.Message);
            }
        }

        private void CJDCQGXMSInsertGX(IFeatureClass gxgcfeatureClass, IFeatureClass gxfeatureClass, IQueryFilter pFilter)
        {
            IFeatureCursor rowCursor = null;
            IFeatureCursor insertCursor = null;
            try
            {
                // Each target field X is filled from the source field "BGH"+X, e.g. ZLDWDM from
                // BGHZLDWDM; target fields with no such source field, IsJCTB among them unless the
                // source has BGHIsJCTB, are not written.
                Dictionary<int, int> fieldMapping = new Dictionary<int, int>();
                for (int i = 0; i < gxfeatureClass.Fields.FieldCount; i++)
                {
                    IField field = gxfeatureClass.Fields.get_Field(i);
                    if (field.Name == gxfeatureClass.ShapeFieldName || field.Name.Contains(gxfeatureClass.ShapeFieldName) ||
                        field.Name == gxfeatureClass.OIDFieldName ||
                        !field.Editable) continue;
                    int index = -1;
                    string fieldname = "BGH" + field.Name;
                    index = gxgcfeatureClass.Fields.FindField(fieldname);
                    if (index == -1)
                        continue;
                    fieldMapping.Add(i, index);
                }
                if (fieldMapping.Count == 0) return;
                IFeatureBuffer pFeatureBuffer = gxfeatureClass.CreateFeatureBuffer();
                rowCursor = gxfeatureClass.Insert(true);
                int isjctb = gxfeatureClass.FindField("IsJCTB");
                // Only change rows matching pFilter are copied, and each source feature is
                // released once its row is queued.
                insertCursor = gxgcfeatureClass.Search(pFilter, true);
                IFeature insertFeature = null;
                while ((insertFeature = insertCursor.NextFeature()) != null)
                {
                    pFeatureBuffer.Shape = insertFeature.ShapeCopy;
                    foreach (var field in fieldMapping.Keys)
                    {
                        if (string.IsNullOrWhiteSpace(insertFeature.get_Value(fieldMapping[field]).ToTrim()))
                            pFeatureBuffer.set_Value(field, System.DBNull.Value);
                        else
                            pFeatureBuffer.set_Value(field, insertFeature.get_Value(fieldMapping[field]));
                    }
                    rowCursor.InsertFeature(pFeatureBuffer);
                    if (Marshal.IsComObject(insertFeature)) Marshal.ReleaseComObject(insertFeature);
                }
                rowCursor.Flush();
                if (Marshal.IsComObject(rowCursor)) Marshal.ReleaseComObject(rowCursor);
                if (Marshal.IsComObject(insertCursor)) Marshal.ReleaseComObject(insertCursor);
            }
            catch (Exception ex)
            {
                // As in JCCJDCQInsertGX, a failure is only logged and the caller continues with
                // the rows already inserted.
                LogAPI.Debug("基础村级调查区向临时库村级调查区更新层插入数据失败:" + ex.Message);
            }
        }

        /// <summary>
        /// 处理村级调查区
        /// </summary>
        /// <param name="pGXJX">待写入的界线要素</param>
        /// <param name="BGXW">变更行为</param>
        /// <param name="JXLX">界线类型</param>
        /// <param name="JXXZ">界线性质</param>
        /// <param name="JC_CJDCQJX">基础村级调查区界线</param>
        /// <param name="CJDCQJXGX">村级调查区界线更新层</param>
        public void InsertCJDCQGXFeature(IFeature pGXJX, int BGXW, string JXLX, string JXXZ, IFeatureClass JC_CJDCQJX,
                                        IFeatureClass CJDCQJXGX)
        {
            IFeatureCursor rowCursor = null;
            IFeatureBuffer featureBuffer = null;
            try
            {
                // A BGXW other than 3 is not inserted when an existing CJDCQJXGX feature found at
                // its place has an equal shape in both directions. This keeps repeated BGXW 0
                // carries of one base line to a single row.
                bool isNew = true;

                IGeometry geo = pGXJX.Shape;
                FeatureLayerClass layer = new FeatureLayerClass();
                layer.FeatureClass = CJDCQJXGX;
                List<IFeature> features = FeatureAPI.Identify2(geo, layer);
                if (features.Count > 0)
                {
                    foreach(IFeature existing in features)
                    {
                        if (FeatureAPI.GetEqual(existing.ShapeCopy, pGXJX.Shape) && FeatureAPI.GetEqual(pGXJX.Shape, existing.ShapeCopy))
                        {
                            if (BGXW != 3)
                            {
                                isNew = false;
                                break;
                            }
                        }
                    }
                }
                if (isNew)
                {
                    // On first use the counter is seeded from JC_CJDCQJX and CJDCQJXGX, falling
                    // back to CODE + "1250" + "00000001"; in a run that starts with an empty
                    // counter, CJDCQJXGX has just been emptied, so the seed comes from the base
                    // lines.
                    if (string.IsNullOrWhiteSpace(strCJDCQJXMaxBSM))
                    {
                        strCJDCQJXMaxBSM = SetMaxBSM(JC_CJDCQJX, CJDCQJXGX);
                        if (!strCJDCQJXMaxBSM.StartsWith(IDGParm.PrjInfo.CODE))
                            strCJDCQJXMaxBSM = IDGParm.PrjInfo.CODE + "1250" + "1".PadLeft(8, '0');
                    }
                    else
                    {
                        string prefix = IDGParm.PrjInfo.CODE + strCJDCQJXMaxBSM.Substring(6, 4);
                        int number = Convert.ToInt32(strCJDCQJXMaxBSM.Substring(9));
                        strCJDCQJXMaxBSM = prefix + (number + 1).ToString().PadLeft(8, '0');
                    }
                    rowCursor = CJDCQJXGX.Insert(true);
                    featureBuffer = CJDCQJXGX.CreateFeatureBuffer();
                    featureBuffer.Shape = pGXJX.Shape;
                    // BGXW 3 takes the counter BSM and empty JXSM and BZ; other values copy BSM,
                    // JXSM and BZ from the source line, which must have those fields.
                    featureBuffer.set_Value(featureBuffer.Fields.FindField("BSM"),
                                            BGXW == 3 ? strCJDCQJXMaxBSM : pGXJX.get_Value(pGXJX.Fields.FindField("BSM")));
                    featureBuffer.set_Value(featureBuffer.Fields.FindField("JXLX"), JXLX);
                    featureBuffer.set_Value(featureBuffer.Fields.FindField("JXXZ"), JXXZ);
                    featureBuffer.set_Value(featureBuffer.Fields.FindField("JXSM"),
                                            BGXW == 3 ? string.Empty : pGXJX.get_Value(pGXJX.Fields.FindField("JXSM")));
                    featureBuffer.set_Value(featureBuffer.Fields.FindField("BZ"),
                                            BGXW == 3 ? string.Empty : pGXJX.get_Value(pGXJX.Fields.FindField("BZ")));
                    featureBuffer.set_Value(featureBuffer.Fields.FindField("BGXW"), BGXW);
                    featureBuffer.set_Value(featureBuffer.Fields.FindField("GXSJ"), new DateTime(DateTime.Now.Year - 1, 12, 31));
                    rowCursor.InsertFeature(featureBuffer);
                    rowCursor.Flush();
                    if (Marshal.IsComObject(featureBuffer)) Marshal.ReleaseComObject(featureBuffer);
                }
            }
            catch (Exception e)
            {
                LogAPI.Debug("写入村级调查区界线更新层数据时发生异常，异常信息如下：");
                LogAPI.Debug(e);
                LogAPI.Debug("异常信息结束");
                throw;
            }
            finally
            {
                if (rowCursor != null)
                    if (Marshal.IsComObject(rowCursor)) Marshal.ReleaseComObject(rowCursor);
                if (featureBuffer != null) if (Marshal.IsComObject(featureBuffer)) Marshal.ReleaseComObject(featureBuffer);
            }
        }
        #endregion



        /// <summary>
        /// 删除临时文件夹
        /// </summary>
        /// <param name="srcPath"></param>
        public static void DelectDir(string srcPath)
        {
            try
            {
                // Removes everything inside srcPath but keeps the folder itself; the first failure
                // ends the loop and is logged and swallowed, so later entries may remain.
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
                LogAPI.Debug(ex + ":删除错误不处理");
            }
        }


        /// <summary>
        /// 表转表
        /// </summary>
        /// <param name="pInWork"></param>
        /// <param name="pOutWork"></param>
        /// <param name="tableName"></param>
        /// <param name="queryFilter"></param>
        /// <returns></returns>
        public static bool TableToTable(IFeatureWorkspace pInWork, IWorkspace pOutWork, string tableName, IQueryFilter queryFilter = null)
        {
            try
            {
                // Returns false without touching the output when an argument is missing, the name
                // does not exist in the input workspace, or OpenTable gives null.
                if (pInWork == null || pOutWork == null || string.IsNullOrEmpty(tableName)) return false;

                IWorkspace2 _ws = pInWork as IWorkspace2;
                if (_ws != null)
                {
                    // Any dataset type is accepted: a plain table as well as a feature class is
                    // copied as a table.
                    if (!_ws.NameExists[esriDatasetType.esriDTAny, tableName])
                    {
                        return false;
                    }
                }

                ITable inFClass = pInWork.OpenTable(tableName);
                if (inFClass == null) return false;
                IDataset pDS = (IDataset)inFClass;
                IDatasetName pInDSName = (IDatasetName)pDS.FullName;
                // An output table whose name after the last '.' matches tableName, ignoring case,
                // is deleted first, so a qualified name such as owner.table is replaced too; only
                // tables are listed, and only the first match is removed.
                IEnumDataset pEnumDs = pOutWork.get_Datasets(esriDatasetType.esriDTTable);
                pEnumDs.Reset();
                IDataset nextDs = null;
                while ((nextDs = pEnumDs.Next()) != null)
                {
                    string[] splite = nextDs.Name.Split('.');
                    if (string.Equals(splite[splite.Length - 1], tableName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        nextDs.Delete();
                        break;
                    }
                }

                IDataset workspaceDataset = (IDataset)pOutWork;
                IDatasetName outDSName = new TableNameClass();
                outDSName.WorkspaceName = (IWorkspaceName)workspaceDataset.FullName;
                outDSName.Name = tableName;

                // The input fields are validated against the output workspace, and the converter
                // writes the rows selected by queryFilter with the validated fields, flushing
                // every 1000 rows.
                IFieldChecker fieldChecker = new FieldCheckerClass();
                IFields sourceFields = inFClass.Fields;
                IFields targetFields = inFClass.Fields;
                IEnumFieldError enumFieldError;
                IFields validatedFields;
                fieldChecker.InputWorkspace = pInWork as IWorkspace;
                fieldChecker.ValidateWorkspace = pOutWork;
                fieldChecker.Validate(targetFields, out enumFieldError, out validatedFields);
                IFeatureDataConverter featureDataConverter = new FeatureDataConverterClass();
                try
                {
                    featureDataConverter.ConvertTable(pInDSName, queryFilter, outDSName, validatedFields, "", 1000, 0);
                }
                finally
                {
                    if (Marshal.IsComObject(featureDataConverter)) Marshal.ReleaseComObject(featureDataConverter);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown; a false result only comes from the checks at the
                // top.
                LogAPI.Debug(ex);
                throw ex;
            }
        }

        public string GetNewBSM(List<IFeatureClass> fcList)
        {
            // Finds the largest number in the last eight characters over the classes' top BSMs and
            // adds 1. The prefix is the first ten characters of the last class with an
            // 18-character top BSM, or CODE + "1210" when there is none. A top BSM ending in
            // "00000041" gives prefix + "00000042"; with none, CODE + "1210" + "00000001".
            string newBSM = string.Empty;
            int maxValue = 0;
            string prefixBSM = string.Empty;
            foreach (IFeatureClass fc in fcList)
            {
                string maxBSM = GetMaxBSM(fc);
                if (maxBSM.Length != 18) continue;
                int maxNewValue = Convert.ToInt32(maxBSM.Substring(10));
                prefixBSM = maxBSM.Substring(0, 10);
                if (maxValue < maxNewValue)
                    maxValue = maxNewValue;
            }
            maxValue += 1;
            if (string.IsNullOrWhiteSpace(prefixBSM))
                prefixBSM = IDGParm.PrjInfo.CODE + "1210";
            newBSM = prefixBSM + maxValue.ToString().PadLeft(8, '0');
            return newBSM;
        }

        private string GetMaxBSM(IFeatureClass fc)
        {
            string maxBSM = string.Empty;
            // Single-class form of the check in the list version: the text-largest BSM is returned
            // only if it has 18 characters and numeric last nine; otherwise the result is empty,
            // including for a class with no BSM field or no rows.
            int index = fc.FindField("BSM");
            if (index == -1) return maxBSM;
            ITable table = (ITable)fc;
            ITableSort tSort = new TableSortClass();
            tSort.Table = table;
            tSort.Fields = "BSM";
            tSort.set_Ascending("BSM", false);
            tSort.Sort(null);
            ICursor tSortcursor = tSort.Rows;
            IRow row = tSortcursor.NextRow();
            if (row != null)
            {
                int maxNumber = 0;
                int num = 0;
                string bsm = row.get_Value(index).ToString();
                if (bsm.Length != 18) return maxBSM;
                string bsmnum = bsm.Substring(9);
                try
                {
                    num = Convert.ToInt32(bsmnum);
                }
                catch (Exception)
                {
                    return maxBSM;
                }
                if (num > maxNumber) maxNumber = num;
                if (bsm.Length != 18) return maxBSM;
                string strnum = maxNumber.ToString();
                int nLen = 9 - strnum.Length;
                for (int i = 0; i < nLen; i++)
                {
                    strnum = 0.ToString() + strnum;
                }
                maxBSM = bsm.Substring(0, 9) + strnum;
            }
            return maxBSM;
        }

        #region 属性挂接

        

        /// <summary>
        /// 生成村级调查区更新过程数据：增量库 CJDCQGX（年末村级调查区）对年初副本 JC_CJDCQ 的变化写入增量库 CJDCQGXGC，
        /// CJDCQGX 只留有变化的村级调查区，写上标识码与调查面积（标识码、变更行为由 SetAttribue 给出）
        /// </summary>
        public void GenerateGxgcData(IDGParameter parm)
        {
            // JcCjdcqLayer points to the JC_CJDCQ copy by now, so JCTBName becomes that class name
            // and SetAttribue looks up "FID_" plus it. The lambda gives SetAttribue the base and
            // CJDCQGX classes along with the dictionaries AreaGXGCHelper passes in.
            JCTBName = ((IDataset)JcCjdcqLayer.FeatureClass).Name;
            AreaGXGCHelper.GenerateGxgc(GxCjdcqLayer, "CJDCQGX", JcCjdcqLayer, GxgcTBLayer, GxgcCjdcqLayer.FeatureClass, TempGDBPath, new[] { "ZLDWDM", "ZLDWMC", "MSSM", "HDMC" },
                (gc, bghAttr, gxAttr) => SetAttribue(gc, JcCjdcqLayer.FeatureClass, GxCjdcqLayer.FeatureClass, ref bghAttr, ref gxAttr));
        }

        /// <summary>
        /// 属性赋值
        /// </summary>
        /// <param name="pGxgcFc">村级调查区更新层</param>
        /// <param name="pJCFc">更新图斑层</param>
        /// <param name="pGxFc">图斑更新层</param>
        public void SetAttribue(IFeatureClass pGxgcFc, IFeatureClass pJCFc, IFeatureClass pGxFc, ref Dictionary<int, BGHAttributeModel> bghAttr, ref Dictionary<int, GXAttributeModel> gxAttr)
        {
            try
            {
                IFeatureLayer gxLayer = new FeatureLayerClass() { FeatureClass = pGxFc };
                IFeatureClass jcLayer = pJCFc;
                // Only these fields are fetched. The change-process class must have FID_ plus
                // JCTBName, BSM_1, FID_CJDCQGX, ZLDWDM and XZQTZLX, and both FID fields must hold
                // integers, since they are cast to int.
                IQueryFilter pFilter = new QueryFilterClass()
                {
                    SubFields = "OBJECTID,FID_" + JCTBName + ",BSM_1,FID_CJDCQGX,ZLDWDM,XZQTZLX"
                };
                IFeatureCursor gxgcCursor = pGxgcFc.Search(pFilter, true);
                IFeature pFeature = null;

                #region 获取字段序列
                int FIDQS = pGxgcFc.FindField("FID_" + JCTBName);
                int BSM_1 = pGxgcFc.FindField("BSM_1");
                int XZQTZLX = pGxgcFc.FindField("XZQTZLX");
                int FID_CJDCQGX = pGxgcFc.FindField("FID_CJDCQGX");
                int ZLDWDM = pGxgcFc.FindField("ZLDWDM");
                #endregion

                List<OIDMapping> JCOIDs = new List<OIDMapping>();       //基础图斑OID集合
                List<OIDMapping> mappNY = new List<OIDMapping>();
                // Each change row becomes an OIDMapping: bgqOID is the base polygon it came from
                // and bghOID the CJDCQGX polygon, with -1 for no polygon on that side; BSM_1 is
                // the starting value for the new BSM.
                while ((pFeature = gxgcCursor.NextFeature()) != null)
                {
                    int qsFID = (int)pFeature.get_Value(FIDQS);
                    OIDMapping OIDMap = new OIDMapping();
                    int bghoid = (int)pFeature.get_Value(FID_CJDCQGX);

                    OIDMap.gcOID = pFeature.OID;
                    OIDMap.bgqOID = qsFID;
                    OIDMap.bgqTBBSM = pFeature.get_Value(BSM_1).ToTrim();
                    OIDMap.bghTBBSM = OIDMap.bgqTBBSM;
                    OIDMap.bghTBBH = OIDMap.bgqTBBH;
                    OIDMap.bghOID = bghoid;
                    OIDMap.bghZLDWDM = pFeature.get_Value(ZLDWDM).ToTrim();
                    OIDMap.XZQTZLX = pFeature.get_Value(XZQTZLX).ToTrim();
                    mappNY.Add(OIDMap);
                }


                // MaxBSM starts as the next free BSM of the base class from GetNewBSM; if it does
                // not start with the project CODE, its first six characters are replaced by CODE.
                string MaxBSM = string.Empty;

                if (string.IsNullOrWhiteSpace(MaxBSM))
                    MaxBSM = GetNewBSM(new List<IFeatureClass> { jcLayer });
                if (!MaxBSM.StartsWith(IDGParm.PrjInfo.CODE))
                {
                    MaxBSM = IDGParm.PrjInfo.CODE + MaxBSM.Substring(6);
                }

                // Rows sharing one base polygon are pieces of a split: each gets a fresh BSM from
                // the running MaxBSM, is marked changed, and gets BGMJ from its polygon through
                // GetEllipseArea. A single row keeps BSM_1 unless it does not start with CODE, in
                // which case it also gets the next BSM. Rows with bgqOID -1 form one group here as
                // well.
                var nyOIDGroup = from g in mappNY
                                 group g by g.bgqOID;     //循环主要针对拆
                foreach (var g in nyOIDGroup)
                {
                    List<OIDMapping> newOIDMap = g.ToList();
                    if (newOIDMap.Count > 1)
                    {
                        double tbmj = newOIDMap[0].BGMJ;
                        newOIDMap.ForEach(o =>
                        {
                            string newBSM = string.Empty;
                            string prefixBSM = string.Empty;
                            // With MaxBSM = CODE+"1210"+"00000007" and a six-character CODE,
                            // Substring(9) is "000000007", so this piece gets
                            // CODE+"1210"+"00000008" and MaxBSM moves on to it.
                            string strPrefix = IDGParm.PrjInfo.CODE + MaxBSM.Substring(6, 4);
                            int number = Convert.ToInt32(MaxBSM.Substring(9));
                            prefixBSM = strPrefix + (number + 1).ToString().PadLeft(8, '0');
                            MaxBSM = prefixBSM;
                            o.IsTXBG = true;
                            o.bghTBBSM = MaxBSM; //更新图斑编码 自然最大码
                            o.IsSplit = true;
                            IFeature fea = pGxgcFc.GetFeature(o.gcOID);
                            o.BGMJ = (fea.ShapeCopy as IPolygon).GetEllipseArea();

                            if (Marshal.IsComObject(fea)) Marshal.ReleaseComObject(fea);
                        });
                    }
                    else
                    {
                        if (!newOIDMap[0].bgqTBBSM.StartsWith(IDGParm.PrjInfo.CODE))
                        {
                            string newBSM = string.Empty;
                            string prefixBSM = string.Empty;
                            string strPrefix = IDGParm.PrjInfo.CODE + MaxBSM.Substring(6, 4);
                            int number = Convert.ToInt32(MaxBSM.Substring(10));
                            prefixBSM = strPrefix + (number + 1).ToString().PadLeft(8, '0');
                            MaxBSM = prefixBSM;
                            newOIDMap[0].bghTBBSM = MaxBSM;
                        }
                    }
                }

                // Rows sharing one CJDCQGX polygon are parts of a merge and all get one new BSM;
                // this runs after the split pass and overwrites its BSMs for those rows. Rows with
                // bghOID -1 form such a group too, but their BSM is cleared in the BGXW step
                // below.
                var gxoidGroup = from g in mappNY
                                 group g by g.bghOID;
                foreach (var g in gxoidGroup)              //专门针对合并
                {
                    List<OIDMapping> newOIDMap = g.ToList();
                    if (newOIDMap.Count > 1)
                    {
                        string newBSM = string.Empty;
                        string prefixBSM = string.Empty;
                        if (string.IsNullOrWhiteSpace(MaxBSM))
                            MaxBSM = GetNewBSM(new List<IFeatureClass> { jcLayer });
                        string strPrefix = IDGParm.PrjInfo.CODE + MaxBSM.Substring(6, 4);
                        int number = Convert.ToInt32(MaxBSM.Substring(9));
                        prefixBSM = strPrefix + (number + 1).ToString().PadLeft(8, '0');
                        MaxBSM = prefixBSM;
                        string tbbh = string.Empty;
                        string bghTBBH = string.Empty;
                        string zldwdm = newOIDMap[0].bghZLDWDM;
                        newOIDMap.ForEach(o =>
                        {
                            o.IsTXBG = true;
                            o.bghTBBSM = MaxBSM;
                            o.bghTBBH = bghTBBH;
                        });
                    }
                    else
                    {
                        if (!newOIDMap[0].bgqTBBSM.StartsWith(IDGParm.PrjInfo.CODE))
                        {
                            string newBSM = string.Empty;
                            string prefixBSM = string.Empty;
                            string strPrefix = IDGParm.PrjInfo.CODE + MaxBSM.Substring(6, 4);
                            int number = Convert.ToInt32(MaxBSM.Substring(10));
                            prefixBSM = strPrefix + (number + 1).ToString().PadLeft(8, '0');
                            MaxBSM = prefixBSM;
                            newOIDMap[0].bghTBBSM = MaxBSM;
                        }
                    }
                }

                int yTableBSMIndex = pGxgcFc.FindField("BSM_1");
                int ZLDWDMIndex = pGxgcFc.FindField("ZLDWDM");

                List<IFeatureClass> nFcList = new List<IFeatureClass> { jcLayer };
                // BGXW is "2" for rows marked changed and "1" otherwise; bgqOID -1 overrides it to
                // "3", and otherwise bghOID -1 gives "0" with empty BSM and TBBH. A piece of a
                // split base polygon that still lies in CJDCQGX gets "2"; a row with no base
                // polygon gets "3".
                foreach (OIDMapping nyoid in mappNY)
                {
                    string bgxw = nyoid.IsTXBG ? "2" : "1";
                    if (nyoid.bgqOID == -1)
                    {
                        bgxw = "3";
                    }
                    else if (nyoid.bghOID == -1)
                    {
                        bgxw = "0";
                        nyoid.bghTBBH = "";
                        nyoid.bghTBBSM = "";
                    }

                    // bghAttr is keyed by the change-row OID; an existing entry is replaced by
                    // this pass's values.
                    if (!bghAttr.ContainsKey(nyoid.gcOID))
                    {
                        bghAttr.Add(nyoid.gcOID, new BGHAttributeModel
                        {
                            BGHOID = nyoid.bghOID,
                            BGHTBBH = nyoid.bghTBBH,
                            BGHBSM = nyoid.bghTBBSM,
                            BGMJ = nyoid.BGMJ,
                            BGXW = bgxw,
                            XZQTZLX = nyoid.XZQTZLX
                        });
                    }
                    else
                    {
                        bghAttr[nyoid.gcOID] = new BGHAttributeModel
                        {
                            BGHOID = nyoid.bghOID,
                            BGHTBBH = nyoid.bghTBBH,
                            BGHBSM = nyoid.bghTBBSM,
                            BGMJ = nyoid.BGMJ,
                            BGXW = bgxw,
                            XZQTZLX = nyoid.XZQTZLX
                        };
                    }
                    // gxAttr is keyed by the CJDCQGX OID: the first row sets BSM, TBBH and area,
                    // and later rows of the same polygon add their BGMJ to TBMJ, so two merged
                    // parts of 30 and 20 give 50. Rows with bghOID -1 share the key -1.
                    if (!gxAttr.ContainsKey(nyoid.bghOID))
                    {
                        gxAttr.Add(nyoid.bghOID, new GXAttributeModel
                        {
                            TBBH = nyoid.bghTBBH,
                            BSM = nyoid.bghTBBSM,
                            TBMJ = nyoid.BGMJ
                        });
                    }
                    else
                    {
                        gxAttr[nyoid.bghOID].TBMJ += nyoid.BGMJ;
                    }
                }
            }
            catch (Exception ex)
            {
                LogAPI.Debug("属性赋值失败：");
                LogAPI.Debug(ex);
                throw;
            }
        }
        #endregion

        #region GP工具支持函数
        /// <summary>
        /// GP函数执行后的返回消息
        /// </summary>
        /// <param name="gp"></param>
        /// <returns></returns>
        private static string ReturnMessages(Geoprocessor gp)
        {
            // Joins all geoprocessor messages, each as "$" + text + two line breaks; the result is
            // empty when there are none.
            string strMessages = "";
            if (gp.MessageCount > 0)
            {
                for (int Count = 0; Count <= gp.MessageCount - 1; Count++)
                {
                    strMessages += "$" + gp.GetMessage(Count) + "\n\n";
                }
            }

            return strMessages;
        }

        /// <summary>
        /// 获取返回值中包含的图层
        /// </summary>
        /// <param name="tGeoResult"></param>
        /// <returns></returns>
        private static IFeatureClass GetOutPutFeatureClass(IGeoProcessorResult tGeoResult)
        {
            // Decodes the first output of the result into its feature class; the query filter
            // returned with it is released in finally, and any error is rethrown with the text
            // 获取生成图层异常 followed by the original message.
            IGPUtilities tGpUtil = new GPUtilitiesClass();
            IFeatureClass tOutPutFc = null;
            IQueryFilter tOutQueryFilter = null;
            try
            {
                tGpUtil.DecodeFeatureLayer(tGeoResult.GetOutput(0), out tOutPutFc, out tOutQueryFilter);

                return tOutPutFc;
            }
            catch (Exception ex)
            {
                throw new Exception("获取生成图层异常：" + ex.Message);
            }
            finally
            {
                if (tOutQueryFilter != null)
                {
                    if (Marshal.IsComObject(tOutQueryFilter)) Marshal.ReleaseComObject(tOutQueryFilter);
                }
            }
        }
        #endregion
        #endregion
    }
}
