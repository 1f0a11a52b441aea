/*
 * Builds the XZQ change layers for a project in four stages: XZQGX and XZQGXGC polygons, then
 * XZQJXGX boundary lines. ExeXZQ runs on a worker thread and sets up a temporary geodatabase and
 * SQLite file. It overlays the start-of-year XZQ polygons with the DLTB change layers, sets BGXW
 * in SQL and cursor passes, and copies the results into the increment database with GXGCFcToFc and
 * GXFcToFc. XZQExtractExe then works out which boundary lines to keep, split or add, and
 * InsertXZQGXFeature writes each one. The fields TempGDBPath, TempDBPath, IDGParm and
 * strXZQJXMaxBSM carry state between these steps, so ExeXZQ must run before the others.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using Kingo.PluginServiceInterface;
using Kingo.PluginServiceInterface.Model;
using Kingo.ThreadManager;
using KGIS.Framework.AE;
using KGIS.Framework.AE.Enum;
using KGIS.Framework.AE.ExtensionMethod;
using IDEParameter;
using KGIS.Framework.DBOperator;
using KGIS.Framework.Platform;
using KGIS.Framework.ThreadManager;
using KGIS.Framework.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace IDGForNDBG
{
    public partial class XZQ_IDGHelper : BaseIDG
    {
        /// <summary>
        /// Fixed key string for this helper; it does not change with any input.
        /// </summary>
        public string IDataChangeName { get { return "XZQ_IDGHelper"; } }

        public void Execute(IDGParameter pParm)
        {
            // Runs ExeXZQ on the thread manager instead of the calling thread, passing pParm as
            // the work item state with a value of 10000.
            ThreadManager.Instance.QueueUserWorkItem(new WaitCallback(ExeXZQ), pParm, null, 10000);
        }

        /// <summary>
        /// Entry point for the whole extraction. Each stage reads tables or feature classes written
        /// by the one before it, so the regions must keep their order. Any exception is logged to
        /// the console and thrown again to the thread manager.
        /// </summary>
        public void ExeXZQ(object obj)
        {
            IFeatureCursor fCur = null;
            IFeature pFeature = null;
            IQueryFilter filter = null;
            IWorkspaceAPI wsApi = null;
            try
            {
                // ExeXZQ reads the parameter from TaskParameter.Data, so it expects the queued
                // state to arrive wrapped in a TaskParameter.
                TaskParameter param = obj as TaskParameter;
                IDGParameter parm = param.Data as IDGParameter;
                // Kept in a field because InsertXZQGXFeature and the BSM helpers read PrjInfo.CODE
                // from it.
                IDGParm = parm;
                DateTime dtNow = DateTime.Now;
                Console.WriteLine("Log:正在进行行政区数据提取，请稍候...");
                GPParamClass gpParam = new GPParamClass();
                #region 数据库建立

                // TempGDBPath and TempDBPath are the shared output locations for every
                // geoprocessing step below and for XZQExtractExe.
                TempDir = CreateTempDB("XZQ", "");
                TempGDBPath = Path.Combine(TempDir, "TempGDB.gdb");
                TempDBPath = TempDir + "\\Temp.sqlite";
                // OpenDB throws if the layer config or a required database or layer is missing, so
                // sourceHelper is non-null from here on.
                DBLayerSourceHelper sourceHelper = OpenDB(parm);
                #endregion

                #region 获取权属字典
                // DBHelper is reused later for the temporary SQLite file after this first
                // connection is closed.
                IRDBHelper DBHelper = null;
                List<DataDicTionary> lstQSDic = null;
                #region 获取权属字典
                try
                {
                    DBHelper = RDBFactory.CreateDbHelper(Path.Combine(parm.PrjInfo.ProjDir, "BGTJ.sqlite"), DatabaseType.Sqlite);
                    // Reads every detail row of the dictionary whose ALIASNAME is 'QSDM'; CODE and
                    // NAME from these rows fill in missing XZQMC values later.
                    DataTable table = DBHelper.ExecuteDatatable(@"Dic", string.Format(@"SELECT * from Sys_Dicdetail where OWNERDIC=(select id from Sys_DicManage where ALIASNAME='QSDM')"), true);
                    lstQSDic = KGIS.Framework.Utils.Utility.TBToList.ToList<DataDicTionary>(table);
                }
                catch (Exception ex)
                {
                    // A failure here is only logged. lstQSDic stays null and every later name
                    // lookup is skipped.
                    Console.WriteLine("Err:获取权属字典失败_行政区！" + ex.Message);
                    LogAPI.Debug(ex);
                }
                finally
                {
                    // The connection is closed whether or not the query succeeded, so DBHelper can
                    // be reassigned safely below.
                    if (DBHelper != null)
                        DBHelper.DisConnect();
                }
                #endregion

                #endregion

                #region 加载入库数据，并形成新数据-
                #region 加载年初行政区数据

                // By default the configured start-of-year layer feeds the overlay; the block below
                // can replace it with the Update result.
                IFeatureLayer oldXzqlayer = sourceHelper.JcXzqLayer;
                string oldXzqPath = parm.PrjInfo.DR_XZQPath;
                // When a separate start-of-year region source is set, it replaces the configured
                // layer with an Update overlay. The result is written to TempGDB/XZQ.
                if (!string.IsNullOrWhiteSpace(oldXzqPath))
                {
                    IWorkspaceAPI DRWorkspaceAPI = null;
                    IFeatureClassAPI drFeatureClassAPI = null;
                    IFeatureLayer drFeatureLayer = null;
                    // The path may point inside a file geodatabase, e.g. "D:\\data\\a.gdb\\XZQ":
                    // everything up to and including ".gdb" is the workspace and the last segment
                    // "XZQ" is the feature class name.
                    if (oldXzqPath.ToLower().Contains(".gdb"))
                    {
                        // IndexOf is taken on the lower-cased copy but applied to the original
                        // string; both have the same length, so the offset is valid.
                        string gdbPath = oldXzqPath.Substring(0, oldXzqPath.ToLower().IndexOf(".gdb"));
                        gdbPath += ".gdb";
                        DRWorkspaceAPI = new WorkspaceAPI(gdbPath, WorkspaceTypeEnum.PersonalGeodatabase);
                        FileInfo finfo = new FileInfo(oldXzqPath);
                        drFeatureClassAPI = DRWorkspaceAPI.OpenFeatureClass(finfo.Name);
                        drFeatureLayer = new FeatureLayerClass() { FeatureClass = drFeatureClassAPI.FeatureClass };
                    }
                    else if (oldXzqPath.ToLower().Contains(".shp"))
                    {
                        // For a shapefile the containing folder is the workspace and the file name
                        // without ".shp" is the class name.
                        FileInfo finfo = new FileInfo(oldXzqPath);
                        Console.WriteLine("Log:正在加载行政区数据" + finfo.Name);
                        IWorkspaceFactory factory = new ShapefileWorkspaceFactoryClass();
                        IWorkspace pWorkspace = factory.OpenFromFile(finfo.DirectoryName, 0);
                        DRWorkspaceAPI = new WorkspaceAPI(pWorkspace);
                        drFeatureClassAPI = DRWorkspaceAPI.OpenFeatureClass2(Path.GetFileNameWithoutExtension(finfo.Name));
                        drFeatureLayer = new FeatureLayerClass() { FeatureClass = drFeatureClassAPI.FeatureClass };
                    }
                    GPParamClass gp = new GPParamClass();
                    gp.FirstFeatureLayer = sourceHelper.JcXzqLayer;
                    gp.SecondFeatureLayer = drFeatureLayer;
                    gp.IsGetOutPutFeature = true;
                    gp.GPType = EnumGPType.Update;
                    gp.OutFeatureClassPath = Path.Combine(TempGDBPath, "XZQ");
                    // Passed by ref, so oldXzqlayer is replaced by the output layer read from
                    // TempGDB/XZQ.
                    GPHelper.Instance.ExeGPForProces(gp, ref oldXzqlayer);
                    oldXzqlayer.Name = "行政区";
                }
                #endregion
                #region 叠加处理
                IFeatureLayer XZQDEGCLayer = null;
                GPParamClass dgParam = new GPParamClass();
                dgParam.FirstFeatureLayer = oldXzqlayer;
                dgParam.GPType = EnumGPType.Dissolve;
                GPHelper.Instance.ExeGPForProces(dgParam, ref XZQDEGCLayer);
                #endregion

                #region 生成新旧地类图斑叠加处理图层
                Console.WriteLine(@"Log:正在处理行政区数据");
                // The order of items in this array is the order the GP step reads its inputs:
                // change-process DLTB layer, XZQ layer, DLTB_NMK layer, temp geodatabase, temp
                // SQLite file, task name "XZQBG".
                IVariantArray hzArr = new VarArrayClass();
                hzArr.Add(sourceHelper.GxgcTBLayer);
                hzArr.Add(oldXzqlayer);
                hzArr.Add(sourceHelper.NmTbLayer);
                hzArr.Add(TempGDBPath);
                hzArr.Add(TempDBPath);
                hzArr.Add("XZQBG");
                GPHelper.Instance.ExeGp(hzArr);
                // The code below expects the GP step to have written XZQGXGC and XZQGX to the temp
                // geodatabase, and XZQGXGC and XZQGXGC_DLTBNM tables to the temp SQLite file.
                wsApi = new WorkspaceAPI(TempGDBPath, WorkspaceTypeEnum.PersonalGeodatabase);
                IFeatureClassAPI gxFeatureClassApi = wsApi.OpenFeatureClass("XZQGXGC");
                ILayer gxLayer = new FeatureLayerClass() { FeatureClass = gxFeatureClassApi.FeatureClass };
                #endregion
                #endregion

                Console.WriteLine("Log:正在生成行政区更新过程数据");

                #region 补全行政区名称

                // All SQL from here to the area step runs against the SQLite copy of the overlay
                // result, not against the geodatabase.
                DBHelper = RDBFactory.CreateDbHelper(TempDBPath, DatabaseType.Sqlite);
                DataTable gxgcTable = DBHelper.ExecuteDatatable(@"temp", string.Format(@"select * from XZQGXGC"), true);
                if (gxgcTable != null)
                {
                    // -1 when the geodatabase class has no XZQMC_1 field; then only the SQLite row
                    // gets the name.
                    int idxXZQMC1 = (gxLayer as IFeatureLayer).FeatureClass.FindField("XZQMC_1");
                    foreach (DataRow dr in gxgcTable.Rows)
                    {
                        // With no dictionary there is nothing to look up, so every row is skipped.
                        if (lstQSDic == null || lstQSDic.Count <= 0) continue;
                        string xzqdm = dr["XZQDM_1"].ToTrim();
                        string XZQMC_1 = dr["XZQMC_1"].ToTrim();
                        // Only rows whose XZQMC_1 is blank are filled; an existing name is never
                        // overwritten.
                        if (!string.IsNullOrWhiteSpace(XZQMC_1)) continue;
                        DataDicTionary model = lstQSDic.FirstOrDefault(d => d.CODE == xzqdm);
                        if (model != null)
                        {
                            XZQMC_1 = model.NAME;
                        }
                        int objectid = dr["OBJECTID"].ToInt();
                        // Single quotes are doubled for SQL, e.g. a name "a'b" is written as
                        // 'a''b'. When no dictionary entry matches, an empty string is written.
                        DBHelper.ExecuteSQL(string.Format(@"update XZQGXGC set XZQMC_1='{0}' where OBJECTID={1}", (XZQMC_1 ?? string.Empty).Replace("'", "''"), objectid));
                        if (idxXZQMC1 == -1)
                            continue;
                        // The SQLite row and the geodatabase feature are matched by OBJECTID, so
                        // both copies must keep the same ids from the GP step.
                        IFeature pfeature = (gxLayer as IFeatureLayer).FeatureClass.GetFeature(objectid);
                        pfeature.set_Value(idxXZQMC1, XZQMC_1);
                        pfeature.Store();
                    }
                }
                #endregion

                #region 行政区更新界线类型
                // xzqtzlx is taken from XZQGXGC_DLTBNM, grouped per overlay piece, into the new
                // column.
                DBHelper.ExecuteSQL(@"ALTER TABLE XZQGXGC ADD COLUMN xzqtzlx VARCHAR(2);");
                // Pieces linked to a type 2 DLTB record lose their XZQDM_1, XZQMC_1, MSSM_1 and
                // HDMC_1 values.
                DBHelper.ExecuteSQL(@"update XZQGXGC set xzqtzlx='2',XZQDM_1='',XZQMC_1='',mssm_1='',hdmc_1='' where objectid in (
                                        select FID_XZQGXGC from xzqgxgc_dltbnm where xzqtzlx=2 group by FID_XZQGXGC
                                        )");
                // Runs after the type 2 update, so a piece linked to both types ends up as '3' but
                // keeps the blanked _1 fields.
                DBHelper.ExecuteSQL(@"update XZQGXGC set xzqtzlx='3' where objectid in (
                                        select FID_XZQGXGC from xzqgxgc_dltbnm where xzqtzlx=3 group by FID_XZQGXGC
                                        )");



                #endregion

                #region 行政区更新行为，以用于过滤类型一致的数据
                // BGXW '1': any of XZQDM, XZQMC, MSSM or HDMC differs between the two sides. HDMC
                // uses IfNull, so null and '' count as equal.
                DBHelper.ExecuteSQL(@"update XZQGXGC set bgxw='1' where XZQDM != XZQDM_1 or XZQMC != XZQMC_1 or mssm != mssm_1 or IfNull(hdmc,'') != IfNull(hdmc_1,'')");
                // BGXW '2' overrides '1' for any piece whose FID_XZQGX or FID_XZQ source polygon
                // was split into more than one overlay piece.
                DBHelper.ExecuteSQL(@"update XZQGXGC set bgxw='2' where FID_XZQGX in (select FID_XZQGX from XZQGXGC group by FID_XZQGX HAVING count(1)>1) or FID_XZQ in (select FID_XZQ from XZQGXGC group by FID_XZQ HAVING count(1)>1)");
                // BGXW '0' goes only to rows still unset with all four values equal. In SQLite a
                // comparison with NULL on XZQDM, XZQMC or MSSM is neither true nor false, so such
                // rows match neither this rule nor the '1' rule.
                DBHelper.ExecuteSQL(@"update XZQGXGC set bgxw='0' where bgxw is null and XZQDM = XZQDM_1 and XZQMC = XZQMC_1 and mssm = mssm_1 and IfNull(hdmc,'') = IfNull(hdmc_1,'')");
                // Runs last, so '3' overrides any earlier value for type 3 pieces with no
                // start-of-year polygon (FID_XZQ = -1).
                DBHelper.ExecuteSQL(@"update XZQGXGC set bgxw='3' where XZQTZLX='3' and FID_XZQ=-1");
                #endregion

                #region 区分类型
                // Splits the overlay pieces into three groups that drive the feature passes below.
                DataTable table1 = DBHelper.ExecuteDatatable(@"Gc", string.Format(@"select objectid,FID_XZQGX,bgxw,xzqdm,xzqdm_1,mssm,mssm_1,XZQTZLX from XZQGXGC"), true);
                Dictionary<int, int> oldObjectIDs = new Dictionary<int, int>();
                Dictionary<int, int> newObjectIDs = new Dictionary<int, int>();
                Dictionary<int, string> GXAttribute = new Dictionary<int, string>();
                List<string> bgxwTemp = new List<string>();
                if (table1 != null && table1.Rows.Count > 0)
                {
                    foreach (DataRow dr in table1.Rows)
                    {
                        string type = dr["XZQTZLX"].ToTrim();
                        string strBGXW = dr["BGXW"].ToTrim();
                        int objectid = dr["OBJECTID"].ToInt();
                        int fid_gx = dr["FID_XZQGX"].ToInt();
                        // Type 2 or 4 pieces go to newObjectIDs, mapped to their FID_XZQGX, and
                        // their BGXW is kept.
                        if (type == "2" || type == "4")
                        {
                            newObjectIDs.Add(objectid, fid_gx);
                            GXAttribute.Add(objectid, strBGXW);
                        }
                        else
                        {
                            // Unchanged pieces are held back in oldObjectIDs. They are removed
                            // later only if no changed piece shares their region key.
                            if (strBGXW == "0")
                            {
                                oldObjectIDs.Add(objectid, dr["FID_XZQGX"].ToInt());
                                continue;
                            }
                            GXAttribute.Add(objectid, strBGXW);
                            // Both sides' keys are recorded, e.g. XZQDM "123" with MSSM "01" gives
                            // "123_01", so any region touched by a change is kept whole.
                            string szxzqdmgx = dr["XZQDM"].ToTrim() + "_" + dr["MSSM"].ToTrim();
                            string szxzqdm = dr["XZQDM_1"].ToTrim() + "_" + dr["MSSM_1"].ToTrim();
                            if (!bgxwTemp.Contains(szxzqdmgx)) bgxwTemp.Add(szxzqdmgx);
                            if (!bgxwTemp.Contains(szxzqdm)) bgxwTemp.Add(szxzqdm);
                        }
                    }
                }
                #endregion

                #region 更新年初界线数据

                // First cursor pass: writes the final BGXW onto the geodatabase copy of XZQGXGC.
                IFeatureClass gxFeatureClass = (gxLayer as IFeatureLayer).FeatureClass;
                filter = new QueryFilterClass();
                // Only these fields are fetched, so only they can be read or written through this
                // cursor.
                filter.SubFields = "OBJECTID,BGXW,XZQDM,XZQDM_1,MSSM,MSSM_1,XZQMC_1,HDMC_1";
                fCur = gxFeatureClass.Update(filter, true);
                int idxBGXW = gxFeatureClass.FindField("BGXW");
                int idxXZQDM = gxFeatureClass.FindField("XZQDM");
                int idxMSSM = gxFeatureClass.FindField("MSSM");
                int idxXZQDM1 = gxFeatureClass.FindField("XZQDM_1");
                int idxMSSM1 = gxFeatureClass.FindField("MSSM_1");
                int idxXZQMC1_b = gxFeatureClass.FindField("XZQMC_1");
                int idxHDMC1 = gxFeatureClass.FindField("HDMC_1");
                while ((pFeature = fCur.NextFeature()) != null)
                {
                    string xzqdm = pFeature.get_Value(idxXZQDM).ToTrim() + "_" + pFeature.get_Value(idxMSSM).ToTrim();
                    string xzqdm1 = pFeature.get_Value(idxXZQDM1).ToTrim() + "_" + pFeature.get_Value(idxMSSM1).ToTrim();
                    // New pieces keep their BGXW from the SQL step and have every _1 attribute
                    // cleared.
                    if (newObjectIDs.ContainsKey(pFeature.OID))
                    {
                        if (GXAttribute.ContainsKey(pFeature.OID))
                            pFeature.set_Value(idxBGXW, GXAttribute[pFeature.OID]);
                        else
                            pFeature.set_Value(idxBGXW, "1");
                        pFeature.set_Value(idxXZQDM1, "");
                        pFeature.set_Value(idxMSSM1, "");
                        pFeature.set_Value(idxXZQMC1_b, "");
                        pFeature.set_Value(idxHDMC1, "");
                    }
                    else if (oldObjectIDs.ContainsKey(pFeature.OID) && !bgxwTemp.Contains(xzqdm) && !bgxwTemp.Contains(xzqdm1))
                        pFeature.set_Value(idxBGXW, "0");
                    else if (GXAttribute.ContainsKey(pFeature.OID))
                        pFeature.set_Value(idxBGXW, GXAttribute[pFeature.OID]);
                    else
                        pFeature.set_Value(idxBGXW, "1");
                    // Unchanged pieces in an untouched region get '0'. Held-back pieces whose
                    // region has any change fall through to '1', because they were never added to
                    // GXAttribute.
                    fCur.UpdateFeature(pFeature);
                }
                fCur.Flush();
                // The update cursor is released before DeleteSearchedRows runs on the same class.
                if (Marshal.IsComObject(fCur)) Marshal.ReleaseComObject(fCur);
                // Removes every piece marked '0', leaving only the change process records.
                filter = new QueryFilterClass();
                filter.WhereClause = "BGXW = '0'";
                (gxFeatureClass as ITable).DeleteSearchedRows(filter);
                #endregion

                #region 更新年初数据
                // Second pass: trims the XZQGX polygons in the temp geodatabase to the ones that
                // are still needed.
                IWorkspaceAPI drWsApi = new WorkspaceAPI(TempGDBPath, WorkspaceTypeEnum.PersonalGeodatabase);
                IFeatureClassAPI sourceFeatureClass = drWsApi.OpenFeatureClass("XZQGX");
                // filter is the new QueryFilter from the delete above, so an empty WhereClause
                // selects every row with all fields.
                filter.WhereClause = "";
                fCur = sourceFeatureClass.FeatureClass.Update(filter, true);
                // HDMC is used as a scratch marker here; idxBGXW now points at HDMC, not BGXW.
                idxBGXW = sourceFeatureClass.FeatureClass.FindField("HDMC");
                int idxOldXZQDM = sourceFeatureClass.FeatureClass.FindField("XZQDM");
                int idxOldMSSM = sourceFeatureClass.FeatureClass.FindField("MSSM");
                while ((pFeature = fCur.NextFeature()) != null)
                {
                    string xzqdm = pFeature.get_Value(idxOldXZQDM).ToTrim() + "_" + pFeature.get_Value(idxOldMSSM).ToTrim();
                    // A polygon is dropped if its untouched pieces all belong to unchanged
                    // regions, or if it is the FID_XZQGX of a type 2 or 4 piece.
                    if ((oldObjectIDs.ContainsValue(pFeature.OID) && !bgxwTemp.Contains(xzqdm)) || newObjectIDs.ContainsValue(pFeature.OID))
                    {
                        pFeature.set_Value(idxBGXW, "-1");
                        fCur.UpdateFeature(pFeature);
                    }
                }
                fCur.Flush();
                if (Marshal.IsComObject(fCur)) Marshal.ReleaseComObject(fCur);
                // Deletes every polygon marked with "-1" in HDMC.
                filter.WhereClause = "HDMC = '-1'";
                (sourceFeatureClass.FeatureClass as ITable).DeleteSearchedRows(filter);
                #endregion

                #region 面积统一
                // Before-change area per overlay piece: TBMJ from XZQGXGC_DLTBNM summed per
                // FID_XZQGXGC, e.g. 3.5, 0.005 and 2.25 for one piece give 5.75, because values
                // under 0.01 are skipped.
                DataTable temTable = DBHelper.ExecuteDatatable(@"bgmj", @"SELECT FID_XZQGXGC,FID_DLTB_NMK,TBMJ FROM XZQGXGC_DLTBNM", true);
                Dictionary<int, double> dlTbBGTbMj = new Dictionary<int, double>();
                if (temTable != null)
                {
                    foreach (DataRow dr in temTable.Rows)
                    {
                        int fid_xzqgxgc = dr["FID_XZQGXGC"].ToInt();
                        double area = dr["TBMJ"].ToDouble(2);
                        if (area < 0.01)
                            continue;
                        if (dlTbBGTbMj.ContainsKey(fid_xzqgxgc))
                            dlTbBGTbMj[fid_xzqgxgc] = (dlTbBGTbMj[fid_xzqgxgc] + area).ToDouble(2);
                        else
                            dlTbBGTbMj.Add(fid_xzqgxgc, area);
                    }
                }
                // After-change area per target region, grouped by XZQDM_1, XZQMC_1 and MSSM_1
                // instead of by piece.
                DataTable gxTable = DBHelper.ExecuteDatatable(@"BGHMJ", @"SELECT XZQDM_1,XZQMC_1,MSSM_1,FID_DLTB_NMK,TBMJ FROM XZQGXGC_DLTBNM", true);
                Dictionary<string, double> dlTbBGHMj = new Dictionary<string, double>();
                Dictionary<int, double> dlTbBGHMjOID = new Dictionary<int, double>();

                if (gxTable != null)
                {
                    foreach (DataRow dr in gxTable.Rows)
                    {
                        string Dm = dr["XZQDM_1"].ToTrim();
                        string XZQMC_1 = dr["XZQMC_1"].ToTrim();
                        string Mssm = dr["MSSM_1"].ToTrim();
                        if (string.IsNullOrWhiteSpace(XZQMC_1) && lstQSDic != null)
                        {
                            DataDicTionary model = lstQSDic.FirstOrDefault(d => d.CODE == Dm);
                            if (model != null)
                            {
                                XZQMC_1 = model.NAME;
                            }
                        }
                        // Key format is code_name_mssm, e.g. "123_Name_01". When XZQMC_1 is blank
                        // and the dictionary has the code, the dictionary name fills the name
                        // part.
                        string XZQDM_1 = Dm + "_" + XZQMC_1 + "_" + Mssm;
                        int FID_DLTB = dr["FID_DLTB_NMK"].ToInt();
                        double area = dr["TBMJ"].ToDouble(2);
                        if (area < 0.01)
                            continue;
                        // Each DLTB_NMK record is counted once: the first row seen for a
                        // FID_DLTB_NMK wins, and later rows for it are ignored.
                        if (dlTbBGHMjOID.ContainsKey(FID_DLTB))
                            continue;
                        dlTbBGHMjOID.Add(FID_DLTB, area);
                        if (dlTbBGHMj.ContainsKey(XZQDM_1))
                            dlTbBGHMj[XZQDM_1] = (dlTbBGHMj[XZQDM_1] + area).ToDouble(2);
                        else
                            dlTbBGHMj.Add(XZQDM_1, area);

                    }
                }
                // Last use of the temp SQLite connection in this method.
                DBHelper.DisConnect();
                #endregion

                #region 生成变更过程图层数据
                (sourceHelper.GxgcXzqLayer.FeatureClass as ITable).DeleteSearchedRows(null);
                // Filled by GXGCFcToFc and passed on to GXFcToFc, which splits each value on '_'
                // into BSM and DCMJ.
                Dictionary<int, string> keyValuesForMssm = new Dictionary<int, string>();
                // The target XZQGXGC layer is emptied first, so each run fully replaces its
                // content.
                GXGCFcToFc(gxFeatureClass, sourceHelper.GxgcXzqLayer.FeatureClass, dlTbBGTbMj, dlTbBGHMj, parm.PrjInfo.CODE, lstQSDic, ref keyValuesForMssm, sourceHelper);
                #endregion


                #region 生成变更图层数据
                Console.WriteLine(@"Log:正在生成行政区更新数据");
                (sourceHelper.GxXzqLayer.FeatureClass as ITable).DeleteSearchedRows(null);
                // XZQGX in the increment database is rebuilt from the trimmed temp XZQGX polygons.
                GXFcToFc(sourceFeatureClass.FeatureClass, sourceHelper.GxXzqLayer.FeatureClass, keyValuesForMssm, lstQSDic);
                #endregion

                #region 生成界线数据

                filter = new QueryFilterClass();
                // Boundary lines are derived only when at least one change process record was
                // written.
                if (sourceHelper.GxgcXzqLayer.FeatureClass.FeatureCount(filter) > 0)
                {
                    Console.WriteLine(@"Log:正在生成行政区界线更新数据");
                    XZQExtractExe(parm, sourceHelper);
                }
                #endregion

                Console.WriteLine("Log:行政区数据提取完成。耗时：" + GetTime(dtNow));
            }
            catch (Exception ex)
            {
                // All three lines go to the console before the exception is passed on to the
                // thread manager.
                Console.WriteLine("Log:行政区数据提取失败");
                Console.WriteLine("Log:行政区数据提取失败。" + ex.Message);
                Console.WriteLine("Log:行政区数据提取失败。" + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Set by ExeXZQ from CreateTempDB. XZQExtractExe reads it for its own GP output.
        /// </summary>
        private string TempGDBPath = string.Empty;
        /// <summary>
        /// SQLite file beside TempGDBPath, holding the tabular overlay results.
        /// </summary>
        private string TempDBPath = string.Empty;
        private string TempDir = string.Empty;
        /// <summary>
        /// Needed by InsertXZQGXFeature and the BSM helpers for PrjInfo.CODE; null until ExeXZQ
        /// runs.
        /// </summary>
        private IDGParameter IDGParm = null;

        /// <summary>
        /// 将行政区更新数据写入目标要素类，并补全名称、标识码、面积等属性
        /// </summary>
        /// <param name="FeatureClass">源要素类</param>
        /// <param name="pFc">目标要素类</param>
        /// <param name="pGXAttribute">更新属性（标识码_调查面积）</param>
        /// <param name="pQsDic">权属字典</param>
        /// <returns>成功返回true,失败返回false</returns>
        public bool GXFcToFc(IFeatureClass FeatureClass, IFeatureClass pFc, Dictionary<int, string> pGXAttribute, List<DataDicTionary> pQsDic)
        {
            // Bulk copies every feature of FeatureClass into pFc, fills in XZQMC, BSM, DCMJ, JSMJ,
            // YSDM and GXSJ, and returns false only when either class is null.
            IFeatureCursor pCursor = null;
            IFeatureCursor pInsertCursor = null;
            try
            {
                if (FeatureClass == null || pFc == null)
                    return false;
                // Maps target field index to source field index by exact name, so only fields
                // present in both classes are copied.
                Dictionary<int, int> fieldIndexs = new Dictionary<int, int>();
                int index = -1;
                for (int i = 0; i < pFc.Fields.FieldCount; i++)
                {
                    IField field = pFc.Fields.get_Field(i);
                    // Skips the shape field and names containing it (such as SHAPE_Length), the
                    // object id, and read-only fields, since the geodatabase maintains those.
                    if (field.Name == pFc.ShapeFieldName || field.Name.Contains(pFc.ShapeFieldName) || field.Name == pFc.OIDFieldName || !field.Editable)
                        continue;
                    index = FeatureClass.Fields.FindField(field.Name);
                    if (index == -1) continue;
                    fieldIndexs.Add(i, index);
                }
                IFeatureClassLoad pFcLoad = pFc as IFeatureClassLoad;
                // Load-only mode speeds up the bulk insert. It is switched back off after the
                // insert, and on an error too.
                if (pFcLoad != null)
                    pFcLoad.LoadOnlyMode = true;
                // A null filter reads every source feature.
                pCursor = FeatureClass.Search(null, true);
                IFeature feature = null;
                pInsertCursor = pFc.Insert(true);
                // A single buffer is reused for every insert; each attribute is set again per
                // feature.
                IFeatureBuffer buffer = pFc.CreateFeatureBuffer();
                int idxBSM = pFc.FindField("BSM");
                int idxYSDM = pFc.FindField("YSDM");
                int idxXZQDM = pFc.FindField("XZQDM");
                int idxXZQMC = pFc.FindField("XZQMC");
                int idxDCMJ = pFc.FindField("DCMJ");
                int idxJSMJ = pFc.FindField("JSMJ");
                int idxGXSJ = pFc.FindField("GXSJ");
                while ((feature = pCursor.NextFeature()) != null)
                {
                    buffer.Shape = feature.ShapeCopy;
                    foreach (int key in fieldIndexs.Keys)
                    {
                        buffer.set_Value(key, feature.get_Value(fieldIndexs[key]));
                    }
                    if (pQsDic != null)
                    {
                        // When the dictionary has the buffer's XZQDM code, its NAME replaces the
                        // copied XZQMC.
                        DataDicTionary model = pQsDic.FirstOrDefault(d => d.CODE == buffer.get_Value(idxXZQDM).ToTrim());
                        if (model != null)
                        {
                            buffer.set_Value(idxXZQMC, model.NAME);
                        }
                    }
                    if (pGXAttribute != null && pGXAttribute.ContainsKey(feature.OID))
                    {
                        // The value must be "BSM_DCMJ", e.g. "123_45.6" sets BSM "123" and DCMJ
                        // "45.6". A value without '_' makes values[1] fail.
                        string[] values = pGXAttribute[feature.OID].Split('_');
                        buffer.set_Value(idxBSM, values[0]);
                        buffer.set_Value(idxDCMJ, values[1]);
                    }
                    // JSMJ is recomputed from the geometry by IPolygonExtension.GetEllipseArea
                    // rather than copied.
                    buffer.set_Value(idxJSMJ, IPolygonExtension.GetEllipseArea(feature.ShapeCopy));
                    buffer.set_Value(idxYSDM, "1000600100");
                    if (idxGXSJ != -1)
                    {
                        // GXSJ is the last day of the previous calendar year, e.g. a run in 2024
                        // stores 2023-12-31.
                        buffer.set_Value(idxGXSJ, new DateTime(DateTime.Now.Year - 1, 12, 31));
                    }
                    pInsertCursor.InsertFeature(buffer);
                }
                // The search cursor is released and the insert cursor flushed before load-only
                // mode is turned off.
                if (Marshal.IsComObject(pCursor)) Marshal.ReleaseComObject(pCursor);
                pInsertCursor.Flush();
                if (Marshal.IsComObject(pInsertCursor)) Marshal.ReleaseComObject(pInsertCursor);
                if (pFcLoad != null)
                    pFcLoad.LoadOnlyMode = false;
                return true;
            }
            catch (Exception)
            {
                // Load-only mode is reset before the exception is passed on, so pFc is left
                // usable.
                if (pFc is IFeatureClassLoad)
                    (pFc as IFeatureClassLoad).LoadOnlyMode = false;
                throw;
            }
        }

        /// <summary>
        /// 打开行政区数据库并生成行政区图层数据
        /// </summary>
        /// <param name="parm">IDG输入参数</param>
        /// <returns>成功返回行政区数据LayerHelper，失败返回null</returns>
        public DBLayerSourceHelper OpenDB(IDGParameter parm)
        {
            // Opens the three project databases and the layers the extraction needs. Every failure
            // is raised as an exception, never returned as null.
            DBLayerSourceHelper pLayerSourceHelper = new DBLayerSourceHelper();
            try
            {
                #region 图层配置文件
                LayerCfg curProj = null;
                // TempData holds a Base64 string of the serialized LayerCfg tree, decoded with the
                // system default encoding before deserializing.
                if (parm.PrjInfo != null && !string.IsNullOrWhiteSpace(parm.PrjInfo.TempData))
                {
                    byte[] ZbstrBuffer = Convert.FromBase64String(parm.PrjInfo.TempData);
                    string strTempData = Encoding.Default.GetString(ZbstrBuffer);
                    curProj = SerializeAPI.DeserializeToObject<LayerCfg>(strTempData);
                }
                if (curProj == null)
                {
                    throw new Exception("Err:获取图层信息失败！");
                }
                #endregion
                string BGPath = parm.PrjInfo.BGDatabase;
                string ZLPath = parm.PrjInfo.ZLDatabase;
                string NMPath = parm.PrjInfo.NMDatabase;
                // The BG and ZL workspaces are checked for a null workspace; the NM workspace
                // opened below is not.
                pLayerSourceHelper.BgWsAPI = new WorkspaceAPI(BGPath, WorkspaceTypeEnum.PersonalGeodatabase);
                if (pLayerSourceHelper.BgWsAPI.CurrentWorkspace == null)
                {
                    throw new Exception("Err:打开变更数据库失败！");
                }
                pLayerSourceHelper.ZlWsAPI = new WorkspaceAPI(ZLPath, WorkspaceTypeEnum.PersonalGeodatabase);
                if (pLayerSourceHelper.ZlWsAPI.CurrentWorkspace == null)
                {
                    throw new Exception("Err:打开增量数据库失败！");
                }
                pLayerSourceHelper.NmWsAPI = new WorkspaceAPI(NMPath, WorkspaceTypeEnum.PersonalGeodatabase);

                #region 年初数据
                // The start-of-year layers are looked up by name under the top-level config entry
                // "年初数据".
                LayerCfg CFG = curProj.Layers.FirstOrDefault(f => f.LayerName == "年初数据");
                if (CFG == null)
                {
                    throw new Exception("Err:获取年初数据库失败！");
                }
                // GetAllItem returns the entries nested under that entry; the two names below must
                // match them exactly.
                List<LayerCfg> items = CFG.GetAllItem();
                #region 行政区
                LayerCfg layerCfg = items.FirstOrDefault(f => f.LayerName == "行政区");
                pLayerSourceHelper.JcXzqLayer = OpenLayer(layerCfg);
                if (pLayerSourceHelper.JcXzqLayer == null)
                    throw new Exception("Err:获取年初行政区数据失败！");

                #endregion

                #region 行政区界线

                LayerCfg layerCfg2 = items.FirstOrDefault(f => f.LayerName == "行政区界线");
                pLayerSourceHelper.JcXzqJxLayer = OpenLayer(layerCfg2);
                if (pLayerSourceHelper.JcXzqJxLayer == null)
                    throw new Exception("Err:获取年初行政区界线数据失败！");
                #endregion
                #endregion

                // The four change layers are opened by class name from the ZL workspace; XZQGX,
                // XZQGXGC and XZQJXGX are the targets that ExeXZQ and XZQExtractExe clear and
                // rewrite.
                pLayerSourceHelper.GxXzqLayer = OpenLayer(pLayerSourceHelper.ZlWsAPI, "XZQGX");
                pLayerSourceHelper.GxgcXzqLayer = OpenLayer(pLayerSourceHelper.ZlWsAPI, "XZQGXGC");
                pLayerSourceHelper.GxXzqJxLayer = OpenLayer(pLayerSourceHelper.ZlWsAPI, "XZQJXGX");
                pLayerSourceHelper.GxgcTBLayer = OpenLayer(pLayerSourceHelper.ZlWsAPI, "DLTBGXGC");
                // DLTB_NMK comes from the NM workspace and is opened only when the helper does not
                // already hold it.
                if (pLayerSourceHelper.NmTbLayer == null)
                    pLayerSourceHelper.NmTbLayer = OpenLayer(pLayerSourceHelper.NmWsAPI, "DLTB_NMK");
                return pLayerSourceHelper;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region 行政区数据提取

        /// <summary>
        /// 行政区界线数据提取
        /// </summary>
        /// <param name="pParm">IDG输入参数</param>
        /// <param name="pLayerSourceHelper">行政区数据LayerHelper</param>
        public void XZQExtractExe(IDGParameter pParm, DBLayerSourceHelper pLayerSourceHelper)
        {
            bool isTest = false;
            try
            {

                // With no change process polygons there are no changed boundaries to derive.
                if (pLayerSourceHelper.GxgcXzqLayer.FeatureClass.FeatureCount(null) == 0)
                    return;
                #region 面状分类图斑、影响分类统计
                #region 生成新数据图斑叠加处理图层
                // Inputs in the order the GP step reads them: XZQGX, XZQGXGC, start-of-year XZQ,
                // temp geodatabase, task name "XZQJX". It is expected to write GXTB and
                // XZQGXGCJX_Unsplit to the temp geodatabase.
                IVariantArray hzArr = new VarArrayClass();
                hzArr.Add(pLayerSourceHelper.GxXzqLayer);
                hzArr.Add(pLayerSourceHelper.GxgcXzqLayer);
                hzArr.Add(pLayerSourceHelper.JcXzqLayer);
                hzArr.Add(TempGDBPath);
                hzArr.Add("XZQJX");
                GPHelper.Instance.ExeGp(hzArr);
                IWorkspaceAPI TempWsAPi = new WorkspaceAPI(TempGDBPath, WorkspaceTypeEnum.PersonalGeodatabase);
                IFeatureClassAPI fcApi = TempWsAPi.OpenFeatureClass("GXTB");
                IFeatureClassAPI xzqjxgxunsplittApi = TempWsAPi.OpenFeatureClass("XZQGXGCJX_Unsplit");
                // valuePairs maps a GXTB OBJECTID to its "XZQDM_MSSM" key; valuePairs2 maps it to
                // its IsJCTB text. Both are read through a line's LEFT_FID and RIGHT_FID.
                Dictionary<int, string> valuePairs = new Dictionary<int, string>();
                Dictionary<int, string> valuePairs2 = new Dictionary<int, string>();
                int idxSourceOBJECTID = fcApi.FeatureClass.Fields.FindField("OBJECTID");
                int idxXZQDM = fcApi.FeatureClass.Fields.FindField("XZQDM");
                int idxMSSM = fcApi.FeatureClass.Fields.FindField("MSSM");
                int idxIsJCTB = fcApi.FeatureClass.Fields.FindField("IsJCTB");
                IFeatureCursor pfeaturecursor = fcApi.FeatureClass.Search(null, true);
                IFeature feature = null;
                while ((feature = pfeaturecursor.NextFeature()) != null)
                {
                    if (idxSourceOBJECTID == -1)
                        continue;
                    // OBJECTID 0 is never stored, so a line side pointing at id 0 has no entry in
                    // either map.
                    int OBJECTID = int.Parse(feature.get_Value(idxSourceOBJECTID).ToString());
                    string MSSM = string.Empty;
                    if (idxMSSM != -1)
                    {
                        MSSM = feature.get_Value(idxMSSM).ToTrim();
                    }
                    if (idxXZQDM != -1)
                    {
                        string szValue = feature.get_Value(idxXZQDM).ToString() + "_" + MSSM;
                        if (OBJECTID != 0)
                            valuePairs.Add(OBJECTID, szValue);
                    }
                    if (idxIsJCTB != -1)
                    {
                        string isJCTB = feature.get_Value(idxIsJCTB).ToString();
                        if (OBJECTID != 0)
                            valuePairs2.Add(OBJECTID, isJCTB);
                    }
                    if (Marshal.IsComObject(feature)) Marshal.ReleaseComObject(feature);
                }
                if (Marshal.IsComObject(pfeaturecursor)) Marshal.ReleaseComObject(pfeaturecursor);
                // XZQJXGX is emptied, so every line in it comes from this run.
                IFeatureClass pTargetFeatureClass = pLayerSourceHelper.GxXzqJxLayer.FeatureClass;
                ITable ptbl = pTargetFeatureClass as ITable;
                ptbl.DeleteSearchedRows(null);
                // LEFT_FID and RIGHT_FID name the GXTB polygon on each side of a line; -1 means no
                // polygon on that side.
                int idxLeft = xzqjxgxunsplittApi.FeatureClass.Fields.FindField("LEFT_FID");
                int idxRight = xzqjxgxunsplittApi.FeatureClass.Fields.FindField("RIGHT_FID");
                int idxlength = xzqjxgxunsplittApi.FeatureClass.Fields.FindField("SHAPE_LENGTH");
                IFeatureCursor sourceCursor = xzqjxgxunsplittApi.FeatureClass.Search(null, true);
                IFeature sourceFeature = null;

                // lstBuffers holds ids of start-of-year lines already copied, so a line crossed by
                // several new segments is written once.
                List<int> lstBuffers = new List<int>();
                // unComparedOID starts as every start-of-year line found by Identify2 along any
                // XZQGX polygon. Lines still in it at the end are copied unchanged with BGXW 0.
                List<int> unComparedOID = new List<int>();
                IFeatureCursor dlxzqgxCursor = pLayerSourceHelper.GxXzqLayer.FeatureClass.Search(null, true);
                IFeature dlxzqgxFeature = null;
                while ((dlxzqgxFeature = dlxzqgxCursor.NextFeature()) != null)
                {
                    List<IFeature> tempIfeatures = FeatureAPI.Identify2(dlxzqgxFeature.ShapeCopy, pLayerSourceHelper.JcXzqJxLayer);
                    foreach (IFeature itemfeature in tempIfeatures)
                    {
                        if (!unComparedOID.Contains(itemfeature.OID))
                            unComparedOID.Add(itemfeature.OID);
                    }
                }
                if (Marshal.IsComObject(dlxzqgxCursor)) Marshal.ReleaseComObject(dlxzqgxCursor);

                #region 处理缓冲区界线有多条线叠加的问题
                // Split pass: each line's start point is looked up in the same class. When fewer
                // than three lines are found there, every other line found is split at that point,
                // so junctions become segment ends. Failed splits are ignored.
                while ((sourceFeature = sourceCursor.NextFeature()) != null)
                {
                    IPolyline pPolyline = sourceFeature.ShapeCopy as IPolyline;
                    IPoint fpoint = pPolyline.FromPoint;
                    IPoint TopPoint = fpoint;
                    FeatureLayerClass pOldScourceLayer = new FeatureLayerClass();
                    pOldScourceLayer.FeatureClass = xzqjxgxunsplittApi.FeatureClass;
                    pOldScourceLayer.SpatialReference = (xzqjxgxunsplittApi.FeatureClass as IGeoDataset).SpatialReference;
                    List<IFeature> lstNewFeatures = FeatureAPI.Identify2(TopPoint, pOldScourceLayer);
                    if (lstNewFeatures.Count < 3)
                    {
                        foreach (IFeature cmpfeature in lstNewFeatures)
                        {
                            if (cmpfeature.OID == sourceFeature.OID)
                                continue;
                            try
                            {
                                IFeatureEdit tempfeatureEdit = cmpfeature as IFeatureEdit;
                                tempfeatureEdit.Split(fpoint);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                #endregion
                #endregion

                #region 插入两边为空的行政区界线
                if (isTest)
                {
                    pfeaturecursor = pLayerSourceHelper.JcXzqJxLayer.FeatureClass.Search(null, true);
                    while ((feature = pfeaturecursor.NextFeature()) != null)
                    {
                        string sJXLX = feature.get_Value(feature.Fields.FindField("JXLX")).ToString();
                        string sJXXZ = feature.get_Value(feature.Fields.FindField("JXXZ")).ToString();
                        InsertXZQGXFeature(feature, 0, sJXLX, sJXXZ, pLayerSourceHelper.JcXzqJxLayer.FeatureClass, pTargetFeatureClass);
                        if (unComparedOID.Contains(feature.OID))
                            unComparedOID.Remove(feature.OID);
                    }
                }
                #endregion

                // The cursor is reopened so the loop below sees the segments made by the split
                // pass.
                if (Marshal.IsComObject(sourceCursor)) Marshal.ReleaseComObject(sourceCursor);
                sourceCursor = xzqjxgxunsplittApi.FeatureClass.Search(null, true);
                while ((sourceFeature = sourceCursor.NextFeature()) != null)
                {
                    // Without both side fields no line can be classified, so every line is
                    // skipped.
                    if (idxLeft == -1 || idxRight == -1)
                        continue;
                    // Start-of-year lines overlapping this segment decide whether it is kept,
                    // copied or added as new.
                    List<IFeature> tempIfeatures = FeatureAPI.Identify2(sourceFeature.ShapeCopy, pLayerSourceHelper.JcXzqJxLayer);
                    int leftfeatureSZ = int.Parse(sourceFeature.get_Value(idxLeft).ToString());
                    int rightfeatureSZ = int.Parse(sourceFeature.get_Value(idxRight).ToString());
                    double pLength = sourceFeature.get_Value(idxlength).ToDouble(2);
                    // A side with no polygon gets code "" and IsJCTB "0"; any other FID must exist
                    // in both maps.
                    string leftOldValue = leftfeatureSZ == -1 ? "" : valuePairs[leftfeatureSZ];
                    string rightOldValue = rightfeatureSZ == -1 ? "" : valuePairs[rightfeatureSZ];
                    string leftOldValue2 = leftfeatureSZ == -1 ? "0" : valuePairs2[leftfeatureSZ];
                    string rightOldValue2 = rightfeatureSZ == -1 ? "0" : valuePairs2[rightfeatureSZ];
                    string JXType = string.Empty;

                    #region 这样处理是因为影响分类图斑在图斑合并的时候会把粉碎或者合并的线不合并
                    // Both sides have a non-blank IsJCTB (an outside side counts, since it gets
                    // "0") and several old lines overlap. Those old lines are only struck from
                    // unComparedOID, so none of them is copied and nothing is inserted for this
                    // segment.
                    if ((!string.IsNullOrWhiteSpace(leftOldValue2) && !string.IsNullOrWhiteSpace(rightOldValue2)) && tempIfeatures.Count > 1)
                    {
                        foreach (IFeature item in tempIfeatures)
                        {
                            if (unComparedOID.Contains(item.OID))
                                unComparedOID.Remove(item.OID);
                        }
                    }
                    #endregion

                    #region 这样处理是因为影响分类图斑在粉碎或者合并图斑的时候会把原先正常的界线也粉碎了，需要还原过来
                    else
                    {
                        #region 集合比较
                        // JXType is chosen by comparing the two side keys with underscores
                        // removed. Equal lengths compare prefixes; different lengths mean one side
                        // is outside or the keys differ in form.
                        if (leftOldValue.Replace("_", "").Length == rightOldValue.Replace("_", "").Length)
                        {
                            // Short keys, e.g. "_" on both sides, give no type.
                            if (leftOldValue.Length < 6)
                            {
                                JXType = "";
                            }
                            else if (leftOldValue.Substring(0, 6) != rightOldValue.Substring(0, 6))
                            {
                                // Different first six characters give "650200", e.g. "111111xxx…"
                                // against "222222xxx…".
                                JXType = "650200";
                            }
                            else if (leftOldValue.Substring(0, 9) == rightOldValue.Substring(0, 9))
                            {
                                // Same first nine characters give no type, e.g. "123456789012_01"
                                // against "123456789012_02".
                                JXType = "";
                            }
                            else
                            {
                                // Same first six but different first nine, e.g. "123456789…"
                                // against "123456788…", gives "660200".
                                JXType = "660200";
                            }
                        }
                        else
                        {
                            // Either key containing "_01" gives "250202". Otherwise "650200", e.g.
                            // "" (outside) against "123456789012_02".
                            if (rightOldValue.Contains("_01") || leftOldValue.Contains("_01"))
                            {
                                JXType = "250202";
                            }
                            else if (rightOldValue == "_" && leftOldValue =="_")
                            {
                                JXType = "";
                            }
                            else
                            {
                                JXType = "650200";
                            }
                        }
                        #endregion

                        #region 属性比较
                        if (isTest)
                        {
                            InsertXZQGXFeature(sourceFeature, 3, JXType, "600001", pLayerSourceHelper.JcXzqJxLayer.FeatureClass, pTargetFeatureClass);
                        }
                        else if (tempIfeatures.Count > 1)
                        {
                            // Every overlapping old line is copied once with its own JXLX and
                            // JXXZ. The segment itself is added as BGXW 3 only when a type was
                            // found.
                            foreach (IFeature item in tempIfeatures)
                            {
                                if (lstBuffers.Contains(item.OID))
                                    continue;
                                lstBuffers.Add(item.OID);
                                string strJXLX = item.get_Value(item.Fields.FindField("JXLX")).ToString();
                                string strJXXZ = item.get_Value(item.Fields.FindField("JXXZ")).ToString();
                                InsertXZQGXFeature(item, 0, strJXLX, strJXXZ, pLayerSourceHelper.JcXzqJxLayer.FeatureClass, pTargetFeatureClass);
                                if (unComparedOID.Contains(item.OID))
                                    unComparedOID.Remove(item.OID);
                            }
                            if (!string.IsNullOrWhiteSpace(JXType))
                                InsertXZQGXFeature(sourceFeature, 3, JXType, "600001", pLayerSourceHelper.JcXzqJxLayer.FeatureClass, pTargetFeatureClass);
                            // Skips the single-line handling below, which only applies when
                            // exactly one old line overlaps.
                            continue;
                        }
                        else if (tempIfeatures.Count == 0)
                        {
                            // No old line here, so a typed segment is always a new BGXW 3 line
                            // with JXXZ "600001".
                            if (!string.IsNullOrWhiteSpace(JXType))
                                InsertXZQGXFeature(sourceFeature, 3, JXType, "600001", pLayerSourceHelper.JcXzqJxLayer.FeatureClass, pTargetFeatureClass);
                        }
                        else
                        {
                            // Exactly one old line overlaps; its JXLX, JXXZ and length decide the
                            // outcome.
                            IFeature tempifeducial = tempIfeatures[0];
                            string JXLX = tempifeducial.get_Value(tempifeducial.Fields.FindField("JXLX")).ToString();
                            string JXXZ = tempifeducial.get_Value(tempifeducial.Fields.FindField("JXXZ")).ToString();
                            double plength2 = tempifeducial.get_Value(tempifeducial.Fields.FindField("SHAPE_LENGTH")).ToDouble(2);
                            // No type for the segment: the old line is copied once as it is, with
                            // BGXW 0.
                            if (string.IsNullOrWhiteSpace(JXType))
                            {
                                if (!lstBuffers.Contains(tempifeducial.OID))
                                {
                                    lstBuffers.Add(tempifeducial.OID);
                                    InsertXZQGXFeature(tempifeducial, 0, JXLX, JXXZ, pLayerSourceHelper.JcXzqJxLayer.FeatureClass, pTargetFeatureClass);
                                    if (unComparedOID.Contains(tempifeducial.OID))
                                        unComparedOID.Remove(tempifeducial.OID);
                                }
                            }
                            else
                            {
                                if (pLength == plength2)
                                {
                                    // Same length and type, with IsJCTB on both sides: nothing is
                                    // written here. The old line stays in unComparedOID and is
                                    // copied with BGXW 0 at the end.
                                    if ((!string.IsNullOrWhiteSpace(leftOldValue2) && !string.IsNullOrWhiteSpace(rightOldValue2)) && JXLX == JXType)
                                    {
                                        continue;
                                    }
                                    if (JXType == JXLX)//这样处理是为了应对图斑修改未重新生成分类图斑的情况，如果正常生成的图斑不会出现这情况
                                    {
                                        // Same length and type but blank IsJCTB on a side: the old
                                        // line is written with BGXW 4 and struck from the final
                                        // copy list.
                                        InsertXZQGXFeature(tempifeducial, 4, JXLX, JXXZ, pLayerSourceHelper.JcXzqJxLayer.FeatureClass, pTargetFeatureClass);
                                        if (unComparedOID.Contains(tempifeducial.OID))
                                            unComparedOID.Remove(tempifeducial.OID);
                                    }
                                    else//这样处理是为了应对图斑修改未重新生成分类图斑的情况，如果正常生成的图斑不会出现这情况
                                    {
                                        if (!lstBuffers.Contains(tempifeducial.OID))
                                        {
                                            lstBuffers.Add(tempifeducial.OID);
                                            InsertXZQGXFeature(tempifeducial, 0, JXLX, JXXZ, pLayerSourceHelper.JcXzqJxLayer.FeatureClass, pTargetFeatureClass);
                                            if (unComparedOID.Contains(tempifeducial.OID))
                                                unComparedOID.Remove(tempifeducial.OID);
                                        }
                                        // The new segment keeps the old line's JXXZ but gets the
                                        // new JXType and BGXW 3.
                                        InsertXZQGXFeature(sourceFeature, 3, JXType, JXXZ, pLayerSourceHelper.JcXzqJxLayer.FeatureClass, pTargetFeatureClass);
                                    }
                                }
                                else
                                {
                                    // Different length: the old line is copied once with BGXW 0,
                                    // and the segment is added as a new BGXW 3 line with the old
                                    // JXXZ.
                                    if (!lstBuffers.Contains(tempifeducial.OID))
                                    {
                                        lstBuffers.Add(tempifeducial.OID);
                                        InsertXZQGXFeature(tempifeducial, 0, JXLX, JXXZ, pLayerSourceHelper.JcXzqJxLayer.FeatureClass, pTargetFeatureClass);
                                        if (unComparedOID.Contains(tempifeducial.OID))
                                            unComparedOID.Remove(tempifeducial.OID);
                                    }
                                    InsertXZQGXFeature(sourceFeature, 3, JXType, JXXZ, pLayerSourceHelper.JcXzqJxLayer.FeatureClass, pTargetFeatureClass);
                                }
                            }
                        }
                        #endregion
                    }
                    #endregion

                }
                #endregion
                #region 生成原有界线
                // Old lines never matched above are copied unchanged with BGXW 0.
                // InsertXZQGXFeature skips any whose geometry is already in the target.
                foreach (int key in unComparedOID)
                {
                    IFeature pFeature = pLayerSourceHelper.JcXzqJxLayer.FeatureClass.GetFeature(key);
                    string sJXLX = pFeature.get_Value(pFeature.Fields.FindField("JXLX")).ToString();
                    string sJXXZ = pFeature.get_Value(pFeature.Fields.FindField("JXXZ")).ToString();
                    InsertXZQGXFeature(pFeature, 0, sJXLX, sJXXZ, pLayerSourceHelper.JcXzqJxLayer.FeatureClass, pTargetFeatureClass);
                }
                #endregion
            }

            catch (Exception ex)
            {

                LogAPI.Debug("行政区数据提取发生异常！异常信息如下：");
                LogAPI.Debug(ex);
                LogAPI.Debug("异常信息结束");
                throw;
            }
        }
        /// <summary>
        /// 基础村级调查区界线变更过程图层数据拷贝到临时库村级调查区变更层
        /// </summary>
        /// <param name="jcfeatures">基础村级调查区界线数据</param>
        /// <param name="gxfeatureClass">临时库村级调查区变更层</param>
        /// <param name="pFilter">过滤器</param>
        private void JCXZQInsertGX(List<IFeature> jcfeatures, IFeatureClass gxfeatureClass, IQueryFilter pFilter)
        {
            // Copies a list of start-of-year features into gxfeatureClass and marks each with
            // IsJCTB "1". Errors are logged and not thrown.
            IFeatureCursor gxUpCur = null;
            try
            {
                //根据属性名称设置基础表与临时库表属性关系
                Dictionary<int, int> fieldlist = new Dictionary<int, int>();
                // Fields are matched against the first feature only, by name and then by the
                // target's alias name, so every feature in the list must share that schema.
                for (int i = 0; i < gxfeatureClass.Fields.FieldCount; i++)
                {
                    IField field = gxfeatureClass.Fields.get_Field(i);
                    if (field.Name == gxfeatureClass.ShapeFieldName || field.Name.Contains(gxfeatureClass.ShapeFieldName) || field.Name == gxfeatureClass.OIDFieldName || !field.Editable)
                        continue;
                    int index = -1;

                    // An empty list makes jcfeatures[0] throw; the catch below logs it and nothing
                    // is inserted.
                    index = jcfeatures[0].Fields.FindField(field.Name);//若所有的属性名称相同，用来执行这条语句可以节省时间
                    if (index == -1)
                        index = jcfeatures[0].Fields.FindField(field.AliasName);
                    if (index == -1) continue;
                    fieldlist.Add(i, index);
                }

                //属性设置完毕并且至少存在基础表有而增量表没有的属性，才会执行追加的操作
                if (fieldlist.Count != 0)
                {
                    // One buffer and one insert cursor serve every feature; all inserts are
                    // flushed together after the loop.
                    IFeatureBuffer gxfb = gxfeatureClass.CreateFeatureBuffer();
                    gxUpCur = gxfeatureClass.Insert(true);
                    int idxIsJCTB = gxfeatureClass.FindField("IsJCTB");
                    for (int i = 0; i < jcfeatures.Count; i++)
                    {
                        IFeature jcfeature = jcfeatures[i];
                        gxfb.Shape = jcfeature.ShapeCopy;
                        foreach (int key in fieldlist.Keys)
                        {
                            if (string.IsNullOrWhiteSpace(jcfeature.get_Value(fieldlist[key]).ToTrim()))
                                gxfb.set_Value(key, System.DBNull.Value);
                            gxfb.set_Value(key, jcfeature.get_Value(fieldlist[key]));
                        }
                        if (idxIsJCTB != -1)
                        {
                            gxfb.set_Value(idxIsJCTB, "1");
                        }
                        gxUpCur.InsertFeature(gxfb);
                    }
                    gxUpCur.Flush();
                }
            }
            catch (Exception ex)
            {
                LogAPI.Debug("基础村级调查区向临时库村级调查区更新层插入数据失败:" + ex.Message);
            }
        }

        /// <summary>
        /// 行政区变化图斑与临时库中的行政区变化图斑数据做最大值合并
        /// </summary>
        /// <param name="gxgcfeatureClass">基础行政区变化图斑数据</param>
        /// <param name="gxfeatureClass">临时库行政区变化图斑更新层</param>
        /// <param name="pFilter">过滤器</param>
        private void XZQGXMSInsertGX(IFeatureClass gxgcfeatureClass, IFeatureClass gxfeatureClass, IQueryFilter pFilter)
        {
            // Copies filtered features from gxgcfeatureClass into gxfeatureClass. Each target
            // field is taken from the source field with the same name prefixed by "BGH".
            IFeatureCursor gxUpCur = null;
            IFeatureCursor jcCur = null;
            try
            {
                //根据属性名称设置基础表与临时库表属性关系
                Dictionary<int, int> fieldlist = new Dictionary<int, int>();
                for (int i = 0; i < gxfeatureClass.Fields.FieldCount; i++)
                {
                    IField field = gxfeatureClass.Fields.get_Field(i);
                    if (field.Name == gxfeatureClass.ShapeFieldName || field.Name.Contains(gxfeatureClass.ShapeFieldName) || field.Name == gxfeatureClass.OIDFieldName || !field.Editable)
                        continue;
                    int index = -1;
                    // E.g. target field XZQDM reads source field BGHXZQDM; target fields with no
                    // such source field are left unset.
                    string jcFieldName = "BGH" + field.Name;
                    index = gxgcfeatureClass.Fields.FindField(jcFieldName);
                    if (index == -1)
                        continue;
                    fieldlist.Add(i, index);
                }

                //属性设置完毕并且至少存在基础表有而增量表没有的属性，才会执行追加的操作
                if (fieldlist.Count != 0)
                {
                    IFeatureBuffer gxfb = gxfeatureClass.CreateFeatureBuffer();
                    gxUpCur = gxfeatureClass.Insert(true);
                    int idxIsJCTB = gxfeatureClass.FindField("IsJCTB");
                    IFeature jcfeature = null;
                    // Only features matching pFilter are copied; each one is released after
                    // insert.
                    jcCur = gxgcfeatureClass.Search(pFilter, true);
                    while ((jcfeature = jcCur.NextFeature()) != null)
                    {
                        gxfb.Shape = jcfeature.ShapeCopy;
                        foreach (int key in fieldlist.Keys)
                        {
                            if (string.IsNullOrWhiteSpace(jcfeature.get_Value(fieldlist[key]).ToTrim()))
                                gxfb.set_Value(key, System.DBNull.Value);
                            gxfb.set_Value(key, jcfeature.get_Value(fieldlist[key]));
                        }
                        gxUpCur.InsertFeature(gxfb);
                        if (Marshal.IsComObject(jcfeature)) Marshal.ReleaseComObject(jcfeature);
                    }
                    gxUpCur.Flush();
                }
            }
            catch (Exception ex)
            {

                // Failures are logged and not rethrown, so the caller sees no error.
                LogAPI.Debug("基础行政区向临时库行政区更新层插入数据失败:" + ex.Message);
            }
        }

        /// <summary>
        /// 生成村级调查界线更新层数据
        /// </summary>
        /// <param name="pGXJX">行政区界线数据</param>
        /// <param name="BGXW">变更行为</param>
        /// <param name="JXLX">界线类型</param>
        /// <param name="JXXZ">界线性质</param>
        /// <param name="JC_XZQJX">基础库村级调查界线</param>
        /// <param name="XZQJXGX">临时库村级调查界线更新层</param>
        public void InsertXZQGXFeature(IFeature pGXJX, int BGXW, string JXLX, string JXXZ, IFeatureClass JC_XZQJX, IFeatureClass XZQJXGX)
        {
            // Writes one boundary line into XZQJXGX with the given BGXW, JXLX and JXXZ, unless an
            // equal geometry is already there.
            IFeatureCursor gxCur = null;
            IFeatureBuffer gxfb = null;
            try
            {
                #region 渣土处理

                // flog stays true unless an equal line is found, and only then is the line
                // inserted.
                bool flog = true;
                IGeometry jclineGeomery = pGXJX.Shape;
                FeatureLayerClass tempDlxzqgxClass = new FeatureLayerClass();
                tempDlxzqgxClass.FeatureClass = XZQJXGX;
                // Candidates are target lines that FeatureAPI.Identify2 finds for this shape;
                // equality is then checked with GetEqual in both directions.
                List<IFeature> tempOldFeatures = FeatureAPI.Identify2(jclineGeomery, tempDlxzqgxClass);

                if (tempOldFeatures.Count > 0)
                {

                    foreach (IFeature selectSill in tempOldFeatures)
                    {
                        // Only BGXW 3 lines skip the duplicate check, so new lines are always
                        // written while copied lines are written at most once per geometry.
                        if (FeatureAPI.GetEqual(selectSill.ShapeCopy, pGXJX.Shape)
                            && FeatureAPI.GetEqual(pGXJX.Shape, selectSill.ShapeCopy)
                            && BGXW != 3)
                        {
                            flog = false;
                            break;
                        }
                    }
                }
                #endregion
                if (flog)
                {

                    // The counter is set on the first insert from the highest BSM in both classes;
                    // after that it counts up in memory.
                    if (string.IsNullOrWhiteSpace(strXZQJXMaxBSM))
                    {
                        strXZQJXMaxBSM = SetMaxBSM(JC_XZQJX, XZQJXGX);
                        // A result not starting with the project CODE restarts numbering at CODE +
                        // "1220" + "00000001".
                        if (!strXZQJXMaxBSM.StartsWith(IDGParm.PrjInfo.CODE))
                            strXZQJXMaxBSM = IDGParm.PrjInfo.CODE + "1220" + "1".PadLeft(8, '0');
                    }
                    else
                    {
                        // With a 6-character CODE, e.g. "123456122000000001": chars 6–9 "1220" are
                        // kept, Substring(9) "000000001" parses to 1, and the next BSM is
                        // "123456122000000002".
                        string strRegion = IDGParm.PrjInfo.CODE + strXZQJXMaxBSM.Substring(6, 4);
                        int nser = Convert.ToInt32(strXZQJXMaxBSM.Substring(9));
                        strXZQJXMaxBSM = strRegion + (nser + 1).ToString().PadLeft(8, '0');
                    }


                    // Every call opens, flushes and releases its own insert cursor, so each line
                    // is written on its own.
                    gxCur = XZQJXGX.Insert(true);
                    gxfb = XZQJXGX.CreateFeatureBuffer();
                    gxfb.Shape = pGXJX.Shape;
                    // Only BGXW 3 lines use the generated BSM; others keep the source BSM, yet the
                    // counter still moves on each insert.
                    gxfb.set_Value(gxfb.Fields.FindField("BSM"), BGXW == 3 ? strXZQJXMaxBSM : pGXJX.get_Value(pGXJX.Fields.FindField("BSM")));
                    gxfb.set_Value(gxfb.Fields.FindField("JXLX"), JXLX);
                    gxfb.set_Value(gxfb.Fields.FindField("JXXZ"), JXXZ);
                    // JXSM and BZ are cleared for new lines and copied for kept ones.
                    gxfb.set_Value(gxfb.Fields.FindField("JXSM"), BGXW == 3 ? string.Empty : pGXJX.get_Value(pGXJX.Fields.FindField("JXSM")));
                    gxfb.set_Value(gxfb.Fields.FindField("BZ"), BGXW == 3 ? string.Empty : pGXJX.get_Value(pGXJX.Fields.FindField("BZ")));
                    gxfb.set_Value(gxfb.Fields.FindField("BGXW"), BGXW);
                    // GXSJ is December 31 of the previous year, as in GXFcToFc.
                    gxfb.set_Value(gxfb.Fields.FindField("GXSJ"), new DateTime(DateTime.Now.Year - 1, 12, 31));
                    gxfb.set_Value(gxfb.Fields.FindField("YSDM"), "1000600200");
                    gxCur.InsertFeature(gxfb);
                    gxCur.Flush();
                    if (Marshal.IsComObject(gxfb)) Marshal.ReleaseComObject(gxfb);
                }
            }
            catch (Exception ex)
            {
                LogAPI.Debug("写入村级调查区界线更新层数据时发生异常，异常信息如下：");
                LogAPI.Debug(ex);
                LogAPI.Debug("异常信息结束");
                // Logged and rethrown, so one failed line aborts XZQExtractExe; the finally block
                // still releases the cursor and buffer.
                throw;
            }
            finally
            {
                if (gxCur != null)
                    if (Marshal.IsComObject(gxCur)) Marshal.ReleaseComObject(gxCur);
                if (gxfb != null)
                    if (Marshal.IsComObject(gxfb)) Marshal.ReleaseComObject(gxfb);

            }
        }

        /// <summary>
        /// Last BSM handed out for XZQJXGX lines in this run; empty until the first insert.
        /// </summary>
        private string strXZQJXMaxBSM = string.Empty;
        #region  新增或重构空间数据后获取对应的界线最新的BSM
        /// <summary>
        /// 新增或重构空间数据后获取对应的界线最新的BSM
        /// </summary>
        /// <param name="JC_XZQJX">基础库界线数据</param>
        /// <param name="XZQJXGC">界线更新层数据</param>
        /// <returns></returns>
        private string SetMaxBSM(IFeatureClass JC_XZQJX, IFeatureClass XZQJXGC)
        {
            // The BSM is taken from the highest value in both the start-of-year line class and the
            // update layer, so new codes cannot collide with either. If GetMaxBSM finds no
            // 18-character BSM, its empty result is returned as it is and the caller numbers from
            // CODE + "1220".
            string bsm = GetMaxBSM(new List<IFeatureClass>() { JC_XZQJX, XZQJXGC });
            // Any result that is not exactly 18 characters is passed back as is.
            if (bsm.Length != 18) return bsm;
            string region = IDGParm.PrjInfo.CODE + bsm.Substring(6, 4);
            int ser = Convert.ToInt32(bsm.Substring(9));
            // E.g. "123456122000000041": Substring(9) is "000000041" = 41, giving
            // "123456122000000042" when CODE is "123456".
            bsm = region + (ser + 1).ToString().PadLeft(8, '0');
            return bsm;
        }

        /// <summary>
        ///  根据要素集数组获取BSM码最大值，要求BSM获取要素集中都必须有BSM属性字段。
        /// </summary>
        /// <param name="fcList">要素集列表</param>
        /// <returns>最新的BSM</returns>
        private string GetMaxBSM(List<IFeatureClass> fcList)
        {
            // Picks, across all classes, the top BSM whose last 8 characters form the largest
            // number.
            int max = 0;
            string bsm = "";
            string BSMS = string.Empty;
            foreach (IFeatureClass fc in fcList)
            {

                string jxbsm = string.Empty;
                int idxBSM = fc.FindField("BSM");
                // A class without a BSM field ends the whole search with "", even if other classes
                // have values.
                if (idxBSM == -1)
                    return jxbsm;

                ITable target = (ITable)fc;
                ITableSort jcTableSort = new TableSortClass();
                jcTableSort.Table = target;
                jcTableSort.Fields = "BSM";
                // Sorting BSM descending and reading the first row gives the largest value by the
                // field's sort order.
                jcTableSort.set_Ascending("BSM", false);
                jcTableSort.Sort(null);
                ICursor jcCursor = jcTableSort.Rows;
                IRow jcRow = jcCursor.NextRow();
                if (jcRow != null)
                {
                    int maxnsh = 0;
                    int tempnsh = 0;
                    string BSM1 = jcRow.get_Value(idxBSM).ToString();
                    // A top value that is not 18 characters also ends the whole search with "".
                    if (BSM1.Length != 18)
                        return jxbsm;
                    // The last 9 characters must parse as an int; otherwise the whole search ends
                    // with "".
                    string tempBSM1 = BSM1.Substring(9);
                    try
                    {
                        tempnsh = Convert.ToInt32(tempBSM1);
                    }
                    catch (Exception)
                    {
                        return jxbsm;
                    }

                    if (tempnsh > maxnsh)
                        maxnsh = tempnsh;
                    if (BSM1.Length != 18)
                        return jxbsm;
                    string num = maxnsh.ToString();
                    int len = 9 - num.Length;
                    for (int i = 0; i < len; i++)
                        num = 0 + num;
                    // The prefix and the zero-padded number rebuild the same 18-character string,
                    // e.g. "123456122000000041".
                    jxbsm = BSM1.Substring(0, 9) + num;
                }

                // An empty class leaves jxbsm empty, and that class is skipped.
                if (jxbsm.Length != 18)
                    continue;
                // E.g. tops "…000000041" and "…000000057": 41 then 57, so the second class's BSM
                // is returned.
                int jcnsh = Convert.ToInt32(jxbsm.Substring(10));
                BSMS = jxbsm.Substring(0, 10);
                if (max < jcnsh)
                {
                    max = jcnsh;
                    bsm = jxbsm;
                }
            }
            return bsm;
        }


        #region 根据路径删除一个目录下的所有文件和目录
        /// <summary>
        /// 根据路径删除一个目录下的所有文件和目录
        /// </summary>
        /// <param name="srcPath"></param>
        public static void DelectDir(string srcPath)
        {
            // Deletes every file and subfolder inside srcPath but keeps srcPath itself.
            try
            {
                DirectoryInfo dir = new DirectoryInfo(srcPath);
                FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();  //返回目录中所有文件和子目录
                foreach (FileSystemInfo i in fileinfo)
                {
                    // Subfolders are deleted recursively with their content.
                    if (i is DirectoryInfo)            //判断是否文件夹
                    {
                        DirectoryInfo subdir = new DirectoryInfo(i.FullName);
                        subdir.Delete(true);          //删除子目录和文件
                    }
                    else
                    {
                        System.IO.File.Delete(i.FullName);      //删除指定文件
                    }
                }
            }
            catch (Exception ex)
            {
                // The first failure ends the loop and is only logged, so later entries may remain.
                LogAPI.Debug(ex.ToString() + ":删除错误不处理");
            }
        }
        #endregion


        #endregion

        #region 获取新的BSM码
        /// <summary>
        /// 根据要素集数组获取新的BSM码，要求BSM获取要素集中都必须有BSM属性字段。
        /// </summary>
        /// <param name="fcList">要素集列表.</param>
        /// <returns>新的BSM</returns>
        public string GetNewBSM(List<IFeatureClass> fcList)
        {
            // Returns the next BSM after the highest serial found across fcList, defaulting to
            // CODE + "1210" when none is found.
            string bsm = string.Empty;
            int max = 0;
            string value = string.Empty;
            foreach (IFeatureClass fc in fcList)
            {
                // Classes without a usable 18-character BSM are skipped.
                string jxbsm = GetMaxBSM(fc);
                if (jxbsm.Length != 18)
                    continue;
                int jcnsh = Convert.ToInt32(jxbsm.Substring(10));
                // The 10-character prefix comes from the last class with a valid BSM, not from the
                // one holding the maximum.
                value = jxbsm.Substring(0, 10);
                if (max < jcnsh)
                    max = jcnsh;
            }
            // E.g. a highest serial of 57 gives prefix + "00000058"; with no valid BSM it gives
            // CODE + "1210" + "00000001".
            max++;
            if (string.IsNullOrWhiteSpace(value))
                value = IDGParm.PrjInfo.CODE + "1210";
            bsm = value + max.ToString().PadLeft(8, '0');
            return bsm;
        }

        /// <summary>
        /// 根据要素集数组获取BSM码最大值，要求BSM获取要素集中都必须有BSM属性字段。
        /// </summary>
        /// <param name="fc">要素集.</param>
        /// <returns>BSM</returns>
        private string GetMaxBSM(IFeatureClass fc)
        {
            // Returns the top BSM of one class, or "" when the class has no BSM field, no rows, a
            // top value not 18 characters long, or a non-numeric tail.
            string bsm = string.Empty;
            int idxBSM = fc.FindField("BSM");
            if (idxBSM == -1)
                return bsm;

            ITable target = (ITable)fc;
            ITableSort jcTableSort = new TableSortClass();
            jcTableSort.Table = target;
            jcTableSort.Fields = "BSM";
            jcTableSort.set_Ascending("BSM", false);
            // Sorting descending and reading only the first row finds the largest value by the
            // field's sort order.
            jcTableSort.Sort(null);
            ICursor jcCursor = jcTableSort.Rows;
            IRow jcRow = jcCursor.NextRow();
            if (jcRow != null)
            {
                int maxnsh = 0;
                int tempnsh = 0;
                string BSM1 = jcRow.get_Value(idxBSM).ToString();
                if (BSM1.Length != 18)
                    return bsm;
                // The last 9 characters must parse as an int, e.g. "000000041" = 41.
                string tempBSM1 = BSM1.Substring(9);
                try
                {
                    tempnsh = Convert.ToInt32(tempBSM1);
                }
                catch (Exception)
                {
                    return bsm;
                }

                if (tempnsh > maxnsh)
                    maxnsh = tempnsh;
                if (BSM1.Length != 18)
                    return bsm;
                string num = maxnsh.ToString();
                int len = 9 - num.Length;
                for (int i = 0; i < len; i++)
                    num = 0 + num;
                // The result is the first 9 characters plus the number padded back to 9 digits,
                // the same 18 characters as the stored value.
                bsm = BSM1.Substring(0, 9) + num;
            }
            return bsm;
        }
        #endregion
        #endregion

    }
}
