/*
 * Writes the change-process layers for village survey areas and administrative areas in two ways.
 * Write copies a prepared overlay into the destination, reading adjustment types from a SQLite
 * table by OBJECTID, numbering the after-change ranges and recording each range's number and
 * survey area in gxAttr for the caller. GenerateGxgc builds the overlay itself with a union and an
 * intersect, and lets setAttr supply per-piece attributes. It then writes only changed pieces into
 * a cleared destination, and stamps BSM and summed DCMJ onto the year-end ranges. Both paths fill
 * BGQ/BGH fields through CopyBG and Set.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using IDEParameter;
using KGIS.Framework.AE;
using KGIS.Framework.AE.ExtensionMethod;
using KGIS.Framework.DBOperator;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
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
        /// dcmj["代码_名称_描述说明"]（keyFields 的变更后值）。XZQTZLX 取临时库 tempDB 中表 gxName+"GC" 同一 OBJECTID 的值。
        /// </summary>
        internal static void Write(IFeatureClass src, IFeatureClass dst, Dictionary<int, double> bgmj, Dictionary<string, double> dcmj, string gxName, string[] keyFields,
            Func<string, string> nameOf, string code, Func<string> firstNewBSM, Dictionary<int, string> gxAttr, string tempDB)
        {
            // The adjustment types are read up front and the connection is closed before editing;
            // keying them by OBJECTID lets each overlay piece find its value by its own OID when
            // inserted.
            IRDBHelper db = RDBFactory.CreateDbHelper(tempDB, DatabaseType.SQLite);
            Dictionary<int, string> xzqtzlx = db.ExecuteDatatable("xzqtzlx", "select OBJECTID,XZQTZLX from " + gxName + "GC", true).Rows.Cast<DataRow>().ToDictionary(r => r["OBJECTID"].ToInt(), r => r["XZQTZLX"].ToTrim());
            db.DisConnect();
            // codeIndex points at the after-change code (keyFields[0] with _1); a missing BSM
            // field leaves bsmIndex at -1, so no range can keep its old number.
            int gxIndex = src.FindField("FID_" + gxName), bgxwIndex = src.FindField("BGXW"), bsmIndex = src.FindField("BSM"), codeIndex = src.FindField(keyFields[0] + "_1");
            List<IFeature> features = new FeatureClassAPI(src).QueryFeatures(null);
            Dictionary<int, string> bsmOfGx = new Dictionary<int, string>();
            string newBSM = null;
            // Only pieces inside an after-change range (FID not -1) with a non-empty after-change
            // code take part; GroupBy keeps the order in which ranges first appear, so new numbers
            // follow that order.
            foreach (var gx in features.Where(f => f.get_Value(gxIndex).ToInt() != -1 && f.get_Value(codeIndex).ToTrim() != "").GroupBy(f => f.get_Value(gxIndex).ToInt()))
            {
                IFeature only = gx.Count() == 1 ? gx.First() : null;
                // A range keeps its existing number only when it is made of exactly one piece
                // whose BGXW is 1; a range of two pieces, or of one piece with another BGXW, needs
                // a new number.
                string bsm = only != null && only.get_Value(bgxwIndex).ToTrim() == "1" && bsmIndex != -1 ? only.get_Value(bsmIndex).ToTrim() : "";
                if (bsm == "" && newBSM == null)
                {
                    // firstNewBSM is called once, for the first range that needs a number; if its
                    // result does not start with code, its first six characters are replaced by
                    // code.
                    string first = firstNewBSM();
                    bsm = newBSM = first.StartsWith(code) ? first : code + first.Substring(6);
                }
                else if (bsm == "")
                    bsm = newBSM = newBSM.Substring(0, 10) + (Convert.ToInt64(newBSM.Substring(10)) + 1).ToString().PadLeft(8, '0');
                bsmOfGx.Add(gx.Key, bsm);
            }
            IFeatureCursor cursor = dst.Insert(true);
            foreach (IFeature f in features)
            {
                IFeatureBuffer buffer = dst.CreateFeatureBuffer();
                buffer.Shape = f.ShapeCopy;
                // BGQ fields take the unsuffixed (before-change) values and BGH fields the _1
                // (after-change) values.
                CopyBG(buffer, dst, f, src, "", "_1");
                string[] key = new string[keyFields.Length];
                // The _1 pass runs last, so key ends up holding the after-change code, name and
                // description used for the dcmj lookup below; an empty name is filled only when
                // nameOf is given.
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
                // Looked up by the piece's OID, which matches the OBJECTID of the SQLite rows read
                // above.
                Set(buffer, "XZQTZLX", xzqtzlx[f.OID]);
                double mj;
                // A piece missing from bgmj gets its ellipsoidal area instead.
                Set(buffer, "BGMJ", bgmj.TryGetValue(f.OID, out mj) ? mj : f.ShapeCopy.GetEllipseArea());
                int gxOID = f.get_Value(gxIndex).ToInt();
                string gxBSM;
                // Pieces outside any numbered range get no BGHBSM and leave gxAttr untouched.
                if (bsmOfGx.TryGetValue(gxOID, out gxBSM))
                {
                    Set(buffer, "BGHBSM", gxBSM);
                    // Every piece of a range rewrites this entry, so the last one written decides
                    // the area part; a key missing from dcmj leaves nothing after the underscore.
                    gxAttr[gxOID] = gxBSM + "_" + (dcmj.TryGetValue(string.Join("_", key), out mj) ? mj.ToString() : "");
                }
                cursor.InsertFeature(buffer);
            }
            cursor.Flush();
        }

        /// <summary>
        /// *_IDGHelper2 的更新过程层：增量库中的年末范围 gx（类名 gxName）与年初范围副本 jc 联合（jc 的字段带 _1）得 TempGDB\gxName+"GC"，
        /// 图斑的 XZQTZLX 取与之相交的 DLTBGXGC 图斑的（3 优先于 2）；setAttr（SetAttribue / SetAttribueForXZQ）给出各图斑的 BGHBSM、BGMJ、BGXW
        /// 与各年末范围的标识码。BGXW 为 1 且 keyFields 前后相同的图斑没有变化；其余写入 dst（先清空）：BGQ+字段 取 _1 的值，BGH+字段 取无后缀的值，
        /// BGMJ 没有时取图斑的椭球面积。gx 中有图斑写入的范围写上 BSM 与 DCMJ（其图斑 BGMJ 之和），没有变化的范围删去。
        /// </summary>
        internal static void GenerateGxgc(IFeatureLayer gx, string gxName, IFeatureLayer jc, IFeatureLayer dltbGxgc, IFeatureClass dst, string tempGDB, string[] keyFields,
            Action<IFeatureClass, Dictionary<int, BGHAttributeModel>, Dictionary<int, GXAttributeModel>> setAttr)
        {
            IFeatureLayer gc = null, tz = null;
            // The union puts gx first, so year-end fields stay unsuffixed and jc fields get _1;
            // this output becomes src.
            GPHelper.Instance.ExeGPForProces(new GPParamClass() { FirstFeatureLayer = gx, SecondFeatureLayer = jc, OutFeatureClassPath = Path.Combine(tempGDB, gxName + "GC"), IsGetOutPutFeature = true, GPType = EnumGPType.Union }, ref gc);
            // The intersect gives one row per overlap with DLTBGXGC, tagged with the union piece's
            // OID in FID_ plus gxName plus GC.
            GPHelper.Instance.ExeGPForProces(new GPParamClass() { FirstFeatureLayer = gc, SecondFeatureLayer = dltbGxgc, OutFeatureClassPath = Path.Combine(tempGDB, gxName + "GC_DLTBGXGC"), IsGetOutPutFeature = true, GPType = EnumGPType.Intersect }, ref tz);
            IFeatureClass src = gc.FeatureClass;
            Dictionary<int, string> tzlx = new Dictionary<int, string>();
            int fidIndex = tz.FeatureClass.FindField("FID_" + gxName + "GC"), tzlxIndex = tz.FeatureClass.FindField("XZQTZLX");
            foreach (IFeature f in new FeatureClassAPI(tz.FeatureClass).QueryFeatures(null))
            {
                string t = f.get_Value(tzlxIndex).ToTrim();
                // && binds tighter than ||: a 3 always wins and a 2 is taken only if nothing is
                // stored yet, so a piece seen as 2, 3, 2 ends with 3.
                if (t == "3" || t == "2" && !tzlx.ContainsKey(f.get_Value(fidIndex).ToInt()))
                    tzlx[f.get_Value(fidIndex).ToInt()] = t;
            }
            // The field is added to the union output and filled in place; pieces with no
            // overlapping type keep it empty.
            new FeatureClassAPI(src).AddField("XZQTZLX", esriFieldType.esriFieldTypeString, "行政区调整类型");
            int index = src.FindField("XZQTZLX");
            IFeatureCursor update = src.Update(null, false);
            IFeature feature;
            while ((feature = update.NextFeature()) != null)
            {
                string t;
                if (!tzlx.TryGetValue(feature.OID, out t))
                    continue;
                feature.set_Value(index, t);
                update.UpdateFeature(feature);
            }
            update.Flush();
            Dictionary<int, BGHAttributeModel> bghAttr = new Dictionary<int, BGHAttributeModel>();
            Dictionary<int, GXAttributeModel> gxAttr = new Dictionary<int, GXAttributeModel>();
            // setAttr must fill bghAttr for every OID of src, because the loop below indexes it
            // without checking, and gxAttr for every range that later gets an area.
            setAttr(src, bghAttr, gxAttr);
            ((ITable)dst).DeleteSearchedRows(null);
            Dictionary<int, double> dcmj = new Dictionary<int, double>();
            IFeatureCursor cursor = dst.Insert(true);
            foreach (IFeature f in new FeatureClassAPI(src).QueryFeatures(null))
            {
                BGHAttributeModel attr = bghAttr[f.OID];
                // A piece with BGXW 1 whose key fields match on both sides is not written.
                if (attr.BGXW == "1" && keyFields.All(k => f.get_Value(src.FindField(k)).ToTrim() == f.get_Value(src.FindField(k + "_1")).ToTrim()))
                    continue;
                IFeatureBuffer buffer = dst.CreateFeatureBuffer();
                buffer.Shape = f.ShapeCopy;
                // The suffixes are reversed from Write: BGQ comes from _1 (the year-start copy),
                // BGH from the unsuffixed year-end values.
                CopyBG(buffer, dst, f, src, "_1", "");
                // A BGMJ of zero counts as missing.
                double bgmj = attr.BGMJ != 0 ? attr.BGMJ : f.ShapeCopy.GetEllipseArea();
                Set(buffer, "BGXW", attr.BGXW);
                Set(buffer, "BGHBSM", attr.BGHBSM);
                Set(buffer, "BGMJ", bgmj);
                Set(buffer, "XZQTZLX", attr.XZQTZLX);
                cursor.InsertFeature(buffer);
                // Each year-end range's DCMJ is the sum of BGMJ over its written pieces: pieces of
                // 12.5 and 7.5 under range 3 give 20; BGHOID -1 means no range.
                if (attr.BGHOID != -1)
                    dcmj[attr.BGHOID] = (dcmj.ContainsKey(attr.BGHOID) ? dcmj[attr.BGHOID] : 0) + bgmj;
            }
            cursor.Flush();
            int bsmIndex = gx.FeatureClass.FindField("BSM"), dcmjIndex = gx.FeatureClass.FindField("DCMJ");
            update = gx.FeatureClass.Update(null, false);
            while ((feature = update.NextFeature()) != null)
            {
                // Only ranges with at least one written piece get BSM and DCMJ; the rest keep an
                // empty BSM and are deleted below.
                if (!dcmj.ContainsKey(feature.OID))
                    continue;
                feature.set_Value(bsmIndex, gxAttr[feature.OID].BSM);
                feature.set_Value(dcmjIndex, dcmj[feature.OID]);
                update.UpdateFeature(feature);
            }
            update.Flush();
            // 没有变化的范围没有写上标识码
            ((ITable)gx.FeatureClass).DeleteSearchedRows(new QueryFilterClass() { WhereClause = "BSM is null or BSM = ''" });
        }

        /// <summary>BGQ+字段 取 src 中 字段+bgq 的值，BGH+字段 取 字段+bgh 的值。</summary>
        private static void CopyBG(IFeatureBuffer buffer, IFeatureClass dst, IFeature f, IFeatureClass src, string bgq, string bgh)
        {
            for (int i = 0; i < dst.Fields.FieldCount; i++)
            {
                string name = dst.Fields.get_Field(i).Name.ToUpper();
                // Names are upper-cased and the three-letter prefix stripped: BGQZLDWDM reads
                // ZLDWDM plus bgq from src; fields such as BGXW or BGMJ match neither prefix and
                // are left alone.
                int from = name.StartsWith("BGQ") ? src.FindField(name.Substring(3) + bgq) : name.StartsWith("BGH") ? src.FindField(name.Substring(3) + bgh) : -1;
                if (from != -1)
                    buffer.set_Value(i, f.get_Value(from));
            }
        }

        private static void Set(IFeatureBuffer buffer, string field, object value)
        {
            // Fields absent from the destination are skipped silently, so both layer schemas can
            // share the same calls.
            int index = buffer.Fields.FindField(field);
            if (index != -1)
                buffer.set_Value(index, value);
        }
    }
}
