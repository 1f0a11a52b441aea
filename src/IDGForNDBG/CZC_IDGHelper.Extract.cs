/*
 * Runs the town-village land extraction as a thread task. It prepares temporary GDB and SQLite
 * paths, opens the databases, loads the ownership dictionary, overlays year-start and change
 * parcels and clears the target layers. It then builds the process and final layers in a fixed
 * order. Areas go into the shared AreaList just before each process step, because every area run
 * clears it. Any exception is written to the console and log and is not rethrown.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using KGIS.Framework.AE;
using KGIS.Framework.DBOperator;
using KGIS.Framework.Platform;
using KGIS.Framework.Utils;
using KGIS.Framework.Utils.Utility;
using Kingo.PluginServiceInterface.Model;
using Kingo.ThreadManager;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace IDGForNDBG
{
    public partial class CZC_IDGHelper
    {
        /// <summary>
        /// 执行城镇村等用地提取（线程任务，参数为 TaskParameter，其 Data 为 IDGParameter）
        /// </summary>
        /// <param name="obj"></param>
        public void ExtractExe(object obj)
        {
            DateTime startTime = DateTime.Now;
            try
            {
                TaskParameter task = obj as TaskParameter;
                // pParm is a field that later steps read; an argument that is not a TaskParameter
                // fails here and ends in the catch.
                pParm = task.Data as IDGParameter;
                Console.WriteLine("Log:正在进行城镇村等用地数据提取，请稍候...");
                string tempDir = CreateTempDB("CZC", "");
                TempGDBPath = Path.Combine(tempDir, "TempGDB.gdb");
                TempDBPath = tempDir + "\\Temp.sqlite";
                OpenDB(pParm);
                #region 权属字典
                List<DataDicTionary> pQSDic = null;
                IRDBHelper rdbHelper = null;
                // A failed dictionary read is reported, and extraction goes on with pQSDic null.
                try
                {
                    rdbHelper = RDBFactory.CreateDbHelper(Path.Combine(pParm.PrjInfo.ProjDir, "BGTJ.sqlite"), DatabaseType.SQLite);
                    DataTable dtDic = rdbHelper.ExecuteDatatable("Dic", "SELECT * from Sys_Dicdetail where OWNERDIC=1", true);
                    pQSDic = TBToList.ToList<DataDicTionary>(dtDic);
                }
                catch (Exception exDic)
                {
                    Console.WriteLine("Err:获取权属字典失败_城镇村等用地！" + exDic.Message);
                    LogAPI.Debug(exDic);
                }
                finally
                {
                    if (rdbHelper != null) rdbHelper.DisConnect();
                }
                #endregion
                IFeatureLayer union20XLayer = null;
                IFeatureLayer union203Layer = null;
                Get20XDLTB(JcTbLayer, GxTbLayer, JcCzcLayer, ref union20XLayer, ref union203Layer);
                //清空城镇村等用地更新过程与更新数据
                (GxgcCzcLayer.FeatureClass as ITable).DeleteSearchedRows(null);
                (GxCzcLayer.FeatureClass as ITable).DeleteSearchedRows(null);
                Console.WriteLine("Log:正在生成城镇村等用地更新过程数据");
                // Each area run must come directly before the step that uses it, since
                // CalculateLayerArea clears AreaList first; the 20X areas are gone before the 203
                // step.
                CalculateLayerArea(union20XLayer);
                GenerateGXGC(GxgcCzcLayer, union20XLayer, pQSDic);
                CalculateLayerArea(union203Layer);
                GenerateXz203GXGC(GxgcCzcLayer, union203Layer, pQSDic);
                ZLBGTBExt();
                Console.WriteLine("Log:正在生成城镇村等用地更新数据");
                GenerateGX(GxgcCzcLayer, GxCzcLayer);
                ResultPress(GxgcCzcLayer, GxCzcLayer);
                Console.WriteLine("Log:城镇村等用地数据提取完成。耗时：" + GetTime(startTime));
            }
            catch (Exception ex)
            {
                // Errors end the task with an Err: console line and are not rethrown.
                Console.WriteLine("Err:城镇村等用地数据提取失败。" + ex.Message);
                LogAPI.Debug("城镇村等用地数据提取失败：" + ex.Message);
                LogAPI.Debug(ex);
            }
        }

        /// <summary>
        /// 用 CalculateArea 计算图层全部要素的椭球面积。AreaList 以 OID 为键，两个叠加结果的 OID 会重复，故先清空。
        /// </summary>
        private void CalculateLayerArea(IFeatureLayer pLayer)
        {
            // Clearing comes before the null check, so a missing layer leaves AreaList empty
            // instead of holding the previous layer's areas.
            AreaList.Clear();
            if (pLayer == null || pLayer.FeatureClass == null) return;
            List<int> oidList = new List<int>();
            // A recycling cursor is enough because only the OIDs are kept.
            IFeatureCursor cursor = pLayer.FeatureClass.Search(null, true);
            IFeature feature = null;
            while ((feature = cursor.NextFeature()) != null)
                oidList.Add(feature.OID);
            CalculateArea(new CalcAreaParm() { StrLayer = GeoDBAPI.SerialzedPersist(pLayer), OidList = oidList });
        }
    }
}
