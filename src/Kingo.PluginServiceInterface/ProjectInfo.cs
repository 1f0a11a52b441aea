using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;

namespace Kingo.PluginServiceInterface
{
    /// <summary>
    /// 工程信息（工程文件即本类的 XmlSerializer XML）
    /// </summary>
    public class ProjectInfo
    {
        /// <summary>
        /// 变更数据库（含 DLTBBG）路径
        /// </summary>
        public string BGDatabase { get; set; }
        /// <summary>
        /// 增量数据库（*GX / *GXGC）路径
        /// </summary>
        public string ZLDatabase { get; set; }
        /// <summary>
        /// 年末数据库（DLTB_NMK）路径
        /// </summary>
        public string NMDatabase { get; set; }
        /// <summary>
        /// 基础库路径
        /// </summary>
        public string JCKPath { get; set; }
        /// <summary>
        /// 工程目录（BGTJ.sqlite 与各临时目录所在）
        /// </summary>
        public string ProjDir { get; set; }
        /// <summary>
        /// 行政区代码
        /// </summary>
        public string CODE { get; set; }
        /// <summary>
        /// 图层配置：LayerCfg 的 JSON 的 Base64
        /// </summary>
        public string TempData { get; set; }
        /// <summary>
        /// 导入的村级调查区数据路径
        /// </summary>
        public string DR_CJDCQPath { get; set; }
        /// <summary>
        /// 导入的行政区数据路径
        /// </summary>
        public string DR_XZQPath { get; set; }
        /// <summary>
        /// 行政区代码是否有调整
        /// </summary>
        public bool XZQDMChange { get; set; }
        /// <summary>
        /// 坐落单位变更信息
        /// </summary>
        public ObservableCollection<ZLXXInfo> ListZLXXInfo { get; set; }

        /// <summary>
        /// 打开工程文件（ProjectInfo 的 XML）；读不了时返回 null。
        /// </summary>
        public static ProjectInfo OpenProject(string path)
        {
            try
            {
                using (FileStream stream = File.OpenRead(path))
                {
                    return new XmlSerializer(typeof(ProjectInfo)).Deserialize(stream) as ProjectInfo;
                }
            }
            catch (Exception)
            {
                // 调用方（Program.Exe）见 null 时自己报“获取工程信息失败”
                return null;
            }
        }
    }

    /// <summary>
    /// 坐落单位变更信息（变更前/变更后的代码与名称）
    /// </summary>
    public class ZLXXInfo
    {
        /// <summary>
        /// 变更前代码
        /// </summary>
        public string BGQDM { get; set; }
        /// <summary>
        /// 变更前名称
        /// </summary>
        public string BGQMC { get; set; }
        /// <summary>
        /// 变更后代码
        /// </summary>
        public string BGHDM { get; set; }
        /// <summary>
        /// 变更后名称
        /// </summary>
        public string BGHMC { get; set; }
    }
}
