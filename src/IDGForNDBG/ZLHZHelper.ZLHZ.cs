/*
 * Prepares the increment summary. After checking that the process parcels and year-start
 * town-village land are open, it copies the latter into a temporary GDB, unions the two and
 * creates the SQLite table ZLHZ. Process-parcel OIDs are split into chunks that share the
 * serialized parcel and union layers. All chunks compute areas in parallel, and only after every
 * one finishes are they queued to PressGXGC and PressComplate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

using Kingo.PluginServiceInterface.Model;

using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;

using IDEParameter;
using KGIS.Framework.AE;
using KGIS.Framework.AE.Enum;
using KGIS.Framework.DBOperator;

namespace IDGForNDBG
{
    public partial class ZLHZHelper
    {
        /// <summary>
        /// 每个汇总任务处理的更新过程图斑数
        /// </summary>
        private const int ChunkSize = 5000;

        /// <summary>
        /// 增量汇总：地类图斑更新过程与年初城镇村等用地联合，分块算出各块面积，写入临时库 Temp.sqlite 的 ZLHZ 表
        /// </summary>
        /// <param name="pParm"></param>
        private void ZLHZ(IDGParameter pParm)
        {
            OpenDB(pParm);
            // Either layer missing stops the summary with a message before any temporary database
            // is created.
            if (GxgcTBLayer == null || JcCzcLayer == null)
            {
                Console.WriteLine("Err:地类图斑更新过程或年初城镇村等用地数据获取失败");
                return;
            }
            string tempDir = CreateTempDB("ZLHZ", "");
            TempGDBPath = Path.Combine(tempDir, "TempGDB.gdb");
            TempDBPath = tempDir + "\\Temp.sqlite";
            Console.WriteLine("Log:正在进行增量汇总，请稍候...");

            //年初城镇村等用地复制到临时库
            IWorkspaceAPI tempWsAPI = new WorkspaceAPI(TempGDBPath, WorkspaceTypeEnum.GDB);
            // The copy keeps the source's spatial reference and fields, and its name DLTBGX201
            // gives the union its FID_DLTBGX201 field.
            _CZCFc = tempWsAPI.CreateFeatureClass("DLTBGX201", (JcCzcLayer.FeatureClass as IGeoDataset).SpatialReference, JcCzcLayer.FeatureClass.Fields).FeatureClass;
            InsertDataToMemeoryLayer(JcCzcLayer.FeatureClass, _CZCFc);

            //更新过程与城镇村范围联合（FID_DLTBGXGC、FID_DLTBGX201，不覆盖的一侧为 -1）
            IFeatureLayer unionLayer = null;
            GPHelper.Instance.ExeGPForProces(new GPParamClass()
            {
                FirstFeatureLayer = GxgcTBLayer,
                SecondFeatureLayer = new FeatureLayerClass() { FeatureClass = _CZCFc },
                OutFeatureClassPath = TempGDBPath + "\\GXGC_CZCUnion",
                IsGetOutPutFeature = true,
                GPType = EnumGPType.Union
            }, ref unionLayer);
            // A failed union returns with a message before the table is created.
            if (unionLayer == null)
            {
                Console.WriteLine("Err:更新过程与城镇村等用地联合失败");
                return;
            }

            //汇总表，列的顺序即 PressComplate 写值的顺序
            IRDBHelper db = RDBFactory.CreateDbHelper(TempDBPath, DatabaseType.SQLite);
            try
            {
                // IF NOT EXISTS lets this succeed when the table is already there; the connection
                // is closed even if it throws.
                db.ExecuteNonQueryWithException("CREATE TABLE IF NOT EXISTS ZLHZ(BGHTBBSM TEXT,BGQTBBSM TEXT,BGQCZCSXM TEXT,MJ REAL,IsIntersect TEXT,ZMJ REAL)", CommandType.Text);
            }
            finally
            {
                db.DisConnect();
            }

            List<int> oidList = new List<int>();
            // Only OBJECTID is fetched; the OIDs fix the chunks and their order.
            IFeatureCursor cursor = GxgcTBLayer.FeatureClass.Search(new QueryFilterClass() { SubFields = "OBJECTID" }, true);
            IFeature feature = null;
            while ((feature = cursor.NextFeature()) != null)
            {
                oidList.Add(feature.OID);
            }
            // The COM cursor is released explicitly once the OIDs are read.
            if (Marshal.IsComObject(cursor)) Marshal.ReleaseComObject(cursor);

            // Both layers are serialized once, and every chunk shares the same strings.
            string strGxgcLayer = GeoDBAPI.SerialzedPersist(GxgcTBLayer);
            string strUnionLayer = GeoDBAPI.SerialzedPersist(unionLayer);
            List<CalcAreaParm> parmList = new List<CalcAreaParm>();
            // With 12,000 OIDs this makes three chunks starting at 0, 5000 and 10000, holding
            // 5000, 5000 and 2000 OIDs.
            for (int i = 0; i < oidList.Count; i += ChunkSize)
            {
                parmList.Add(new CalcAreaParm()
                {
                    StrGxgcLayer = strGxgcLayer,
                    StrUnionLayer = strUnionLayer,
                    StartIndex = i,
                    OidList = oidList.Skip(i).Take(ChunkSize).ToList(),
                    InsertSQL = "insert into ZLHZ(BGHTBBSM,BGQTBBSM,BGQCZCSXM,MJ,IsIntersect,ZMJ)values({0});",
                    ListSQL = new List<string>(),
                    PcList = new List<PCModel>()
                });
            }

            //PressComplate 按整个图斑的椭球面积分摊 TBBGMJ：先算完全部面积，AreaList 不再写入后才读
            Task.WaitAll(parmList.Select(p => Task.Factory.StartNew(() => CalculateArea(p))).ToArray());
            // Each chunk is queued with PressGXGC as the work and PressComplate as its completion
            // callback; the last argument 10000 is passed unchanged.
            foreach (CalcAreaParm parm in parmList)
            {
                //线程管理器把状态包成 TaskParameter 交给回调，PressGXGC/PressComplate 取的是 CalcAreaParm 本身
                KGIS.Framework.ThreadManager.ThreadManager.Instance.QueueUserWorkItem(o => PressGXGC(parm), parm, o => PressComplate(parm), 10000);
            }
        }
    }
}
