/*
 * Runs as a console tool that prints whether the process has administrator rights, starts the
 * ArcObjects license, and then either runs one batch described by a single Base64 argument or
 * loops over typed test commands. In batch mode Exe decodes an IDGParameter from XML, opens the
 * project file it names, and attaches a coefficient table read from the configuration XML. It then
 * runs land-parcel extraction, a queued GDDB task and the incremental summary in that order.
 * Progress goes to standard output as lines prefixed Msg: or Err:, and the run ends by waiting for
 * KGIS ThreadManager work and printing the elapsed seconds.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using Kingo.PluginServiceInterface;
using Kingo.PluginServiceInterface.Model;
using Kingo.ThreadManager;
using IDEParameter;
using KGIS.Framework.ThreadManager;
using KGIS.Framework.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Xml.Linq;

namespace IDEForNDBG
{
    class Program
    {
        /// <summary>
        /// 
        /// 判断进程是否具有管理员权限
        /// </summary>
        public static bool IsAdministrator()
        {
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            //根据Windows标识创建Windows主体
            WindowsPrincipal principal = new WindowsPrincipal(identity);

            //判断此主体是否具有管理员角色
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // The admin check only decides the first output line ("True_..." or "False");
                // execution continues either way.
                if (IsAdministrator())
                {
                    Console.WriteLine("True_任务执行开始......");
                }
                else
                {
                    Console.WriteLine("False");
                }
                #region 初始化AO
                // If the ArcObjects license cannot be initialised, Main returns without printing
                // anything further.
                bool initFlag = KGIS.Framework.AE.AELicense.AoInit(true);
                if (!initFlag)
                    return;
                #endregion
                // Exactly one argument selects batch mode; zero or two or more arguments enter the
                // interactive test loop instead.
                if (args.Length==1)
                {
                    Exe(args[0]);
                }
                else
                {
                    Test();
                }
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Waits for a key before the process ends, so the error message stays on screen.
                Console.ReadKey();
            }
        }

        private static void Exe(string pParm)
        {
            try
            {
                var start = DateTime.Now;
                // The argument is Base64 of UTF-8 XML; a malformed Base64 string throws here and
                // is reported by the catch at the end of this method.
                byte[] bytes = Convert.FromBase64String(pParm);
                string xml = Encoding.UTF8.GetString(bytes);
                var idgPar = SerializeAPI.DeserializeToObject<IDGParameter>(xml);
                // A document that deserializes to null ends the run with no message.
                if (idgPar == null)
                    return;
                #region 封装PrjInfo
                // The project file is opened only when the path is non-blank and the file exists;
                // a failed open prints an Err: line but the run continues.
                if ((!string.IsNullOrWhiteSpace(idgPar.StrProjInfo)) && File.Exists(idgPar.StrProjInfo))
                {
                    idgPar.PrjInfo = ProjectInfo.OpenProject(idgPar.StrProjInfo);
                    if(idgPar.PrjInfo==null)
                    {
                        Console.WriteLine("Err:获取工程信息失败！");
                    }
                }
                #endregion
                // Builds a lookup from each Item element keyed "GDLX-GDPDJB"; for example
                // GDLX="A", GDPDJB="2", KCDLXS="0.8" gives key "A-2" with value 0.8, and an empty
                // KCDLXS gives 0. A missing attribute makes Single() throw, and a repeated key
                // makes Add throw; either way the outer catch ends the run.
                Dictionary<string, decimal> dic = new Dictionary<string, decimal>();
                string xmlFile = KGIS.Framework.Utils.SysAppPath.GetBGGDLXConfigPath();
                XDocument doc = XDocument.Load(xmlFile);
                foreach (XElement element in doc.Descendants("Item"))
                {
                    var gdlx = element.Attributes("GDLX").Single().Value;
                    var gdpdjb = element.Attributes("GDPDJB").Single().Value;
                    var kcdlxs = element.Attributes("KCDLXS").Single().Value;
                    var value = Convert.ToDecimal(kcdlxs == "" ? "0" : kcdlxs);
                    var key = $"{gdlx}-{gdpdjb}";
                    dic.Add(key, value);
                }
                idgPar.KCXSDic = dic;
                // Later steps read this list, so it is created empty when the project carried
                // none.
                if (idgPar.PrjInfo.ListZLXXInfo == null) {
                    idgPar.PrjInfo.ListZLXXInfo=new System.Collections.ObjectModel.ObservableCollection<ZLXXInfo>();
                }
                #region 获取临时GBD名称
                // ZLDatabase is saved before extraction and written back after it, so later steps
                // see the original value whatever extraction leaves in it.
                string dbn = idgPar.PrjInfo.ZLDatabase;
                #endregion
                if (idgPar.ExeDLTB)
                {
                    IDGForNDBG.DLTB_IDGForThreadHelper dLTB_IDGForThreadHelper = new IDGForNDBG.DLTB_IDGForThreadHelper();
                    Console.WriteLine("Msg:正在执行地类图斑数据提取");
                    dLTB_IDGForThreadHelper.ExecuteForThread(idgPar);//执行地图提取
                    idgPar.PrjInfo.ZLDatabase = dbn;
                }
                
                // The GDDB step runs as a ThreadManager2 task, receiving the whole parameter
                // object through TaskParameter.Data.
                ThreadManager2 tm = new ThreadManager2();
                if (idgPar.ExeGDDB)
                {
                    var gddb = new IDGForNDBG.GDDB_IDGHelper();
                    Kingo.ThreadManager.TaskInfo tk = new Kingo.ThreadManager.TaskInfo();
                    tk.Parameter = new Kingo.ThreadManager.TaskParameter();
                    tk.Parameter.Data = idgPar;
                    tk.ExeFun = gddb.ExeGDDB;
                    tm.AddTask(tk);
                }
                tm.ExeTask();
                // The incremental summary runs only after ExeTask has been called for the queued
                // tasks.
                if(idgPar.ExeZLHZ)
                {
                    Console.WriteLine("Msg:正在进行增量汇总");
                    IDGForNDBG.ZLHZHelper zLHZHelper = new IDGForNDBG.ZLHZHelper();
                    zLHZHelper.Execute(idgPar);
                }
                // Busy-waits at full CPU until all KGIS ThreadManager work ends, so the timing
                // and final message come after background tasks finish.
                while (KGIS.Framework.ThreadManager.ThreadManager.Instance.ActiveCount > 0)
                {

                }

                // A redirected console cannot be cleared (the caller reads the lines).
                if (!Console.IsOutputRedirected)
                    Console.Clear();
                // Elapsed time is measured from the start of Exe, including decoding and
                // configuration loading.
                Console.WriteLine("执行完成，耗时：" + GetTime(start) + "秒");
                Console.ReadKey();
            }
            catch (Exception ex)
            {
                // Errors in batch mode print only the message and do not wait for a key.
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Reads commands until "ext"; matching ignores case, and unrecognised input is ignored and
        /// read again.
        /// </summary>
        private static void Test()
        {
            while (true)
            {
                string str = Console.ReadLine();
                if (str.ToLower()== "test2")
                {
                    Test2();
                }
                else if (str.ToLower() == "test3")
                {
                    Test3();
                }
                else if (str.ToLower() == "test4")
                {
                    Test4();
                }
                else if (str.ToLower() == "ext")
                    return;
            }
        }

        /// <summary>
        /// Runs a Dissolve through the child GPHelper.exe process, passing the dissolve fields
        /// joined with semicolons ("XZQDM;MSSM"), and prints what the child wrote.
        /// </summary>
        private static void Test3()
        {
            var start = DateTime.Now;
            Console.WriteLine(start.ToString());
            List<string> par = new List<string>();
            par.Add("XZQDM");
            par.Add("MSSM");
            string inputPath = @"D:\测试\年度变更建库\莱芜区(370116)\工程目录\莱芜1102\NMDB.gdb\DLTB_NMK";
            string inputPath2 =  "aa";
            string outputPath = @"D:\测试\年度变更建库\莱芜区(370116)\工程目录\莱芜1102\NMDB.gdb\XZQ";
            var fields = string.Join(";",par);
            string gpType = "Dissolve";
           string res= IDGForNDBG.GPHelper.Instance.ExeGPForProces(inputPath,inputPath2,outputPath,fields,gpType);
            Console.WriteLine(res);

            Console.WriteLine("执行完成，耗时：" + GetTime(start) + "秒");
        }

        /// <summary>
        /// Runs the same dissolve in-process through the framework geoprocessor and then releases
        /// the returned layer.
        /// </summary>
        private static void Test4()
        {
            var start = DateTime.Now;
            Console.WriteLine(start.ToString());
            List<string> par = new List<string>();
            par.Add("XZQDM");
            par.Add("MSSM");
            GPParamClass gPParam = new GPParamClass();
            gPParam.FirstFeatureClassPath = @"D:\测试\年度变更建库\莱芜区(370116)\工程目录\莱芜1102\NMDB.gdb\DLTB_NMK";
            gPParam.OutFeatureClassPath = @"D:\测试\年度变更建库\莱芜区(370116)\工程目录\莱芜1102\NMDB.gdb\XZQ";
            gPParam.IsGetOutPutFeature = true;
            gPParam.ListDissolveFiledName = par;
            ESRI.ArcGIS.Carto.IFeatureLayer layer = null;
            KGIS.Framework.AE.GPHelper.GeoprocessorHelper.DissolveAnalysis(gPParam, ref layer,false,false);
            // ReleaseComObject returns the remaining reference count, so the loop repeats until
            // the runtime wrapper is fully released; a null layer is not a COM object and skips
            // the loop.
            while (System.Runtime.InteropServices.Marshal.IsComObject(layer) && System.Runtime.InteropServices.Marshal.ReleaseComObject(layer) > 0)
            { }
            Console.WriteLine(gPParam.OutFeatureClassPath);

            Console.WriteLine("执行完成，耗时：" + GetTime(start) + "秒");
        }

        /// <summary>
        /// Builds the parameter object in memory instead of decoding it, enables DLTB, CJDCQ and
        /// ZLHZ, and runs each enabled single-layer helper directly.
        /// </summary>
        private static void Test2()
        {
            var start = DateTime.Now;
            Console.WriteLine(start.ToString());
            IDGParameter idgPar = new IDGParameter();
            idgPar.PrjInfo = new ProjectInfo();

            idgPar.ExeDLTB = true;
            idgPar.ExeGDDB = false;
            idgPar.ExeCJDCQ=true;
            idgPar.ExeXZQ = false;
            idgPar.ExeZLHZ = true;
            idgPar.ExeCZC = false;
            #region 可耕地转化率
            Dictionary<string, decimal> dic = new Dictionary<string, decimal>();
            string xmlFile = KGIS.Framework.Utils.SysAppPath.GetBGGDLXConfigPath();
            XDocument doc = XDocument.Load(xmlFile);
            foreach (XElement element in doc.Descendants("Item"))
            {
                var gdlx = element.Attributes("GDLX").Single().Value;
                var gdpdjb = element.Attributes("GDPDJB").Single().Value;
                var kcdlxs = element.Attributes("KCDLXS").Single().Value;
                var value = Convert.ToDecimal(kcdlxs == "" ? "0" : kcdlxs);
                var key = $"{gdlx}-{gdpdjb}";
                dic.Add(key, value);
            }
            idgPar.KCXSDic = dic;
            #endregion

            idgPar.PrjInfo.ListZLXXInfo = new System.Collections.ObjectModel.ObservableCollection<ZLXXInfo>();
            // Each entry maps a before-change locality code and name to its after-change code and
            // name.
            idgPar.PrjInfo.ListZLXXInfo.Add(new ZLXXInfo() { BGQDM = "370114110", BGQMC = "刁镇", BGHDM = "370114016", BGHMC = "刁镇街道" });
            idgPar.PrjInfo.ListZLXXInfo.Add(new ZLXXInfo() { BGQDM = "370114118", BGQMC = "黄河镇", BGHDM = "370114017", BGHMC = "黄河街道" });
            if (idgPar.ExeDLTB)
            {
                IDGForNDBG.DLTB_IDGForThreadHelper dLTB_IDGForThreadHelper = new IDGForNDBG.DLTB_IDGForThreadHelper();
                Console.WriteLine("Msg:正在执行地类图斑数据提取");
                dLTB_IDGForThreadHelper.ExecuteForThread(idgPar);//执行地图提取
            }
#region 单独图层提取
            Console.WriteLine("Msg:正在单独图层提取");
            if (idgPar.ExeGDDB)
            {
                var gddb = new IDGForNDBG.GDDB_IDGHelper();
                gddb.Execute(idgPar);
            }
            if (idgPar.ExeCJDCQ)
            {
                var cjdcq = new IDGForNDBG.CJDCQ_IDGHelper();
                cjdcq.Execute(idgPar);
            }
            if(idgPar.ExeXZQ)
            {
                IDGForNDBG.XZQ_IDGHelper xzqHelper = new IDGForNDBG.XZQ_IDGHelper();
                xzqHelper.Execute(idgPar);
            }
            if (idgPar.ExeCZC)
            {
                var czch = new IDGForNDBG.CZC_IDGHelper();
                czch.Execute(idgPar);
            }
#endregion
            // Waits for every background task from the extraction steps to finish before the
            // summary starts, and again before timing is printed.
            while (KGIS.Framework.ThreadManager.ThreadManager.Instance.ActiveCount > 0)
            {
            }
            Console.WriteLine("Msg:正在进行增量汇总");
            if (idgPar.ExeZLHZ)
            {
                IDGForNDBG.ZLHZHelper zLHZHelper = new IDGForNDBG.ZLHZHelper();
                zLHZHelper.Execute(idgPar);
            }
            while (KGIS.Framework.ThreadManager.ThreadManager.Instance.ActiveCount > 0)
            {
            }
            Console.WriteLine("执行完成，耗时：" + GetTime(start) + "秒");
        }

        /// <summary>
        /// 获取每步耗时
        /// </summary>
        /// <param name="timeA">开始时间</param>
        /// <returns>每步耗时</returns>
        public static string GetTime(DateTime timeA)
        {
            // Seconds are formatted with full fractional precision using the current culture; a
            // 90.5-second run prints "90.5".
            var timeB = DateTime.Now;
            var time = (timeB - timeA).TotalSeconds.ToString();
            return time;
        }
    }
}
