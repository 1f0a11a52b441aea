/*
 * Splits the recorded area of each update-process parcel among the pieces a union layer cut from
 * it, and stores the pieces as SQLite rows. OpenDB opens the change and incremental workspaces and
 * the two layers. CalculateArea fills AreaList with each parcel's ellipsoidal area. PressGXGC
 * reads the union pieces of the same parcels, filters them, and builds PCModel records whose
 * ZGeoMJ comes from AreaList, so it must run after CalculateArea for those OIDs. PressComplate
 * scales and balances the piece areas, then writes them through InsertDB, which spreads the SQL
 * over five consumer tasks. ShapeInfo and AreaHandle split a geometry into rings and adjust their
 * areas to a fixed total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;

using Kingo.PluginServiceInterface;
using Kingo.PluginServiceInterface.Model;

using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.DataManagementTools;

using KGIS.Framework.Utils;
using KGIS.Framework.AE;
using KGIS.Framework.AE.Enum;
using KGIS.Framework.AE.Factory;
using KGIS.Framework.DBOperator;
using KGIS.Framework.ThreadManager;

using System.Runtime.InteropServices;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace IDGForNDBG
{
    public partial class ZLHZHelper : BaseIDG
    {
        /// <summary>
        /// Feature对象
        /// </summary>
        ShapeInfo m_FeatureInfo;
        private IFeatureClass _CZCFc = null;

        private string TempGDBPath = string.Empty;
        /// <summary>
        /// Target SQLite file for PressComplate. Its current string object is also PressComplate's
        /// lock, so concurrent calls that see the same string run one after another.
        /// </summary>
        private string TempDBPath = string.Empty;

        public void Execute(IDGParameter pParm)
        {
            // All work is delegated to ZLHZ; no checks are made here.
            ZLHZ(pParm);
        }

        /// <summary>
        /// 打开数据库
        /// </summary>
        /// <param name="parm"></param>
        public void OpenDB(IDGParameter parm)
        {
            try
            {
                string sdeFullBg = parm.PrjInfo.BGDatabase;
                string sdeFullZl = parm.PrjInfo.ZLDatabase;
                string sdeFullNm = parm.PrjInfo.NMDatabase;

                BgWsAPI = new WorkspaceAPI(sdeFullBg, WorkspaceTypeEnum.Access);
                // On a failed open the method only prints and returns, so the later workspace and
                // layer fields stay unset. Callers cannot tell this from a successful open.
                if (BgWsAPI.CurrentWorkspace == null)
                {
                    Console.WriteLine("打开变更数据库失败！");
                    return;
                }

                ZlWsAPI = new WorkspaceAPI(sdeFullZl, WorkspaceTypeEnum.Access);
                if (ZlWsAPI.CurrentWorkspace == null)
                {
                    Console.WriteLine("打开增量数据库失败！");
                    return;
                }

                IWorkspaceAPI jckWSAPI = new WorkspaceAPI(parm.PrjInfo.JCKPath, WorkspaceTypeEnum.Access);
                // The town/village land layer is read from CZCDYD in the base library at JCKPath
                // and wrapped in a new layer with a display name. jckWSAPI itself is not kept.
                _jcCzcLayer = new FeatureLayerClass()
                {
                    FeatureClass = jckWSAPI.OpenFeatureClass("CZCDYD").FeatureClass,
                    Name = "城镇村等用地",
                };
                // The update-process parcel layer comes from the incremental workspace opened
                // above.
                _gxgcTBLayer = OpenLayer(ZlWsAPI, "DLTBGXGC");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Bundles one batch of work for CalculateArea, PressGXGC and PressComplate, which take it
        /// as object and cast it back. Layers travel as serialized strings, and the three list
        /// members are filled and cleared in place.
        /// </summary>
        public class CalcAreaParm
        {
            public string StrGxgcLayer { get; set; }
            public string StrUnionLayer { get; set; }
            public int StartIndex { get; set; }
            public List<int> OidList { get; set; }
            public string InsertSQL { get; set; }
            public List<string> ListSQL { get; set; }
            public List<PCModel> PcList { get; set; }
        }

        /// <summary>
        /// One union piece of an update-process parcel, keyed to the parcel by FID_Gxgc. PressGXGC
        /// creates it and PressComplate turns it into an insert statement.
        /// </summary>
        public class PCModel
        {
            public int FID { get; set; }
            public int FID_Gxgc { get; set; }
            public string BGQTBBSM { get; set; }
            public string BGHTBBSM { get; set; }
            public string BGQCZCSXM { get; set; }
            /// <summary>
            /// First holds the piece's own ellipsoidal area. PressComplate then overwrites it with
            /// the scaled share of ZMJ.
            /// </summary>
            public double MJ { get; set; }
            /// <summary>
            /// The recorded area (TBBGMJ) that the pieces of one parcel must add up to.
            /// </summary>
            public double ZMJ { get; set; }
            /// <summary>
            /// The ellipsoidal area of the whole parcel, taken from AreaList. It stays 0 when that
            /// parcel was not measured.
            /// </summary>
            public double ZGeoMJ { get; set; }
            /// <summary>
            /// "1" when the piece overlaps both union inputs, otherwise "0".
            /// </summary>
            public string IsIntersect { get; set; }
        }

        List<string> listSQL = new List<string>();

        /// <summary>
        /// Maps a parcel OID to its ellipsoidal area. CalculateArea writes it under a lock, and
        /// PressGXGC reads it to set ZGeoMJ.
        /// </summary>
        Dictionary<int, double> AreaList = new Dictionary<int, double>();  //面积值  

        /// <summary>
        /// 计算面积
        /// </summary> 
        public void CalculateArea(object pParm)
        {
            try
            {
                CalcAreaParm parm = pParm as CalcAreaParm;

                // The layer is rebuilt from its serialized form, so each call works on its own
                // layer object.
                IFeatureLayer gxgcLayer = GeoDBAPI.DeSerialzedPersist(parm.StrGxgcLayer) as IFeatureLayer;

                // The cursor recycles one feature object and reads only OBJECTID and SHAPE. That
                // is why ShapeCopy is taken before the geometry is measured.
                IFeatureCursor gfc = gxgcLayer.FeatureClass.Search(new QueryFilterClass()
                {
                    SubFields = "OBJECTID,SHAPE"
                }, true);
                IFeature feature = null;
                while ((feature = gfc.NextFeature()) != null)
                {
                    // Only parcels named in this batch's OidList are measured. List.Contains is a
                    // linear scan per feature.
                    if (!parm.OidList.Contains(feature.OID))
                    {
                        continue;
                    }

                    double area = GetEllipseArea(feature.ShapeCopy);

                    // Concurrent calls must get disjoint OID lists. Add throws on a key already
                    // present, and the empty catch below then ends the scan with the remaining
                    // OIDs unmeasured.
                    lock (AreaList)
                    {
                        AreaList.Add(feature.OID, area);
                    }
                }
                if (Marshal.IsComObject(gfc)) Marshal.ReleaseComObject(gfc);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 计算图属性面积
        /// </summary>
        /// <param name="obj"></param>
        void PressComplate(Object obj)
        {
            // The whole grouping and the database write run under this lock.
            lock (TempDBPath)
            {
                CalcAreaParm parm = obj as CalcAreaParm;

                // Groups the pieces by parent parcel, so each group's areas are balanced against
                // that parcel's ZMJ.
                var result = from g in parm.PcList
                             group g by g.FID_Gxgc;

                double lastV = 0;
                foreach (var r in result)
                {
                    List<PCModel> model = r.ToList();
                    foreach (var m in model)
                    {
                        // Pieces with zero area stay zero. The insert loop below skips them as
                        // well.
                        if (m.MJ == 0) continue;

                        // The piece's share of the geometric area is applied to the recorded area.
                        // For example, ZMJ 100, ZGeoMJ 80 and MJ 20 give 20 / 80 × 100 = 25.
                        m.MJ = m.MJ / m.ZGeoMJ * m.ZMJ;
                    }
                    // After the descending sort, the largest piece is first and absorbs the
                    // remainder. The first element's ZMJ is used as the group total. Example: a
                    // total of 100 and scaled pieces summing to 99.98 give lastV 0.02, which is
                    // added to the largest piece.
                    model = model.OrderByDescending(o => o.MJ).ToList();
                    lastV = model[0].ZMJ - model.Sum(x => x.MJ);
                    lastV = Math.Round(lastV, 2);
                    if (lastV != 0)
                    {
                        model[0].MJ = model[0].MJ + lastV;
                    }

                    foreach (PCModel m in model)
                    {
                        if (m.MJ == 0) continue;
                        // InsertSQL needs one {0} placeholder, which receives six quoted values in
                        // this order: BGHTBBSM, BGQTBBSM, BGQCZCSXM, MJ, IsIntersect, ZMJ. Text
                        // values have their quotes doubled by SqlText.
                        parm.ListSQL.Add(string.Format(parm.InsertSQL, string.Format("'{0}','{1}','{2}','{3}','{4}','{5}'", SqlText(m.BGHTBBSM), SqlText(m.BGQTBBSM), SqlText(m.BGQCZCSXM), m.MJ, SqlText(m.IsIntersect), m.ZMJ)));
                    }
                }

                // Writes the batch before the lists are cleared, so a failed insert leaves parm's
                // lists intact.
                InsertDB(parm.ListSQL, TempDBPath);

                // The caller's lists are emptied in place, so one CalcAreaParm can be refilled for
                // the next batch.
                parm.PcList.Clear();
                parm.ListSQL.Clear();
                parm.OidList.Clear();
                parm = null;
                Console.WriteLine("...");
            }
        }

        /// <summary>
        /// 转义SQL文本中的单引号
        /// </summary>
        private static string SqlText(string value)
        {
            // A null passes through unchanged. string.Format renders it as empty, which yields ''
            // in the statement.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 获取更新过程图层
        /// </summary>
        /// <param name="pObj"></param>
        void PressGXGC(Object pObj)
        {
            try
            {
                CalcAreaParm parm = pObj as CalcAreaParm;
                IFeatureLayer unionLayer = GeoDBAPI.DeSerialzedPersist(parm.StrUnionLayer) as IFeatureLayer;
                IFeatureCursor fc = unionLayer.FeatureClass.Search(null, true);

                // Every one of these fields must exist in the union output. FindField returns -1
                // for a missing name, and reading index -1 would throw inside the loop.
                int index_gxgc = unionLayer.FeatureClass.Fields.FindField("FID_DLTBGXGC");
                int index_gx201 = unionLayer.FeatureClass.Fields.FindField("FID_DLTBGX201");
                int index_tbbgmj = unionLayer.FeatureClass.Fields.FindField("TBBGMJ");
                int index_bghtbbsm = unionLayer.FeatureClass.Fields.FindField("BGHTBBSM");
                int index_bgqtbbsm = unionLayer.FeatureClass.Fields.FindField("BGQTBBSM");
                int _index_bgqdlbm = unionLayer.FeatureClass.Fields.FindField("BGQDLBM");
                int _index_bgqczcsxm = unionLayer.FeatureClass.Fields.FindField("BGQCZCSXM");
                int _index_czclx = unionLayer.FeatureClass.Fields.FindField("CZCLX");

                double mj = 0;
                string _bghtbbsm = string.Empty;
                string _bgqtbbsm = string.Empty;
                string _bgqdlbm = string.Empty;
                string _bgqczcsxm = string.Empty;
                string _czclx = string.Empty;

                List<string> jsqlList = new List<string>();

                int total = unionLayer.FeatureClass.FeatureCount(null);

                IFeature feature = null;

                // Land-class codes compared against the first four characters of BGQDLBM. The
                // check below uses them for the 203/203A case.
                List<string> outTBList = new List<string>() { "05H1", "0508", "0601", "0602", "0603", "0701", "0702", "08H1", "08H2", "0809", "0810", "09", "1001", "1002", "1003", "1004", "1005", "1007", "1008", "1009", "1109", "1201" };
                int idex = 0;
                while ((feature = fc.NextFeature()) != null)
                {
                    idex++;

                    // In union output, an FID_ field is -1 when the piece does not come from that
                    // input. isIntersect therefore means the piece lies in both inputs.
                    int _fidGxgc = feature.get_Value(index_gxgc).ToInt();
                    int _fidGx201 = feature.get_Value(index_gx201).ToInt();

                    // Skips pieces whose parent parcel is not in this batch, including pieces
                    // outside every parcel, whose FID is -1.
                    if (!parm.OidList.Contains(_fidGxgc))
                    {
                        continue;
                    }

                    bool isIntersect = _fidGxgc != -1 && _fidGx201 != -1;

                    _bgqdlbm = feature.get_Value(_index_bgqdlbm).ToString();
                    _bgqczcsxm = feature.get_Value(_index_bgqczcsxm).ToString();

                    // Only pieces whose prior town/village code is 203, 203A or blank go on.
                    if (_bgqczcsxm != "203" && _bgqczcsxm != "203A" && _bgqczcsxm.ToTrim() != "")
                    {
                        continue;
                    }

                    // A 203 or 203A piece is also dropped when the start of its prior land code is
                    // in outTBList. Codes shorter than four characters are compared whole.
                    if ((_bgqczcsxm == "203" || _bgqczcsxm == "203A") && outTBList.Contains(_bgqdlbm.Length > 4 ? _bgqdlbm.Substring(0, 4) : _bgqdlbm))
                    {
                        continue;
                    }

                    // The recycling cursor reuses its feature, so the geometry is copied before it
                    // is measured.
                    IGeometry geometry = feature.ShapeCopy;
                    double area = GetEllipseArea(geometry);

                    mj = Convert.ToDouble(feature.get_Value(index_tbbgmj));
                    _bghtbbsm = feature.get_Value(index_bghtbbsm).ToString();
                    _bgqtbbsm = feature.get_Value(index_bgqtbbsm).ToString();
                    _czclx = feature.get_Value(_index_czclx).ToString();

                    // A piece outside the second input has no CZCLX of its own, so it keeps its
                    // prior BGQCZCSXM.
                    if (!isIntersect) _czclx = _bgqczcsxm;

                    PCModel model = new PCModel();
                    model.FID = feature.OID;
                    model.FID_Gxgc = _fidGxgc;
                    model.BGQTBBSM = _bgqtbbsm;
                    model.BGHTBBSM = _bghtbbsm;
                    model.BGQCZCSXM = _czclx;
                    model.MJ = area;
                    model.ZMJ = mj;

                    // If CalculateArea has not measured this parcel, ZGeoMJ stays 0.
                    if (AreaList.ContainsKey(_fidGxgc)) model.ZGeoMJ = AreaList[_fidGxgc];

                    model.IsIntersect = isIntersect ? "1" : "0";

                    parm.PcList.Add(model);

                    // Releases the copied geometry right away, so COM objects do not pile up over
                    // a long cursor.
                    if (Marshal.IsComObject(geometry)) Marshal.ReleaseComObject(geometry);
                }
                if (Marshal.IsComObject(fc)) Marshal.ReleaseComObject(fc);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 计算椭球体面积(KM)
        /// </summary>
        /// <param name="polygon"></param>
        /// <returns></returns>
        private double GetEllipseArea(IGeometry polygon)
        {
            try
            {
                KGIS.Framework.AE.GaussCalculate.ICoordinate ic = KGIS.Framework.AE.GaussCalculate.CoordinateFactory.CreateCoordinate();
                // The spheroid is chosen by a substring of the upper-cased spatial reference name,
                // with or without an underscore. Any other reference returns -1 instead of an
                // area.
                string temp = polygon.SpatialReference.Name.ToUpper();

                if (temp.Contains("XIAN_1980") || temp.Contains("XIAN1980"))
                {
                    ic = KGIS.Framework.AE.GaussCalculate.CoordinateFactory.CreateCoordinate(KGIS.Framework.AE.GaussCalculate.Spheroid.Xian1980);
                }
                else if (temp.Contains("BEIJING_1954") || temp.Contains("BEIJING1954"))
                {
                    ic = KGIS.Framework.AE.GaussCalculate.CoordinateFactory.CreateCoordinate(KGIS.Framework.AE.GaussCalculate.Spheroid.Beijing1954);
                }
                else if (temp.Contains("WGS_1984") || temp.Contains("WGS1984"))
                {
                    ic = KGIS.Framework.AE.GaussCalculate.CoordinateFactory.CreateCoordinate(KGIS.Framework.AE.GaussCalculate.Spheroid.Wgs1984);
                }
                else if (temp.Contains("CGCS_2000") || temp.Contains("CGCS2000"))
                {
                    ic = KGIS.Framework.AE.GaussCalculate.CoordinateFactory.CreateCoordinate(KGIS.Framework.AE.GaussCalculate.Spheroid.Cgcs2000);
                }
                else
                {
                    return -1;
                }
                // Rounded to two decimals with midpoints away from zero, so 0.125 becomes 0.13.
                return System.Math.Round(ic.CalculateTerranArea(polygon), 2, MidpointRounding.AwayFromZero);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Copies the features of pSource that match pFilter into pTarget through FcToFc. A null
        /// class on either side does nothing, and failures are only logged, so the caller cannot
        /// tell a failed copy from a successful one.
        /// </summary>
        private void InsertDataToMemeoryLayer(IFeatureClass pSource, IFeatureClass pTarget, IQueryFilter pFilter = null)
        {
            try
            {
                if (pSource == null || pTarget == null) return;

                KGIS.Framework.AE.IFeatureClassAPI featureClassAPI = new KGIS.Framework.AE.FeatureClassAPI(pSource);
                if (pTarget != null) featureClassAPI.FcToFc(pTarget, pFilter, false);
            }
            catch (Exception ex)
            {
                LogAPI.Debug("获取城镇村范围数据失败：");
                LogAPI.Debug(ex);
            }
        }

        /// <summary>
        /// 执行SQLite批量插入
        /// </summary>
        /// <param name="dbPath">数据库地址</param>
        /// <param name="sqlList">待执行的SQL集合</param>
        public void InsertSQLiteData(string dbPath, List<string> sqlList)
        {
            try
            {
                string connStr = "Data Source=" + dbPath;
                using (SQLiteConnection conn = new SQLiteConnection(connStr))
                {
                    conn.Open();
                    // All statements run in one transaction, so a failure rolls back the whole
                    // batch. The error is logged and rethrown to the caller.
                    using (SQLiteTransaction sqlTransaction = conn.BeginTransaction())
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(conn))
                        {
                            // Statements run in list order on one reused command object. An empty
                            // list commits an empty transaction.
                            for (int i = 0; i < sqlList.Count(); i++)
                            {
                                cmd.CommandText = sqlList[i];
                                cmd.ExecuteNonQuery();
                            }
                            sqlTransaction.Commit();
                        }
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                LogAPI.Debug("批量插入SQLite数据(地址:" + dbPath + ") 执行失败,异常原因: " + ex + " ; ");
                throw;
            }
        }

        /// <summary>
        /// 属性接边结果入库
        /// </summary>
        /// <param name="listSQL">执行的sql</param>
        /// <param name="dbPath"></param>
        void InsertDB(List<string> listSQL, string dbPath)
        {
            try
            {
                // CompleteAdding is called after the whole list is queued. Each consumer's
                // GetConsumingEnumerable then ends once the queue is drained, instead of waiting
                // forever.
                using (BlockingCollection<string> blockingCollection = new BlockingCollection<string>())
                {
                    listSQL.ForEach(x => blockingCollection.Add(x));
                    blockingCollection.CompleteAdding();
                    int customerCount = 5;
                    Task[] taskArray = new Task[customerCount];
                    for (int i = 0; i < customerCount; i++)
                    {
                        // Five tasks share the queue, and each takes whichever statement is next.
                        // Each task has its own connection and transaction, so a failure rolls
                        // back only that task's share while the others may already have committed.
                        taskArray[i] = Task.Factory.StartNew(() => { ExcuteThead(blockingCollection, dbPath); });
                    }
                    // Waits for all five tasks. A task that threw surfaces here as an
                    // AggregateException.
                    Task.WaitAll(taskArray);
                    for (int i = 0; i < customerCount; i++)
                        taskArray[i].Dispose();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 多线程执行SQL
        /// </summary>
        /// <param name="dbPath"></param>
        /// <param name="blockingCollection"></param>
        void ExcuteThead(BlockingCollection<string> blockingCollection, string dbPath)
        {
            IRDBHelper _db = null;
            string executeSql = string.Empty;
            try
            {
                _db = RDBFactory.CreateDbHelper(string.Format("Data Source={0};Initial Catalog=sqlite;Integrated Security=True;Max Pool Size=10;", dbPath), DatabaseType.SQLite);
                if (_db == null)
                {
                    throw new Exception("执行成果接收时打开数据库连接字符串失败！");
                }

                // A transaction is opened per consumer, so its statements commit together at the
                // end rather than one at a time.
                _db.BeginTransaction();

                foreach (var sql in blockingCollection.GetConsumingEnumerable())
                {
                    // Keeps the statement being executed, so the catch block can log the one that
                    // failed.
                    executeSql = sql;
                    _db.ExecuteNonQueryWithException(sql, CommandType.Text);
                }

                _db.Commit();
            }
            catch (Exception ex)
            {
                // Rolls back only this consumer's statements, then logs and rethrows so the task
                // faults.
                if (_db != null)
                {
                    _db.Rollback();
                }

                LogAPI.Debug(executeSql);
                LogAPI.Debug(ex);

                throw ex;

            }
            finally
            {
                if (_db != null)
                {
                    // The connection is closed on both success and failure.
                    _db.DisConnect();
                }
            }
        }

        public bool TableToTable(IFeatureWorkspace pInWork, IWorkspace pOutWork, string tableName, IQueryFilter queryFilter = null)
        {
            try
            {
                // Returns false, not an exception, for a missing workspace or an empty table name.
                if (!(pInWork != null && pOutWork != null) || string.IsNullOrEmpty(tableName))
                    return false;

                IWorkspace2 pInWork1 = pInWork as IWorkspace2;
                if (pInWork1 != null)
                {
                    // Any dataset type is accepted: a plain table as well as a feature class is
                    // copied as a table.
                    if (!pInWork1.get_NameExists(esriDatasetType.esriDTAny, tableName))
                    {
                        return false;
                    }
                }
                // OpenTable also opens a feature class as a table, so geometry is copied as an
                // ordinary field.
                ITable pTable = pInWork.OpenTable(tableName);
                if (pTable == null)
                    return false;

                IDataset pDs_temp = (IDataset)pTable;
                IDatasetName pInDsN = (IDatasetName)pDs_temp.FullName;
                //删除已经存在的数据
                IEnumDataset pds_OutEnum = pOutWork.get_Datasets(esriDatasetType.esriDTTable);
                pds_OutEnum.Reset();
                IDataset pded;
                while ((pded = pds_OutEnum.Next()) != null)
                {
                    // Only the last dot-separated part of the name is compared, without regard to
                    // case, so owner-qualified names also match.
                    string[] pArrStr = pded.Name.Split('.');
                    if (string.Equals(pArrStr[pArrStr.Length - 1], tableName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        pded.Delete();
                        break;
                    }
                }

                IDataset pds_Out = (IDataset)pOutWork;
                ITableName pOutTN = new TableNameClass();
                pOutTN.WorkspaceName = (IWorkspaceName)pds_Out.FullName;
                pOutTN.Name = tableName;
                //属性转向
                IFieldChecker pFldChker = new FieldCheckerClass();
                IFields pTarFlds;
                IFields pInFlds = pTable.Fields;
                IEnumFieldError pEFErr;

                pFldChker.InputWorkspace = pInWork as IWorkspace;
                pFldChker.ValidateWorkspace = pOutWork;
                pFldChker.Validate(pInFlds, out pEFErr, out pTarFlds);

                //字段数据转换
                IFeatureDataConverter pConverter = new FeatureDataConverterClass();
                try
                {
                    // Copies the rows that match queryFilter (a null filter copies all) with no
                    // configuration keyword, flushing every 1000 rows.
                    pConverter.ConvertTable(pInDsN, queryFilter, pOutTN, pTarFlds, "", 1000, 0);
                }
                finally
                {
                    // The converter is released even when the conversion throws.
                    if (pConverter != null)
                        if (Marshal.IsComObject(pConverter)) Marshal.ReleaseComObject(pConverter);
                }

                return true;
            }
            catch (Exception ex)
            {
                LogAPI.Debug(ex);
                throw ex;
            }
        }

        /// <summary>
        /// 获取所有符合条件的要素
        /// </summary>
        /// <param name="IsAdjustment">是否面积校正</param>
        /// <returns></returns>
        public List<ShapeInfo> GetFeatures(bool IsAdjustment = true)
        {
            // m_FeatureInfo must already hold a shape. Each ring group from DissolveGeometryByRing
            // becomes its own ShapeInfo.
            List<ShapeInfo> result = new List<ShapeInfo>();
            List<IGeometry> features = FeatureAPI.DissolveGeometryByRing(m_FeatureInfo.Shape);
            foreach (IGeometry geo in features)
            {
                result.Add(new ShapeInfo(geo));
            }
            // An area of 0 is taken to mean "not yet computed", so the ellipsoidal area is
            // calculated once here.
            if (m_FeatureInfo.Area == 0)
            {
                m_FeatureInfo.CalculationArea();
            }
            // A single part takes the full area unchanged. Several parts are adjusted so their
            // areas add up to the whole, unless IsAdjustment is false, in which case their areas
            // stay unset.
            if (result.Count == 1)
            {
                result[0].SetArea(m_FeatureInfo.Area);
            }
            else if (result.Count > 1 & IsAdjustment) //拆分情况
            {
                AreaHandle.AreaAdjustment(result, m_FeatureInfo.Area);
            }
            return result;
        }

        /// <summary>
        ///  图斑信息
        /// </summary>
        public class ShapeInfo
        {
            /// <summary>
            /// ID
            /// </summary>
            public Int32 ID { get; set; }
            /// <summary>
            /// BGXW
            /// </summary>
            string m_BGXW;
            /// <summary>
            /// BGQCZCSXM
            /// </summary>
            string m_BGQCZCSXM;
            /// <summary>
            /// IsInterSect
            /// </summary>
            string m_ISInterSect;
            /// <summary>
            /// 图斑编司码  
            /// </summary>
            string m_TBBSM;
            /// <summary>
            /// 图斑编号
            /// </summary>
            string m_TBBH;
            /// <summary>
            /// 权证代码
            /// </summary>
            string m_ZLDWDM;
            /// <summary>
            /// 地类图斑面积
            /// </summary>
            double m_Area;
            /// <summary>
            /// 空间字段
            /// </summary>
            IGeometry m_Shape;
            /// <summary>
            /// 属性来源要素
            /// </summary>
            IFeature m_AttrSourceFeature;

            /// <summary>
            /// 属性来源要素 
            /// </summary>
            public IFeature AttrSourceFeature
            {
                get { return m_AttrSourceFeature; }
            }


            /// <summary>
            /// 变更性质
            /// </summary>
            public string BGXW
            {
                get { return m_BGXW; }
            }

            /// <summary>
            /// 城镇村属性名称
            /// </summary>
            public string BGQCZCSXM
            {
                get { return m_BGQCZCSXM; }
            }

            /// <summary>
            /// 是否有交集 
            /// </summary>
            public string ISInterSect
            {
                get { return m_ISInterSect; }
            }

            /// <summary>
            /// 图斑编司码
            /// </summary>
            public string TBBSM
            {
                get { return m_TBBSM; }
            }

            /// <summary>
            /// 图斑号
            /// </summary>
            public string TBBH
            {
                get { return m_TBBH; }
            }

            /// <summary>
            /// 权证代码
            /// </summary>
            public string ZLDWDM
            {
                get { return m_ZLDWDM; }
            }

            /// <summary>
            /// 图斑面积
            /// </summary>
            public double Area
            {
                // The stored area keeps full precision. Callers always see it rounded to two
                // decimals.
                get { return Math.Round(m_Area, 2); }
            }

            /// <summary>
            /// 图斑空间信息
            /// </summary>
            public IGeometry Shape
            {
                get { return m_Shape; }
            }

            public ShapeInfo() { }

            public ShapeInfo(IGeometry pGeo)
            {
                m_Shape = pGeo;
            }

            public void SetAttrSourceFeature(IFeature pFeature)
            {
                m_AttrSourceFeature = pFeature;
            }

            /// <summary>
            /// 设置图斑要素
            /// </summary>
            /// <param name="pGeo">图斑要素</param>
            public void SetShape(IGeometry pGeo)
            {
                m_Shape = pGeo;
            }

            /// <summary>
            /// 计算图斑面积
            /// </summary>
            public void CalculationArea()
            {
                // Uses this class's own spheroid lookup, so an unknown spatial reference sets the
                // area to -1.
                m_Area = GetEllipseArea(m_Shape as IPolygon);
            }

            /// <summary>
            /// 设置面积
            /// </summary>
            /// <param name="pArea">面积</param>
            public void SetArea(double pArea)
            {
                m_Area = pArea;
            }

            /// <summary>
            /// 设置变更性质
            /// </summary>
            /// <param name="pBGXW">变更性质</param>
            public void SetBGXW(string pBGXW)
            {
                m_BGXW = pBGXW;
            }

            /// <summary>
            /// 设置城乡性质代码
            /// </summary>
            /// <param name="pBGQCZCSXM">城乡性质代码</param>
            public void SetBGQCZCSXM(string pBGQCZCSXM)
            {
                m_BGQCZCSXM = pBGQCZCSXM;
            }

            /// <summary>
            /// 设置是否有交集
            /// </summary>
            /// <param name="isInterSect">是否有交集 </param>
            public void SetISInterSect(string isInterSect)
            {
                m_ISInterSect = isInterSect;
            }


            /// <summary>
            /// 设置图斑编司类
            /// </summary>
            /// <param name="pTBBSM">图斑编司类</param>
            public void SetTBBSM(string pTBBSM)
            {
                m_TBBSM = pTBBSM;
            }

            /// <summary>
            /// 设置图斑种类  
            /// </summary>
            /// <param name="pTBBH">图斑种类</param>
            public void SetTBBH(string pTBBH)
            {
                m_TBBH = pTBBH;
            }

            /// <summary>
            /// 设置权证代码  
            /// </summary>
            /// <param name="pZLDWDM">权证代码</param>
            public void SetZLDWDM(string pZLDWDM)
            {
                m_ZLDWDM = pZLDWDM;
            }

            /// <summary>
            /// 计算椭球体面积(KM)
            /// </summary>
            /// <param name="polygon"></param>
            /// <returns></returns>
            private double GetEllipseArea(IGeometry polygon)
            {
                try
                {
                    KGIS.Framework.AE.GaussCalculate.ICoordinate ic = KGIS.Framework.AE.GaussCalculate.CoordinateFactory.CreateCoordinate();
                    string temp = polygon.SpatialReference.Name.ToUpper();
                    if (temp.Contains("XIAN_1980") || temp.Contains("XIAN1980"))
                    {
                        ic = KGIS.Framework.AE.GaussCalculate.CoordinateFactory.CreateCoordinate(KGIS.Framework.AE.GaussCalculate.Spheroid.Xian1980);
                    }
                    else if (temp.Contains("BEIJING_1954") || temp.Contains("BEIJING1954"))
                    {
                        ic = KGIS.Framework.AE.GaussCalculate.CoordinateFactory.CreateCoordinate(KGIS.Framework.AE.GaussCalculate.Spheroid.Beijing1954);
                    }
                    else if (temp.Contains("WGS_1984") || temp.Contains("WGS1984"))
                    {
                        ic = KGIS.Framework.AE.GaussCalculate.CoordinateFactory.CreateCoordinate(KGIS.Framework.AE.GaussCalculate.Spheroid.Wgs1984);
                    }
                    else if (temp.Contains("CGCS_2000") || temp.Contains("CGCS2000"))
                    {
                        ic = KGIS.Framework.AE.GaussCalculate.CoordinateFactory.CreateCoordinate(KGIS.Framework.AE.GaussCalculate.Spheroid.Cgcs2000);
                    }
                    else
                    {
                        return -1;
                    }
                    return System.Math.Round(ic.CalculateTerranArea(polygon), 2, MidpointRounding.AwayFromZero);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 面积调整
        /// </summary>
        public class AreaHandle
        {
            /// <summary>
            /// 图斑拆分面积调整
            /// </summary>
            /// <param name="shpList">调整的集合</param>
            /// <param name="pKZMJ">调整目标面积</param>
            public static void AreaAdjustment(List<ZLHZHelper.ShapeInfo> shpList, double pKZMJ)
            {
                shpList.ForEach(f => {
                    // Parts with no area yet are measured first, so the sum below covers every
                    // part.
                    if (f.Area == 0) f.CalculationArea();
                });

                // The sort produces a new list, so the caller's order is unchanged. The ShapeInfo
                // objects are shared, though, so the area changes below reach the caller.
                shpList = shpList.OrderByDescending(o => o.Area).ToList();
                //计算面积之差
                double chazhi = Math.Round(shpList.Sum(s => s.Area) - pKZMJ, 2);
                while (Math.Round(chazhi, 2) != 0)
                {
                    // The difference is counted in 0.01 steps, shared equally (mod each), and the
                    // remaining yu steps go one each to the largest parts. Example: a difference
                    // of 0.02 over three parts gives mod 0 and yu 2, so the two largest parts each
                    // lose 0.01. The cast truncates, so a quotient just under a whole number
                    // leaves a small residue for the next pass.
                    int geti = (int)(Math.Abs(Math.Round(chazhi, 2)) / 0.01);
                    int mod = geti / shpList.Count;            //每个要素需要增加或减少面积的倍数
                    int yu = geti % shpList.Count;          //求余的目的在于判断是否每个要素都可以均分调整到，如果有无法均分到的将均分的调整值+1，余数保存的为均分之后剩余的要素数
                    if (yu != 0)
                    {
                        // The first yu parts, the largest, take one extra 0.01 on top of their
                        // equal share.
                        double f = ((mod + 1) * 0.01);
                        for (int j = 0; j < yu; j++)
                        {
                            // The change has the opposite sign to the difference, which moves the
                            // sum toward pKZMJ.
                            if (chazhi < 0) shpList[j].SetArea(shpList[j].Area + f);
                            else shpList[j].SetArea(shpList[j].Area - f);
                        }
                    }
                    // The remaining parts take only the equal share. When mod is 0, only the first
                    // yu parts changed in this pass.
                    if (mod != 0)
                    {
                        double n = (mod) * 0.01;
                        for (int index = yu; index < shpList.Count; index++)
                        {
                            if (chazhi < 0) shpList[index].SetArea(shpList[index].Area + n);
                            else shpList[index].SetArea(shpList[index].Area - n);
                        }
                    }
                    // The difference is recomputed from the rounded Area values, and the loop
                    // repeats until the rounded sum equals the target.
                    chazhi = Math.Round(shpList.Sum(s => s.Area), 2) - pKZMJ;
                }
            }
        }
    }

    /// <summary>
    /// Carries GXGCTBLayer and JCCZCLayer together as a single parameter object.
    /// </summary>
    public class ZLHZ_Param
    {
        public IFeatureLayer GXGCTBLayer { get; set; }
        public IFeatureLayer JCCZCLayer { get; set; }
    }
}
