/*
 * Builds the change data for the 村级调查区 (village survey area) layers of a project. Execute queues
 * ExeCJDCQ on a worker thread. ExeCJDCQ opens the baseline, incremental and prior-year databases
 * through OpenDB, runs geoprocessing tools into a per-run temporary FileGDB and SQLite file, and
 * sets each process polygon's BGXW value with SQL and in-memory passes. It then refills the
 * process and update layers of the incremental database, and finally calls CJDCQExtractExe, which
 * derives the boundary-line update layer and writes lines through InsertCJDCQGXFeature. The BSM
 * helpers make new 18-character identifiers by incrementing the numeric tail of the largest
 * existing one and prefixing the project CODE read from IDGParm, so ExeCJDCQ has to set IDGParm
 * before any of them run.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using IDEParameter;
using KGIS.Framework.AE;
using KGIS.Framework.AE.ExtensionMethod;
using KGIS.Framework.DBOperator;
using KGIS.Framework.Platform;
using KGIS.Framework.ThreadManager;
using KGIS.Framework.Utils;
using Kingo.PluginServiceInterface;
using Kingo.PluginServiceInterface.Model;
using Kingo.ThreadManager;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace IDGForNDBG
{
    public partial class CJDCQ_IDGHelper : BaseIDG
    {
        /// <summary>
        /// 临时文件夹
        /// </summary>
        private string TempGDBPath = string.Empty;
        /// <summary>
        /// Path of the SQLite file inside TempDir; ExeCJDCQ passes it to the geoprocessing step and
        /// later opens it to run the BGXW classification SQL.
        /// </summary>
        private string TempDBPath = string.Empty;
        /// <summary>
        /// Per-run working folder returned by CreateTempDB; TempGDBPath and TempDBPath are both
        /// built from it, so it must be set first.
        /// </summary>
        private string TempDir = string.Empty;

        /// <summary>
        /// Parameters of the run in progress, stored by ExeCJDCQ; the BSM methods read PrjInfo.CODE
        /// from it, so they fail if called before ExeCJDCQ has stored it.
        /// </summary>
        private IDGParameter IDGParm = null;
        /// <summary>
        /// Reset at the start of ExeCJDCQ and read by ComplateCallBack and the final log line to
        /// report the elapsed time.
        /// </summary>
        private DateTime StartTime = DateTime.Now;

        /// <summary>
        /// Cached last BSM handed out by InsertXZQGXFeature; empty means the next call computes a
        /// start value with SetMaxBSM, and after that each insert increments it.
        /// </summary>
        private string strXZQJXMaxBSM = string.Empty;

        /// <summary>
        /// Same cache as strXZQJXMaxBSM, but for InsertCJDCQGXFeature; it lives on the instance, so
        /// numbering continues across calls within one run.
        /// </summary>
        private string strCJDCQJXMaxBSM = string.Empty;

        /// <summary>
        /// Layer name suffix used by SetAttribue to build the field name "FID_" + JCTBName for the
        /// baseline polygon OID.
        /// </summary>
        private string JCTBName = string.Empty;

        #region IDataChange 成员

        /// <summary>
        /// Name reported for this helper through the IDataChange member; the returned text is
        /// fixed.
        /// </summary>
        public string IDataChangeName
        {
            get
            {
                return "XZQ_IDGHelper";
            }
        }

        #endregion

        /// <summary>
        /// 执行村级调查区数据提取
        /// </summary>
        public void Execute(IDGParameter pParm)
        {
            // Runs ExeCJDCQ on the framework thread pool, so Execute returns at once; pParm
            // reaches ExeCJDCQ wrapped in a TaskParameter, and ComplateCallBack runs when the work
            // item ends.
            KGIS.Framework.ThreadManager.ThreadManager.Instance.QueueUserWorkItem(this.ExeCJDCQ, pParm, this.ComplateCallBack, 10000);
        }

        /// <summary>
        /// Completion callback for the queued work item; it only logs the time elapsed since
        /// StartTime.
        /// </summary>
        public void ComplateCallBack(object obj)
        {
            Console.WriteLine("Log:村级调查区数据提取完成。耗时：" + GetTime(StartTime));
        }

        /// <summary>
        /// 执行生成村级调查区数据(主函数)
        /// </summary>
        public void ExeCJDCQ(object obj)
        {
            // Cursor and feature variables are declared outside the try so both update passes
            // below can reuse them.
            IFeatureCursor pCursor = null;
            IFeature pFeature = null;
            IQueryFilter pFilter = null;
            IWorkspaceAPI pWorkspaceAPI = null;
            try
            {
                // The thread manager hands over a TaskParameter whose Data holds the IDGParameter
                // given to Execute; any other payload makes pParm null and the first use of it
                // throws.
                TaskParameter task = obj as TaskParameter;
                IDGParameter pParm = task.Data as IDGParameter;

                // Stores the parameters on the instance because the BSM helpers called much later
                // read IDGParm.PrjInfo.CODE.
                IDGParm = pParm;
                StartTime = DateTime.Now;
                Console.WriteLine("Log:正在进行村级调查区数据提取，请稍候...");
                //初始化参数（包括生成的临时库路径、原始数据库等）
                TempDir = CreateTempDB("CJDCQ", "");
                // Temporary FileGDB that receives the output of the geoprocessing steps; CJDCQGXGC
                // and CJDCQGX are later opened from here by name.
                TempGDBPath = Path.Combine(TempDir, "TempGDB.gdb");
                TempDBPath = TempDir + "\\Temp.sqlite";

                // Opens every source layer this run needs; OpenDB throws if the configuration or
                // the baseline and incremental workspaces cannot be opened, which ends the run
                // through the outer catch.
                DBLayerSourceHelper pLayerSourceHelper = OpenDB(pParm);
                #region 生成字典
                IRDBHelper db = null;
                List<DataDicTionary> listSxzdB = null;
                try
                {
                    // The dictionary comes from BGTJ.sqlite in the project folder; a failure here
                    // is logged and the run goes on with listSxzdB left null.
                    db = RDBFactory.CreateDbHelper(Path.Combine(pParm.PrjInfo.ProjDir, "BGTJ.sqlite"), DatabaseType.SQLite);
                    DataTable dt = db.ExecuteDatatable("Dic", string.Format("SELECT * from Sys_Dicdetail where OWNERDIC=1"), true);
                    listSxzdB = KGIS.Framework.Utils.Utility.TBToList.ToList<DataDicTionary>(dt);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Err:获取权属字典失败_村级调查区！" + ex.Message);
                    KGIS.Framework.Utils.LogAPI.Debug(ex);
                }
                finally
                {
                    // The connection is released whether or not the query worked, before db is
                    // reused for the temp SQLite file below.
                    if (db != null)
                        db.DisConnect();
                }
                #endregion

                //工作区临时图层
                IFeatureLayer gztblayer = pLayerSourceHelper.JcCjdcqLayer;
                // An optional external file that, when given, replaces the baseline layer as the
                // input of all later steps.
                string cjdcqPath = pParm.PrjInfo.DR_CJDCQPath;
                if (!string.IsNullOrWhiteSpace(cjdcqPath))
                {
                    IWorkspaceAPI wsApi = null;
                    IFeatureClassAPI fcApi = null;
                    IFeatureLayer pFlayer = null;
                    // The path is checked for ".gdb" before ".shp", so a shapefile inside a folder
                    // whose name contains ".gdb" is still opened as a FileGDB class.
                    if (cjdcqPath.ToLower().Contains(".gdb"))
                    {
                        #region 通过gdb路径和图层名获取图层
                        // Cuts the path at the first ".gdb" and adds the extension back, which
                        // gives the geodatabase folder; for example "D:\a\x.gdb\cjdcq" gives
                        // "D:\a\x.gdb", and the class name "cjdcq" comes from FileInfo.Name.
                        string gdbPath = cjdcqPath.Substring(0, cjdcqPath.ToLower().IndexOf(".gdb"));
                        gdbPath = gdbPath + ".gdb";
                        wsApi = new WorkspaceAPI(gdbPath, KGIS.Framework.AE.Enum.WorkspaceTypeEnum.FileGDB);
                        FileInfo fi = new FileInfo(cjdcqPath);
                        fcApi = wsApi.OpenFeatureClass(fi.Name);
                        pFlayer = new FeatureLayerClass() { FeatureClass = fcApi.FeatureClass };
                        #endregion
                    }
                    else if (cjdcqPath.ToLower().Contains(".shp"))
                    {
                        #region 通过shp路径获取图层
                        FileInfo fi = new FileInfo(cjdcqPath);
                        Console.WriteLine("Log:正在加载村级调查区数据" + fi.Name);
                        IWorkspaceFactory wsFactory = new ShapefileWorkspaceFactoryClass();
                        // A shapefile workspace is its containing folder, so the folder is opened
                        // here and the class is then chosen by file name.
                        IWorkspace ws = wsFactory.OpenFromFile(fi.DirectoryName, 0);
                        wsApi = new WorkspaceAPI(ws);
                        // The class name is the file name without its extension. For example,
                        // "cjdcq.shp" opens "cjdcq".
                        fcApi = wsApi.OpenFeatureClass2(Path.GetFileNameWithoutExtension(fi.Name));
                        pFlayer = new FeatureLayerClass() { FeatureClass = fcApi.FeatureClass };
                        #endregion
                    }
                    // When an external village survey area file is given, the baseline layer is
                    // updated with it, and the result replaces gztblayer for all later steps.
                    GPParamClass pi = new GPParamClass();
                    // The Update tool overlays the external layer (second) onto the baseline layer
                    // (first); the output class CJDCQ in the temp GDB becomes gztblayer through
                    // the ref argument.
                    pi.FirstFeatureLayer = pLayerSourceHelper.JcCjdcqLayer;
                    pi.SecondFeatureLayer = pFlayer;
                    pi.IsGetOutPutFeature = true;
                    pi.GPType = EnumGPType.Update;
                    pi.OutFeatureClassPath = Path.Combine(TempGDBPath, "CJDCQ");
                    GPHelper.Instance.ExeGPForProces(pi, ref gztblayer);
                    // Renames the result so later steps and logs see the same layer name as the
                    // baseline layer.
                    gztblayer.Name = "村级调查区";
                } 
                
                //生成村级调查区过程数据
                IFeatureLayer CJDCQGXGC = null;
                // A FcToFc copy of the working layer; CJDCQGXGC receives the copy through the ref
                // argument.
                GPParamClass gpCJDCQGXGC = new GPParamClass();
                gpCJDCQGXGC.FirstFeatureLayer = gztblayer;
                gpCJDCQGXGC.GPType = EnumGPType.FcToFc;
                GPHelper.Instance.ExeGPForProces(gpCJDCQGXGC, ref CJDCQGXGC);
 
                //生成变更过程数据
                IVariantArray parameters = new VarArrayClass();
                // The order of these six values is the argument order the external tool expects:
                // the process polygons of DLTBGXGC, the working layer, DLTB_NMK, the temp GDB
                // path, the temp SQLite path, and the tool key "CJDCQBG".
                parameters.Add(pLayerSourceHelper.GxgcTBLayer);
                parameters.Add(gztblayer);
                parameters.Add(pLayerSourceHelper.NmTbLayer);
                parameters.Add(TempGDBPath);
                parameters.Add(TempDBPath);
                parameters.Add("CJDCQBG");
                Console.WriteLine("Log:正在处理村级调查区数据");
                // After this call the code expects the feature class CJDCQGXGC in the temp GDB and
                // the tables cjdcqgxgc and cjdcqgxgc_dltbnm in the temp SQLite file.
                GPHelper.Instance.ExeGp(parameters);
                 
                // Opens the freshly written process class; its OBJECTIDs are the same as the
                // objectid values in the SQLite copy, which is how the SQL results are matched
                // back below.
                WorkspaceAPI wsAPI = new WorkspaceAPI(TempGDBPath, KGIS.Framework.AE.Enum.WorkspaceTypeEnum.FileGDB);
                IFeatureClassAPI fcCJDCQGXGC = wsAPI.OpenFeatureClass("CJDCQGXGC");
                IFeatureLayer CJDCQGXGCLayer = new FeatureLayerClass() { FeatureClass = fcCJDCQGXGC.FeatureClass };
                Console.WriteLine("Log:正在生成村级调查区更新过程数据");
                db = RDBFactory.CreateDbHelper(TempDBPath, DatabaseType.SQLite);
                // Adds the column that the next two statements fill; all later SQL and the
                // DataTable read depend on it being present.
                db.ExecuteSQL("ALTER TABLE cjdcqgxgc ADD COLUMN xzqtzlx VARCHAR(2);");

                #region 11-24
                // Process rows that share any piece with xzqtzlx=2 get '2' and have their _1
                // attributes blanked, so the attribute comparisons that follow treat them as
                // having no prior-year values.
                db.ExecuteSQL(@"update cjdcqgxgc set xzqtzlx='2',zldwdm_1='',zldwmc_1='',mssm_1='',hdmc_1='' where objectid in (
                                        select FID_CJDCQGXGC from cjdcqgxgc_dltbnm where xzqtzlx=2 group by FID_CJDCQGXGC
                                        )");
                // Rows linked to a piece with xzqtzlx=3 get '3'; this is what the BGXW '3' rule
                // after the '0' rule looks for.
                db.ExecuteSQL(@"update cjdcqgxgc set xzqtzlx='3' where objectid in (
                                        select FID_CJDCQGXGC from cjdcqgxgc_dltbnm where xzqtzlx=3 group by FID_CJDCQGXGC
                                        )");
                #endregion

                // First pass: any difference in ZLDWDM, ZLDWMC, MSSM or HDMC marks a row '1'.
                // IfNull makes a NULL HDMC equal to an empty one; the other columns follow SQL
                // NULL rules, so a NULL on either side sets neither '1' here nor '0' below. The
                // next statement then overwrites with '2' every row whose FID_CJDCQGX or FID_CJDCQ
                // appears on more than one process row, so a split or merged polygon ends up as
                // '2' even when its attributes also changed.
                db.ExecuteSQL(@"update CJDCQGXGC set bgxw='1' where zldwdm != zldwdm_1 or zldwmc != zldwmc_1 or mssm != mssm_1 or IfNull(hdmc,'') != IfNull(hdmc_1,'')");

                //属性上变化
                db.ExecuteSQL(@"update CJDCQGXGC set bgxw='2' where FID_CJDCQGX in (select FID_CJDCQGX from CJDCQGXGC group by FID_CJDCQGX HAVING count(1)>1) or FID_CJDCQ in (select FID_CJDCQ from CJDCQGXGC group by FID_CJDCQ HAVING count(1)>1)");

                // Only rows still NULL after the passes above can become '0', so '1' and '2' are
                // never downgraded; the statement after it then sets '3' on XZQTZLX '3' rows with
                // FID_CJDCQ = -1, that is, rows with no baseline polygon, and that overrides all
                // earlier values.
                db.ExecuteSQL(@"update CJDCQGXGC set bgxw='0' where bgxw is null and zldwdm = zldwdm_1 and zldwmc = zldwmc_1 and mssm = mssm_1 and IfNull(hdmc,'') = IfNull(hdmc_1,'')");
                //单独拉直线的无年初的
                db.ExecuteSQL(@"update CJDCQGXGC set bgxw='3' where XZQTZLX='3' and FID_CJDCQ=-1");

                // The classified rows are read back into memory because the final values are
                // written to the FileGDB class, not to SQLite.
                var dtGc = db.ExecuteDatatable("Gc", string.Format("select objectid,FID_CJDCQGX,bgxw,ZLDWDM,ZLDWDM_1,MSSM,MSSM_1,XZQTZLX from CJDCQGXGC"), true);
                // Process OID mapped to its update polygon OID, for rows still marked '0'.
                Dictionary<int, int> dic0 = new Dictionary<int, int>();
                // Process OID mapped to its update polygon OID, for rows with XZQTZLX '2' or '4'.
                Dictionary<int, int> dic2 = new Dictionary<int, int>();
                // Process OID mapped to its SQL BGXW value, for every row that is neither plain
                // '0' nor skipped.
                Dictionary<int, string> dicBGXW = new Dictionary<int, string>();
                // "ZLDWDM_MSSM" keys taken from both sides of every changed row; an unchanged row
                // whose key appears here is treated as changed later.
                List<string> lstTemp = new List<string>();
                if (dtGc != null && dtGc.Rows.Count > 0)
                {
                    foreach (DataRow dr in dtGc.Rows)
                    {
                        string XZQTZLX = dr["XZQTZLX"].ToTrim();
                        string BGXW = dr["BGXW"].ToTrim();
                        int OID = dr["OBJECTID"].ToInt();
                        int GXOID = dr["FID_CJDCQGX"].ToInt();
                        // XZQTZLX '2' or '4' wins over the BGXW value: these rows go into dic2 and
                        // dicBGXW together, so the update pass always finds their BGXW in dicBGXW.
                        if (XZQTZLX == "2" || XZQTZLX == "4")
                        {
                            dic2.Add(OID, GXOID);
                            dicBGXW.Add(OID, BGXW);
                        }
                        else if (BGXW == "0")
                        {
                            dic0.Add(OID, dr["FID_CJDCQGX"].ToInt());
                        }
                        else
                        {
                            dicBGXW.Add(OID, BGXW);
                            // Both the current key and the prior-year key are recorded, so a '0'
                            // row sharing a key with either side of a changed row is caught.
                            string strSXONEGC = dr["ZLDWDM"].ToTrim() + "_" + dr["MSSM"].ToTrim();
                            string strSXONEN = dr["ZLDWDM_1"].ToTrim() + "_" + dr["MSSM_1"].ToTrim();
                            if (!lstTemp.Contains(strSXONEGC)) lstTemp.Add(strSXONEGC);
                            if (!lstTemp.Contains(strSXONEN)) lstTemp.Add(strSXONEN);
                        }
                    }
                }
                pFilter = new QueryFilterClass();
                // Only the fields read or written in the loop are fetched, which keeps the update
                // cursor light.
                pFilter.SubFields = "OBJECTID,BGXW,ZLDWDM,ZLDWDM_1,MSSM,MSSM_1,ZLDWMC_1,HDMC_1";
                // Recycling update cursor over the FileGDB copy; each feature is written back with
                // UpdateFeature before the next NextFeature call.
                pCursor = CJDCQGXGCLayer.FeatureClass.Update(pFilter, true);
                int BGXWIndex = CJDCQGXGCLayer.FeatureClass.FindField("BGXW");
                int ZLDWDMIndex = CJDCQGXGCLayer.FeatureClass.FindField("ZLDWDM");
                int MSSMIndex = CJDCQGXGCLayer.FeatureClass.FindField("MSSM");
                int ZLDWDM_1Index = CJDCQGXGCLayer.FeatureClass.FindField("ZLDWDM_1");
                int MSSM_1Index = CJDCQGXGCLayer.FeatureClass.FindField("MSSM_1");

                int ZLDWMC_1Index = CJDCQGXGCLayer.FeatureClass.FindField("ZLDWMC_1");
                int HDMC_1Index = CJDCQGXGCLayer.FeatureClass.FindField("HDMC_1");
                while ((pFeature = pCursor.NextFeature()) != null)
                {
                    string strGC = pFeature.get_Value(ZLDWDMIndex).ToTrim() + "_" + pFeature.get_Value(MSSMIndex).ToTrim();
                    string strN = pFeature.get_Value(ZLDWDM_1Index).ToTrim() + "_" + pFeature.get_Value(MSSM_1Index).ToTrim();
                    // Example: row A is '0' with key "X_1" and row B is '1' with ZLDWDM_1 "X" and
                    // MSSM_1 "1". lstTemp then holds "X_1", so A fails the dic0 test, is not in
                    // dicBGXW, and falls to '1'; it is kept instead of deleted.
                    if (dic2.ContainsKey(pFeature.OID))
                    {
                        if (dicBGXW.ContainsKey(pFeature.OID)) pFeature.set_Value(BGXWIndex, dicBGXW[pFeature.OID]);
                        else pFeature.set_Value(BGXWIndex, "1");
                        // The prior-year attributes are blanked for the XZQTZLX 2/4 rows, which
                        // matches what the first SQL statement does for xzqtzlx 2.
                        pFeature.set_Value(ZLDWDM_1Index, "");
                        pFeature.set_Value(MSSM_1Index, "");
                        pFeature.set_Value(ZLDWMC_1Index, "");
                        pFeature.set_Value(HDMC_1Index, "");
                    }
                    else if (dic0.ContainsKey(pFeature.OID) && !lstTemp.Contains(strGC) && !lstTemp.Contains(strN)) pFeature.set_Value(BGXWIndex, "0");
                    else if (dicBGXW.ContainsKey(pFeature.OID)) pFeature.set_Value(BGXWIndex, dicBGXW[pFeature.OID]);
                    else pFeature.set_Value(BGXWIndex, "1");

                    // Every feature is written back, including ones whose value did not change, so
                    // every row leaves this loop with an explicit BGXW.
                    pCursor.UpdateFeature(pFeature);
                }
                // Flush commits the buffered updates before the cursor is released and the delete
                // below reads the same class.
                pCursor.Flush();
                if (Marshal.IsComObject(pCursor)) Marshal.ReleaseComObject(pCursor);

                //删没变化的
                pFilter = new QueryFilterClass();                
                // Rows still '0' after the in-memory pass are unchanged and are removed, so the
                // process class keeps only changes.
                pFilter.WhereClause = "BGXW = '0'";
                (CJDCQGXGCLayer.FeatureClass as ITable).DeleteSearchedRows(pFilter);
                #region 生成村级调查区界面图层
                pWorkspaceAPI = new WorkspaceAPI(TempGDBPath, KGIS.Framework.AE.Enum.WorkspaceTypeEnum.FileGDB);
                // CJDCQGX in the temp GDB is the updated polygon layer written by the
                // geoprocessing step; its OIDs are the FID_CJDCQGX values stored in dic0 and dic2.
                IFeatureClassAPI fcCJDCQGX = pWorkspaceAPI.OpenFeatureClass("CJDCQGX");
                IQueryFilter pFilterQsUpdate = new QueryFilterClass();
                pFilterQsUpdate.WhereClause = "";
                // An empty WhereClause selects every feature.
                pCursor = fcCJDCQGX.FeatureClass.Update(pFilterQsUpdate, true);

                int HDMCIndex = fcCJDCQGX.FeatureClass.FindField("HDMC");
                int ZLDWDMIndex1 = fcCJDCQGX.FeatureClass.FindField("ZLDWDM");
                int MSSMIndex1 = fcCJDCQGX.FeatureClass.FindField("MSSM");

                while ((pFeature = pCursor.NextFeature()) != null)
                {
                    string strGC = pFeature.get_Value(ZLDWDMIndex1).ToTrim() + "_" + pFeature.get_Value(MSSMIndex1).ToTrim();
                    // An update polygon is dropped when it is the target of an unchanged process
                    // row whose key is not among the changed keys, or the target of any XZQTZLX
                    // 2/4 row. ContainsValue scans the whole dictionary, so this pass costs about
                    // features × dictionary size.
                    if ((dic0.ContainsValue(pFeature.OID) && !lstTemp.Contains(strGC)) || dic2.ContainsValue(pFeature.OID))
                    {
                        // HDMC is used as a temporary flag: '-1' marks the feature for the bulk
                        // delete that follows.
                        pFeature.set_Value(HDMCIndex, "-1");
                        pCursor.UpdateFeature(pFeature);
                    }
                }
                pCursor.Flush();
                if (Marshal.IsComObject(pCursor)) Marshal.ReleaseComObject(pCursor);

                //村级调查区界面删除变化的数据
                pFilterQsUpdate.WhereClause = "HDMC = '-1'";
                (fcCJDCQGX.FeatureClass as ITable).DeleteSearchedRows(pFilterQsUpdate);
                #endregion
                //计算临时库中图斑增量面积
                DataTable GXGCTbmjDT = db.ExecuteDatatable("bgmj", "SELECT FID_CJDCQGXGC,FID_DLTB_NMK,TBMJ FROM CJDCQGXGC_DLTBNM ", true);
                // Sum of piece areas per process OID, passed to GXGCFcToFc.
                Dictionary<int, double> bghTbmjDic = new Dictionary<int, double>();
                if (GXGCTbmjDT != null)
                {
                    foreach (DataRow dr in GXGCTbmjDT.Rows)
                    {
                        int gcFid = dr["FID_CJDCQGXGC"].ToInt();
                        double bghTbmj = dr["TBMJ"].ToDouble(2);
                        // Pieces with TBMJ below 0.01 are skipped. Example: pieces of 12.34, 0.005
                        // and 5.66 for one process OID give 18.00.
                        if (bghTbmj < 0.01) continue;
                        if (bghTbmjDic.ContainsKey(gcFid))
                        {
                            bghTbmjDic[gcFid] = (bghTbmjDic[gcFid] + bghTbmj).ToDouble(2);
                        }
                        else
                        {
                            bghTbmjDic.Add(gcFid, bghTbmj);
                        }
                    }
                }
                DataTable nDT = db.ExecuteDatatable("bgmj", "SELECT ZLDWDM_1,ZLDWMC_1,MSSM_1,FID_DLTB_NMK,TBMJ FROM CJDCQGXGC_DLTBNM", true);
                // Area per prior-year "ZLDWDM_1_ZLDWMC_1_MSSM_1" key, summed over distinct
                // DLTB_NMK polygons.
                Dictionary<string, double> nTBMJDIC = new Dictionary<string, double>();
                Dictionary<int, double> ntbIdDic = new Dictionary<int, double>();
                if (nDT != null)
                {
                    foreach (DataRow dr in nDT.Rows)
                    {
                        string strGC = dr["ZLDWDM_1"].ToTrim() + "_" + dr["ZLDWMC_1"].ToTrim() + "_" + dr["MSSM_1"].ToTrim();
                        int nFid = dr["FID_DLTB_NMK"].ToInt();
                        double bghTbmj = dr["TBMJ"].ToDouble(2);
                        if (bghTbmj < 0.01) continue;
                        // A DLTB_NMK polygon that touches several process rows appears on several
                        // lines; only its first line with TBMJ of at least 0.01 is counted, so no
                        // area is added twice.
                        if (ntbIdDic.ContainsKey(nFid)) continue;
                        ntbIdDic.Add(nFid, bghTbmj);
                        if (nTBMJDIC.ContainsKey(strGC))
                        {
                            nTBMJDIC[strGC] = (nTBMJDIC[strGC] + bghTbmj).ToDouble(2);
                        }
                        else
                        {
                            nTBMJDIC.Add(strGC, bghTbmj);
                        }
                    }
                }
                // The SQLite work is finished here; the rest of the run works only on feature
                // classes.
                db.DisConnect();
                //清空工程数据库的数据
                (pLayerSourceHelper.GxgcCjdcqLayer.FeatureClass as ITable).DeleteSearchedRows(null);
                //更新过程数据
                Dictionary<int, string> cjdcqGXSXDic = new Dictionary<int, string>();
                // The incremental process layer was emptied just above, so GXGCFcToFc writes a
                // full replacement; it also fills cjdcqGXSXDic, which GXFcToFc reads next as
                // update OID mapped to a "BSM_DCMJ" string.
                GXGCFcToFc(CJDCQGXGCLayer.FeatureClass, pLayerSourceHelper.GxgcCjdcqLayer.FeatureClass, bghTbmjDic, nTBMJDIC, pParm.PrjInfo.CODE, ref cjdcqGXSXDic, pLayerSourceHelper);
                Console.WriteLine("Log:正在生成村级调查区更新数据");

                //清空工程数据库的数据
                (pLayerSourceHelper.GxCjdcqLayer.FeatureClass as ITable).DeleteSearchedRows(null);
                //使用图层转换工具生成更新数据
                GXFcToFc(fcCJDCQGX.FeatureClass, pLayerSourceHelper.GxCjdcqLayer.FeatureClass, cjdcqGXSXDic);
                //生成界线更新数据
                pFilter = new QueryFilterClass();
                // Boundary lines are derived only when the refilled process layer has any feature;
                // CJDCQExtractExe checks this again itself.
                if (pLayerSourceHelper.GxgcCjdcqLayer.FeatureClass.FeatureCount(pFilter) > 0)
                {
                    Console.WriteLine("Log:正在生成村级调查区界线更新数据");
                    CJDCQExtractExe(pParm, pLayerSourceHelper);
                }
                Console.WriteLine("Log:村级调查区数据提取完成。耗时：" + GetTime(StartTime));
            }
            catch (Exception ex)
            {
                Console.WriteLine("Err:村级调查区数据提取失败。" + ex.Message);
                Console.WriteLine("Err:村级调查区数据提取失败。" + ex.StackTrace);
                KGIS.Framework.Utils.LogAPI.Debug("村级调查区数据提取失败:" + ex.Message + ex.StackTrace);
                // Any failure is logged and rethrown, so it reaches the thread manager instead of
                // being swallowed.
                throw ex;
            }
        }

        /// <summary>
        /// 要素转要素（更新数据）
        /// </summary>
        /// <param name="FeatureClass"></param>
        /// <param name="pFc"></param>
        /// <param name="pGXAttribute"></param>
        /// <returns></returns>
        public bool GXFcToFc(IFeatureClass FeatureClass, IFeatureClass pFc, Dictionary<int, string> pGXAttribute)
        {
            // Copies every feature of FeatureClass into pFc, matching fields by name, then
            // overrides BSM, DCMJ, JSMJ, YSDM and GXSJ; it returns false only when either class is
            // null.
            IFeatureCursor pInCursor = null;
            IFeatureCursor feacursor = null;
            try
            {
                if (FeatureClass == null || pFc == null)
                    return false;
                Dictionary<int, int> map = new Dictionary<int, int>();

                int index = -1;
                for (int i = 0; i < pFc.Fields.FieldCount; i++)
                {
                    IField field = pFc.Fields.get_Field(i);
                    // Fields skipped: the shape, any field whose name contains the shape field
                    // name (so SHAPE_Length and SHAPE_Area are left to the geodatabase), the OID,
                    // and any non-editable field.
                    if (field.Name == pFc.ShapeFieldName || field.Name.Contains(pFc.ShapeFieldName) || field.Name == pFc.OIDFieldName || (!field.Editable))
                        continue;
                    index = FeatureClass.Fields.FindField(field.Name);
                    if (index == -1)
                        continue;
                    // Keyed by target index, with the source index as value; a field present only
                    // in the target stays unset.
                    map.Add(i, index);
                }

                // Load-only mode is turned on for the bulk insert and turned off after the final
                // Flush.
                IFeatureClassLoad pFeatureClassLoad = pFc as IFeatureClassLoad;
                if (pFeatureClassLoad != null)
                    pFeatureClassLoad.LoadOnlyMode = true;
                // Recycling search cursor; each feature is used only until the next NextFeature
                // call, and ShapeCopy keeps the geometry independent of it.
                pInCursor = FeatureClass.Search(null, true);
                IFeature infeature = null;
                feacursor = pFc.Insert(true);
                // One buffer is reused for every insert; each row overwrites the mapped fields
                // before InsertFeature.
                IFeatureBuffer outfeature = pFc.CreateFeatureBuffer();

                int index_BSM = pFc.FindField("BSM");
                int index_YSDM = pFc.FindField("YSDM");
                int index_dcmj = pFc.FindField("DCMJ");
                int index_jsmj = pFc.FindField("JSMJ");
                int index_GXSJ = pFc.FindField("GXSJ");
                //计算几何面积
                int index_Shape_Area = FeatureClass.FindField("SHAPE_AREA");

                while ((infeature = pInCursor.NextFeature()) != null)
                {
                    if (index_Shape_Area != -1)
                    {
                        double shapearea = infeature.get_Value(index_Shape_Area).ToDouble(2);
                        //20200712需求修改-过滤掉面积为0的图斑
                        if (shapearea == 0) continue;
                    }


                    outfeature.Shape = infeature.ShapeCopy;
                    foreach (int i in map.Keys)
                    {
                        outfeature.set_Value(i, infeature.get_Value(map[i]));
                    }
                    if (pGXAttribute != null && pGXAttribute.ContainsKey(infeature.OID))
                    {
                        // The value has the form "BSM_DCMJ"; for example "X_1.5" sets BSM to "X"
                        // and DCMJ to "1.5". A value without '_' leaves arr with one element and
                        // arr[1] throws.
                        string[] arr = pGXAttribute[infeature.OID].Split('_');
                        outfeature.set_Value(index_BSM, arr[0]);
                        outfeature.set_Value(index_dcmj, arr[1]);
                    }
                    // JSMJ is always recomputed from the copied shape with GetEllipseArea rather
                    // than taken from the source.
                    outfeature.set_Value(index_jsmj, infeature.ShapeCopy.GetEllipseArea());
                    outfeature.set_Value(index_YSDM, "1000600400");
                    if (index_GXSJ != -1)
                    {
                        // GXSJ is set to the last day of the previous calendar year relative to
                        // the machine clock.
                        outfeature.set_Value(index_GXSJ, new DateTime(DateTime.Now.Year - 1, 12, 31));
                    }
                    feacursor.InsertFeature(outfeature);
                }
                feacursor.Flush();
                if (pFeatureClassLoad != null)
                    pFeatureClassLoad.LoadOnlyMode = false;
                return true;
            }
            catch (Exception ex)
            {
                throw;
            }
        }


        #region 生成村级调查区数据
        /// <summary>
        /// 打开数据库
        /// </summary>
        /// <param name="parm"></param>
        /// <returns></returns>
        public DBLayerSourceHelper OpenDB(IDGParameter parm)
        {
            // Any exception is rethrown to ExeCJDCQ, which logs it and ends the run.
            try
            {
                DBLayerSourceHelper pLayerSourceHelper = new DBLayerSourceHelper();
                #region 获取年初变更数据
                LayerCfg nianchuCfg = null;
                // TempData holds the layer configuration as Base64 text; it is decoded with the
                // system default encoding and deserialized into LayerCfg.
                if (parm.PrjInfo != null && !string.IsNullOrWhiteSpace(parm.PrjInfo.TempData))
                {
                    byte[] bytes = Convert.FromBase64String(parm.PrjInfo.TempData);
                    string cfgInfo = System.Text.Encoding.Default.GetString(bytes);
                    nianchuCfg = SerializeAPI.DeserializeToObject<LayerCfg>(cfgInfo);
                }
                if (nianchuCfg == null)
                {
                    throw new Exception("Err:获取图层信息失败！");

                }
                // Three FileGDB paths from the project: the change database, the incremental
                // database that receives the output, and the prior-year database.
                string bgdatabase = parm.PrjInfo.BGDatabase;
                string zldatabase = parm.PrjInfo.ZLDatabase;
                string nmdatabase = parm.PrjInfo.NMDatabase;
                // The change and incremental workspaces are checked for an open workspace right
                // away; the prior-year one is not checked here, and a failure there shows up when
                // DLTB_NMK is opened below.
                pLayerSourceHelper.BgWsAPI = new WorkspaceAPI(bgdatabase, KGIS.Framework.AE.Enum.WorkspaceTypeEnum.FileGDB);
                if (pLayerSourceHelper.BgWsAPI.CurrentWorkspace == null)
                {
                    throw new Exception("Err:打开变更数据库失败！");

                }
                pLayerSourceHelper.ZlWsAPI = new WorkspaceAPI(zldatabase, KGIS.Framework.AE.Enum.WorkspaceTypeEnum.FileGDB);
                if (pLayerSourceHelper.ZlWsAPI.CurrentWorkspace == null)
                {
                    throw new Exception("Err:打开增量数据库失败！");

                }
                pLayerSourceHelper.NmWsAPI = new WorkspaceAPI(nmdatabase, KGIS.Framework.AE.Enum.WorkspaceTypeEnum.FileGDB);

                // The baseline layers are looked up by their configured display names in the group
                // "年初数据", not by class name; if either name is missing, OpenLayer gets null and
                // the check after it throws.
                LayerCfg nianchuCfgTB = nianchuCfg.Layers.FirstOrDefault(f => f.LayerName == "年初数据");
                if (nianchuCfgTB == null)
                {
                    throw new Exception("Err:获取年初数据库失败！");
                }

                List<LayerCfg> childLayers = nianchuCfgTB.GetAllItem();

                LayerCfg JcCjdcqCfg = childLayers.FirstOrDefault(f => f.LayerName == "村级调查区");
                pLayerSourceHelper.JcCjdcqLayer = this.OpenLayer(JcCjdcqCfg);
                if (pLayerSourceHelper.JcCjdcqLayer == null)
                    throw new Exception("Err:获取年初村级调查区数据失败！");

                LayerCfg JcCjdcqJxCfg = childLayers.FirstOrDefault(f => f.LayerName == "村级调查区界线");
                pLayerSourceHelper.JcCjdcqJxLayer = this.OpenLayer(JcCjdcqJxCfg);
                if (pLayerSourceHelper.JcCjdcqJxLayer == null)
                    throw new Exception("Err:获取年初村级调查区界线数据失败！");

                //更新：指更新后的图层，更新过程：指更新过程数据
                pLayerSourceHelper.GxCjdcqLayer = this.OpenLayer(pLayerSourceHelper.ZlWsAPI, "CJDCQGX");//增量村级调查区
                // Output targets in the incremental workspace: the update polygons, the process
                // polygons and the update boundary lines.
                pLayerSourceHelper.GxgcCjdcqLayer = this.OpenLayer(pLayerSourceHelper.ZlWsAPI, "CJDCQGXGC");//增量村级调查区更新过程
                pLayerSourceHelper.GxCjdcqJxLayer = this.OpenLayer(pLayerSourceHelper.ZlWsAPI, "CJDCQJXGX");//增量村级调查区界线

                // Polygon change process layer from the incremental workspace; ExeCJDCQ passes it
                // as the first input of the geoprocessing step.
                pLayerSourceHelper.GxgcTBLayer = this.OpenLayer(pLayerSourceHelper.ZlWsAPI, "DLTBGXGC");
                //原地类图斑
                if (pLayerSourceHelper.NmTbLayer == null)
                {
                    // The prior-year polygons DLTB_NMK are opened only if no layer is already set
                    // on the helper.
                    pLayerSourceHelper.NmTbLayer = this.OpenLayer(pLayerSourceHelper.NmWsAPI, "DLTB_NMK");
                }
                return pLayerSourceHelper;
                #endregion
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 在村级调查区界限更新图层里插入数据
        /// </summary>
        /// <param name="pGXJX">源变更图层的数据</param>
        /// <param name="BGXW">变更性状</param>
        /// <param name="JXLX">界线类型</param>
        /// <param name="JXXZ">界线性质</param>
        public void InsertXZQGXFeature(IFeature pGXJX, int BGXW, string JXLX, string JXXZ, IFeatureClass JC_XZQJX, IFeatureClass XZQJXGX)
        {
            // Writes one boundary line into XZQJXGX unless an equal line is already there. When
            // BGXW is 3 it takes a fresh BSM from strXZQJXMaxBSM and blanks JXSM and BZ; for other
            // values it copies BSM, JXSM and BZ from pGXJX.
            IFeatureCursor pCursor = null;
            IFeatureBuffer pFeatureBuffer = null;
            try
            {
                bool isIn = true;
                IGeometry pGeo = pGXJX.Shape;
                FeatureLayerClass XZQJXLayer = new FeatureLayerClass();
                XZQJXLayer.FeatureClass = XZQJXGX;
                // Candidate duplicates are the features of the target class that Identify2 returns
                // for the new geometry.
                var lstTemp = FeatureAPI.Identify2(pGeo, XZQJXLayer);
                if (lstTemp.Count > 0)
                {
                    foreach (IFeature item in lstTemp)
                    {
                        // Equality is tested in both directions; any equal match blocks the insert
                        // unless BGXW is 3, so BGXW 3 lines are always written.
                        if (FeatureAPI.GetEqual(item.ShapeCopy, pGXJX.Shape)
                            && FeatureAPI.GetEqual(pGXJX.Shape, item.ShapeCopy)
                           && BGXW != 3)
                        {

                            isIn = false;
                            break;
                        }
                    }
                }
                if (isIn)
                {
                    // The counter advances on every insert, even when BGXW is not 3 and the source
                    // BSM is used.
                    if (string.IsNullOrWhiteSpace(strXZQJXMaxBSM))
                    {
                        strXZQJXMaxBSM = SetMaxBSM(JC_XZQJX, XZQJXGX);
                        // If the computed start does not begin with CODE (for example when both
                        // classes are empty and SetMaxBSM returns ""), numbering restarts at CODE
                        // + "1220" + "00000001".
                        if (!strXZQJXMaxBSM.StartsWith(IDGParm.PrjInfo.CODE))
                            strXZQJXMaxBSM = IDGParm.PrjInfo.CODE + "1220" + "1".PadLeft(8, '0');
                    }
                    else
                    {
                        // Increment: with strXZQJXMaxBSM = "123456122000000042", Substring(6,4) is
                        // "1220" and Substring(9) is "000000042" = 42, giving CODE + "1220" +
                        // "00000043".
                        var firstStrCode = IDGParm.PrjInfo.CODE + strXZQJXMaxBSM.Substring(6, 4);
                        int indexSecond = Convert.ToInt32(strXZQJXMaxBSM.Substring(9));
                        strXZQJXMaxBSM = firstStrCode + (indexSecond + 1).ToString().PadLeft(8, '0');
                    }

                    // Each call opens its own insert cursor and flushes after one feature, so
                    // inserts made earlier in a run are visible to the next call's Identify2
                    // duplicate check.
                    pCursor = XZQJXGX.Insert(true);
                    pFeatureBuffer = XZQJXGX.CreateFeatureBuffer();
                    pFeatureBuffer.Shape = pGXJX.Shape;
                    // FindField is called on the buffer for every value; if a field is missing,
                    // set_Value receives -1 and throws, which the catch logs and rethrows.
                    pFeatureBuffer.set_Value(pFeatureBuffer.Fields.FindField("BSM"), BGXW == 3 ? strXZQJXMaxBSM : pGXJX.get_Value(pGXJX.Fields.FindField("BSM")));
                    pFeatureBuffer.set_Value(pFeatureBuffer.Fields.FindField("JXLX"), JXLX);
                    pFeatureBuffer.set_Value(pFeatureBuffer.Fields.FindField("JXXZ"), JXXZ);
                    pFeatureBuffer.set_Value(pFeatureBuffer.Fields.FindField("JXSM"), BGXW == 3 ? string.Empty : pGXJX.get_Value(pGXJX.Fields.FindField("JXSM")));
                    pFeatureBuffer.set_Value(pFeatureBuffer.Fields.FindField("BZ"), BGXW == 3 ? string.Empty : pGXJX.get_Value(pGXJX.Fields.FindField("BZ")));
                    pFeatureBuffer.set_Value(pFeatureBuffer.Fields.FindField("BGXW"), BGXW);
                    // GXSJ is the last day of the previous calendar year, as in GXFcToFc.
                    pFeatureBuffer.set_Value(pFeatureBuffer.Fields.FindField("GXSJ"), new DateTime(DateTime.Now.Year - 1, 12, 31));
                    pFeatureBuffer.set_Value(pFeatureBuffer.Fields.FindField("YSDM"), "1000600500");
                    pCursor.InsertFeature(pFeatureBuffer);
                    pCursor.Flush();
                    if (System.Runtime.InteropServices.Marshal.IsComObject(pFeatureBuffer)) System.Runtime.InteropServices.Marshal.ReleaseComObject(pFeatureBuffer);
                }
            }
            catch (Exception ex)
            {
                KGIS.Framework.Utils.LogAPI.Debug("写入村级调查区界线更新层数据时发生异常，异常信息如下：");
                KGIS.Framework.Utils.LogAPI.Debug(ex);
                KGIS.Framework.Utils.LogAPI.Debug("异常信息结束");
                throw;
            }
            finally
            {
                // Cursor and buffer are released in finally, so the COM objects are freed on both
                // success and failure.
                if (pCursor != null)
                    if (System.Runtime.InteropServices.Marshal.IsComObject(pCursor)) System.Runtime.InteropServices.Marshal.ReleaseComObject(pCursor);
                if (pFeatureBuffer != null)
                    if (System.Runtime.InteropServices.Marshal.IsComObject(pFeatureBuffer)) System.Runtime.InteropServices.Marshal.ReleaseComObject(pFeatureBuffer);

            }
        }

        /// <summary>
        /// Returns the next BSM after the largest one in both classes, rebuilt with the project
        /// CODE. A result of GetMaxBSM that is not 18 characters long, such as "", is passed back
        /// unchanged for the caller to handle.
        /// </summary>
        private string SetMaxBSM(IFeatureClass JC_XZQJX, IFeatureClass XZQJXGC)
        {
            var resultBSMStr = GetMaxBSM(new List<IFeatureClass>() { JC_XZQJX, XZQJXGC });
            if (resultBSMStr.Length != 18) return resultBSMStr;
            // Example: "123456125000000042" gives "1250" from Substring(6,4) and 42 from
            // Substring(9), so the result is CODE + "1250" + "00000043"; with a six-character CODE
            // this is 18 characters again.
            var firstStrCode = IDGParm.PrjInfo.CODE + resultBSMStr.Substring(6, 4);
            int indexSecond = Convert.ToInt32(resultBSMStr.Substring(9));
            resultBSMStr = firstStrCode + (indexSecond + 1).ToString().PadLeft(8, '0');
            return resultBSMStr;
        }

        /// <summary>
        /// Picks, across fcList, the top BSM of each class whose last eight digits are largest.
        /// </summary>
        private string GetMaxBSM(List<IFeatureClass> fcList)
        {
            // max holds the largest numeric tail seen so far; returnBSM stays "" if no class
            // yields a usable value.
            int max = 0;
            string returnBSM = "";
            string curCodeBSM = string.Empty;
            foreach (var pFc in fcList)
            {
                string resultBSMStr = string.Empty;
                int indexOfBSM = pFc.FindField("BSM");
                // A class without a BSM field ends the whole search at once with "", discarding
                // values already found in earlier classes.
                if (indexOfBSM == -1) return resultBSMStr;
                ITable pTable = (ITable)pFc;
                // Sorts the table by BSM in descending text order, so the first row is the
                // lexically largest identifier.
                ITableSort pTableSort = new TableSortClass();
                pTableSort.Table = pTable;
                pTableSort.Fields = "BSM";
                pTableSort.set_Ascending("BSM", false);
                pTableSort.Sort(null);
                ICursor pICursor = pTableSort.Rows;
                // An empty class gives no row, leaves resultBSMStr empty, and is skipped by the
                // length check further down.
                IRow pIRow = pICursor.NextRow();
                if (pIRow != null)
                {
                    int maxNum = 0;
                    int curNum = 0;
                    string preBSM = pIRow.get_Value(indexOfBSM).ToString();
                    // A top value that is not 18 characters long also ends the whole search with
                    // "".
                    if (preBSM.Length != 18) return resultBSMStr;
                    // The last nine characters are parsed as a number; text that does not parse
                    // ends the search with "".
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
                    string strMaxBSM = maxNum.ToString();
                    // Zero-pads the number back to nine digits, so the rebuilt value keeps the
                    // first nine characters and its numeric part; for example 42 becomes
                    // "000000042".
                    int c = 9 - strMaxBSM.Length;
                    for (int i = 0; i < c; i++)
                    {
                        strMaxBSM = 0.ToString() + strMaxBSM;
                    }
                    resultBSMStr = preBSM.Substring(0, 9) + strMaxBSM;
                }
                if (resultBSMStr.Length != 18)
                {
                    continue;
                }
                // Classes are compared by the last eight digits; the first ten characters of the
                // winner stay as they are.
                var num = Convert.ToInt32(resultBSMStr.Substring(10));
                curCodeBSM = resultBSMStr.Substring(0, 10);
                if (max < num)
                {
                    max = num;
                    returnBSM = resultBSMStr;
                }
            } return returnBSM;
        }
        /// <summary>
        /// 检查并生成村级调查区界线更新图层
        /// </summary>
        public void CJDCQExtractExe(IDGParameter pParm, DBLayerSourceHelper pLayerSourceHelper)
        {
            // Never set to true in this method, so the branches guarded by it are skipped and
            // lines are written through the per-feature comparison below.
            bool isxzqjLayer_Insert = false;
            try
            {
                // Working folder under the process's current directory; it is created if missing
                // and then emptied, so each run starts with a fresh GUID-named FileGDB inside it.
                string TempPath = Directory.GetCurrentDirectory() + @"\Temp\CJDCQJXGX";
                if (!Directory.Exists(TempPath))
                {
                    Directory.CreateDirectory(TempPath);
                }
                try
                {
                    // Errors while emptying the folder are ignored, so files that are still locked
                    // from an earlier run do not stop this one.
                    DelectDir(TempPath);
                }
                catch { }
                string fileName = Guid.NewGuid().ToString() + ".gdb";
                string outPath = Path.Combine(TempPath, fileName);
                IWorkspaceFactory pWork = new FileGDBWorkspaceFactoryClass();
                // The GDB is created before the empty-layer check, so it exists even when the
                // method returns early.
                IWorkspaceName PWsName = pWork.Create(TempPath, fileName, null, 0);


                //生成更新过程数据（村级调查区调查区更新数据层、村级调查区更新层、界线层）
                if (pLayerSourceHelper.GxgcCjdcqLayer.FeatureClass.FeatureCount(null) == 0)
                    return;

                //生成值域细化过程数据
                IVariantArray parameters = new VarArrayClass();
                //图斑更新数据层(增量库)
                parameters.Add(pLayerSourceHelper.GxCjdcqLayer);
                //图斑更新过程层(增量库)
                parameters.Add(pLayerSourceHelper.GxgcCjdcqLayer);
                //图斑层
                parameters.Add(pLayerSourceHelper.JcCjdcqLayer);
                parameters.Add(outPath);
                parameters.Add("CJDCQJX");
                // Tool key "CJDCQJX" with the update polygons, the process polygons, the baseline
                // polygons and the output GDB; afterwards the code opens GXTB and
                // CJDCQGXGCJX_Unsplit from outPath.
                GPHelper.Instance.ExeGp(parameters);
                WorkspaceAPI pWorkspaceAPI = new WorkspaceAPI(outPath, KGIS.Framework.AE.Enum.WorkspaceTypeEnum.FileGDB);
                IFeatureClassAPI pfcAPIByName_TB = pWorkspaceAPI.OpenFeatureClass("GXTB");
                IFeatureClassAPI pfcAPIByName_JC_CJDCQGXGCJX_Unsplit = pWorkspaceAPI.OpenFeatureClass("CJDCQGXGCJX_Unsplit");

                //记录更新图斑的坐落单位代码_描述说明及是否基础图斑
                Dictionary<int, string> dicTBZLDW = new Dictionary<int, string>();
                // Both dictionaries are keyed by GXTB OBJECTID: one holds "ZLDWDM_MSSM" text and
                // the other the IsJCTB value, and they are looked up through the LEFT_FID and
                // RIGHT_FID values of each line.
                Dictionary<int, string> dicTBIsJCTB = new Dictionary<int, string>();
                int oidIndexOfTB = pfcAPIByName_TB.FeatureClass.Fields.FindField("OBJECTID");
                int zldwdmIndexOfTB = pfcAPIByName_TB.FeatureClass.Fields.FindField("ZLDWDM");
                int mssmIndexOfTB = pfcAPIByName_TB.FeatureClass.Fields.FindField("MSSM");
                int isJCTBIndexOfTB = pfcAPIByName_TB.FeatureClass.Fields.FindField("IsJCTB");
                IFeatureCursor pFeatureCursor_TB = pfcAPIByName_TB.FeatureClass.Search(null, true);
                IFeature pFeature_TB = null;
                while ((pFeature_TB = pFeatureCursor_TB.NextFeature()) != null)
                {
                    // Without an OBJECTID field nothing is recorded, and every line is skipped
                    // later by the dictionary check.
                    if (oidIndexOfTB == -1) continue;
                    int tbOID = int.Parse(pFeature_TB.get_Value(oidIndexOfTB).ToString());
                    string strMSSM = string.Empty;
                    if (mssmIndexOfTB != -1)
                    {
                        strMSSM = pFeature_TB.get_Value(mssmIndexOfTB).ToTrim();
                    }
                    if (zldwdmIndexOfTB != -1)
                    {
                        string strZLDW = pFeature_TB.get_Value(zldwdmIndexOfTB).ToString() + "_" + strMSSM;
                        // OID 0 is not stored, so a line that refers to polygon 0 fails the lookup
                        // below and is skipped.
                        if (tbOID != 0) dicTBZLDW.Add(tbOID, strZLDW);
                    }
                    if (isJCTBIndexOfTB != -1)
                    {
                        string strIsJCTB = pFeature_TB.get_Value(isJCTBIndexOfTB).ToString();
                        if (tbOID != 0) dicTBIsJCTB.Add(tbOID, strIsJCTB);
                    }
                    if (Marshal.IsComObject(pFeature_TB)) Marshal.ReleaseComObject(pFeature_TB);
                }

                IFeatureClass gxJXFc = pLayerSourceHelper.GxCjdcqJxLayer.FeatureClass;
                ITable pTable_GXJX = (ITable)gxJXFc;
                // The incremental boundary-line layer is emptied first; everything written below
                // comes from this run.
                pTable_GXJX.DeleteSearchedRows(null);

                //取出空间相同的区分更新过程数据和增量数据
                int indexOfJCJXOIDForGC = -1, indexOfJCJXOIDForGX = -1;
                // LEFT_FID and RIGHT_FID give the GXTB polygon on each side of a line; -1 means no
                // polygon on that side.
                indexOfJCJXOIDForGC = pfcAPIByName_JC_CJDCQGXGCJX_Unsplit.FeatureClass.Fields.FindField("LEFT_FID");
                indexOfJCJXOIDForGX = pfcAPIByName_JC_CJDCQGXGCJX_Unsplit.FeatureClass.Fields.FindField("RIGHT_FID");

                int lenindexOfJC = pfcAPIByName_JC_CJDCQGXGCJX_Unsplit.FeatureClass.Fields.FindField("SHAPE_LENGTH");
                IFeatureCursor pFeatureCursor = null;
                IFeature pFeature = null;
                IFeatureCursor pFeatureCursor_gx = null;
                IFeature pFeature_gx = null;
                // OIDs of baseline boundary lines that touch any update polygon; those not removed
                // by the line loop are written at the end with BGXW 0.
                List<int> zaixiansplitidlist = new List<int>();
                IFeatureCursor pFeatureCursor_all = pLayerSourceHelper.GxCjdcqLayer.FeatureClass.Search(null, true);
                IFeature pfeature_all = null;
                while ((pfeature_all = pFeatureCursor_all.NextFeature()) != null)
                {
                    List<IFeature> feature_list = FeatureAPI.Identify2(pfeature_all.ShapeCopy, pLayerSourceHelper.JcCjdcqJxLayer as ILayer);
                    foreach (var item in feature_list)
                    {
                        if (!zaixiansplitidlist.Contains(item.OID))
                            zaixiansplitidlist.Add(item.OID);
                    }
                }

                // Always false here, so this copy of all baseline lines does not run.
                if (isxzqjLayer_Insert)
                {
                    pFeatureCursor_gx = pLayerSourceHelper.JcCjdcqJxLayer.FeatureClass.Search(null, true);
                    pFeature_gx = null;
                    while ((pFeature_gx = pFeatureCursor_gx.NextFeature()) != null)
                    {
                        string jxlx = pFeature_gx.get_Value(pFeature_gx.Fields.FindField("JXLX")).ToString();
                        string jxxz = pFeature_gx.get_Value(pFeature_gx.Fields.FindField("JXXZ")).ToString();
                        //生成调查界线更新需要把调查层的界线导入到更新层里
                        this.InsertXZQGXFeature(pFeature_gx, 0, jxlx, jxxz, pLayerSourceHelper.JcCjdcqJxLayer.FeatureClass, gxJXFc);
                        if (zaixiansplitidlist.Contains(pFeature_gx.OID))
                            zaixiansplitidlist.Remove(pFeature_gx.OID);
                    }
                }
                //比对处理犬牙
                pFeatureCursor = pfcAPIByName_JC_CJDCQGXGCJX_Unsplit.FeatureClass.Search(null, true);
                // Splits baseline-touching process lines at each line's start point so that pieces
                // meet end to end before they are compared.
                while ((pFeature = pFeatureCursor.NextFeature()) != null)
                {
                    IPolyline pl = pFeature.ShapeCopy as IPolyline;
                    IPoint fromPoint = pl.FromPoint;
                    // toPoint is the same point object as fromPoint, so both the search and the
                    // split use the start point.
                    IPoint toPoint = fromPoint;

                    FeatureLayerClass pFLayer = new FeatureLayerClass();
                    pFLayer.FeatureClass = pfcAPIByName_JC_CJDCQGXGCJX_Unsplit.FeatureClass;
                    pFLayer.SpatialReference = (pfcAPIByName_JC_CJDCQGXGCJX_Unsplit.FeatureClass as IGeoDataset).SpatialReference;
                    //在界线起点处打断相接的界线
                    var list_feature = FeatureAPI.Identify2(toPoint, pFLayer);
                    // Only splits when one or two lines meet at the point (the current line
                    // included); at junctions of three or more lines nothing is split.
                    if (list_feature.Count < 3)
                    {
                        foreach (IFeature item in list_feature)
                        {
                            if (item.OID == pFeature.OID)
                                continue;
                            IFeatureEdit pFE = item as IFeatureEdit;
                            var listPolyline = FeatureAPI.SplitLineAtPoint(fromPoint, item.ShapeCopy as IPolyline);
                            // pFE.Split runs only if the test split yields more than one part,
                            // which skips points that lie at an end of the other line.
                            if (listPolyline.Count > 1)
                                pFE.Split(fromPoint);
                        }
                    }
                }
                pFeatureCursor = pfcAPIByName_JC_CJDCQGXGCJX_Unsplit.FeatureClass.Search(null, true);
                string strsql = "";
                // OIDs of baseline lines already written with BGXW 0, so a baseline line shared by
                // several process lines is written once.
                List<int> lsthasLogIfy = new List<int>();
                lenindexOfJC = pfcAPIByName_JC_CJDCQGXGCJX_Unsplit.FeatureClass.Fields.FindField("SHAPE_LENGTH");
                while ((pFeature = pFeatureCursor.NextFeature()) != null)
                {
                    // If the source has no LEFT_FID or RIGHT_FID field, every line is skipped and
                    // only the final pending-list pass writes output.
                    if (indexOfJCJXOIDForGC == -1 || indexOfJCJXOIDForGX == -1) continue;
                    //获取与界线重合的年初村级调查区界线要素
                    var list_feature = FeatureAPI.Identify2(pFeature.ShapeCopy, pLayerSourceHelper.JcCjdcqJxLayer as ILayer);
                    // list_feature, from the line above, holds the baseline boundary lines that
                    // overlap this process line.
                    int jcjxOIDLeft = int.Parse(pFeature.get_Value(indexOfJCJXOIDForGC).ToString());
                    int jcjxOIDRig = int.Parse(pFeature.get_Value(indexOfJCJXOIDForGX).ToString());
                    double jlenght = pFeature.get_Value(lenindexOfJC).ToDouble(2);
                    // A line is skipped when a side refers to a polygon that is not in dicTBZLDW,
                    // for example OID 0.
                    if ((jcjxOIDLeft != -1 && !dicTBZLDW.ContainsKey(jcjxOIDLeft))
                        || (jcjxOIDRig != -1 && !dicTBZLDW.ContainsKey(jcjxOIDRig)))
                    {
                        continue;
                    }
                    // Side keys are "ZLDWDM_MSSM" text, or "" for a side with no polygon.
                    string strXZQDMLeft = jcjxOIDLeft == -1 ? "" : dicTBZLDW[jcjxOIDLeft];
                    string strXZQDMRig = jcjxOIDRig == -1 ? "" : dicTBZLDW[jcjxOIDRig];
                    //如果更新图斑涉及到的村级调查区在增量数据中增补，那就不需要生成过程数据
                    string leftIsJCTB = jcjxOIDLeft == -1 ? "0" : dicTBIsJCTB[jcjxOIDLeft];
                    string rightIsJCTB = jcjxOIDRig == -1 ? "0" : dicTBIsJCTB[jcjxOIDRig];
                    // The JXLX value computed for a new line from the two side keys; "" means no
                    // new line is needed for that reason.
                    string jsxzqjxx = string.Empty;
                    //拉直线的需要 
                    #region 不拉直线
                    if (!string.IsNullOrWhiteSpace(leftIsJCTB)
                        && !string.IsNullOrWhiteSpace(rightIsJCTB)
                        && list_feature.Count > 1)
                    {
                        // When both sides have an IsJCTB value and more than one baseline line
                        // overlaps, those baseline lines are removed from the pending list and
                        // nothing is written for this line.
                        foreach (var feature in list_feature)
                        {
                            zaixiansplitidlist.Remove(feature.OID);
                        }
                        continue;
                    }
                    #endregion

                    // Keys of equal length (after removing '_') are compared by prefix. Example:
                    // "123456789001_A" and "123456789002_A" share 6 and 9 characters but differ at
                    // 12, giving "670500"; identical 12-character prefixes give "".
                    if (strXZQDMRig.Replace("_", "").Length == strXZQDMLeft.Replace("_", "").Length)
                    {
                        if (strXZQDMLeft.Length < 6)
                        {
                            jsxzqjxx = "";
                        }
                        else if (strXZQDMRig.Substring(0, 6) != strXZQDMLeft.Substring(0, 6))
                        {
                            jsxzqjxx = "650200";
                        }
                        else if (strXZQDMRig.Substring(0, 9) != strXZQDMLeft.Substring(0, 9))
                        {
                            jsxzqjxx = "660200";
                        }
                        else if (strXZQDMRig.Substring(0, 12) == strXZQDMLeft.Substring(0, 12))
                        {
                            jsxzqjxx = "";
                        }
                        else
                        {
                            jsxzqjxx = "670500";
                        }
                    }
                    else if (strXZQDMRig.Contains("_01"))
                    {
                        // Keys of different length: a right key that contains "_01" gives
                        // "250202"; for example, left "123456789001_" against right
                        // "123456789001_01".
                        jsxzqjxx = "250202";
                    }
                    else if (strXZQDMLeft == "_" && strXZQDMRig == "_")
                    {
                        // Two sides with empty ZLDWDM and MSSM give "" and need no new line.
                        jsxzqjxx = "";
                    }
                    else
                    {
                        jsxzqjxx = "650200";
                    }

                    // Always false here, so the else branch decides what is written for each
                    // process line.
                    if (isxzqjLayer_Insert)
                    {
                        this.InsertCJDCQGXFeature(pFeature, 3, jsxzqjxx, "600001", pLayerSourceHelper.JcCjdcqJxLayer.FeatureClass, gxJXFc);
                    }
                    else
                    {
                        // Several baseline lines overlap: each is written once with its own JXLX
                        // and JXXZ and BGXW 0, and the process line is added as BGXW 3 only if a
                        // value was computed.
                        if (list_feature.Count > 1)
                        {
                            foreach (var item in list_feature)
                            {
                                if (lsthasLogIfy.Contains(item.OID)) continue;
                                lsthasLogIfy.Add(item.OID);
                                string type = item.get_Value(item.Fields.FindField("JXLX")).ToString();
                                string jxxz = item.get_Value(item.Fields.FindField("JXXZ")).ToString();
                                this.InsertCJDCQGXFeature(item, 0, type, jxxz, pLayerSourceHelper.JcCjdcqJxLayer.FeatureClass, gxJXFc);
                                if (zaixiansplitidlist.Contains(item.OID))
                                    zaixiansplitidlist.Remove(item.OID);
                            }
                            if (!string.IsNullOrWhiteSpace(jsxzqjxx)) this.InsertCJDCQGXFeature(pFeature, 3, jsxzqjxx, "600001", pLayerSourceHelper.JcCjdcqJxLayer.FeatureClass, gxJXFc);
                        }
                        else if (list_feature.Count == 0)
                        {
                            // No baseline line overlaps: the process line is written as BGXW 3
                            // even when the computed value is "".
                            this.InsertCJDCQGXFeature(pFeature, 3, jsxzqjxx, "600001", pLayerSourceHelper.JcCjdcqJxLayer.FeatureClass, gxJXFc);
                        }
                        else
                        {
                            IFeature featurezlQ = list_feature[0];
                            string lxzlQ = featurezlQ.get_Value(featurezlQ.Fields.FindField("JXLX")).ToString();
                            string xzzlq = featurezlQ.get_Value(featurezlQ.Fields.FindField("JXXZ")).ToString();
                            double pCJzl = featurezlQ.get_Value(featurezlQ.Fields.FindField("SHAPE_LENGTH")).ToDouble(2);
                            // Nothing new to write; the baseline line is kept as BGXW 0, once.
                            if (string.IsNullOrWhiteSpace(jsxzqjxx))
                            {
                                if (!lsthasLogIfy.Contains(featurezlQ.OID))
                                {
                                    lsthasLogIfy.Add(featurezlQ.OID);
                                    this.InsertCJDCQGXFeature(featurezlQ, 0, lxzlQ, xzzlq, pLayerSourceHelper.JcCjdcqJxLayer.FeatureClass, gxJXFc);
                                    if (zaixiansplitidlist.Contains(featurezlQ.OID))
                                        zaixiansplitidlist.Remove(featurezlQ.OID);
                                }
                            }
                            else if (jlenght == pCJzl)
                            {
                                // Same length, both sides have IsJCTB values and the baseline type
                                // equals the computed one: nothing is written and the baseline
                                // line stays in the pending list.
                                if (!string.IsNullOrWhiteSpace(leftIsJCTB) && !string.IsNullOrWhiteSpace(rightIsJCTB))
                                {
                                    if (lxzlQ == jsxzqjxx)
                                    {
                                        //如果两边增加单位的变更，且变更后界线性质一致则不生成街线过程库。
                                        continue;
                                    }
                                }
                                // Same length and same type: different vertex counts give the
                                // baseline line as 0 plus the process line as 3 with the baseline
                                // JXXZ; equal counts give one BGXW 4 record of the baseline line.
                                if (jsxzqjxx == lxzlQ)
                                {
                                    IPointCollection tbIPointCollection = pFeature.ShapeCopy as IPointCollection;
                                    IPointCollection listIPointCollection = featurezlQ.ShapeCopy as IPointCollection;
                                    // The BGXW 0 write here does not check lsthasLogIfy; a repeat
                                    // is still filtered by the equal-geometry check in
                                    // InsertCJDCQGXFeature.
                                    if (tbIPointCollection.PointCount != listIPointCollection.PointCount)
                                    {
                                        this.InsertCJDCQGXFeature(featurezlQ, 0, lxzlQ, xzzlq, pLayerSourceHelper.JcCjdcqJxLayer.FeatureClass, gxJXFc);
                                        this.InsertCJDCQGXFeature(pFeature, 3, jsxzqjxx, xzzlq, pLayerSourceHelper.JcCjdcqJxLayer.FeatureClass, gxJXFc);
                                    }
                                    else
                                    {
                                        this.InsertCJDCQGXFeature(featurezlQ, 4, lxzlQ, xzzlq, pLayerSourceHelper.JcCjdcqJxLayer.FeatureClass, gxJXFc);
                                    }
                                    if (zaixiansplitidlist.Contains(featurezlQ.OID))
                                        zaixiansplitidlist.Remove(featurezlQ.OID);

                                    continue;
                                }
                                else
                                {

                                    // Same length but a different type: the baseline line is
                                    // written once as 0 and the process line as 3 with the new
                                    // type and the baseline JXXZ.
                                    if (!lsthasLogIfy.Contains(featurezlQ.OID))
                                    {
                                        lsthasLogIfy.Add(featurezlQ.OID);
                                        this.InsertCJDCQGXFeature(featurezlQ, 0, lxzlQ, xzzlq, pLayerSourceHelper.JcCjdcqJxLayer.FeatureClass, gxJXFc);
                                        if (zaixiansplitidlist.Contains(featurezlQ.OID))
                                            zaixiansplitidlist.Remove(featurezlQ.OID);
                                    }
                                    this.InsertCJDCQGXFeature(pFeature, 3, jsxzqjxx, xzzlq, pLayerSourceHelper.JcCjdcqJxLayer.FeatureClass, gxJXFc);
                                }
                            }
                            else
                            {
                                // Lengths differ: handled like a type change, with the old line
                                // kept as 0 and the new line as 3.
                                if (!lsthasLogIfy.Contains(featurezlQ.OID))
                                {
                                    lsthasLogIfy.Add(featurezlQ.OID);
                                    this.InsertCJDCQGXFeature(featurezlQ, 0, lxzlQ, xzzlq, pLayerSourceHelper.JcCjdcqJxLayer.FeatureClass, gxJXFc);
                                    if (zaixiansplitidlist.Contains(featurezlQ.OID))
                                        zaixiansplitidlist.Remove(featurezlQ.OID);
                                }
                                this.InsertCJDCQGXFeature(pFeature, 3, jsxzqjxx, xzzlq, pLayerSourceHelper.JcCjdcqJxLayer.FeatureClass, gxJXFc);
                            }
                        }
                    }
                }


                // Baseline lines that touch an update polygon but were not consumed above are
                // written with BGXW 0, so unchanged boundary segments around changed areas stay in
                // the update layer.
                foreach (var oid in zaixiansplitidlist)
                {
                    // GetFeature throws if an OID no longer exists, and the outer catch logs and
                    // rethrows it.
                    var jxFeature = pLayerSourceHelper.JcCjdcqJxLayer.FeatureClass.GetFeature(oid);
                    string xzqjxlx = jxFeature.get_Value(jxFeature.Fields.FindField("JXLX")).ToString();
                    string xzqjxz = jxFeature.get_Value(jxFeature.Fields.FindField("JXXZ")).ToString();
                    this.InsertCJDCQGXFeature(jxFeature, 0, xzqjxlx, xzqjxz, pLayerSourceHelper.JcCjdcqJxLayer.FeatureClass, gxJXFc);
                }
            }
            catch (Exception ex)
            {
                KGIS.Framework.Utils.LogAPI.Debug("图斑变更发生异常！异常信息如下：");
                KGIS.Framework.Utils.LogAPI.Debug(ex);
                KGIS.Framework.Utils.LogAPI.Debug("异常信息结束");
                throw;
            }
        }
        #region 2019-09-19 修复村级调查区界线生成逻辑
        /// <summary>
        /// Copies the given features into gxfeatureClass, matching target fields to source fields
        /// by name or alias and setting IsJCTB to "1". Errors, including an empty list that fails
        /// at jcfeatures[0], are only logged; pFilter is not read.
        /// </summary>
        private void JCCJDCQInsertGX(List<IFeature> jcfeatures, IFeatureClass gxfeatureClass, IQueryFilter pFilter)
        {
            IFeatureCursor pCursor = null;
            try
            {
                Dictionary<int, int> map = new Dictionary<int, int>();
                for (int i = 0; i < gxfeatureClass.Fields.FieldCount; i++)
                {
                    IField field = gxfeatureClass.Fields.get_Field(i);
                    if (field.Name == gxfeatureClass.ShapeFieldName || field.Name.Contains(gxfeatureClass.ShapeFieldName) || field.Name == gxfeatureClass.OIDFieldName || (!field.Editable))
                        continue;
                    int index = -1;
                    // The field lookup uses only the first feature, so every feature in the list
                    // must have the same schema.
                    index = jcfeatures[0].Fields.FindField(field.Name);
                    // Falls back to the target's alias name when no source field has the target
                    // name.
                    if (index == -1) index = jcfeatures[0].Fields.FindField(field.AliasName);
                    if (index == -1)
                        continue;
                    map.Add(i, index);
                }
                // With no shared field nothing is inserted, not even geometry.
                if (map.Count == 0)
                    return;
                IFeatureBuffer fbuffer = gxfeatureClass.CreateFeatureBuffer();
                pCursor = gxfeatureClass.Insert(true);
                // When the target has no IsJCTB field the marker is not written and the rest of
                // the copy still runs.
                int index_hzsj1 = gxfeatureClass.FindField("IsJCTB");
                for (int i = 0; i < jcfeatures.Count; i++)
                {
                    IFeature infeature = jcfeatures[i];
                    fbuffer.Shape = infeature.ShapeCopy;
                    foreach (int j in map.Keys)
                    {
                        if (string.IsNullOrWhiteSpace(infeature.get_Value(map[j]).ToTrim())) fbuffer.set_Value(j, System.DBNull.Value);
                        fbuffer.set_Value(j, infeature.get_Value(map[j]));
                    }
                    //标记为基础层数据
                    if (index_hzsj1 != -1)
                    {
                        // IsJCTB "1" marks these features as coming from the baseline layer, as
                        // the inline comment says.
                        fbuffer.set_Value(index_hzsj1, "1");
                    }
                    pCursor.InsertFeature(fbuffer);
                }
                pCursor.Flush();
            }
            catch (Exception ex)
            {
                // The failure is logged and not rethrown, so callers cannot tell a failed copy
                // from a completed one.
                KGIS.Framework.Utils.LogAPI.Debug("基础村级调查区向临时库村级调查区更新层插入数据失败:" + ex.Message);
            }
        }
        #endregion
        /// <summary>
        /// Copies the features of gxgcfeatureClass that match pFilter into gxfeatureClass, filling
        /// each target field X from the source field "BGH" + X; errors are logged and not rethrown.
        /// </summary>
        private void CJDCQGXMSInsertGX(IFeatureClass gxgcfeatureClass, IFeatureClass gxfeatureClass, IQueryFilter pFilter)
        {
            IFeatureCursor pCursor = null;
            IFeatureCursor pCursor_Inster = null;
            try
            {
                Dictionary<int, int> map = new Dictionary<int, int>();
                for (int i = 0; i < gxfeatureClass.Fields.FieldCount; i++)
                {
                    IField field = gxfeatureClass.Fields.get_Field(i);
                    if (field.Name == gxfeatureClass.ShapeFieldName || field.Name.Contains(gxfeatureClass.ShapeFieldName) || field.Name == gxfeatureClass.OIDFieldName || (!field.Editable))
                        continue;
                    int index = -1;
                    // Example: the target field ZLDWDM is filled from the source field BGHZLDWDM;
                    // target fields without a BGH counterpart stay unset.
                    string name = "BGH" + field.Name;
                    index = gxgcfeatureClass.Fields.FindField(name);
                    if (index == -1)
                        continue;
                    map.Add(i, index);
                }
                if (map.Count == 0)
                    return;
                IFeatureBuffer fbuffer = gxfeatureClass.CreateFeatureBuffer();
                pCursor_Inster = gxfeatureClass.Insert(true);
                int index_hzsj1 = gxfeatureClass.FindField("IsJCTB");
                IFeature pFeature = null;
                // A null pFilter selects all features; the recycling cursor makes each feature
                // valid only until the next NextFeature call.
                pCursor = gxgcfeatureClass.Search(pFilter, true);
                while ((pFeature = pCursor.NextFeature()) != null)
                {
                    fbuffer.Shape = pFeature.ShapeCopy;
                    foreach (int i in map.Keys)
                    {
                        if (string.IsNullOrWhiteSpace(pFeature.get_Value(map[i]).ToTrim())) fbuffer.set_Value(i, System.DBNull.Value);
                        fbuffer.set_Value(i, pFeature.get_Value(map[i]));
                    }
                    pCursor_Inster.InsertFeature(fbuffer);
                    if (Marshal.IsComObject(pFeature)) Marshal.ReleaseComObject(pFeature);
                }
                pCursor_Inster.Flush();
            }
            catch (Exception ex)
            {
                // As in JCCJDCQInsertGX, a failure is only logged and partly inserted rows remain.
                KGIS.Framework.Utils.LogAPI.Debug("基础村级调查区向临时库村级调查区更新层插入数据失败:" + ex.Message);
            }
        }

        /// <summary>
        /// 在村级调查区界限更新图层里插入数据
        /// </summary>
        /// <param name="pGXJX">源变更图层的数据</param>
        /// <param name="BGXW">变更性状</param>
        /// <param name="JXLX">界线类型</param>
        /// <param name="JXXZ">界线性质</param>
        public void InsertCJDCQGXFeature(IFeature pGXJX, int BGXW, string JXLX, string JXXZ, IFeatureClass JC_CJDCQJX, IFeatureClass CJDCQJXGX)
        {
            // Same duplicate check and field writing as InsertXZQGXFeature, but numbering uses
            // strCJDCQJXMaxBSM with the restart value CODE + "1250" + "00000001"; CJDCQExtractExe
            // calls it for every boundary line it writes.
            IFeatureCursor pCursor = null;
            IFeatureBuffer pFeatureBuffer = null;
            try
            {
                bool isIn = true;
                IGeometry pGeo = pGXJX.Shape;
                FeatureLayerClass CJDCQJXLayer = new FeatureLayerClass();
                CJDCQJXLayer.FeatureClass = CJDCQJXGX;
                // The duplicate search is made against the output class, so a line written earlier
                // in the same run blocks an equal one with BGXW 0 or 4.
                var lstTemp = FeatureAPI.Identify2(pGeo, CJDCQJXLayer);
                if (lstTemp.Count > 0)
                {
                    foreach (IFeature item in lstTemp)
                    {
                        // Both-direction equality means a duplicate must match exactly; a BGXW 3
                        // line is inserted even when an equal line exists.
                        if (FeatureAPI.GetEqual(item.ShapeCopy, pGXJX.Shape)
                            && FeatureAPI.GetEqual(pGXJX.Shape, item.ShapeCopy)
                           && BGXW != 3)
                        {
                            isIn = false;
                            break;
                        }
                    }
                }
                if (isIn)
                {
                    if (string.IsNullOrWhiteSpace(strCJDCQJXMaxBSM))
                    {
                        // The first call of a run scans the baseline lines and the output class
                        // for the largest BSM; the output class was emptied just before, so in
                        // practice the baseline lines decide.
                        strCJDCQJXMaxBSM = SetMaxBSM(JC_CJDCQJX, CJDCQJXGX);
                        if (!strCJDCQJXMaxBSM.StartsWith(IDGParm.PrjInfo.CODE))
                            strCJDCQJXMaxBSM = IDGParm.PrjInfo.CODE + "1250" + "1".PadLeft(8, '0');
                    }
                    else
                    {
                        // Example: after "123456125000000042" the next value is CODE + "1250" +
                        // "00000043".
                        var firstStrCode = IDGParm.PrjInfo.CODE + strCJDCQJXMaxBSM.Substring(6, 4);
                        int indexSecond = Convert.ToInt32(strCJDCQJXMaxBSM.Substring(9));
                        strCJDCQJXMaxBSM = firstStrCode + (indexSecond + 1).ToString().PadLeft(8, '0');
                    }

                    pCursor = CJDCQJXGX.Insert(true);
                    pFeatureBuffer = CJDCQJXGX.CreateFeatureBuffer();
                    pFeatureBuffer.Shape = pGXJX.Shape;
                    // BGXW 3 lines get a new BSM; 0 and 4 lines keep the baseline BSM, JXSM and BZ
                    // of the source feature.
                    pFeatureBuffer.set_Value(pFeatureBuffer.Fields.FindField("BSM"), BGXW == 3 ? strCJDCQJXMaxBSM : pGXJX.get_Value(pGXJX.Fields.FindField("BSM")));
                    pFeatureBuffer.set_Value(pFeatureBuffer.Fields.FindField("JXLX"), JXLX);
                    pFeatureBuffer.set_Value(pFeatureBuffer.Fields.FindField("JXXZ"), JXXZ);
                    pFeatureBuffer.set_Value(pFeatureBuffer.Fields.FindField("JXSM"), BGXW == 3 ? string.Empty : pGXJX.get_Value(pGXJX.Fields.FindField("JXSM")));
                    pFeatureBuffer.set_Value(pFeatureBuffer.Fields.FindField("BZ"), BGXW == 3 ? string.Empty : pGXJX.get_Value(pGXJX.Fields.FindField("BZ")));
                    pFeatureBuffer.set_Value(pFeatureBuffer.Fields.FindField("BGXW"), BGXW);
                    pFeatureBuffer.set_Value(pFeatureBuffer.Fields.FindField("GXSJ"), new DateTime(DateTime.Now.Year - 1, 12, 31));
                    pFeatureBuffer.set_Value(pFeatureBuffer.Fields.FindField("YSDM"), "1000600500");
                    pCursor.InsertFeature(pFeatureBuffer);
                    pCursor.Flush();
                    if (System.Runtime.InteropServices.Marshal.IsComObject(pFeatureBuffer)) System.Runtime.InteropServices.Marshal.ReleaseComObject(pFeatureBuffer);
                }
            }
            catch (Exception ex)
            {
                KGIS.Framework.Utils.LogAPI.Debug("写入村级调查区界线更新层数据时发生异常，异常信息如下：");
                KGIS.Framework.Utils.LogAPI.Debug(ex);
                KGIS.Framework.Utils.LogAPI.Debug("异常信息结束");
                throw;
            }
            finally
            {
                if (pCursor != null)
                    if (System.Runtime.InteropServices.Marshal.IsComObject(pCursor)) System.Runtime.InteropServices.Marshal.ReleaseComObject(pCursor);
                if (pFeatureBuffer != null)
                    if (System.Runtime.InteropServices.Marshal.IsComObject(pFeatureBuffer)) System.Runtime.InteropServices.Marshal.ReleaseComObject(pFeatureBuffer);

            }
        }

        /// <summary>
        /// 删除文件夹下的所有文件及目录
        /// </summary>
        /// <param name="srcPath"></param>
        public static void DelectDir(string srcPath)
        {
            // Deletes the contents of srcPath but not the folder itself; the first failure is
            // logged and stops the loop, so later entries are left in place.
            try
            {
                DirectoryInfo dir = new DirectoryInfo(srcPath);
                FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();  //返回目录中所有文件和子目录
                foreach (FileSystemInfo i in fileinfo)
                {
                    if (i is DirectoryInfo)            //判断是否文件夹
                    {
                        DirectoryInfo subdir = new DirectoryInfo(i.FullName);
                        // Recursive delete removes each subfolder with everything in it.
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
                // Errors are not rethrown, so callers such as CJDCQExtractExe continue even if the
                // folder was not fully emptied.
                KGIS.Framework.Utils.LogAPI.Debug(ex + ":删除错误不处理");
            }
        }


        /// <summary>
        /// 属性表转属性表
        /// </summary>
        /// <param name="pInWork">输入工作空间</param>
        /// <param name="pOutWork">输出工作空间</param>
        /// <param name="tableName">表名</param>
        /// <param name="queryFilter">条件</param>
        public static bool TableToTable(IFeatureWorkspace pInWork, IWorkspace pOutWork, string tableName, IQueryFilter queryFilter = null)
        {
            try
            {
                // Returns false for null workspaces, an empty name, or a dataset that the
                // existence check cannot find; other errors are logged and rethrown.
                if (pInWork == null || pOutWork == null || string.IsNullOrEmpty(tableName)) return false;

                //判断表是否存在
                IWorkspace2 pWorkspace2 = pInWork as IWorkspace2;
                // The existence check runs only when the input workspace supports IWorkspace2;
                // otherwise OpenTable alone decides.
                if (pWorkspace2 != null)
                {
                    // Any dataset type is accepted: a plain table as well as a feature class is
                    // copied as a table.
                    if (!pWorkspace2.get_NameExists(esriDatasetType.esriDTAny, tableName))
                    {
                        return false;
                    }
                }

                ITable pIntable = pInWork.OpenTable(tableName);
                if (pIntable == null) return false;

                // The input dataset's name object is what ConvertTable uses as its source.
                IDataset dataset = (IDataset)pIntable;
                IDatasetName pInputFeatClassName = (IDatasetName)dataset.FullName;

                //删除输出数据库中数值重复的图层
                IEnumDataset pEnumDataset = pOutWork.get_Datasets(esriDatasetType.esriDTTable);
                // Only table datasets in the output are enumerated, so a feature class with the
                // same name is not removed.
                pEnumDataset.Reset();
                IDataset pDataset;
                while ((pDataset = pEnumDataset.Next()) != null)
                {
                    //依据图层名称删除数据
                    string[] strArr = pDataset.Name.Split('.');
                    // The comparison uses the last dot-separated part and ignores case, so a
                    // qualified name such as "owner.DLTB" matches "dltb"; only the first match is
                    // deleted.
                    if (String.Equals(strArr[strArr.Length - 1], tableName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        pDataset.Delete();
                        break;
                    }
                }

                IDataset pFULLName = (IDataset)pOutWork;

                // Name object for the new table in the output workspace, built from the output
                // workspace's name.
                IDatasetName name = new TableNameClass();

                name.WorkspaceName = (IWorkspaceName)pFULLName.FullName;
                name.Name = tableName;

                // The field checker adjusts the input field names to what the output workspace
                // accepts; pFields receives the adjusted set and pEnumError the changes, which are
                // not read.
                IFieldChecker pFieldname = new FieldCheckerClass();
                IFields pFields = new FieldsClass(), pFilterFields = new FieldsClass();
                IEnumFieldError pEnumError;
                IFeatureDataConverter pConvert;
                pFieldname.InputWorkspace = (pInWork as IWorkspace);
                pFieldname.ValidateWorkspace = pOutWork;

                IFields fields = pIntable.Fields;
                pFilterFields = fields;
                pFieldname.Validate(pFilterFields, out pEnumError, out pFields);

                pConvert = new FeatureDataConverterClass();
                try
                {
                    // Copies the rows that pass queryFilter (all rows when it is null) with a
                    // flush interval of 1000; the converter is released in finally.
                    pConvert.ConvertTable(pInputFeatClassName, queryFilter, name, pFields, "", 1000, 0);
                }
                finally
                {
                    if (Marshal.IsComObject(pConvert)) Marshal.ReleaseComObject(pConvert);
                }

                return true;
            }
            catch (Exception ex)
            {
                KGIS.Framework.Utils.LogAPI.Debug(ex);
                throw ex;
            }
        }


        /// <summary>
        /// 获取更新上图斑编码最大的图斑编码（在缓存中）
        /// </summary>
        /// <param name="fcList"></param>
        /// <returns></returns>
        public string GetNewBSM(List<IFeatureClass> fcList)
        {
            // Returns one past the largest eight-digit tail found across fcList, prefixed with the
            // first ten characters of the last class that had a valid 18-character BSM.
            string maxBSM = string.Empty;
            int max = 0;
            string curCodeBSM = string.Empty;
            foreach (var item in fcList)
            {
                // The single-class GetMaxBSM returns "" for a missing field, an empty class or a
                // malformed top value, and the length check below skips those.
                string preBSM = GetMaxBSM(item);
                if (preBSM.Length != 18) continue;
                // Example: "123456121000000042" has tail "00000042" = 42 and prefix "1234561210".
                int indexSecond = Convert.ToInt32(preBSM.Substring(10));
                curCodeBSM = preBSM.Substring(0, 10);
                if (max < indexSecond) max = indexSecond;
            }
            // With no usable BSM anywhere, max goes from 0 to 1 and the prefix defaults to CODE +
            // "1210", giving CODE + "1210" + "00000001".
            max++;
            if (string.IsNullOrWhiteSpace(curCodeBSM)) curCodeBSM = IDGParm.PrjInfo.CODE + "1210";
            maxBSM = curCodeBSM + max.ToString().PadLeft(8, '0');
            return maxBSM;
        }

        /// <summary>
        /// Same top-value search as the list overload, but for a single class; every failure
        /// returns "" instead of throwing.
        /// </summary>
        private string GetMaxBSM(IFeatureClass fc)
        {
            string returnBSM = string.Empty;
            int indexOfBSM = fc.FindField("BSM");
            if (indexOfBSM == -1) return returnBSM;
            ITable pTable = (ITable)fc;
            ITableSort pTableSort = new TableSortClass();
            pTableSort.Table = pTable;
            pTableSort.Fields = "BSM";
            pTableSort.set_Ascending("BSM", false);
            // The descending sort on BSM text makes the first row the lexically largest value,
            // which equals the numerically largest only while all values share a common prefix and
            // length.
            pTableSort.Sort(null);
            ICursor pICursor = pTableSort.Rows;
            IRow pIRow = pICursor.NextRow();
            if (pIRow != null)
            {
                int maxNum = 0;
                int curNum = 0;
                // The value is read from the first row only; the numeric part is parsed and then
                // zero-padded back to nine digits after the first nine characters.
                string preBSM = pIRow.get_Value(indexOfBSM).ToString();
                if (preBSM.Length != 18) return returnBSM;
                string strNum = preBSM.Substring(9);
                try
                {
                    curNum = Convert.ToInt32(strNum);
                }
                catch (Exception)
                {
                    return returnBSM;
                }
                if (curNum > maxNum) maxNum = curNum;

                if (preBSM.Length != 18) return returnBSM;
                string strMaxBSM = maxNum.ToString();
                int c = 9 - strMaxBSM.Length;
                for (int i = 0; i < c; i++)
                {
                    strMaxBSM = 0.ToString() + strMaxBSM;
                }
                // With valid input the result equals the original value, for example
                // "123456121000000042" stays "123456121000000042".
                returnBSM = preBSM.Substring(0, 9) + strMaxBSM;
            }
            return returnBSM;
        }


        /// <summary>
        ///（新方法）放变更后的属性
        /// </summary>
        /// <param name="pGxgcFc"></param>
        /// <param name="pJCFc"></param>
        /// <param name="pGxFc"></param>
        /// <param name="bghAttr"></param>
        /// <param name="gxAttr"></param>
        public void SetAttribue(IFeatureClass pGxgcFc, IFeatureClass pJCFc,
            IFeatureClass pGxFc, ref Dictionary<int, BGHAttributeModel> bghAttr,
            ref Dictionary<int, GXAttributeModel> gxAttr)
        {
            // Assigns post-change BSMs to process polygons in two passes, grouping first by
            // baseline OID (splits) and then by update OID (merges), and fills bghAttr per process
            // OID and gxAttr per update OID; errors are logged and rethrown.
            try
            {
                //更新层 lc
                IFeatureLayer lc = new FeatureLayerClass() { FeatureClass = pGxFc };
                //pGxgcFc 图斑过程数据 qc
                //基础层图层 jc
                IFeatureClass jc = pJCFc;
                //遍历图斑过程数据进行操作。
                IQueryFilter pFilter = new QueryFilterClass();
                // The baseline OID field is "FID_" + JCTBName, so JCTBName must match the field
                // the overlay produced.
                pFilter.SubFields = "OBJECTID,FID_" + JCTBName + ",BSM_1,FID_CJDCQGX,ZLDWDM,XZQTZLX";
                IFeatureCursor pCursor = pGxgcFc.Search(pFilter, true);
                IFeature pfeature = null;
                // XZQTZLX here is a field index, not a value.
                int FID_JCTB_Index = pGxgcFc.FindField("FID_" + JCTBName), BSM_1_Index = pGxgcFc.FindField("BSM_1"), XZQTZLX = pGxgcFc.FindField("XZQTZLX");
                int FID_CJDCQGX_Index = pGxgcFc.FindField("FID_CJDCQGX");
                int ZLDWDM_Index = pGxgcFc.FindField("ZLDWDM");
                //记录基础层OID同更新层OID的对应关系，存储基础层图斑编码
                List<OIDMapping> mapping = new List<OIDMapping>();
                //记录拆分状态
                List<OIDMapping> splitMapping = new List<OIDMapping>();

                // The direct (int) casts require both FID fields to hold integer values; a NULL
                // throws.
                while ((pfeature = pCursor.NextFeature()) != null)
                {
                    //pGxgcFc为生成的过程数据图层，此图层由基础层和增量层图斑叠合而成，此处即为获取基础图斑的OID
                    int oidOffset = (int)pfeature.get_Value(FID_JCTB_Index);
                    //更新层要素OID
                    int gx_oidOffset = (int)pfeature.get_Value(FID_CJDCQGX_Index);
                    //GC新编码
                    OIDMapping model = new OIDMapping();
                    model.gcOID = pfeature.OID;
                    //BGQ旧编码
                    model.bgqOID = oidOffset;
                    model.bgqTBBSM = pfeature.get_Value(BSM_1_Index).ToTrim();
                    // Each process row starts with its old BSM; the passes below replace it where
                    // needed.
                    model.bghTBBSM = model.bgqTBBSM;
                    model.bghTBBH = model.bgqTBBH;
                    // bghOID -1 means no update polygon covers the row, and bgqOID -1 means no
                    // baseline polygon; both cases get special BGXW values at the end.
                    model.bghOID = gx_oidOffset;
                    model.bghZLDWDM = pfeature.get_Value(ZLDWDM_Index).ToTrim();
                    model.XZQTZLX = pfeature.get_Value(XZQTZLX).ToTrim();
                    splitMapping.Add(model);
                }
                // MaxBSM starts empty on every call, so the next line always computes the start
                // from the baseline class.
                string MaxBSM = string.Empty;
                if (string.IsNullOrWhiteSpace(MaxBSM))
                    MaxBSM = GetNewBSM(new List<IFeatureClass>() { jc });
                //无编码随机编码更新_格式调整
                if (!MaxBSM.StartsWith(IDGParm.PrjInfo.CODE))
                {
                    // Swaps the first six characters for CODE while keeping the rest; for example
                    // "999999121000000042" becomes CODE + "121000000042".
                    MaxBSM = IDGParm.PrjInfo.CODE + MaxBSM.Substring(6);
                }
                //先解决拆分问题
                var bghResult = splitMapping.GroupBy(g => g.bgqOID);
                foreach (var item in bghResult)
                {
                    // Pass 1: a baseline polygon that appears on several process rows was split,
                    // and each piece gets its own new BSM.
                    var tempBGH = item.ToList();
                    if (tempBGH.Count > 1)
                    {
                        var mj = tempBGH[0].BGMJ;
                        tempBGH.ForEach(o =>
                       {
                           string hasChangeOldBSM = string.Empty;
                           string curbghBSM = string.Empty;
                           // Example: from MaxBSM "123456121000000042", the pieces get CODE +
                           // "1210" + "00000043", then "...00000044", and MaxBSM moves forward
                           // each time.
                           var firstStrCode = IDGParm.PrjInfo.CODE + MaxBSM.Substring(6, 4);
                           int indexSecond = Convert.ToInt32(MaxBSM.Substring(9));
                           curbghBSM = firstStrCode + (indexSecond + 1).ToString().PadLeft(8, '0');
                           MaxBSM = curbghBSM;
                           o.IsTXBG = true;
                           o.bghTBBSM = MaxBSM;
                           o.IsSplit = true;
                           var feature = pGxgcFc.GetFeature(o.gcOID);
                           // A split piece gets its area from its own process geometry through
                           // GetEllipseArea; rows that are not split keep BGMJ at its default.
                           o.BGMJ = (feature.ShapeCopy as IPolygon).GetEllipseArea();
                           if (System.Runtime.InteropServices.Marshal.IsComObject(feature)) System.Runtime.InteropServices.Marshal.ReleaseComObject(feature);
                       }
                        );
                    }
                    else
                    {
                        // A single piece keeps its old BSM unless it lacks the CODE prefix, in
                        // which case it also gets a new one.
                        var preStrCode = tempBGH[0].bgqTBBSM;
                        if (!preStrCode.StartsWith(IDGParm.PrjInfo.CODE))
                        {
                            var firstStrCode = IDGParm.PrjInfo.CODE + MaxBSM.Substring(6, 4);
                            int indexSecond = Convert.ToInt32(MaxBSM.Substring(10));
                            var curbghBSM = firstStrCode + (indexSecond + 1).ToString().PadLeft(8, '0');
                            MaxBSM = curbghBSM;
                            tempBGH[0].bghTBBSM = MaxBSM;
                        }
                    }
                }
                //第二步合并的处理
                bghResult = splitMapping.GroupBy(g => g.bghOID);
                // Pass 2: several process rows pointing at the same update polygon were merged;
                // all of them share one new BSM and bghTBBH "", replacing any BSM from pass 1.
                foreach (var item in bghResult)
                {
                    var tempBGH = item.ToList();
                    if (tempBGH.Count > 1)
                    {
                        string hasChangeOldBSM = string.Empty;
                        string curbghBSM = string.Empty;
                        if (string.IsNullOrWhiteSpace(MaxBSM)) MaxBSM = GetNewBSM(new List<IFeatureClass>() { jc });
                        // One increment per merged group; for example "...00000044" becomes
                        // "...00000045" for every member.
                        var firstStrCode = IDGParm.PrjInfo.CODE + MaxBSM.Substring(6, 4);
                        int indexSecond = Convert.ToInt32(MaxBSM.Substring(9));
                        curbghBSM = firstStrCode + (indexSecond + 1).ToString().PadLeft(8, '0');
                        MaxBSM = curbghBSM;
                        var firstOldBSM = string.Empty;
                        string bghTBBH = string.Empty;
                        // tempZLDWDM, firstOldBSM and hasChangeOldBSM are computed but not read;
                        // only IsTXBG, bghTBBSM and bghTBBH are written.
                        var tempZLDWDM = tempBGH.ToList()[0].bghZLDWDM;

                        tempBGH.ForEach(o =>
                        {
                            o.IsTXBG = true;
                            o.bghTBBSM = MaxBSM;
                            o.bghTBBH = bghTBBH;
                        });
                    }
                    else
                    {
                        var preStrCode = tempBGH[0].bgqTBBSM;
                        if (!preStrCode.StartsWith(IDGParm.PrjInfo.CODE))
                        {
                            var firstStrCode = IDGParm.PrjInfo.CODE + MaxBSM.Substring(6, 4);
                            int indexSecond = Convert.ToInt32(MaxBSM.Substring(10));
                            var curbghBSM = firstStrCode + (indexSecond + 1).ToString().PadLeft(8, '0');
                            MaxBSM = curbghBSM;
                            tempBGH[0].bghTBBSM = MaxBSM;
                        }

                    }
                }

                int BSM_1Index = pGxgcFc.FindField("BSM_1");
                int ZLDWDMIndex_1 = pGxgcFc.FindField("ZLDWDM");
                List<IFeatureClass> fsList = new List<IFeatureClass> { jc };
                foreach (var item in splitMapping)
                {
                    // BGXW: '2' for split or merged rows and '1' otherwise; a row with no baseline
                    // polygon is '3', and a row with no update polygon is '0' with its BSM and
                    // number cleared. '3' is checked first, so a row that has neither polygon is
                    // '3'.
                    string bgxw = item.IsTXBG ? "2" : "1";
                    if (item.bgqOID == -1)
                    {
                        bgxw = "3";
                    }
                    else if (item.bghOID == -1)
                    {
                        bgxw = "0";
                        item.bghTBBH = "";
                        item.bghTBBSM = "";
                    }
                    // Entries are replaced by process OID, so a second call with the same
                    // dictionaries overwrites instead of failing on a duplicate key.
                    if (!bghAttr.ContainsKey(item.gcOID))
                    {
                        bghAttr.Add(item.gcOID, new BGHAttributeModel() { BGHOID = item.bghOID, BGHTBBH = item.bghTBBH, BGHBSM = item.bghTBBSM, BGMJ = item.BGMJ, BGXW = bgxw, XZQTZLX = item.XZQTZLX });
                    }
                    else
                    {
                        bghAttr[item.gcOID] = new BGHAttributeModel() { BGHOID = item.bghOID, BGHTBBH = item.bghTBBH, BGHBSM = item.bghTBBSM, BGMJ = item.BGMJ, BGXW = bgxw, XZQTZLX = item.XZQTZLX };
                    }
                    // gxAttr keeps the BSM of the first row seen for each update OID and adds the
                    // area of every further row to TBMJ.
                    if (!gxAttr.ContainsKey(item.bghOID))
                    {
                        gxAttr.Add(item.bghOID, new GXAttributeModel() { TBBH = item.bghTBBH, BSM = item.bghTBBSM, TBMJ = item.BGMJ });
                    }
                    else
                    {
                        gxAttr[item.bghOID].TBMJ += item.BGMJ;
                    }
                }
            }
            catch (Exception ex)
            {
                KGIS.Framework.Utils.LogAPI.Debug("属性赋值失败：");
                KGIS.Framework.Utils.LogAPI.Debug(ex);
                throw;
            }
        }

        #endregion




        /// <summary>
        /// Joins all geoprocessor messages, each with a "$" before it and a blank line after it;
        /// with no messages it returns "".
        /// </summary>
        private static string ReturnMessages(Geoprocessor gp)
        {
            string Message = "";
            if (gp.MessageCount > 0)
                for (int Count = 0; Count <= gp.MessageCount - 1; Count++)
                {
                    // Indexes run from 0 to MessageCount - 1.
                    Message = Message + "$" + gp.GetMessage(Count) + "\n" + "\n";
                }
            return Message;
        }

        /// <summary>
        /// Resolves the first output of a geoprocessing result into its feature class; the query
        /// filter from the same call is released in finally.
        /// </summary>
        private static IFeatureClass GetOutPutFeatureClass(IGeoProcessorResult tGeoResult)
        {
            IGPUtilities gpUtit = new GPUtilitiesClass();
            IFeatureClass outFClass = null;
            IQueryFilter outQueryFilter = null;
            try
            {
                // DecodeFeatureLayer accepts the output value and splits it into the class and its
                // filter; only the class is returned.
                gpUtit.DecodeFeatureLayer(tGeoResult.GetOutput(0), out outFClass, out outQueryFilter);
                return outFClass;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception carrying the original message, so
                // the original type and stack are lost.
                throw new Exception("获取生成图层异常：" + ex.Message);
            }
            finally
            {

                if (outQueryFilter != null)
                {
                    if (System.Runtime.InteropServices.Marshal.IsComObject(outQueryFilter)) System.Runtime.InteropServices.Marshal.ReleaseComObject(outQueryFilter);
                }
            }
        }

        /// <summary>
        /// Plain holder of the layers involved in one run (baseline, update, process, boundary and
        /// prior-year polygons); it has no behavior, and the methods shown here take
        /// DBLayerSourceHelper instead.
        /// </summary>
        public class CJDCQ_Param
        {
            /// <summary>
            /// Baseline 村级调查区 polygon layer; the other properties follow the meanings in their own
            /// summaries.
            /// </summary>
            public IFeatureLayer JCLayer { get; set; }
            /// <summary>
            /// 基础层村级调查区界线图层
            /// </summary>
            public IFeatureLayer JCJXLayer { get; set; }
            /// <summary>
            /// 更新村级调查区图层
            /// </summary>
            public IFeatureLayer GXLayer { get; set; }

            /// <summary>
            /// 【基础/年初】更新村级调查区过程图层
            /// </summary>
            public IFeatureLayer GXGCLayer { get; set; }

            /// <summary>
            /// 【基础/年初】更新村级调查区界线图层
            /// </summary>
            public IFeatureLayer GXJXLayer { get; set; }

            /// <summary>
            /// 年初图斑
            /// </summary>
            public IFeatureLayer NMTBLayer { get; set; }

            /// <summary>
            /// 【基础/年初】更新图斑图层
            /// </summary>
            public IFeatureLayer GXGCTBLayer { get; set; }

            /// <summary>
            /// 基础层图斑层
            /// </summary>
            public IFeatureLayer JCTBLayer { get; set; }
        }






    }
}
