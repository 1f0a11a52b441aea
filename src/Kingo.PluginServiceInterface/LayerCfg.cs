using System.Collections.Generic;

namespace Kingo.PluginServiceInterface
{
    /// <summary>
    /// 图层配置树（"年初数据" -> "地类图斑"、"坡度图" ...）；叶子节点指明数据所在
    /// </summary>
    public class LayerCfg
    {
        public LayerCfg()
        {
            Layers = new List<LayerCfg>();
        }

        /// <summary>
        /// 图层（或分组）名称
        /// </summary>
        public string LayerName { get; set; }
        /// <summary>
        /// 工作空间路径：.gdb 文件夹，或 .sqlite/.db/.mdb 文件
        /// </summary>
        public string FcPath { get; set; }
        /// <summary>
        /// 工作空间里的要素类名称
        /// </summary>
        public string FcName { get; set; }
        /// <summary>
        /// 下级配置
        /// </summary>
        public List<LayerCfg> Layers { get; set; }

        /// <summary>
        /// 全部下级配置（不含自身），深度优先
        /// </summary>
        public List<LayerCfg> GetAllItem()
        {
            List<LayerCfg> result = new List<LayerCfg>();
            if (Layers == null)
                return result;
            foreach (LayerCfg item in Layers)
            {
                result.Add(item);
                result.AddRange(item.GetAllItem());
            }
            return result;
        }
    }
}
