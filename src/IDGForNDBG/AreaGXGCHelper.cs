using ESRI.ArcGIS.Geodatabase;
using KGIS.Framework.AE;
using KGIS.Framework.AE.ExtensionMethod;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IDGForNDBG
{
    /// <summary>
    /// 村级调查区、行政区更新过程层（CJDCQGXGC、XZQGXGC）的写入，两者相同的部分
    /// </summary>
    internal static class AreaGXGCHelper
    {
        /// <summary>
        /// 把临时叠加层 src 的每个图斑写入 dst：BGXW 照抄；BGQ+字段 取变更前（无后缀）的值，BGH+字段 取变更后（_1）的值，
        /// 名称（keyFields[1]）为空且有 nameOf 时按代码（keyFields[0]）补；BGMJ 取 bgmj[OID]，没有时取图斑的椭球面积；
        /// BGHBSM 为变更后范围（FID_gxName）的标识码：只由一个属性变化（BGXW 为 1）的图斑构成的范围沿用原标识码，
        /// 其余自 firstNewBSM() 起依次新编（不以县级代码 code 开头时换上 code）。gxAttr[变更后范围 OID] = "标识码_调查面积"，调查面积取
        /// dcmj["代码_名称_描述说明"]（keyFields 的变更后值）。
        /// </summary>
        internal static void Write(IFeatureClass src, IFeatureClass dst, Dictionary<int, double> bgmj, Dictionary<string, double> dcmj, string gxName, string[] keyFields,
            Func<string, string> nameOf, string code, Func<string> firstNewBSM, Dictionary<int, string> gxAttr)
        {
            int gxIndex = src.FindField("FID_" + gxName), bgxwIndex = src.FindField("BGXW"), bsmIndex = src.FindField("BSM"), codeIndex = src.FindField(keyFields[0] + "_1");
            List<IFeature> features = new FeatureClassAPI(src).QueryFeatures(null);
            Dictionary<int, string> bsmOfGx = new Dictionary<int, string>();
            string newBSM = null;
            foreach (var gx in features.Where(f => f.get_Value(gxIndex).ToInt() != -1 && f.get_Value(codeIndex).ToTrim() != "").GroupBy(f => f.get_Value(gxIndex).ToInt()))
            {
                IFeature only = gx.Count() == 1 ? gx.First() : null;
                string bsm = only != null && only.get_Value(bgxwIndex).ToTrim() == "1" && bsmIndex != -1 ? only.get_Value(bsmIndex).ToTrim() : "";
                if (bsm == "" && newBSM == null)
                    bsm = newBSM = firstNewBSM().StartsWith(code) ? firstNewBSM() : code + firstNewBSM().Substring(6);
                else if (bsm == "")
                    bsm = newBSM = newBSM.Substring(0, 10) + (Convert.ToInt64(newBSM.Substring(10)) + 1).ToString().PadLeft(8, '0');
                bsmOfGx.Add(gx.Key, bsm);
            }
            IFeatureCursor cursor = dst.Insert(true);
            foreach (IFeature f in features)
            {
                IFeatureBuffer buffer = dst.CreateFeatureBuffer();
                buffer.Shape = f.ShapeCopy;
                for (int i = 0; i < dst.Fields.FieldCount; i++)
                {
                    string name = dst.Fields.get_Field(i).Name.ToUpper();
                    int from = name.StartsWith("BGQ") ? src.FindField(name.Substring(3)) : name.StartsWith("BGH") ? src.FindField(name.Substring(3) + "_1") : -1;
                    if (from != -1)
                        buffer.set_Value(i, f.get_Value(from));
                }
                string[] key = new string[keyFields.Length];
                foreach (string side in new[] { "", "_1" })
                {
                    for (int k = 0; k < keyFields.Length; k++)
                        key[k] = f.get_Value(src.FindField(keyFields[k] + side)).ToTrim();
                    if (nameOf != null && key[1] == "")
                    {
                        key[1] = nameOf(key[0]) ?? "";
                        Set(buffer, (side == "" ? "BGQ" : "BGH") + keyFields[1], key[1]);
                    }
                }
                Set(buffer, "BGXW", f.get_Value(bgxwIndex));
                double mj;
                Set(buffer, "BGMJ", bgmj.TryGetValue(f.OID, out mj) ? mj : f.ShapeCopy.GetEllipseArea());
                int gxOID = f.get_Value(gxIndex).ToInt();
                string gxBSM;
                if (bsmOfGx.TryGetValue(gxOID, out gxBSM))
                {
                    Set(buffer, "BGHBSM", gxBSM);
                    gxAttr[gxOID] = gxBSM + "_" + (dcmj.TryGetValue(string.Join("_", key), out mj) ? mj.ToString() : "");
                }
                cursor.InsertFeature(buffer);
            }
            cursor.Flush();
        }

        private static void Set(IFeatureBuffer buffer, string field, object value)
        {
            int index = buffer.Fields.FindField(field);
            if (index != -1)
                buffer.set_Value(index, value);
        }
    }
}
