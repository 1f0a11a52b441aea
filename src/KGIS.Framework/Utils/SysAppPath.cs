/*
 * Resolves paths from the application domain's base directory, which does not change with the
 * process's current directory. LogAPI uses it for its Logs folder.
 */
using System;
using System.IO;

namespace KGIS.Framework.Utils
{
    /// <summary>
    /// 程序路径
    /// </summary>
    public static class SysAppPath
    {
        /// <summary>
        /// 运行中程序所在的文件夹（应用程序域的基目录）
        /// </summary>
        public static string GetCurrentAppPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>
        /// 随程序发布的耕地类型/坡度级别扣除系数配置：程序目录\Configs\BGGDLXConfig.xml
        /// </summary>
        public static string GetBGGDLXConfigPath()
        {
            // Path.Combine inserts separators as needed, so a base of ...\bin\ gives
            // ...\bin\Configs\BGGDLXConfig.xml.
            return Path.Combine(GetCurrentAppPath(), "Configs", "BGGDLXConfig.xml");
        }
    }
}
