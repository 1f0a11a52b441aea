/*
 * Builds, for one worker thread, the DLTBGXGC and DLTBGX update layers from the base DLTB parcels
 * and the DLTBBG change parcels. It works in a private folder under ProjDir\DLTB\<ThreadName> that
 * holds a copy of the ZL database. Execute drives the run: CreateTempFile and DirectoryCopy
 * prepare that folder, and OpenDB opens the workspaces. ProcessBGTB then empties the copy's update
 * layers and lets GDPDExcute write slope grades onto DLTBBG. An Intersect and SQL on the thread's
 * SQLite table GXGC_Multipart classify each overlay piece by BGXW, and split parcels have their
 * GetEllipseArea areas balanced by AreaAdjustment before GXGCFcToFc writes DLTBGXGC. GXFcToFc,
 * together with Dissolve, SelectLayerByAttribute and Erase steps, then fills DLTBGX.
 * ProjInfo.ZLDatabase is repointed to the copy before OpenDB, so every write to the ZL workspace
 * lands in that copy.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Kingo.PluginServiceInterface;
using Kingo.PluginServiceInterface.Interface;
using Kingo.PluginServiceInterface.Model;
using KGIS.Framework.AE;
using KGIS.Framework.AE.Enum;
using KGIS.Framework.AE.GaussCalculate;
using IDEParameter;
using KGIS.Framework.DBOperator;
using KGIS.Framework.Utils;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geometry;

namespace IDGForNDBG
{
    /// <summary>
    /// Executes one thread's DLTB update run. Parm supplies the KCXSDic lookup used by GDPDExcute,
    /// and the area adjustment block in Execute is serialized on Lock.
    /// </summary>
    public class DLTB_IDGForThreadHelper2 : BaseIDG
    {
        /// <summary>
        /// Lock object for the area adjustment and DLTBGXGC write block in Execute. Because it is
        /// the empty string literal, which .NET interns, every instance of this class locks on the
        /// same object, so that block runs on one thread at a time across all helpers.
        /// </summary>
        private string Lock = "";
        /// <summary>
        /// Read only by GDPDExcute. Its KCXSDic keys are a GDLX value, a hyphen and a slope grade,
        /// for example PD-3 or TT-2.
        /// </summary>
        private IDGParameter Parm = null;
        private string TempDbPath = string.Empty;

        public DLTB_IDGForThreadHelper2(IDGParameter pParm)
        {
            this.Parm = pParm;
        }


        /// <summary>
        /// Runs the whole pipeline for one thread. The order of steps matters. The ZL copy and the
        /// repointing of ZLDatabase must come before OpenDB, so that ProcessBGTB's deletes and all
        /// later inserts touch only the copy. The three SQL updates must also finish before pTable
        /// reads BGXW, because unclassified rows are never written. Any exception is logged with
        /// its stack trace and passed on to the caller.
        /// </summary>
        public void Execute(object pThreadParm)
        {
            IFeatureLayer pGXDataLayer = null;
            IFeatureLayer pGXGCLayer = null;
            IWorkspaceAPI gxTmpWsAPI = null;
            IFeatureClassAPI pOldFcAPI = null;
            IFeatureClassAPI pDissoveFc = null;
            IFeatureCursor pJCCursor = null;
            IFeature pGXFeature = null;

            ThreadParam parm = null;
            try
            {
                // The as-cast leaves parm null for any argument that is not a ThreadParam. The
                // next line then throws a NullReferenceException, which the catch logs and
                // rethrows.
                parm = pThreadParm as ThreadParam;

                // tempGx is ProjDir\DLTB\<ThreadName>. It has been emptied and seeded with
                // <ThreadName>.sqlite, and the three paths built below all live inside it.
                string tempGx = this.CreateTempFile(parm);//创建临时文件

                // The thread's SQLite file. sqliteHelper opens it later, and its GXGC_Multipart
                // table is what the BGXW and area queries read and update.
                string tempGdb = System.IO.Path.Combine(tempGx, parm.ThreadName + ".sqlite");
                // Thread file geodatabase. It receives DLTBGX, GX_Dissolve, TempGC and
                // TempGcErase, and DLTBBG is opened from it later.
                string gxGdb = System.IO.Path.Combine(tempGx, parm.ThreadName + ".gdb");
                // Scratch geodatabase for the slope step. ProcessBGTB creates it when missing, and
                // GDPDExcute writes TempDLTBGX and TB_PD into it.
                string bgGdb = System.IO.Path.Combine(tempGx, "ZLDB.gdb");

                // Copies the whole ZL database folder into the thread folder. The next lines then
                // change parm.ProjInfo in place, so anything else holding that ProjInfo object
                // sees the new ZLDatabase path after this call.
                DirectoryCopy(parm.ProjInfo.ZLDatabase, tempGx);
                FileInfo fileinfo = new FileInfo(parm.ProjInfo.ZLDatabase);
                // FileInfo.Name on a folder path gives its last segment. A source ending in ZL.gdb
                // therefore resolves to tempGx\ZL.gdb, which is the same folder DirectoryCopy just
                // created.
                parm.ProjInfo.ZLDatabase = System.IO.Path.Combine(tempGx, fileinfo.Name);


                //打开原始
                DBLayerSourceHelper layerHelper = OpenDB(parm.ProjInfo);//打开工程库
                // Must follow OpenDB on the copied path. It deletes every row of DLTBGXGC and
                // DLTBGX in the copy and writes GDPDJB, GDLX and KCXS onto the DLTBBG layer that
                // OpenDB opened, before that layer reference is replaced below.
                ProcessBGTB(layerHelper, bgGdb);//提取增量预处理

                //反序列化图层
                layerHelper.JcTbLayer = GeoDBAPI.DeSerialzedPersist(parm.StrJcTbLayer) as IFeatureLayer;
                layerHelper.BgTbLayer = GeoDBAPI.DeSerialzedPersist(parm.StrBgTbLayer) as IFeatureLayer;

                //将变更层按县级行政编码抽取出来要素层 存放临时GDB 执行预变更
                //获取更新后的变更图层
                GPParamClass gpParam = new GPParamClass();
                string whereClause = string.Empty;
                // Builds one LIKE prefix per code, with single quotes doubled. Codes 3201 and 3202
                // give " ZLDWDM like '3201%' or ZLDWDM like '3202%' or", and the two TrimEnd calls
                // then strip the final "or", leaving a trailing space. A null code formats as an
                // empty prefix, which becomes like '%'.
                if (parm.Codes.Count > 0)
                {
                    foreach (string item in parm.Codes)
                    {
                        whereClause += string.Format(" ZLDWDM like '{0}%' or", item?.Replace("'", "''"));
                    }
                    whereClause = whereClause.TrimEnd('r').TrimEnd('o');
                }

                // An empty code list, or codes that leave only whitespace, means no filter on
                // ZLDWDM.
                if (string.IsNullOrWhiteSpace(whereClause)) whereClause = "1=1";

                gpParam.FirstFeatureLayer = layerHelper.JcTbLayer;
                gpParam.SecondFeatureLayer = layerHelper.BgTbLayer;
                gpParam.Where_clause = whereClause;
                gpParam.TempGDBPath = tempGx;
                gpParam.IsGetOutPutFeature = true;
                // Intersects the base layer with the change layer inside tempGx, filtered by the
                // clause above and passing the project CODE as XZQDM. The result layer comes back
                // through the ref argument and is later read for shapes, BSM and TBMJ.
                gpParam.GPType = EnumGPType.Intersect;
                gpParam.XZQDM = parm.ProjInfo.CODE;
                IFeatureLayer pBgAfterPreLayer = null;

                GPHelper helper = new GPHelper();
                helper.ExeGPForProces(gpParam, ref pBgAfterPreLayer);


                // Every SQL statement below runs against GXGC_Multipart in the thread's .sqlite
                // file. Rows with FID_DLTBBG = -1 are handled separately by each rule.
                IRDBHelper sqliteHelper = RDBFactory.CreateDbHelper("Data Source=" + tempGdb, DatabaseType.SQLite);
                //给GXGC_Multipart表中的BGXW进行赋值
                Console.WriteLine("Msg:正在进行变更行为赋值...");
                // First rule, BGXW = 2: every row whose FID_DLTBBG (other than -1) occurs in more
                // than one row. For example, one DLTBBG feature overlapping two base parcels
                // yields two rows, and both are set to 2.
                sqliteHelper.ExecuteSQL(
                    " UPDATE GXGC_Multipart set BGXW='2' where FID_DLTBBG in (select FID_DLTBBG from GXGC_Multipart where FID_DLTBBG <> -1  GROUP BY FID_DLTBBG HAVING COUNT(FID_DLTBBG) > 1) ");//图斑变更后对应多个原始图斑
                // Second rule, applied only to rows still NULL: every row whose FID_DLTB occurs
                // more than once also gets 2. This rule has no -1 filter, so a base parcel lying
                // partly outside every change parcel marks both of its pieces, including the -1
                // piece.
                sqliteHelper.ExecuteSQL(
                    " UPDATE GXGC_Multipart set BGXW='2' where BGXW ISNULL and FID_DLTB in (select FID_DLTB from GXGC_Multipart GROUP BY FID_DLTB HAVING COUNT(FID_DLTB) > 1 ) ");//图斑变更对应多个原始图斑

                // BGXW = 1 goes to the remaining one-to-one pairs: FID_DLTBBG is not -1, both FIDs
                // occur exactly once, and at least one attribute differs from its _1 counterpart.
                // Each column is normalized first: NULL and a single space become '', XZDWKD also
                // becomes 0 when it is 0.0, and GDDB also becomes '' when it is 0. NULL versus ' '
                // therefore never counts as a change. Rows matching none of the three rules keep
                // BGXW NULL and are never written to DLTBGXGC.
                sqliteHelper.ExecuteSQL(@"UPDATE GXGC_Multipart set BGXW='1' where BGXW ISNULL  and OBJECTID in (select  OBJECTID from
                (
                select FID_DLTBBG,OBJECTID,BGXW,
                case when DLBM ISNULL OR DLBM=' ' THEN '' ELSE DLBM END DLBM,
                case when DLBM_1 ISNULL OR DLBM_1=' ' THEN '' ELSE DLBM_1 END DLBM_1,

                case when DLMC ISNULL OR DLMC=' ' THEN '' ELSE DLMC END DLMC,
                case when DLMC_1 ISNULL OR DLMC_1=' '  THEN '' ELSE DLMC_1 END DLMC_1,

                case when QSXZ ISNULL OR QSXZ=' ' THEN '' ELSE QSXZ END QSXZ,
                case when QSXZ_1 ISNULL OR QSXZ_1=' ' THEN '' ELSE QSXZ_1 END QSXZ_1,

                case when QSDWDM ISNULL OR QSDWDM=' ' THEN '' ELSE QSDWDM END QSDWDM,
                case when QSDWDM_1 ISNULL OR QSDWDM_1=' ' THEN '' ELSE QSDWDM_1 END QSDWDM_1,

                case when QSDWMC ISNULL OR QSDWMC=' ' THEN '' ELSE QSDWMC END QSDWMC,
                case when QSDWMC_1 ISNULL OR QSDWMC_1=' ' THEN '' ELSE QSDWMC_1 END QSDWMC_1,

                case when ZLDWDM ISNULL OR ZLDWDM=' ' THEN '' ELSE ZLDWDM END ZLDWDM,
                case when ZLDWDM_1 ISNULL  OR ZLDWDM_1=' '  THEN '' ELSE ZLDWDM_1 END ZLDWDM_1,

                case when ZLDWMC ISNULL OR ZLDWMC=' '   THEN '' ELSE ZLDWMC END ZLDWMC,
                case when ZLDWMC_1 ISNULL OR ZLDWMC_1=' ' THEN '' ELSE ZLDWMC_1 END ZLDWMC_1,

                case when KCDLBM ISNULL or KCDLBM=' ' THEN '' ELSE KCDLBM END KCDLBM,
                case when KCDLBM_1 ISNULL or KCDLBM_1=' '  THEN '' ELSE KCDLBM_1 END KCDLBM_1,

                case when KCXS ISNULL or KCXS=' '  THEN '' ELSE KCXS END KCXS,
                case when KCXS_1 ISNULL or KCXS_1=' '  THEN '' ELSE KCXS_1 END KCXS_1,

                case when GDLX ISNULL  or GDLX=' '  THEN '' ELSE GDLX END GDLX,
                case when GDLX_1 ISNULL or GDLX_1=' ' THEN '' ELSE GDLX_1 END GDLX_1,

                case when GDPDJB ISNULL or GDPDJB=' ' THEN '' ELSE GDPDJB END GDPDJB,
                case when GDPDJB_1 ISNULL or GDPDJB_1=' '  THEN '' ELSE GDPDJB_1 END GDPDJB_1,

                case when XZDWKD ISNULL or XZDWKD=' ' or XZDWKD=0.0 THEN 0 ELSE XZDWKD END XZDWKD,
                case when XZDWKD_1 ISNULL or XZDWKD_1=' ' or XZDWKD_1=0.0 THEN 0 ELSE XZDWKD_1 END XZDWKD_1,

                case when TBXHDM ISNULL or TBXHDM=' ' THEN '' ELSE TBXHDM END TBXHDM,
                case when TBXHDM_1 ISNULL or TBXHDM_1=' ' THEN '' ELSE TBXHDM_1 END TBXHDM_1,

                case when TBXHMC ISNULL or TBXHMC=' ' THEN '' ELSE TBXHMC END TBXHMC,
                case when TBXHMC_1 ISNULL or TBXHMC_1=' ' THEN '' ELSE TBXHMC_1 END TBXHMC_1,

                case when ZZSXDM ISNULL or ZZSXDM=' ' THEN '' ELSE ZZSXDM END ZZSXDM,
                case when ZZSXDM_1 ISNULL  or ZZSXDM_1=' '  THEN '' ELSE ZZSXDM_1 END ZZSXDM_1,

                case when ZZSXMC ISNULL or ZZSXMC=' ' THEN '' ELSE ZZSXMC END ZZSXMC,
                case when ZZSXMC_1 ISNULL  or ZZSXMC_1=' '  THEN '' ELSE ZZSXMC_1 END ZZSXMC_1,

                case when GDDB ISNULL or GDDB=' ' or GDDB=0 THEN '' ELSE GDDB END GDDB,
                case when GDDB_1 ISNULL or GDDB_1=' ' or GDDB_1=0 THEN '' ELSE GDDB_1 END GDDB_1,

                case when FRDBS ISNULL or FRDBS=' ' THEN '' ELSE FRDBS END FRDBS,
                case when FRDBS_1 ISNULL or FRDBS_1=' ' THEN '' ELSE FRDBS_1 END FRDBS_1,

                case when CZCSXM ISNULL or CZCSXM=' ' THEN '' ELSE CZCSXM END CZCSXM,
                case when CZCSXM_1 ISNULL or CZCSXM_1=' ' THEN '' ELSE CZCSXM_1 END CZCSXM_1,

                case when MSSM ISNULL or MSSM=' ' THEN '' ELSE MSSM END MSSM,
                case when MSSM_1 ISNULL or MSSM_1=' ' THEN '' ELSE MSSM_1 END MSSM_1,

                case when HDMC ISNULL or HDMC=' ' THEN '' ELSE HDMC END HDMC,
                case when HDMC_1 ISNULL or HDMC_1=' ' THEN '' ELSE HDMC_1 END HDMC_1
                from GXGC_Multipart WHERE BGXW ISNULL and 
                FID_DLTBBG<>-1  and
                FID_DLTB in (select FID_DLTB from GXGC_Multipart GROUP BY FID_DLTB HAVING COUNT(FID_DLTB) = 1) and 
                FID_DLTBBG in (select FID_DLTBBG from GXGC_Multipart GROUP BY FID_DLTBBG HAVING COUNT(FID_DLTBBG) = 1) 
                )
                WHERE (DLBM != DLBM_1 or DLMC != DLMC_1 or QSXZ != QSXZ_1 or QSDWDM != QSDWDM_1 or QSDWMC != QSDWMC_1 or ZLDWDM != ZLDWDM_1 or ZLDWMC != ZLDWMC_1 or KCDLBM != KCDLBM_1 or KCXS != KCXS_1 or GDLX != GDLX_1 or GDPDJB != GDPDJB_1 or XZDWKD != XZDWKD_1 or TBXHDM != TBXHDM_1 or TBXHMC != TBXHMC_1 or ZZSXDM != ZZSXDM_1 or  ZZSXMC != ZZSXMC_1 or GDDB != GDDB_1 or FRDBS != FRDBS_1 or CZCSXM != CZCSXM_1 or MSSM != MSSM_1 or HDMC != HDMC_1) )");//没有对应图斑的都是不变的



                //面积平差
                Console.WriteLine("Msg:正在进行面积平差...");

                // Only one thread at a time computes the adjusted areas and inserts into DLTBGXGC.
                lock (Lock)
                {
                    // A BSM that appears on more than one overlay row was split, so its pieces
                    // must be balanced back to TBMJ, the area of that start-of-year parcel.
                    DataTable shpTable = sqliteHelper.ExecuteDatatable("tab", "select BSM,TBMJ from GXGC_Multipart GROUP BY BSM HAVING count(BSM)>1", true);//获取需要面积平差的地类

                    // Distinct BSM values of the split parcels. The Contains check keeps the list
                    // free of repeats.
                    List<string> bsmlist = new List<string>();
                    if (shpTable != null && shpTable.Rows.Count > 0)
                    {
                        foreach (DataRow row in shpTable.Rows)
                        {
                            string bsm = ExtendMethd.ToTrim(row["BSM"]);
                            if (!bsmlist.Contains(bsm)) bsmlist.Add(bsm);
                        }
                    }


                    //计算面积
                    pJCCursor = pBgAfterPreLayer.FeatureClass.Search(new QueryFilterClass() { SubFields = "OBJECTID,BSM,TBMJ,SHAPE" }, true);
                    int tbmjIndex = pBgAfterPreLayer.FeatureClass.FindField("TBMJ");
                    int bsmIndex = pBgAfterPreLayer.FeatureClass.FindField("BSM");
                    pGXFeature = null;
                    Dictionary<int, double> fidBgmjDic = new Dictionary<int, double>();
                    while ((pGXFeature = pJCCursor.NextFeature()) != null)
                    {
                        string bsm = ExtendMethd.ToTrim(pGXFeature.get_Value(bsmIndex));
                        if (!bsmlist.Contains(bsm)) continue;

                        // An unrecognised spatial reference makes GetEllipseArea return -1, and
                        // that -1 is stored as the piece's area.
                        double mianji = GetEllipseArea(pGXFeature.ShapeCopy) ;
                        // Keyed by OID, which is unique within one feature class, so Add never
                        // meets a duplicate key.
                        fidBgmjDic.Add(pGXFeature.OID, ExtendMethd.ToDouble(mianji));
                    }
                    if (Marshal.IsComObject(pJCCursor)) Marshal.ReleaseComObject(pJCCursor);

                    // All overlay rows are read once and then filtered per parcel with
                    // DataTable.Select. The BSM is quoted with doubled single quotes, so a value
                    // that contains ' still matches.
                    DataTable tptable = sqliteHelper.ExecuteDatatable("tab", "select OBJECTID,BSM,TBMJ,TBMJ_1 from GXGC_Multipart ", true);
                    Dictionary<int, double> fidMj_zlKzdic = new Dictionary<int, double>();
                    if (shpTable != null && shpTable.Rows.Count > 0)
                    {
                        foreach (DataRow row in shpTable.Rows)
                        {
                            // The adjustment target is the grouped row's TBMJ. With GROUP BY,
                            // SQLite takes this bare TBMJ from one row of the group.
                            double kzArea = ExtendMethd.ToDouble(row["TBMJ"]);
                            List<Adjustment> realAreaList = new List<Adjustment>();
                            DataRow[] rows = tptable.Select(string.Format("BSM ='{0}'", Convert.ToString(row["BSM"]).Replace("'", "''")));
                            foreach (DataRow dr in rows)
                            {
                                Adjustment adjustmentEntity = new Adjustment();
                                adjustmentEntity.ID = ExtendMethd.ToInt(dr["OBJECTID"]);
                                // A row whose OBJECTID has no computed area keeps whatever bgmj a
                                // new Adjustment starts with.
                                if (fidBgmjDic.ContainsKey(adjustmentEntity.ID)) adjustmentEntity.bgmj = fidBgmjDic[adjustmentEntity.ID];
                                realAreaList.Add(adjustmentEntity);
                            }
                            if (realAreaList.Count > 0)
                            {
                                // Shifts the pieces' bgmj by whole cents until they sum to kzArea.
                                // For example, pieces of 60.01 and 40.00 against a target of
                                // 100.00 end as 60.00 and 40.00.
                                AreaAdjustment(realAreaList, kzArea);
                                foreach (Adjustment realEntity in realAreaList)
                                {
                                    // If one OBJECTID appears under two BSM groups, the first
                                    // adjusted area is kept.
                                    if (!fidMj_zlKzdic.ContainsKey(realEntity.ID))
                                    {
                                        fidMj_zlKzdic.Add(realEntity.ID, realEntity.bgmj);
                                    }
                                }

                            }
                        }
                    }
                    //生成过程要素
                    Console.WriteLine("Msg:正在写入过程数据...");
                    // Only rows classified by the SQL above, with BGXW 1 or 2, become DLTBGXGC
                    // features.
                    DataTable pTable = sqliteHelper.ExecuteDatatable(
                        "tab", "select FID_DLTBBG,FID_DLTB,BGXW,OBJECTID,TBMJ_1 from GXGC_Multipart WHERE BGXW NOT NULL ", true);

                    // Copies those overlay features into DLTBGXGC of the copied ZL workspace.
                    // TBBGMJ uses the adjusted area where one exists.
                    GXGCFcToFc(pBgAfterPreLayer.FeatureClass, layerHelper.GxgcTBLayer.FeatureClass, null,
                        false, pTable, fidMj_zlKzdic);
                }

                Console.WriteLine("Msg:正在写入更新数据...");
                //生成更新地类图斑
                gxTmpWsAPI = new WorkspaceAPI(gxGdb, WorkspaceTypeEnum.GDB);
                pOldFcAPI = gxTmpWsAPI.CreateFeatureClass("DLTBGX", ((IGeoDataset)layerHelper.GxTbLayer.FeatureClass).SpatialReference,
                    layerHelper.GxTbLayer.FeatureClass.Fields);

                // Process features whose BGHDLBM is none of the nine listed codes go to the
                // thread's DLTBGX through the BGH-prefix mapping of GXFcToFc. Features with those
                // nine codes are handled separately after the dissolve.
                this.GXFcToFc(layerHelper.GxgcTBLayer.FeatureClass, pOldFcAPI.FeatureClass, new QueryFilterClass()
                {
                    WhereClause = "BGHDLBM <>'1001' and BGHDLBM <>'1002' and BGHDLBM <>'1003' and  BGHDLBM<>'1004' and BGHDLBM <>'1006' and BGHDLBM<>'1009' and BGHDLBM<>'1101' and BGHDLBM<>'1107' and BGHDLBM<>'1107A' "
                });



                //历史原因导致需要将细粒度数据溶解后入库
                IFeatureLayer pDissolveLayer = null;//溶解

                // For a CODE that starts with 31, the filtered features are copied into DLTBGX of
                // the ZL copy unchanged. For every other CODE they are first dissolved on the
                // twenty listed fields.
                if (parm.ProjInfo.CODE.StartsWith("31"))
                {
                    IFeatureClassAPI sourceFcAPI = new FeatureClassAPI(pOldFcAPI.FeatureClass);
                    sourceFcAPI.FcToFc(layerHelper.GxTbLayer.FeatureClass, null, false);
                }
                else
                {
                    #region 进行溶解掉相邻的要素
                    gpParam = new GPParamClass();
                    gpParam.FirstFeatureLayer = new FeatureLayerClass() { FeatureClass = pOldFcAPI.FeatureClass };
                    // The output path is gxGdb joined to GX_Dissolve with a literal backslash.
                    gpParam.OutFeatureClassPath = gxGdb + "\\" + "GX_Dissolve";
                    gpParam.IsGetOutPutFeature = true;
                    gpParam.ListDissolveFiledName = new List<string>() {
                    "DLBM","DLMC","QSXZ","QSDWDM","QSDWMC","ZLDWDM","ZLDWMC","KCDLBM","KCXS","GDLX","GDPDJB","TBXHDM", "TBXHMC","ZZSXDM","ZZSXMC","GDDB","FRDBS","CZCSXM","MSSM","HDMC" };
                    gpParam.GPType = EnumGPType.Dissolve;
                    // pDissolveLayer receives the GX_Dissolve result, and its features are copied
                    // into DLTBGX of the ZL copy.
                    GPHelper.Instance.ExeGPForProces(gpParam, ref pDissolveLayer);
                    IFeatureClassAPI sourceFcAPI = new FeatureClassAPI(pDissolveLayer.FeatureClass);
                    sourceFcAPI.FcToFc(layerHelper.GxTbLayer.FeatureClass, null, false);
                    #endregion 
                }

                IFeatureLayer pDissolveLayer2 = null;

                // Selects from DLTBGXGC the features with BGXW 2 whose BGHDLBM is one of the nine
                // codes, writing them to TempGC in the thread geodatabase.
                gpParam = new GPParamClass();
                gpParam.FirstFeatureLayer = layerHelper.GxgcTBLayer;
                gpParam.GPType = EnumGPType.SelectLayerByAttribute;
                gpParam.IsGetOutPutFeature = true;
                gpParam.Where_clause =
                    "BGXW = '2' and (BGHDLBM ='1001' or BGHDLBM ='1002' or BGHDLBM ='1003' or  BGHDLBM='1004' or BGHDLBM ='1006' or BGHDLBM='1009' or BGHDLBM='1101' or BGHDLBM='1107' or BGHDLBM='1107A')";
                gpParam.FcName = "TempGC";
                gpParam.TempGDBPath = gxGdb;

                GPHelper.Instance.ExeGPForProces(gpParam, ref pDissolveLayer2);
                // DLTBBG is opened from the thread geodatabase by name. The Erase below removes
                // its footprint from TempGC.
                IFeatureClassAPI gxTmpDissolveWsAPI = gxTmpWsAPI.OpenFeatureClass("DLTBBG");

                IFeatureLayer pDissolveLayer3 = null;


                // gpParam is reused, not recreated, so the Where_clause, FcName and TempGDBPath
                // set for the selection are still present during this Erase.
                gpParam.FirstFeatureLayer = pDissolveLayer2;
                gpParam.SecondFeatureLayer = new FeatureLayerClass() { FeatureClass = gxTmpDissolveWsAPI.FeatureClass };
                gpParam.OutFeatureClassPath = gxGdb + "\\" + "TempGcErase";
                gpParam.IsGetOutPutFeature = true;
                // TempGcErase keeps only the parts of TempGC that lie outside the DLTBBG features.
                gpParam.GPType = EnumGPType.Erase;
                GPHelper.Instance.ExeGPForProces(gpParam, ref pDissolveLayer3);



                // For the nine codes, DLTBGX of the ZL copy is built from two sources. First come
                // the DLTBBG features of the thread geodatabase whose DLBM is one of those codes.
                // Then come the split process pieces that lie outside them.
                GXFcToFc(gxTmpDissolveWsAPI.FeatureClass, layerHelper.GxTbLayer.FeatureClass, new QueryFilterClass()
                {
                    WhereClause =
                        "(DLBM ='1001' or DLBM ='1002' or DLBM ='1003' or  DLBM='1004' or DLBM ='1006' or DLBM='1009' or DLBM='1101' or DLBM='1107' or DLBM='1107A')  "
                });

                GXFcToFc(pDissolveLayer3.FeatureClass, layerHelper.GxTbLayer.FeatureClass, new QueryFilterClass()
                {
                    WhereClause =
                        "BGHDLBM ='1001' or BGHDLBM ='1002' or BGHDLBM ='1003' or  BGHDLBM='1004' or BGHDLBM ='1006' or BGHDLBM='1009' or BGHDLBM='1101' or BGHDLBM='1107' or BGHDLBM='1107A'"
                });
            }
            catch (Exception ex)
            {
                // Both the message and the stack trace go to the console before the exception is
                // passed on.
                Console.WriteLine("Err:异常---" + ex.Message);
                Console.WriteLine("Err:异常---" + ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Prepares ProjDir\DLTB\&lt;ThreadName&gt;. It creates the folder, runs
        /// GDDB_IDGHelper.DelectDir on it with any exception swallowed, recreates the folder if it
        /// is gone, and copies Template\Temp.db from the application folder as
        /// &lt;ThreadName&gt;.sqlite. A missing template is only logged, so the folder path is
        /// returned without a .sqlite file. File.Copy does not overwrite, so an existing .sqlite
        /// makes it throw, and that error is logged and rethrown. The method is virtual, so a
        /// subclass can override it.
        /// </summary>
        public virtual string CreateTempFile(ThreadParam pThreadParm)
        {
            string modelPath = string.Empty;
            try
            {
                string tempDB = Path.Combine(SysAppPath.GetCurrentAppPath(), "Template\\Temp.db");
                string tempDir = pThreadParm.ProjInfo.ProjDir + "\\DLTB\\" + pThreadParm.ThreadName;
                if (!Directory.Exists(tempDir)) Directory.CreateDirectory(tempDir);

                try
                {
                    GDDB_IDGHelper.DelectDir(tempDir);
                }
                catch (Exception)
                {
                }

                if (!Directory.Exists(tempDir))
                {
                    Directory.CreateDirectory(tempDir);
                }
                if (File.Exists(tempDB))
                {
                    File.Copy(tempDB, Path.Combine(tempDir, pThreadParm.ThreadName + ".sqlite"));
                }
                else
                {
                    Console.WriteLine(string.Format("文件{0}不存在！", tempDB));
                }

                modelPath = tempDir;//将附件路径给对象赋值
            }
            catch (Exception ex)
            {
                Console.WriteLine("创建临时数据库失败！" + ex.Message);
                throw ex;
            }
            return modelPath;
        }

        /// <summary>
        /// 把文件夹（增量库 .gdb）连同其中的文件复制到目标文件夹下的同名文件夹
        /// </summary>
        /// <param name="pSourceDir">源文件夹</param>
        /// <param name="pDestDir">目标文件夹</param>
        private void DirectoryCopy(string pSourceDir, string pDestDir)
        {
            // Recursive copy. A source folder named ZL.gdb copied to tempGx produces
            // tempGx\ZL.gdb, with every file overwritten and every subfolder copied into it by the
            // recursive call.
            DirectoryInfo sourceDir = new DirectoryInfo(pSourceDir);
            string targetDir = Path.Combine(pDestDir, sourceDir.Name);
            Directory.CreateDirectory(targetDir);
            foreach (FileInfo file in sourceDir.GetFiles())
                file.CopyTo(Path.Combine(targetDir, file.Name), true);
            foreach (DirectoryInfo dir in sourceDir.GetDirectories())
                DirectoryCopy(dir.FullName, targetDir);
        }

        /// <summary>
        /// Runs the CreateTempGDB tool from Resource\ZLDatabaseTool.tbx under the application base
        /// folder. It passes, in this order, the base layer, the change layer, a ZLDWDM prefix
        /// filter, the output location and the code, so this order has to match the tool's
        /// parameters. A missing toolbox throws before the tool runs. When the result status is not
        /// succeeded, the tool messages are only gathered into a local string, and no exception is
        /// raised.
        /// </summary>
        private void CreateTempGDBForGP(IFeatureLayer pJCDLTBLayer, IFeatureLayer pDLTBBGLayer, string pXZQDM, string pLocation)
        {
            object oDescription = null;

            //创建要素
            IGeoProcessor gp = new GeoProcessorClass();
            try
            {
                // pXZQDM 3201 gives ZLDWDM like '3201%'. Single quotes in the code are doubled.
                string whereClause = string.Format(@"ZLDWDM like '{0}%'", pXZQDM.ToTrim()?.Replace("'", "''")); 
                gp.OverwriteOutput = true;

                string tempLocation = AppDomain.CurrentDomain.BaseDirectory;

                if (!tempLocation.EndsWith("\\"))
                {
                    tempLocation += "\\";
                }

                string toolbox = Path.Combine(tempLocation, "Resource\\ZLDatabaseTool.tbx");

                if (!File.Exists(toolbox))
                {
                    throw new Exception("未找到预变更工具！");
                }


                gp.AddToolbox(toolbox);
                IVariantArray parameters = new VarArrayClass();

                parameters.Add(pJCDLTBLayer);
                parameters.Add(pDLTBBGLayer);
                parameters.Add(whereClause);
                parameters.Add(pLocation);
                parameters.Add(pXZQDM);

                IGeoProcessorResult gpRst = gp.Execute("CreateTempGDB", parameters, null);

                if (gpRst != null && gpRst.Status != ESRI.ArcGIS.esriSystem.esriJobStatus.esriJobSucceeded)
                {
                    string semList = "";

                    if (gp.MessageCount > 0)
                    {
                        for (int i = 0; i <= gp.MessageCount - 1; i++)
                        {
                            semList += "$" + gp.GetMessage(i) + "\n\n";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (gp.MessageCount > 0)
                    gp.GetMessages(ref oDescription).ToString();
            }
        }

        public void CalculateArea(object pParm)
        {
        }


        /// <summary>
        /// Opens the BG, ZL and NM workspaces and the JCK base workspace, then stores the layers on
        /// the returned helper. BG and ZL must have a non-null CurrentWorkspace, or an exception is
        /// thrown; NM is not checked. The base DLTB class is required, while a failure opening the
        /// base PDT only leaves JcPdtLayer null. ZLDatabase is read at call time, so Execute's
        /// repointing decides which copy is opened.
        /// </summary>
        public DBLayerSourceHelper OpenDB(ProjectInfo pPrjInfo)
        {
            DBLayerSourceHelper layerHelper = new DBLayerSourceHelper();
            try
            {
                string bgWsPath = pPrjInfo.BGDatabase;
                string gxWsPath = pPrjInfo.ZLDatabase;
                string nmWsPath = pPrjInfo.NMDatabase; 


                #region//变更库

                layerHelper.BgWsAPI = new WorkspaceAPI(bgWsPath, WorkspaceTypeEnum.GDB);
                if (layerHelper.BgWsAPI.CurrentWorkspace == null)
                {
                    throw new Exception("打开变更数据库失败！");
                }
                #endregion

                #region//增量更新库
                layerHelper.ZlWsAPI = new WorkspaceAPI(gxWsPath, WorkspaceTypeEnum.GDB);
                if (layerHelper.ZlWsAPI.CurrentWorkspace == null)
                {
                    throw new Exception("打开增量数据库失败！");
                }
                #endregion


                #region//内蒙库
                layerHelper.NmWsAPI = new WorkspaceAPI(nmWsPath, WorkspaceTypeEnum.GDB);
                
                #endregion

                #region//基础库

                IWorkspaceAPI jcWsAPI = new WorkspaceAPI(pPrjInfo.JCKPath, WorkspaceTypeEnum.GDB);
                layerHelper.JcTbLayer = new FeatureLayerClass()
                {
                    FeatureClass = jcWsAPI.OpenFeatureClass("DLTB").FeatureClass,
                    Name = "基础地类图斑"
                };

                if (layerHelper.JcTbLayer == null)
                {
                    throw new Exception("Err:获取年初地类图斑数据失败！");
                }


                try
                {
                    layerHelper.JcPdtLayer = new FeatureLayerClass()
                    {
                        FeatureClass = jcWsAPI.OpenFeatureClass("PDT").FeatureClass,
                        Name = "坡度图"
                    };
                }
                catch (Exception)
                {
                    layerHelper.JcPdtLayer = null;
                }

                #endregion
 
                // DLTBBG comes from BG. DLTBGX, DLTBGXGC and PDTGX come from the ZL database.
                // DLTB_NMK comes from NM.
                layerHelper.BgTbLayer = layerHelper.OpenLayer(layerHelper.BgWsAPI, "DLTBBG");
                layerHelper.GxTbLayer = layerHelper.OpenLayer(layerHelper.ZlWsAPI, "DLTBGX");
                layerHelper.GxgcTBLayer = layerHelper.OpenLayer(layerHelper.ZlWsAPI, "DLTBGXGC");
                layerHelper.GxPdtLayer = layerHelper.OpenLayer(layerHelper.ZlWsAPI, "PDTGX");
                layerHelper.NmTbLayer = layerHelper.OpenLayer(layerHelper.NmWsAPI, "DLTB_NMK");

                return layerHelper;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Opens a workspace from a file through SqlWorkspaceFactoryClass. A missing file is logged
        /// and null is returned. Any open error is logged and rethrown with throw;, which keeps its
        /// stack trace.
        /// </summary>
        private IWorkspace CreateDBWorkspace(string pDbPath)
        {
            try
            {
                if (!System.IO.File.Exists(pDbPath))
                {
                    Console.WriteLine(string.Format("指定的文件路径{0}不存在！", pDbPath));
                    return null;
                }

                IWorkspaceFactory pWorkspaceFactory = null;
                pWorkspaceFactory = new SqlWorkspaceFactoryClass();
                IWorkspace pWorkspace = pWorkspaceFactory.OpenFromFile(pDbPath, 0);
                return pWorkspace;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Log:CreateDBWorkspace错误：" + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// 计算面积
        /// </summary>
        /// <param name="polygon"></param>
        /// <returns></returns>
        public double GetEllipseArea(IGeometry polygon)
        {
            try
            {
                // Picks the spheroid from the upper-cased spatial reference name, accepting both
                // spellings such as XIAN_1980 and XIAN1980. It checks Xian 1980, Beijing 1954, WGS
                // 1984 and CGCS 2000 in that order, and a name matching none returns -1 instead of
                // an area. A null polygon or a null spatial reference throws here, and the catch
                // rethrows.
                string spatialRef = polygon.SpatialReference.Name.ToString().ToUpper();
                // This default coordinate object is replaced in every branch that goes on to the
                // area calculation.
                ICoordinate gau = CoordinateFactory.CreateCoordinate();
                if (spatialRef.Contains("XIAN_1980") || spatialRef.Contains("XIAN1980"))
                {
                    gau = CoordinateFactory.CreateCoordinate(Spheroid.XIAN_1980);
                }
                else if (spatialRef.Contains("BEIJING_1954") || spatialRef.Contains("BEIJING1954"))
                {
                    gau = CoordinateFactory.CreateCoordinate(Spheroid.BEIJING_1954);
                }
                else if (spatialRef.Contains("WGS_1984") || spatialRef.Contains("WGS1984"))
                {
                    gau = CoordinateFactory.CreateCoordinate(Spheroid.WGS_1984);
                }
                else if (spatialRef.Contains("CGCS_2000") || spatialRef.Contains("CGCS2000"))
                {
                    gau = CoordinateFactory.CreateCoordinate(Spheroid.CGCS_2000);
                }
                else
                {
                    return -1;
                }

                double mj = 0;
                // The area from CalculateTerranArea is rounded to 2 decimals with halves away from
                // zero. For example, 0.125 becomes 0.13, not the 0.12 that default banker's
                // rounding would give.
                mj = Math.Round(gau.CalculateTerranArea(polygon), 2,
                    MidpointRounding.AwayFromZero);
                return mj;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 耕地坡度级别赋值
        /// </summary>
        /// <param name="pLaySourceHelper"></param>
        public void GDPDExcute(DBLayerSourceHelper pLaySourceHelper, string pTempGDbPath)
        {
            IFeatureLayer pPDTLayer = null;
            IFeature pFeature = null;
            IFeatureCursor pFeatureCursor = null;
            IWorkspaceFactory workspaceFactory = null;
            IWorkspaceName workspaceName = null;
            IFeatureLayer pPDTBGXLayer = null;
            IFeatureClassAPI pPDTTempFCAPI = null;
            IFeatureCursor pFeatureInsertCursor = null;
            IFeatureCursor pDLTBCursor = null;
            try
            {
                Console.WriteLine("Msg:正在进行耕地坡度级别赋值，请稍后...");

                // Chooses the slope source. PDTGX from the ZL database is used when it has
                // features, otherwise the base PDT. If neither has features, a warning is logged
                // and the method returns with DLTBBG unchanged.
                pPDTLayer = pLaySourceHelper.GxPdtLayer;
                if (pLaySourceHelper.GxPdtLayer == null && pLaySourceHelper.JcPdtLayer == null)
                {
                    Console.WriteLine("Warning:当前工程不存在坡度图图层！");
                    return;
                }

                if (pPDTLayer == null || pPDTLayer.FeatureClass.FeatureCount(null) <= 0)
                {
                    pPDTLayer = pLaySourceHelper.JcPdtLayer;
                }

                if (pPDTLayer == null || pPDTLayer.FeatureClass.FeatureCount(null) <= 0)
                {
                    Console.WriteLine("Warning:当前工程中未导入坡度数据！");
                    return;
                }


                // Creates TempDLTBGX in the scratch geodatabase with DLTBBG's schema plus an
                // integer OLDOBJECTID. That field links every copied feature, and after the
                // Intersect every slope piece, back to its DLTBBG feature.
                IWorkspaceAPI pPDTBGXWSAPI = new WorkspaceAPI(pTempGDbPath, WorkspaceTypeEnum.GDB);
                IFeatureClassAPI pDLTBTempFCAPI = pPDTBGXWSAPI.CreateFeatureClass("TempDLTBGX", ((IGeoDataset)pLaySourceHelper.BgTbLayer.FeatureClass).SpatialReference,
                    pLaySourceHelper.BgTbLayer.FeatureClass.Fields);

                pDLTBTempFCAPI.AddField("OLDOBJECTID", esriFieldType.esriFieldTypeInteger, "老OBJECTID");


                IFeatureClass pDLTBTempFc = pDLTBTempFCAPI.FeatureClass;

                Dictionary<int, int> dicKGFieldIndex = new Dictionary<int, int>();
                // Maps editable fields of the temp class that are not shape or OID fields onto
                // DLTBBG, by name first and alias second. The name filter is a substring test on
                // the text DLBM,GDLX,GDDB,GDPDJB,KCXS, so any field name contained in that text
                // passes. When nothing is mapped, the method returns without writing.
                for (int i = 0; i < pDLTBTempFc.Fields.FieldCount; i++)
                {
                    IField pField = pDLTBTempFc.Fields.get_Field(i);
                    if (pField.Name == pDLTBTempFc.ShapeFieldName || pField.Name.Contains(pDLTBTempFc.ShapeFieldName) || pField.Name == pDLTBTempFc.OIDFieldName || !pField.Editable)
                    {
                        continue;
                    }
                    if (!("DLBM,GDLX,GDDB,GDPDJB,KCXS").Contains(pField.Name))
                        continue;

                    int value = -1;
                    value = pLaySourceHelper.BgTbLayer.FeatureClass.Fields.FindField(pField.Name);
                    if (value == -1) value = pLaySourceHelper.BgTbLayer.FeatureClass.Fields.FindFieldByAliasName(pField.AliasName);
                    if (value == -1) continue;
                    dicKGFieldIndex.Add(i, value);

                }

                if (dicKGFieldIndex.Count == 0)
                    return;


                IFeatureBuffer pFeatureBuffer = pDLTBTempFc.CreateFeatureBuffer();
                pFeatureInsertCursor = pDLTBTempFc.Insert(true);
                // Without OLDOBJECTID the slope pieces could not be traced back, so the method
                // stops here.
                int oldFidIndex = pDLTBTempFc.FindField("OLDOBJECTID");
                if (oldFidIndex == -1)
                    return;
                #region//添加要素
                // Only DLTBBG features whose DLBM starts with 01 are copied and later updated.
                // When there are none, the method returns.
                IQueryFilter queryFilter = new QueryFilterClass();

                queryFilter.WhereClause = string.Format("DLBM like '01%' ");
                int totalFeatureCount = pLaySourceHelper.BgTbLayer.FeatureClass.FeatureCount(queryFilter);

                if (totalFeatureCount == 0)
                    return;
                IFeature pDLTBFeature = null;
                pDLTBCursor = pLaySourceHelper.BgTbLayer.FeatureClass.Search(queryFilter, true);
                int fidIndexDLTB = pLaySourceHelper.BgTbLayer.FeatureClass.FindField("OBJECTID");

                int i0 = 0;
                while ((pDLTBFeature = pDLTBCursor.NextFeature()) != null)
                { 
                    i0++;

                    // Features with an empty geometry are skipped, so they never receive a slope
                    // grade.
                    if (pDLTBFeature.ShapeCopy.IsEmpty==true)
                        continue;

                    pFeatureBuffer.Shape = pDLTBFeature.ShapeCopy;
                    foreach (int key in dicKGFieldIndex.Keys)
                    {
                        if (string.IsNullOrWhiteSpace(pDLTBFeature.get_Value(dicKGFieldIndex[key]).ToTrim()))
                            pFeatureBuffer.set_Value(key, DBNull.Value);

                        pFeatureBuffer.set_Value(key, pDLTBFeature.get_Value(dicKGFieldIndex[key]));
                    }
                    // OLDOBJECTID takes the source OBJECTID value. The update pass later matches
                    // it against pFeature.OID.
                    pFeatureBuffer.set_Value(oldFidIndex, pDLTBFeature.get_Value(fidIndexDLTB));

                    pFeatureInsertCursor.InsertFeature(pFeatureBuffer);
                    // Buffered inserts are flushed every 1000 features, with a final Flush after
                    // the loop.
                    if (i0 % 1000 == 0)
                    {
                        pFeatureInsertCursor.Flush();
                    }
                    if (Marshal.IsComObject(pDLTBFeature)) Marshal.ReleaseComObject(pDLTBFeature);
                } 

                pFeatureInsertCursor.Flush();
                #endregion//添加要素完成

                #region//裁切 
                // Intersects TempDLTBGX with the slope layer into TB_PD. Each output piece carries
                // OLDOBJECTID and PDJB.
                GPParamClass gpParam = new GPParamClass();
                gpParam.FirstFeatureLayer = new FeatureLayerClass() { FeatureClass = pDLTBTempFc };
                gpParam.SecondFeatureLayer = pPDTLayer;
                gpParam.OutFeatureClassPath = pTempGDbPath + "\\" + "TB_PD";


                gpParam.IsGetOutPutFeature = true;
                gpParam.GPType = EnumGPType.Intersect;
                GPHelper.Instance.ExeGPForProces(gpParam, ref pPDTBGXLayer);
                #endregion//裁切


                pPDTTempFCAPI = new FeatureClassAPI(pPDTBGXLayer.FeatureClass);
                pFeatureCursor = pPDTTempFCAPI.FeatureClass.Search(null, true);

                pFeature = null;
                Dictionary<int, string> feaSHDMDic_MaxMJ = new Dictionary<int, string>();
                Dictionary<int, double> feaid_MaxMJ = new Dictionary<int, double>();
                Dictionary<int, List<PDJBModel>> fid_mjDic = new Dictionary<int, List<PDJBModel>>();
                int oldFeatureIndexPD = pPDTTempFCAPI.FeatureClass.FindField("OLDOBJECTID");
                if (oldFeatureIndexPD == -1)
                {
                    return;
                }
                int shapeAreaIndex = pPDTTempFCAPI.FeatureClass.FindField("SHAPE_AREA");
                int pdjbIndex = pPDTTempFCAPI.FeatureClass.FindField("PDJB");
                // Sums SHAPE_AREA, rounded to 2 decimals, per OLDOBJECTID and PDJB. Pieces (7,
                // grade 2, 30), (7, grade 3, 50) and (7, grade 2, 40) give feature 7 the list {2:
                // 70, 3: 50}. Meanwhile feaid_MaxMJ and feaSHDMDic_MaxMJ keep the single largest
                // piece, here 50 with grade 3.
                while ((pFeature = pFeatureCursor.NextFeature()) != null)
                {
                    int dltboid = Convert.ToInt32(pFeature.get_Value(oldFeatureIndexPD).ToTrim());
                    double mj = (pFeature.get_Value(shapeAreaIndex)).ToDouble(2);

                    string pdjb = pFeature.get_Value(pdjbIndex).ToTrim(); 
                    if (!fid_mjDic.ContainsKey(dltboid))
                    {
                        fid_mjDic.Add(dltboid, new List<PDJBModel>()
                        {
                            new PDJBModel()
                            {
                                PDJB=pdjb,
                                MJ=mj
                            }
                        });
                    }
                    else
                    {
                        List<PDJBModel> pdModelList = fid_mjDic[dltboid];
                        PDJBModel model = pdModelList.FirstOrDefault(f => f.PDJB == pdjb);
                        if (model == null)
                        {
                            pdModelList.Add(new PDJBModel()
                            {
                                PDJB = pdjb,
                                MJ = mj
                            });
                        }
                        else
                        {
                            model.MJ += mj;
                        }
                        fid_mjDic[dltboid] = pdModelList;
                    }


                    if (!feaid_MaxMJ.ContainsKey(dltboid))
                    {
                        feaid_MaxMJ.Add(dltboid, mj);

                        feaSHDMDic_MaxMJ.Add(dltboid, pdjb); 
                    }
                    else
                    { 
                        
                        if (feaid_MaxMJ[dltboid] < mj)//更新最大图斑面积对应的数据
                        {
                            feaid_MaxMJ[dltboid] = mj;
                            feaSHDMDic_MaxMJ[dltboid] = pdjb; 
                        }
                        
                    }

                }

                #region//给耕地图层赋值
                var pFeatureClassBG = pLaySourceHelper.BgTbLayer.FeatureClass;
                QueryFilterClass pQFbg = new QueryFilterClass();
                pQFbg.WhereClause = "DLBM like '01%' ";
                if (Marshal.IsComObject(pFeatureCursor)) Marshal.ReleaseComObject(pFeatureCursor);
                // An update cursor over the same DLBM 01% filter on DLTBBG. The writes below go
                // straight into the DLTBBG layer opened by OpenDB.
                pFeatureCursor = pFeatureClassBG.Update(pQFbg, false);


                int oidIndex = pLaySourceHelper.BgTbLayer.FeatureClass.FindField("objectid");
                int bsmIndex = pLaySourceHelper.BgTbLayer.FeatureClass.FindField("BSM");
                int pdFieldIndex = pLaySourceHelper.BgTbLayer.FeatureClass.FindField("GDPDJB");
                int gdlxFieldIndex = pLaySourceHelper.BgTbLayer.FeatureClass.FindField("GDLX");
                int kcxsFieldIndex = pLaySourceHelper.BgTbLayer.FeatureClass.FindField("KCXS");
                int dlbmFieldIndex = pLaySourceHelper.BgTbLayer.FeatureClass.FindField("DLBM");
                int pdjbIndex2 = pPDTLayer.FeatureClass.FindField("PDJB");

                IFeatureClass feaCls = pLaySourceHelper.BgTbLayer.FeatureClass;
                QueryFilterClass qf = new QueryFilterClass();
                qf.WhereClause = "DLBM like '01%' ";
                int totalFC = feaCls.FeatureCount(qf);
                int v = 0;
                while ((pFeature = pFeatureCursor.NextFeature()) != null)
                {
                    v++;

                    // totalFC only feeds this progress line, printed every 500 features.
                    if (v % 500 == 0)
                    {
                        Console.WriteLine(string.Format("Msg:正在进行耕地坡度赋值...【{0}/{1}】", v, totalFC));
                    }

                    string pdValue = string.Empty;

                    // Features with no slope piece are left as they are. This covers features with
                    // no overlap in TB_PD and features skipped for an empty shape.
                    if (!fid_mjDic.ContainsKey(pFeature.OID)) continue;

                    int SHAPE_AREAIndex = pFeature.Fields.FindField("SHAPE_AREA");
                    double mj = (pFeature.get_Value(SHAPE_AREAIndex)).ToDouble();

                    List<PDJBModel> pdModelList = fid_mjDic[pFeature.OID];
                    // GDPDJB takes the grade with the largest summed area, so in the example above
                    // feature 7 gets 2 even though its largest single piece is grade 3.
                    // OrderByDescending is stable, so equal sums keep the grade that was added
                    // first.
                    pdModelList = pdModelList.OrderByDescending(o => o.MJ).ToList();
                    pdValue = pdModelList[0].PDJB; 

                    pFeature.set_Value(pdFieldIndex, pdValue);

                    string dlbm = pFeature.get_Value(dlbmFieldIndex).ToString();
                    string bsm = pFeature.get_Value(bsmIndex).ToString();

                    string gdlxValue = string.Empty;
                    // The deduction type is read from the GDLX field, and gdlx holds that
                    // type code, not a coefficient.
                    string gdlx =ExtendMethd.ToTrim( pFeature.get_Value(gdlxFieldIndex)); 

                    // Grade 1 clears GDLX. For grades 2 to 5 with a blank GDLX and a non-blank
                    // DLBM, KCXSDic decides the type: only TT-n non-zero gives TT, and only PD-n
                    // non-zero gives PD. When both or neither are non-zero, DLBM 0101 gives TT and
                    // 0102 or 0103 gives PD; any other DLBM leaves GDLX blank. A GDLX that is
                    // already filled is kept.
                    if (pdValue == "1")
                    { 
                        gdlx = "";
                    }
                    else if (!string.IsNullOrWhiteSpace(dlbm) && ("2,3,4,5").Contains(pdValue) && string.IsNullOrWhiteSpace(gdlx))
                    {
                        string key1 = string.Format("{0}-{1}", "TT", pdValue);
                        double tt1 = 0;
                        if (Parm.KCXSDic.ContainsKey(key1))
                        {
                            tt1 = Parm.KCXSDic[key1].ToDouble();
                        }

                        string key2 = string.Format("{0}-{1}", "PD", pdValue);
                        double pd1 = 0;
                        if (Parm.KCXSDic.ContainsKey(key2))
                        {
                            pd1 = Parm.KCXSDic[key2].ToDouble();
                        }

                        if (tt1 == 0 && pd1 != 0)
                        {
                            gdlx = "PD";
                        }
                        else if (tt1 != 0 && pd1 == 0)
                        {
                            gdlx = "TT";
                        }
                        else
                        {
                            if (dlbm == "0101")
                            {
                                gdlx = "TT";
                            }
                            else if ("0102,0103".Contains(dlbm))
                            {
                                gdlx = "PD";
                            } 
                        }
                    }


                    // KCXS is written only when the key exists. GDLX PD with grade 3 looks up
                    // PD-3, while grade 1 looks up -1 because GDLX was cleared. A missing key
                    // leaves KCXS as it was.
                    string key = string.Format("{0}-{1}", gdlx.ToTrim(), pdValue);
                    //缺少坡度系数
                    if (Parm.KCXSDic.ContainsKey(key))
                    {
                        pFeature.set_Value(kcxsFieldIndex, (Parm.KCXSDic[key]).ToDouble());
                    }


                    // GDLX is written back even when it is unchanged, and the row is saved through
                    // the update cursor.
                    pFeature.set_Value(gdlxFieldIndex, gdlx);

                    pFeatureCursor.UpdateFeature(pFeature);
                    if (Marshal.IsComObject(pFeature)) Marshal.ReleaseComObject(pFeature);
                }

                #endregion//赋值完成
            }
            catch (Exception ex)
            {
                // Any failure is only logged as a warning. The method returns normally, and
                // Execute carries on with whatever slope values were written before the error.
                Console.WriteLine("Warning:耕地坡度级别赋值异常:" + ex.Message);
                Console.WriteLine("Warning:耕地坡度级别赋值异常:" + ex);
            }
            finally
            {
                // Releases the COM cursors, the last feature and the TB_PD layer whether or not an
                // error occurred.
                if (pFeature != null)
                    if (Marshal.IsComObject(pFeature)) Marshal.ReleaseComObject(pFeature);
                if (pFeatureCursor != null)
                    if (Marshal.IsComObject(pFeatureCursor)) Marshal.ReleaseComObject(pFeatureCursor);
                if (pFeatureInsertCursor != null)
                    if (Marshal.IsComObject(pFeatureInsertCursor)) Marshal.ReleaseComObject(pFeatureInsertCursor);
                if (pDLTBCursor != null)
                    if (Marshal.IsComObject(pDLTBCursor)) Marshal.ReleaseComObject(pDLTBCursor);

                if (workspaceFactory != null)
                    if (Marshal.IsComObject(workspaceFactory)) Marshal.ReleaseComObject(workspaceFactory);
                if (workspaceName != null)
                    if (Marshal.IsComObject(workspaceName)) Marshal.ReleaseComObject(workspaceName);
                if (pPDTBGXLayer != null)
                    if (Marshal.IsComObject(pPDTBGXLayer)) Marshal.ReleaseComObject(pPDTBGXLayer);
            }
        }

        /// <summary>
        /// 提取增量预处理：清空增量库副本中的地类图斑更新过程与更新层，再给变更图斑赋耕地坡度级别
        /// </summary>
        /// <param name="pLaySourceHelper">OpenDB 打开的图层</param>
        /// <param name="pTempGDbPath">坡度赋值用的临时库，不存在时新建</param>
        private void ProcessBGTB(DBLayerSourceHelper pLaySourceHelper, string pTempGDbPath)
        {
            ((ITable)pLaySourceHelper.GxgcTBLayer.FeatureClass).DeleteSearchedRows(null);
            ((ITable)pLaySourceHelper.GxTbLayer.FeatureClass).DeleteSearchedRows(null);
            // ZLDB.gdb is created only when its folder does not exist yet. Creation happens after
            // both ZL update layers have been emptied, and the slope pass follows.
            if (!Directory.Exists(pTempGDbPath))
                new FileGDBWorkspaceFactoryClass().Create(Path.GetDirectoryName(pTempGDbPath), Path.GetFileName(pTempGDbPath), null, 0);
            GDPDExcute(pLaySourceHelper, pTempGDbPath);
        }

        /// <summary>
        ///图斑面积平差
        /// </summary>
        /// <param name="shpList">平差范围的地类图斑Fid集合</param>
        /// <param name="pKZMJ">控制面积</param>
        public void AreaAdjustment(List<Adjustment> shpList, double pKZMJ)
        {
            try
            {
                // A single piece simply takes the control area. Execute never passes an empty
                // list. With a non-zero control area, an empty list would reach the division by
                // shpList.Count and throw DivideByZeroException.
                if (shpList.Count == 1)
                {
                    shpList[0].bgmj = pKZMJ;
                    return;
                }
                // Largest pieces come first, so the extra cents of an uneven split go to them.
                // ToList makes a new list, so the order of the caller's list is unchanged.
                shpList = shpList.OrderByDescending(o => o.bgmj).ToList();
                //获取控制面积与实际的偏差面积
                double d1 = Math.Round(shpList.Sum(s => s.bgmj) - pKZMJ, 2);

                // Splits the difference into whole cents. With d1 = -0.05 and three pieces, parea
                // is 5, yushu1 is 1 and yushu2 is 2. The two largest pieces each gain 0.02 and the
                // third gains 0.01, adding 0.05 in total; a positive d1 subtracts instead. d1 is
                // recomputed after each pass, and the loop repeats until it rounds to zero.
                while (Math.Round(d1, 2) != 0)
                {
                    int parea = (int)(Math.Abs(Math.Round(d1, 2)) / 0.01);
                    int yushu1 = parea / shpList.Count;
                    int yushu2 = parea % shpList.Count;

                    if (yushu2 != 0)
                    {

                        double areaYus = (yushu1 + 1) * 0.01;
                        for (int i = 0; i < yushu2; i++)
                        {
                            if (d1 < 0)
                                shpList[i].bgmj = shpList[i].bgmj + areaYus;
                            else
                                shpList[i].bgmj = shpList[i].bgmj - areaYus;


                        }
                    }
                    if (yushu1 != 0)
                    {
                        double mm = yushu1 * 0.01;
                        for (int i = yushu2; i < shpList.Count; i++)
                        {
                            if (d1 < 0)
                                shpList[i].bgmj = shpList[i].bgmj + mm;

                            else
                                shpList[i].bgmj = shpList[i].bgmj - mm;


                        }
                    }
                    d1 = Math.Round(shpList.Sum(s => s.bgmj), 2) - pKZMJ;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region//数据操作
        /// <summary>
        /// 生成地类图斑更新过程：pTable 中每条有变更行为的叠加记录写一个要素。BGQ 字段取年初图斑（无后缀），
        /// BGH 字段与其余同名字段取变更图斑（_1），没有对应变更图斑（FID_DLTBBG 为 -1）的取年初的值；
        /// BGXW 取 pTable，TBBGMJ 取平差后的面积，未平差的取其椭球面积
        /// </summary>
        /// <param name="FeatureClass">叠加结果（GXGC_Multipart）</param>
        /// <param name="pFc">地类图斑更新过程</param>
        /// <param name="pFilter">叠加结果的筛选条件</param>
        /// <param name="pFlag">调用处为 false，不改变写入方式</param>
        /// <param name="pTable">有变更行为的记录（FID_DLTBBG,BGXW,OBJECTID）</param>
        /// <param name="pAreaDic">OBJECTID 对应的平差面积</param>
        public bool GXGCFcToFc(IFeatureClass FeatureClass, IFeatureClass pFc, IQueryFilter pFilter, bool pFlag, DataTable pTable, Dictionary<int, double> pAreaDic)
        {
            // Returns false without writing anything when the source class, the target class or
            // the table is null.
            if (FeatureClass == null || pFc == null || pTable == null)
                return false;

            // Maps each OBJECTID to its classified row; a later duplicate OBJECTID replaces the
            // earlier one. Source features not found here are skipped.
            Dictionary<int, DataRow> rowDic = new Dictionary<int, DataRow>();
            foreach (DataRow row in pTable.Rows)
                rowDic[ExtendMethd.ToInt(row["OBJECTID"])] = row;

            int bgxwIndex = pFc.FindField("BGXW");
            int tbbgmjIndex = pFc.FindField("TBBGMJ");
            //目标字段 -> {年初一侧的源字段, 变更一侧的源字段}
            Dictionary<int, int[]> fieldDic = new Dictionary<int, int[]>();
            // Skips shape, OID and read-only fields, and also the BGXW and TBBGMJ targets, which
            // are filled separately. BGQDLBM reads DLBM on both sides. BGHDLBM reads DLBM for side
            // 0 and DLBM_1 for side 1. A plain target such as ZLDWDM reads ZLDWDM and ZLDWDM_1,
            // falling back to ZLDWDM when there is no _1 column. A target with no source column at
            // all is left unset.
            for (int i = 0; i < pFc.Fields.FieldCount; i++)
            {
                IField pField = pFc.Fields.get_Field(i);
                if (pField.Name == pFc.ShapeFieldName || pField.Name.Contains(pFc.ShapeFieldName) || pField.Name == pFc.OIDFieldName || !pField.Editable || i == bgxwIndex || i == tbbgmjIndex)
                {
                    continue;
                }
                // BGQDLBM -> DLBM, BGHTBBH -> TBBH, BGQTBBSM -> BSM
                string name = pField.Name.ToUpper();
                bool isBGQ = name.StartsWith("BGQ");
                if (isBGQ || name.StartsWith("BGH"))
                {
                    name = name.Substring(3);
                    if (FeatureClass.Fields.FindField(name) == -1 && name.StartsWith("TB")) name = name.Substring(2);
                }
                int bgqIndex = FeatureClass.Fields.FindField(name);
                int bghIndex = isBGQ ? bgqIndex : FeatureClass.Fields.FindField(name + "_1");
                if (bghIndex == -1) bghIndex = bgqIndex;
                if (bgqIndex == -1 && bghIndex == -1) continue;
                fieldDic.Add(i, new int[] { bgqIndex, bghIndex });
            }

            IFeatureCursor sFeatureCursor = FeatureClass.Search(pFilter, true);
            IFeature Feature = null;
            IFeatureCursor tFeatureCursor = pFc.Insert(true);

            IFeatureBuffer pFeaturebuffer = pFc.CreateFeatureBuffer();
            while ((Feature = sFeatureCursor.NextFeature()) != null)
            {
                DataRow row = null;
                if (!rowDic.TryGetValue(Feature.OID, out row)) continue;
                // Side 0, the base values, is used when the row's FID_DLTBBG is -1, and side 1,
                // the change values, otherwise.
                int side = ExtendMethd.ToInt(row["FID_DLTBBG"]) == -1 ? 0 : 1;

                pFeaturebuffer.Shape = Feature.ShapeCopy;
                foreach (int key in fieldDic.Keys)
                {
                    int index = fieldDic[key][side];
                    // A target that exists in the source only as a _1 column writes DBNull on side
                    // 0.
                    pFeaturebuffer.set_Value(key, index == -1 ? DBNull.Value : Feature.get_Value(index));
                }
                if (bgxwIndex != -1) pFeaturebuffer.set_Value(bgxwIndex, row["BGXW"]);
                // TBBGMJ takes the adjusted area when this OID was adjusted. Otherwise it takes
                // the ellipsoid area of the shape, which is -1 for an unrecognised spatial
                // reference.
                if (tbbgmjIndex != -1) pFeaturebuffer.set_Value(tbbgmjIndex, pAreaDic.ContainsKey(Feature.OID) ? pAreaDic[Feature.OID] : GetEllipseArea(Feature.ShapeCopy));

                tFeatureCursor.InsertFeature(pFeaturebuffer);
            }
            if (Marshal.IsComObject(sFeatureCursor)) Marshal.ReleaseComObject(sFeatureCursor);
            // Inserts are buffered on the insert cursor and written by this single Flush.
            tFeatureCursor.Flush();
            if (Marshal.IsComObject(tFeatureCursor)) Marshal.ReleaseComObject(tFeatureCursor);

            return true;
        }

        /// <summary>
        /// Copies shapes and attributes, choosing features with pFilter. Each editable target field
        /// X is read from BGHX, else BGHTBX, else X. Target DLBM therefore reads BGHDLBM, and BSM
        /// reads BGHBSM or BGHTBBSM before plain BSM. The TBYBH target is never filled, and a null
        /// class on either side returns false.
        /// </summary>
        public bool GXFcToFc(IFeatureClass FeatureClass, IFeatureClass pFc, IQueryFilter pFilter)
        {
            IFeatureCursor sFeatureCursor = null;
            IFeatureCursor tFeatureCursor = null;
            try
            {
                if (FeatureClass == null || pFc == null)
                    return false;

                Dictionary<int, int> fieldDic = new Dictionary<int, int>();

                int index = -1;
                for (int i = 0; i < pFc.Fields.FieldCount; i++)
                {
                    IField pField = pFc.Fields.get_Field(i);
                    if (pField.Name == pFc.ShapeFieldName || pField.Name.Contains(pFc.ShapeFieldName) || pField.Name == pFc.OIDFieldName || !pField.Editable||pField.Name.ToUpper()=="TBYBH")
                    {
                        continue;
                    }
                    index = FeatureClass.Fields.FindField("BGH" + pField.Name);
                    if (index == -1) index = FeatureClass.Fields.FindField("BGHTB" + pField.Name);
                    if (index == -1) index = FeatureClass.Fields.FindField(pField.Name);
                    if (index == -1) continue;
                    fieldDic.Add(i, index);
                }

                IFeatureClassLoad pLoad = pFc as IFeatureClassLoad;
                // Load-only mode speeds up bulk inserts. It is switched off again after the copy,
                // and by the catch when the copy fails.
                if (pLoad != null) pLoad.LoadOnlyMode = true;

                sFeatureCursor = FeatureClass.Search(pFilter, true);
                IFeature Feature = null;
                tFeatureCursor = pFc.Insert(true);

                IFeatureBuffer pFeaturebuffer = pFc.CreateFeatureBuffer();
                while ((Feature = sFeatureCursor.NextFeature()) != null)
                {
                    pFeaturebuffer.Shape = Feature.ShapeCopy;

                    foreach (int key in fieldDic.Keys)
                    {
                        pFeaturebuffer.set_Value(key, Feature.get_Value(fieldDic[key]));
                    }

                    tFeatureCursor.InsertFeature(pFeaturebuffer);
                }
                if (Marshal.IsComObject(sFeatureCursor)) Marshal.ReleaseComObject(sFeatureCursor);
                tFeatureCursor.Flush();
                if (Marshal.IsComObject(tFeatureCursor)) Marshal.ReleaseComObject(tFeatureCursor);

                if (pLoad != null) pLoad.LoadOnlyMode = false;

                return true;
            }
            catch (Exception ex)
            {
                // Load-only mode is switched off before the exception is rethrown.
                if (pFc is IFeatureClassLoad) ((IFeatureClassLoad)pFc).LoadOnlyMode = false;
                throw ex;
            }
        }

        /// <summary>
        /// 要素类中的所有要素拷贝到另一个要素类，仅复制属性
        /// </summary>
        /// <param name="FeatureClass">要素类</param>
        /// <param name="pFc">要素类</param>
        public bool FcToFc(IFeatureClass FeatureClass, IFeatureClass pFc, IQueryFilter pFilter)
        {
            IFeatureCursor sFeatureCursor = null;
            IFeatureCursor tFeatureCursor = null;
            try
            {
                if (FeatureClass == null || pFc == null)
                    return false;

                Dictionary<int, int> fieldDic = new Dictionary<int, int>();

                int index = -1;
                // Same-name copy: every editable target field that is not a shape or OID field is
                // filled from the source field with the identical name, and the shape is copied
                // with each feature. Target fields missing from the source stay unset. Load-only
                // mode is on during the copy and is switched off on success or failure.
                for (int i = 0; i < pFc.Fields.FieldCount; i++)
                {
                    IField pField = pFc.Fields.get_Field(i);
                    if (pField.Name == pFc.ShapeFieldName || pField.Name.Contains(pFc.ShapeFieldName) || pField.Name == pFc.OIDFieldName)
                    {
                        continue;
                    }
                    if (!pField.Editable)
                        continue;

                    index = FeatureClass.Fields.FindField(pField.Name);
                    if (index == -1) continue;
                    fieldDic.Add(i, index);
                }

                IFeatureClassLoad pLoad = pFc as IFeatureClassLoad;
                if (pLoad != null) pLoad.LoadOnlyMode = true;

                sFeatureCursor = FeatureClass.Search(pFilter, true);
                IFeature Feature = null;

                IFeatureBuffer pFeaturebuffer = pFc.CreateFeatureBuffer();

                tFeatureCursor = pFc.Insert(true);
                while ((Feature = sFeatureCursor.NextFeature()) != null)
                {
                    pFeaturebuffer.Shape = Feature.ShapeCopy;

                    foreach (int key in fieldDic.Keys)
                    {
                        pFeaturebuffer.set_Value(key, Feature.get_Value(fieldDic[key]));
                    }

                    tFeatureCursor.InsertFeature(pFeaturebuffer);
                }
                if (Marshal.IsComObject(sFeatureCursor)) Marshal.ReleaseComObject(sFeatureCursor);
                tFeatureCursor.Flush();
                if (Marshal.IsComObject(tFeatureCursor)) Marshal.ReleaseComObject(tFeatureCursor);

                if (pLoad != null) pLoad.LoadOnlyMode = false;


                return true;
            }
            catch (Exception)
            {
                if (pFc is IFeatureClassLoad) ((IFeatureClassLoad)pFc).LoadOnlyMode = false;
                throw;
            }

        }
        #endregion

        /// <summary>
        /// Plain holder for a layer string, a start index and a list of BSM values, with no
        /// behaviour of its own.
        /// </summary>
        public class CalcAreaParm
        {
            public string StrLayer
            {
                get;
                set;
            }
            public int StartIndex
            {
                get;
                set;
            }

            public List<string> BsmList
            { get; set; }



        }
    }
}
