/*
 * Extracts land-parcel increments by splitting the changed parcels by the first six characters of
 * ZLDWDM and running one worker thread per code. ExecuteForThread first reads the layer
 * configuration from the project's TempData. It then opens the start-of-year and changed parcel
 * layers, collects the distinct codes and starts a thread for each one; every thread gets its own
 * copy of the project information. After joining every thread, it empties DLTBGXGC and DLTBGX in
 * the project increment database and appends each successful thread's results in sorted path
 * order. Finally SetNewBSMAndTBBH gives identifiers and parcel numbers to parcels that lack a BSM.
 * Threads share DataPaths, and only under a lock; they also read Parm, which is set before any
 * thread starts.
 */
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
using System.Runtime.InteropServices;
using System.Data.SQLite;
using System.Diagnostics;
using KGIS.Framework.DBOperator;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.DataSourcesGDB;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Kingo.PluginServiceInterface;
using KGIS.Framework.AE.Enum;
namespace IDGForNDBG
{
    /// <summary>
    /// 地类图斑增对比-线程处理帮助类
    /// </summary>
    public class DLTB_IDGForThreadHelper : BaseIDG
    {
        #region 变量集合
        /// <summary>
        /// Feature class of the DLTBBG layer. It is assigned only once both input layers have
        /// opened, and SetNewBSMAndTBBH reads it for existing maximum identifiers and parcel
        /// numbers.
        /// </summary>
        private IFeatureClass BGFeatureClass = null;
        /// <summary>
        /// Start-of-year parcel layer opened from the layer configuration; it is also one of the
        /// sources of existing maxima.
        /// </summary>
        private IFeatureLayer JCFeatureLayer = null;
        private string TempDbPath = string.Empty;
        /// <summary>
        /// 输出图层数据库的工作
        /// </summary>
        private IWorkspace pOutWork = null;
        /// <summary>
        /// 参数
        /// </summary>
        private IDGParameter Parm = null;
        /// <summary>
        /// 数据库路径集合，用于部分数据的比较与统计
        /// </summary>
        private List<string> DataPaths = new List<string>();
        #endregion
        /// <summary>
        /// 地类图斑增量提取：按县级行政编码拆分变更图斑，每个县一个线程（DLTB_IDGForThreadHelper2）提取到各自的增量库副本；
        /// 全部完成后清空工程增量库的地类图斑更新过程与更新层，写入各线程的结果，再给新图斑编标识码与图斑编号
        /// </summary>
        /// <param name="pParm">提取参数</param>
        public void ExecuteForThread(IDGParameter pParm)
        {
            // Parm is stored before any thread starts, because ExecuteThread hands it to every
            // worker, and GetMaxTBBH and GetNewBSM read PrjInfo.CODE from it.
            Parm = pParm;
            ProjectInfo prjInfo = pParm.PrjInfo;
            LayerCfg layerCfg = null;
            // TempData holds a base64 string of a serialized LayerCfg, decoded with the system
            // default encoding. When it is blank, layerCfg stays null, the null-conditional chain
            // below yields null, OpenLayer returns null, and the check further down ends the run.
            if (!string.IsNullOrWhiteSpace(prjInfo.TempData))
                layerCfg = SerializeAPI.DeserializeToObject<LayerCfg>(Encoding.Default.GetString(Convert.FromBase64String(prjInfo.TempData)));
            LayerCfg jcCfg = layerCfg?.Layers.FirstOrDefault(f => f.LayerName == "年初数据");
            // Takes the item named 地类图斑 from the group named 年初数据; if either name is absent, the
            // layer is null.
            JCFeatureLayer = OpenLayer(jcCfg?.GetAllItem().FirstOrDefault(f => f.LayerName == "地类图斑"));
            BgWsAPI = new WorkspaceAPI(prjInfo.BGDatabase, WorkspaceTypeEnum.GDB);
            ZlWsAPI = new WorkspaceAPI(prjInfo.ZLDatabase, WorkspaceTypeEnum.GDB);
            _bgTbLayer = OpenLayer(BgWsAPI, "DLTBBG");
            _gxgcTBLayer = OpenLayer(ZlWsAPI, "DLTBGXGC");
            _gxTbLayer = OpenLayer(ZlWsAPI, "DLTBGX");
            if (JCFeatureLayer == null || _bgTbLayer == null)
            {
                Console.WriteLine("Err:获取年初地类图斑或变更图斑数据失败！");
                return;
            }
            BGFeatureClass = _bgTbLayer.FeatureClass;

            //按县级行政编码（坐落单位代码前6位）拆分变更图斑，每个县一个线程
            List<string> codes = new List<string>();
            // The recycling cursor reads only ZLDWDM, and each value is read once to build the
            // code list.
            IFeatureCursor pCursor = BGFeatureClass.Search(new QueryFilterClass() { SubFields = "ZLDWDM" }, true);
            IFeature pFeature = null;
            while ((pFeature = pCursor.NextFeature()) != null)
            {
                string zldwdm = pFeature.get_Value(pFeature.Fields.FindField("ZLDWDM")).ToTrim();
                // A value such as "330102123..." contributes "330102". Values shorter than six
                // characters add no code, and Contains keeps codes unique in first-seen order.
                if (zldwdm.Length >= 6 && !codes.Contains(zldwdm.Substring(0, 6)))
                    codes.Add(zldwdm.Substring(0, 6));
            }
            if (Marshal.IsComObject(pCursor)) Marshal.ReleaseComObject(pCursor);
            // Both layers are serialized once, and every thread receives the same strings rather
            // than the layer objects.
            string strJcTbLayer = GeoDBAPI.SerialzedPersist(JCFeatureLayer);
            string strBgTbLayer = GeoDBAPI.SerialzedPersist(_bgTbLayer);
            List<Thread> threads = new List<Thread>();
            foreach (string code in codes)
            {
                ThreadParam threadParam = new ThreadParam()
                {
                    ThreadName = code,
                    Codes = new List<string>() { code },
                    //线程会把 ZLDatabase 改为自己的副本，所以各给一份工程信息
                    ProjInfo = SerializeAPI.DeserializeToObject<ProjectInfo>(SerializeAPI.SerializeToXML(prjInfo)),
                    StrJcTbLayer = strJcTbLayer,
                    StrBgTbLayer = strBgTbLayer
                };
                // One thread per distinct code is started right away, with no cap on how many run
                // at once.
                Thread thread = new Thread(ExecuteThread);
                threads.Add(thread);
                thread.Start(threadParam);
            }
            // Join waits for every worker. Exceptions inside a worker are caught in ExecuteThread,
            // so a failed code only leaves its path out of DataPaths.
            foreach (Thread thread in threads)
                thread.Join();

            Console.WriteLine("Msg:正在合并地类图斑提取结果...");
            ((ITable)_gxgcTBLayer.FeatureClass).DeleteSearchedRows(null);
            ((ITable)_gxTbLayer.FeatureClass).DeleteSearchedRows(null);
            // Sorting makes the merge order independent of the order in which threads finished.
            DataPaths.Sort();
            foreach (string path in DataPaths)
            {
                IWorkspaceAPI threadWsAPI = new WorkspaceAPI(path, WorkspaceTypeEnum.GDB);
                threadWsAPI.OpenFeatureClass("DLTBGXGC").FcToFc(_gxgcTBLayer.FeatureClass, null, false);
                threadWsAPI.OpenFeatureClass("DLTBGX").FcToFc(_gxTbLayer.FeatureClass, null, false);
            }
            // Numbering runs after the merge, so new parcels from every thread draw from one BSM
            // sequence and one set of per-unit TBBH counters.
            SetNewBSMAndTBBH(_gxTbLayer.FeatureClass);
        }

        /// <summary>
        /// 一个线程的提取；成功后记下它的增量库副本
        /// </summary>
        private void ExecuteThread(object pThreadParm)
        {
            // The thread was started with a ThreadParam, so the as-cast yields it.
            ThreadParam threadParam = pThreadParm as ThreadParam;
            try
            {
                // Each thread gets its own helper over the shared Parm. As the note on ProjInfo
                // says, the worker points ProjInfo.ZLDatabase at its own copy, and that path is
                // recorded only if Execute returns normally.
                new DLTB_IDGForThreadHelper2(Parm).Execute(threadParam);
                // List<T> is not safe for concurrent Add, so threads that finish at the same time
                // are serialized here.
                lock (DataPaths)
                {
                    DataPaths.Add(threadParam.ProjInfo.ZLDatabase);
                }
            }
            catch (Exception ex)
            {
                // The error is printed and swallowed, so the other codes still run and merge; the
                // failed code's results are simply missing from the merge.
                Console.WriteLine(string.Format("Err:{0}地类图斑提取失败：{1}", threadParam.ThreadName, ex.Message));
            }
        }

        #region 工具方法集合
        /// <summary>
        /// 给更新层中没有标识码的新图斑编号：标识码接着年初、变更与更新图斑中最大的，图斑编号接着同一坐落单位中最大的
        /// </summary>
        /// <param name="pGxFc">地类图斑更新层</param>
        private void SetNewBSMAndTBBH(IFeatureClass pGxFc)
        {
            // The maxima come from the start-of-year, changed and update layers. The update layer
            // already holds the merged results at this point.
            List<IFeatureClass> fcList = new List<IFeatureClass>() { JCFeatureLayer.FeatureClass, BGFeatureClass, pGxFc };
            Dictionary<string, int> tbbhDic = new Dictionary<string, int>();
            foreach (IFeatureClass fc in fcList)
                GetMaxTBBH(fc, ref tbbhDic);
            // newBSM is one past the largest number found. Its first 10 characters become the
            // shared prefix and the rest the starting counter: for example, prefix P plus
            // "00000042" gives new values P00000042, P00000043, and so on.
            string newBSM = GetNewBSM(fcList);
            string bsmPrefix = newBSM.Substring(0, 10);
            int bsmNumber = Convert.ToInt32(newBSM.Substring(10));

            int bsmIndex = pGxFc.FindField("BSM");
            int tbbhIndex = pGxFc.FindField("TBBH");
            int zldwdmIndex = pGxFc.FindField("ZLDWDM");
            // Only parcels whose BSM is null or empty are selected, so identifiers and TBBH on
            // parcels that already have a BSM are never changed.
            IFeatureCursor pCursor = pGxFc.Update(new QueryFilterClass() { WhereClause = "BSM IS NULL OR BSM = ''" }, false);
            IFeature pFeature = null;
            while ((pFeature = pCursor.NextFeature()) != null)
            {
                //与 GetMaxTBBH 同样换成对应的县区编码
                string key = pFeature.get_Value(zldwdmIndex).ToTrim();
                // The key is built exactly as in GetMaxTBBH. TryGetValue leaves 0 for an unseen
                // unit, so that unit's first new parcel gets TBBH 1, while a unit whose largest
                // number is 57 continues with 58.
                key = Parm.PrjInfo.CODE + key.Substring(6);
                int tbbh = 0;
                tbbhDic.TryGetValue(key, out tbbh);
                tbbhDic[key] = ++tbbh;
                // PadLeft only pads to 8 digits and never truncates, so a counter past 99999999
                // yields a longer BSM.
                pFeature.set_Value(bsmIndex, bsmPrefix + (bsmNumber++).ToString().PadLeft(8, '0'));
                pFeature.set_Value(tbbhIndex, tbbh.ToString());
                pCursor.UpdateFeature(pFeature);
            }
            // Flush writes any buffered updates before the cursor is released.
            pCursor.Flush();
            if (Marshal.IsComObject(pCursor)) Marshal.ReleaseComObject(pCursor);
        }
        /// <summary>
        /// 使用指定的数据库打开工作空间。
        /// </summary>
        /// <param name="pDbPath">数据库路径值</param>
        /// <returns></returns>
        private IWorkspace CreateDBWorkspace(string pDbPath)
        {
            try
            {
                // A missing file gives null rather than an exception; errors from opening the
                // workspace are rethrown unchanged.
                if (!File.Exists(pDbPath))
                {
                    Console.WriteLine(string.Format("指定的文件路径{0}不存在！", pDbPath));
                    return null;
                }
                IWorkspaceFactory pWksFact = null;
                pWksFact = new SqlWorkspaceFactoryClass();
                IWorkspace pWks = pWksFact.OpenFromFile(pDbPath, 0);
                return pWks;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 转出临时数据库中的表。    暂不支持重构后的数据库
        /// </summary>
        /// <param name="pInWork">表输入的工作空间可是文件地理数据库。</param>
        /// <param name="pOutWork">输出文件地理数据库的工作空间。</param>
        /// <param name="tableName">注意：表名不能带所有者前缀。</param>
        /// <returns></returns>
        public bool TableToTable(IFeatureWorkspace pInWork, IWorkspace pOutWork, string tableName, IQueryFilter queryFilter = null)
        {
            try
            {
                // Null inputs, a blank name or a table absent from a workspace that supports
                // IWorkspace2 return false. Any other failure is logged and rethrown.
                if (pInWork == null || pOutWork == null || string.IsNullOrEmpty(tableName))
                    return false;

                if (pInWork is IWorkspace2)
                {
                    IWorkspace2 pInWork2 = pInWork as IWorkspace2;
                    // Any dataset type is accepted: a plain table as well as a feature class is
                    // opened and copied as a table.
                    if (!pInWork2.get_NameExists(esriDatasetType.esriDTAny, tableName))
                    {
                        return false;
                    }
                }

                ITable pInTable = pInWork.OpenTable(tableName);
                if (pInTable == null)
                    return false;

                IDataset pInTableDataset = pInTable as IDataset;
                IDatasetName pInTableName = pInTableDataset.FullName as IDatasetName;

                // Only plain tables in the output are listed. The first one whose name, after its
                // last dot, matches tableName ignoring case is deleted: for example, "owner.DLTB"
                // matches "dltb".
                IEnumDataset pEnumDs = pOutWork.get_Datasets(esriDatasetType.esriDTTable);
                pEnumDs.Reset();
                IDataset pDataset;
                while ((pDataset = pEnumDs.Next()) != null)
                {
                    //如果已经存在与转入文件中则删除数据集
                    var arr = pDataset.Name.Split('.');
                    if (string.Equals(arr[arr.Length - 1], tableName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        pDataset.Delete();
                        break;
                    }
                }
                IDataset pOutTableDataset = pOutWork as IDataset;

                IDatasetName pOutTableName = new TableNameClass();
                pOutTableName.WorkspaceName = (IWorkspaceName)pOutTableDataset.FullName;
                pOutTableName.Name = tableName;

                // Validate overwrites pTargetFields with fields adjusted for the output workspace,
                // so the assignment above only declares the variable.
                IFieldChecker pFieldChecker = new FieldCheckerClass();
                IFields pTargetFields = pInTable.Fields;
                IFields pSourceFields = pInTable.Fields;
                IEnumFieldError pEnumFieldError;//检查完成之后的错误集合，可以通过这个变量的值可以知道转出警告信息。
                pFieldChecker.InputWorkspace = pInWork as IWorkspace;
                pFieldChecker.ValidateWorkspace = pOutWork;
                pFieldChecker.Validate(pSourceFields, out pEnumFieldError, out pTargetFields);

                IFeatureDataConverter pFeatureDataConverter = new FeatureDataConverterClass();
                try
                {
                    // A null queryFilter copies every row. The arguments also pass an empty
                    // configuration keyword, a flush interval of 1000 rows and no parent window.
                    pFeatureDataConverter.ConvertTable(pInTableName, queryFilter, pOutTableName, pTargetFields, "", 1000, 0);
                }
                finally
                {
                    if (Marshal.IsComObject(pFeatureDataConverter)) Marshal.ReleaseComObject(pFeatureDataConverter);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogAPI.Debug("Err:TableToTable异常" + ex.Message);
                LogAPI.Debug("Err:TableToTable异常" + ex.StackTrace);
                // The message and the stack trace are both logged before the exception goes back
                // to the caller.
                throw ex;
            }
        }
        /// <summary>
        /// 地块最大图斑编号
        /// </summary>
        /// <param name="fc">当前数据库工作图层</param>
        /// <param name="result">结果集，key:地块编号,value:图斑编号</param>
        private void GetMaxTBBH(IFeatureClass fc, ref Dictionary<string, int> result)
        {
            //获得地类图斑数据中最大的图斑编号
            var cursor = (fc as ITable).Search(new QueryFilterClass() { SubFields = "ZLDWDM,TBBH" }, true);
            IRow row = null;
            int indexof_DKBM = -1;
            int indexof_TBBM = -1;
            while ((row = cursor.NextRow()) != null)
            {
                // Field indexes are looked up on the first row and reused. If either field is
                // missing, every row is skipped and result is left unchanged.
                if (indexof_DKBM == -1)
                    indexof_DKBM = row.Fields.FindField("ZLDWDM");
                if (indexof_TBBM == -1)
                    indexof_TBBM = row.Fields.FindField("TBBH");

                if (indexof_DKBM == -1 || indexof_TBBM == -1)
                    continue;

                string key = row.get_Value(indexof_DKBM).ToTrim();
                // The first six characters are swapped for the project code. A ZLDWDM shorter than
                // six characters throws here.
                key = Parm.PrjInfo.CODE + key.Substring(6); //替换地块编码为对应的县区编码
                int value = 0;
                // A TBBH that is not an integer counts as 0, so it matters only when its key has
                // not been seen before.
                int.TryParse(row.get_Value(indexof_TBBM).ToString(), out value);
                // Only the largest value per key is kept: rows for one key with TBBH 12, 7 and 30
                // leave 30.
                if (result.ContainsKey(key))
                {
                    if (result[key] < value)
                        result[key] = value;
                }
                else
                {
                    result.Add(key, value);
                }
            }
            if (Marshal.IsComObject(cursor)) Marshal.ReleaseComObject(cursor);
        }
        /// <summary>
        /// 获得地类图斑数据中最大的标识码
        /// </summary>
        /// <param name="fcList"></param>
        /// <returns></returns>
        public string GetNewBSM(List<IFeatureClass> fcList)
        {
            string bsm = string.Empty;
            int maxbsm = 0;
            string qh = string.Empty;
            foreach (var fc in fcList)
            {
                var max = GetMaxBSM(fc);
                // GetMaxBSM returns empty for a layer without a BSM field or without a usable top
                // value, so only results 18 characters long take part.
                if (max.Length != 18)
                    continue;
                int x = Convert.ToInt32(max.Substring(10));
                // qh is overwritten for each usable layer, so it ends up as the prefix from the
                // last usable layer in list order.
                qh = max.Substring(0, 10);
                if (maxbsm < x)
                    maxbsm = x;
            }
            maxbsm++;
            // When no layer yields a usable BSM, maxbsm goes from 0 to 1 and the result is CODE +
            // "1210" + "00000001".
            if (string.IsNullOrWhiteSpace(qh))
                qh = Parm.PrjInfo.CODE + "1210";
            bsm = qh + maxbsm.ToString().PadLeft(8, '0');
            return bsm;
        }
        /// <summary>
        /// 获取当前图层的最大标识码
        /// </summary>
        /// <param name="fc"></param>
        /// <returns></returns>
        private static string GetMaxBSM(IFeatureClass fc)
        {
            string bsm = string.Empty;
            int bsmIndex = fc.FindField("BSM");
            if (bsmIndex == -1)
                return bsm;
            ITable fctable = fc as ITable;
            // The table is sorted by BSM in descending order, and only the first row is read as
            // the maximum.
            ITableSort pTableSort = new TableSortClass();
            pTableSort.Table = fctable;
            pTableSort.Fields = "BSM";
            pTableSort.set_Ascending("BSM", false);
            pTableSort.Sort(null);
            ICursor pcursor = pTableSort.Rows;
            IRow pRow = pcursor.NextRow();
            if (Marshal.IsComObject(pcursor)) Marshal.ReleaseComObject(pcursor);
            if (pRow != null)
            {
                int out_bsm = 0, out_in = 0;
                string strbsm = pRow.get_Value(bsmIndex).ToString();
                if (strbsm.Length != 18)
                    return bsm;

                // The last 9 characters must parse as an integer; otherwise empty is returned.
                string strtemp = strbsm.Substring(9);
                try
                {
                    out_in = Convert.ToInt32(strtemp);
                }
                catch (Exception)
                {
                    return bsm;
                }
                if (out_in > out_bsm)
                    out_bsm = out_in;
                if (strbsm.Length != 18)
                    return bsm;
                string out_str = out_bsm.ToString();
                // A 9-character number is at most 999999999, so padLength is never negative.
                // Padding restores leading zeros, for example 123 becomes "000000123" and the
                // value is rebuilt with its first 9 characters.
                int padLength = 9 - out_str.Length;
                for (int i = 0; i < padLength; i++)
                {
                    out_str = "0" + out_str;
                }
                bsm = strbsm.Substring(0, 9) + out_str;
            }
            return bsm;
        }
        #endregion
    }

}
