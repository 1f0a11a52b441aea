/*
 * Hands the administrative area layers to the shared writer, with XZQDM, XZQMC and MSSM as code,
 * name and description.
 */
using ESRI.ArcGIS.Geodatabase;
using KGIS.Framework.Platform;
using System.Collections.Generic;
using System.Linq;

namespace IDGForNDBG
{
    public partial class XZQ_IDGHelper
    {
        /// <summary>
        /// 生成行政区更新过程数据：临时 XZQGXGC（src）写入增量库 XZQGXGC（dst），行政区名称为空时按权属字典 lstQSDic 补，
        /// 面积取 dlTbBGTbMj（过程图斑）、dlTbBGHMj（变更后行政区，键为 行政区代码_名称_描述说明），新标识码自年初行政区最大值起编，
        /// 以县级代码 code 开头；keyValuesForMssm 记下每个变更后行政区（临时 XZQGX 的 OID）的 "标识码_调查面积"。
        /// </summary>
        public void GXGCFcToFc(IFeatureClass src, IFeatureClass dst, Dictionary<int, double> dlTbBGTbMj, Dictionary<string, double> dlTbBGHMj, string code, List<DataDicTionary> lstQSDic, ref Dictionary<int, string> keyValuesForMssm, DBLayerSourceHelper helper)
        {
            // An empty name becomes the NAME of the first dictionary entry whose CODE equals the
            // code; a null dictionary or no match yields null, which the writer stores as an empty
            // name.
            AreaGXGCHelper.Write(src, dst, dlTbBGTbMj, dlTbBGHMj, "XZQGX", new[] { "XZQDM", "XZQMC", "MSSM" },
                xzqdm => lstQSDic == null ? null : lstQSDic.Where(d => d.CODE == xzqdm).Select(d => d.NAME).FirstOrDefault(), code,
                () => GetNewBSM(new List<IFeatureClass>() { helper.JcXzqLayer.FeatureClass }), keyValuesForMssm, TempDBPath);
        }
    }
}
