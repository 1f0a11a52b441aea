/*
 * Fills the incremental cultivated-land grade change layer by carrying the start-of-year grade
 * data over onto the year-end land parcels. Execute queues ExeGDDB on the thread manager, with
 * ComplateCallBack as its completion callback. ExeGDDB calls OpenDB to open the change,
 * incremental and year-end workspaces and their layers, then creates a temporary folder and clears
 * every row of GxGddbLayer. If NmTbLayer is missing, it builds the year-end parcels by erasing
 * GxTbLayer from JcTbLayer. It then spatially joins those parcels with JcGddbLayer into a
 * temporary geodatabase and inserts each joined feature whose DLBM starts with 01 into
 * GxGddbLayer.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using KGIS.Framework.AE;
using KGIS.Framework.AE.Enum;
using IDEParameter;
using KGIS.Framework.ThreadManager;
using KGIS.Framework.Utils;
using Kingo.PluginServiceInterface;
using Kingo.PluginServiceInterface.Model;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace IDGForNDBG
{
    //执行耕地等变更数据提取工具
    public class GDDB_IDGHelper : BaseIDG
    {
        public string IDataChangeName
        {
            get
            {
                return "XZQ_IDGHelper";
            }
        }

        /// <summary>
        /// Both paths are set under the temporary folder created at the start of each ExeGDDB run;
        /// the spatial join output is written under TempGDBPath.
        /// </summary>
        private string TempGDBPath = string.Empty;
        private string TempDBPath = string.Empty;
        /// <summary>
        /// Reset when ExeGDDB starts and read by ComplateCallBack and the final log line, so one
        /// instance keeps only the start time of its latest run.
        /// </summary>
        private DateTime StartTime = DateTime.Now;

        /// <summary>
        /// 执行入口
        /// </summary>
        /// <param name="pParm"></param>
        public void Execute(IDGParameter pParm)
        {
            // ExeGDDB runs on the queued worker and expects its argument to be a TaskParameter
            // whose Data holds this IDGParameter.
            KGIS.Framework.ThreadManager.ThreadManager.Instance.QueueUserWorkItem(new WaitCallback(ExeGDDB), pParm, new WaitCallback(ComplateCallBack), 10000);
        }

        /// <summary>
        /// 计算完成回调
        /// </summary>
        /// <param name="obj"></param>
        public void ComplateCallBack(object obj)
        {
            // Elapsed time is measured from StartTime, which the worker set when it began.
            System.Console.WriteLine("Log:耕地等别数据提取完成。耗时：" + GetTime(StartTime));
        }

       /// <summary>
       /// 执行代码
       /// </summary>
       /// <param name="obj"></param>
        public void ExeGDDB(object obj)
        {
            StartTime = DateTime.Now;

            // These casts come before the try, so an argument that is not a TaskParameter fails
            // outside the error logging below.
            var TaskPm = obj as Kingo.ThreadManager.TaskParameter;
            IDGParameter pm = TaskPm.Data as IDGParameter;

            IFeatureLayer tmpGDDBLayer = null;
            IFeatureCursor cur = null;
            IFeatureCursor inCur = null;
            try
            {
                // OpenDB must run first because it opens the workspaces and layers used below. Its
                // exceptions land in the catch of this method.
                OpenDB(pm);
                string layerPath = CreateTempDB("GDDB", "");
                TempGDBPath = Path.Combine(layerPath, "TempGDB.gdb");
                TempDBPath = layerPath + "\\Temp.sqlite";
                System.Console.WriteLine("Log:正在进行耕地等别数据提取，请稍候...");

                // Without the start-of-year grade layer, nothing is cleared or written and only a
                // failure message is printed.
                if (JcGddbLayer != null)
                {
                    //清空当前变更耕地
                    var pGxTable = GxGddbLayer.FeatureClass as ITable;
                    // A null filter deletes every row, so the target is rebuilt from scratch on
                    // each run instead of being appended to.
                    pGxTable.DeleteSearchedRows(null);

                    GPParamClass gpParam = new GPParamClass();
                    IFeatureLayer nmTbLayer = null;
                    // When no year-end parcel layer is available, one is made by erasing the
                    // changed parcels (GxTbLayer) from the start-of-year parcels (JcTbLayer). It
                    // is saved as DLTB_NMK in the year-end database, the same name OpenDB opens on
                    // later calls.
                    if (NmTbLayer == null)
                    {
                        gpParam = new GPParamClass();
                        gpParam.FirstFeatureLayer = JcTbLayer;
                        gpParam.SecondFeatureLayer = GxTbLayer;
                        gpParam.OutFeatureClassPath = pm.PrjInfo.NMDatabase + "\\DLTB_NMK";
                        gpParam.IsGetOutPutFeature = true;
                        gpParam.GPType = EnumGPType.Erase;
                        GPHelper.Instance.ExeGPForProces(gpParam, ref nmTbLayer);
                    }
                    else
                    {
                        nmTbLayer = NmTbLayer;
                    }

                    //按年初的图形，求相交
                    gpParam = new GPParamClass();
                    // The join uses ARE_IDENTICAL_TO, KEEP_ALL and one-to-one matching. Each
                    // year-end parcel is kept once and takes the fields of a grade polygon with
                    // identical geometry, or empty join fields where none matches.
                    gpParam.FirstFeatureLayer = nmTbLayer;
                    gpParam.SecondFeatureLayer = JcGddbLayer;
                    gpParam.OutFeatureClassPath = TempGDBPath + "\\DLTB_GDDB";
                    gpParam.Match_option = "ARE_IDENTICAL_TO";
                    gpParam.IsGetOutPutFeature = true;
                    gpParam.GPType = EnumGPType.SpatialJoin;
                    gpParam.Join_type = "KEEP_ALL";
                    gpParam.JOIN_ONE_TO_ONE = true;
                    GPHelper.Instance.ExeGPForProces(gpParam, ref tmpGDDBLayer);

                    if (tmpGDDBLayer != null)
                    {
                        // The true argument makes a recycling cursor that reuses one feature
                        // object for every row.
                        cur = tmpGDDBLayer.FeatureClass.Search(new QueryFilterClass
                        {
                            WhereClause = " DLBM LIKE '01%'"
                        }, true);
                        IFeature pFeature = null;
                        // This is a buffered insert cursor, so rows reach the table only when
                        // Flush runs or the cursor is released.
                        inCur = GxGddbLayer.FeatureClass.Insert(true);

                        // The three indexes are looked up once on the joined class and reused for
                        // every feature by the renamed fields below.
                        int iGDDB = tmpGDDBLayer.FeatureClass.FindField("GDDB");
                        int iKCMJ = tmpGDDBLayer.FeatureClass.FindField("KCMJ");
                        int iTBMJ = tmpGDDBLayer.FeatureClass.FindField("TBMJ");
                        while ((pFeature = cur.NextFeature()) != null)
                        {
                            IFeatureBuffer pFeaBuff = GxGddbLayer.FeatureClass.CreateFeatureBuffer();
                            // ShapeCopy gives each new row its own geometry, independent of the
                            // recycled feature.
                            pFeaBuff.Shape = pFeature.ShapeCopy;

                            int pFeatureFieldIdx = -1;
                            // Each editable target field is filled by name from the joined
                            // feature, with three renames: KCDLMJ takes KCMJ, TBDLMJ takes TBMJ
                            // and LYD takes GDDB.
                            for (int i = 0; i < pFeaBuff.Fields.FieldCount; i++)
                            {
                                IField pFeaBuffField = pFeaBuff.Fields.get_Field(i);
                                // Because this tests Contains rather than equality, names such as
                                // SHAPE_Length and SHAPE_Area are also skipped when the shape
                                // field is SHAPE. Non-editable fields such as the object ID are
                                // skipped as well.
                                if (pFeaBuffField.Name.Contains(tmpGDDBLayer.FeatureClass.ShapeFieldName) || !pFeaBuffField.Editable)//跳过图形字段和不可编辑字段
                                {
                                    continue;
                                }
                                pFeatureFieldIdx = pFeature.Fields.FindField(pFeaBuffField.Name);
                                // GXSJ is set before the -1 check, so it gets December 31 of the
                                // previous calendar year even when the joined class has no GXSJ
                                // field. When that field does exist, the else branch below
                                // overwrites this with the joined value.
                                if (pFeaBuffField.Name.ToUpper() == "GXSJ")
                                {
                                    pFeaBuff.set_Value(i, new DateTime(DateTime.Now.Year - 1, 12, 31));
                                }
                                // Fields absent from the joined class stay as CreateFeatureBuffer
                                // left them.
                                if (pFeatureFieldIdx == -1) continue;
                                // The three renamed fields are copied only when a field of the
                                // same target name also exists in the joined class, because the -1
                                // check above runs first.
                                if (pFeaBuffField.Name.ToUpper() == "KCDLMJ")
                                {
                                    pFeaBuff.set_Value(i, pFeature.get_Value(iKCMJ));
                                }
                                else if (pFeaBuffField.Name.ToUpper() == "TBDLMJ")
                                {
                                    pFeaBuff.set_Value(i, pFeature.get_Value(iTBMJ));
                                }
                                else if (pFeaBuffField.Name.ToUpper() == "LYD")
                                {
                                    pFeaBuff.set_Value(i, pFeature.get_Value(iGDDB));
                                }
                                else
                                {
                                    // Blank or whitespace-only text values are stored as DBNull;
                                    // any other value is copied as is, untrimmed, e.g. " 1 " keeps
                                    // its spaces.
                                    string trimmedVal = pFeature.get_Value(pFeatureFieldIdx).ToTrim();
                                    if (string.IsNullOrWhiteSpace(trimmedVal))
                                        pFeaBuff.set_Value(i, DBNull.Value);
                                    else
                                        pFeaBuff.set_Value(i, pFeature.get_Value(pFeatureFieldIdx));
                                }
                            }
                            inCur.InsertFeature(pFeaBuff);
                        }
                        // Writes the buffered rows; this only happens when the join produced a
                        // layer.
                        inCur.Flush();
                    }
                    System.Console.WriteLine("Log:耕地等别数据提取完成。耗时：" + GetTime(StartTime));
                }
                else
                {
                    System.Console.WriteLine("Log:耕地等别数据获取失败。");
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and written to the console but are not rethrown to the caller.
                LogAPI.Debug($"耕地等别数据提取错误:{ex.Message}");
                LogAPI.Debug(ex);

                System.Console.WriteLine("Err:耕地等别数据提取错误:" + ex.Message);
            }
            finally
            {
                // Both COM cursors are released explicitly on success and on failure, rather than
                // left to garbage collection.
                if (cur != null)
                    if (System.Runtime.InteropServices.Marshal.IsComObject(cur)) System.Runtime.InteropServices.Marshal.ReleaseComObject(cur);
                if (inCur != null)
                    if (System.Runtime.InteropServices.Marshal.IsComObject(inCur)) System.Runtime.InteropServices.Marshal.ReleaseComObject(inCur);
            }
        }

        /// <summary>
        /// 打开年初、当年的数据库
        /// </summary>
        /// <param name="parm"></param>
        public void OpenDB(IDGParameter parm)
        {
            try
            {
                LayerCfg config = null;
                // TempData holds Base64 text whose bytes, read with the system default encoding,
                // are deserialized by SerializeAPI into a LayerCfg. Missing TempData or a failed
                // decode ends in an exception.
                if (parm.PrjInfo != null && !string.IsNullOrWhiteSpace(parm.PrjInfo.TempData))
                {
                    byte[] arrB = Convert.FromBase64String(parm.PrjInfo.TempData);
                    var jsonStr = Encoding.Default.GetString(arrB);
                    config = SerializeAPI.DeserializeToObject<LayerCfg>(jsonStr);
                }
                if (config == null)
                {
                    throw new Exception("Err:获取图层信息失败！");
                }

                //获取三库路径
                string bgdb = parm.PrjInfo.BGDatabase;
                string zldb = parm.PrjInfo.ZLDatabase;
                string NMDatabase = parm.PrjInfo.NMDatabase;

                //打开变更库
                BgWsAPI = new WorkspaceAPI(bgdb, WorkspaceTypeEnum.GDB);//变更数据
                // A workspace that fails to open only prints a message and returns without
                // throwing. In that case none of the layer fields are set on this call, and
                // ExeGDDB carries on.
                if (BgWsAPI.CurrentWorkspace == null)
                {
                    System.Console.WriteLine("打开变更数据库失败！");
                    return;
                }

                //打开增量变更库
                ZlWsAPI = new WorkspaceAPI(zldb, WorkspaceTypeEnum.GDB);//增量数据
                if (ZlWsAPI.CurrentWorkspace == null)
                {
                    System.Console.WriteLine("打开增量数据库失败！");
                    return;
                }

                //年末库
                NmWsAPI = new WorkspaceAPI(NMDatabase, WorkspaceTypeEnum.GDB);//年末数据

                // Layers are found by exact name: first the 年初数据 group, then 地类图斑 and 耕地等别 among
                // its items.
                var tmpConfig = config.Layers.FirstOrDefault(f => f.LayerName == ("年初数据"));

                if (tmpConfig == null)
                {
                    throw new Exception("Err:获取年初数据库失败！");
                }
                var arrCfg = tmpConfig.GetAllItem();

                //年初地类图斑
                var jcTbCfg = arrCfg.FirstOrDefault(f => f.LayerName == ("地类图斑"));
                _jcTbLayer = OpenLayer(jcTbCfg);
                if (_jcTbLayer == null)
                {
                    throw new Exception("Err:获取年初地类图斑数据失败！");
                }

                //年初耕地等别
                var jcGDDBCfg = arrCfg.FirstOrDefault(f => f.LayerName == ("耕地等别"));
                _jcGddbLayer = OpenLayer(jcGDDBCfg);
                if (jcGDDBCfg == null)
                    throw new Exception("Err:获取年初耕地等别数据失败！");

                // The year-end parcel layer is opened only if it is not already set, so an
                // instance keeps the layer found by an earlier OpenDB call.
                if (_nmTbLayer == null)
                    _nmTbLayer = OpenLayer(NmWsAPI, "DLTB_NMK");//年末图斑


                //打开当前要素图层
                _gxGddbLayer = OpenLayer(ZlWsAPI, "GDDBGX");
                // Both GDDBGX above and DLTBGX come from the incremental workspace, not from the
                // change workspace opened first.
                _gxTbLayer = OpenLayer(ZlWsAPI, "DLTBGX");

            }
            catch (Exception ex)
            {
                // Every failure is passed on to the caller, where ExeGDDB logs it.
                throw ex;
            }
        }

        /// <summary>
        /// 删除文件夹下所有文件
        /// </summary>
        /// <param name="srcPath">要删除的文件夹</param>
        public static void DelectDir(string srcPath)
        {
            try
            {
                // Empties the folder but keeps the folder itself: subfolders are deleted
                // recursively and files are deleted one by one.
                DirectoryInfo dir = new DirectoryInfo(@srcPath);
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
                // Any failure, including a missing folder, is logged and swallowed, and any items
                // after the failing one are left in place.
                LogAPI.Debug(e + ":删除错误不处理");
            }
        }
    }
}
