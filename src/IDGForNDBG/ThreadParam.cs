using KGIS.Framework.ThreadManager;
using System.Collections.Generic;

namespace IDGForNDBG
{
    /// <summary>
    /// 线程的参数类
    /// </summary>
    public class ThreadParam
    {
        /// <summary>
        /// 线程的名字
        /// </summary>
        public string ThreadName { get; set; }
        /// <summary>
        /// 当前线程需要处理的县级的代码列表
        /// </summary>
        public List<string> Codes { get; set; }
        /// <summary>
        /// 工程信息
        /// </summary>
        public Kingo.PluginServiceInterface.ProjectInfo ProjInfo { get; set; }
        /// <summary>
        /// 地类图斑图层
        /// </summary>
        public string StrBgTbLayer { get; set; }
        /// <summary>
        /// 地类调查图斑图层
        /// </summary>
        public string StrJcTbLayer { get; set; }
        /// <summary>
        /// 所有的图层
        /// </summary>
        public List<Kingo.PluginServiceInterface.LayerCfg> Layers { get; set; }
    }
}
