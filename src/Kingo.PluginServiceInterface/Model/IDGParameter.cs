using System.Collections.Generic;
using System.Xml.Serialization;

namespace Kingo.PluginServiceInterface.Model
{
    /// <summary>
    /// 增量提取任务参数（Program.Exe 收到的是它的 XML）。
    /// </summary>
    public class IDGParameter
    {
        /// <summary>
        /// 工程信息
        /// </summary>
        public ProjectInfo PrjInfo { get; set; }
        /// <summary>
        /// 工程文件路径；存在时 Program.Exe 用它重读 PrjInfo
        /// </summary>
        public string StrProjInfo { get; set; }
        /// <summary>
        /// 扣除系数：键 "GDLX-GDPDJB"（如 "TT-3"），值 KCDLXS；读入 XML 后由配置文件填写
        /// </summary>
        [XmlIgnore]
        public Dictionary<string, decimal> KCXSDic { get; set; }
        /// <summary>
        /// 提取地类图斑
        /// </summary>
        public bool ExeDLTB { get; set; }
        /// <summary>
        /// 提取耕地等别
        /// </summary>
        public bool ExeGDDB { get; set; }
        /// <summary>
        /// 提取村级调查区
        /// </summary>
        public bool ExeCJDCQ { get; set; }
        /// <summary>
        /// 提取行政区
        /// </summary>
        public bool ExeXZQ { get; set; }
        /// <summary>
        /// 增量汇总
        /// </summary>
        public bool ExeZLHZ { get; set; }
        /// <summary>
        /// 提取城镇村等用地
        /// </summary>
        public bool ExeCZC { get; set; }
    }
}
