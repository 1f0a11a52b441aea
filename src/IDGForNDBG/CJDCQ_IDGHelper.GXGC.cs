/*
 * Hands the village survey area layers to the shared writer, with ZLDWDM, ZLDWMC and MSSM as code,
 * name and description and with no name filling.
 */
using ESRI.ArcGIS.Geodatabase;
using System.Collections.Generic;

namespace IDGForNDBG
{
    public partial class CJDCQ_IDGHelper
    {
        /// <summary>
        /// 生成村级调查区更新过程数据：临时 CJDCQGXGC（src）写入增量库 CJDCQGXGC（dst），面积取 bghTbmjDic（过程图斑）、
        /// nTBMJDIC（变更后村级调查区，键为 坐落单位代码_名称_描述说明），新标识码自年初村级调查区最大值起编，以县级代码 code 开头；
        /// cjdcqGXSXDic 记下每个变更后村级调查区（临时 CJDCQGX 的 OID）的 "标识码_调查面积"。
        /// </summary>
        public void GXGCFcToFc(IFeatureClass src, IFeatureClass dst, Dictionary<int, double> bghTbmjDic, Dictionary<string, double> nTBMJDIC, string code, ref Dictionary<int, string> cjdcqGXSXDic, DBLayerSourceHelper helper)
        {
            // New numbers start from what GetNewBSM returns for the year-start layer; the writer
            // asks for it only when a range first needs one.
            AreaGXGCHelper.Write(src, dst, bghTbmjDic, nTBMJDIC, "CJDCQGX", new[] { "ZLDWDM", "ZLDWMC", "MSSM" }, null, code,
                () => GetNewBSM(new List<IFeatureClass>() { helper.JcCjdcqLayer.FeatureClass }), cjdcqGXSXDic, TempDBPath);
        }
    }
}
