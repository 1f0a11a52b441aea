using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using IDEParameter;
using KGIS.Framework.AE;
using KGIS.Framework.AE.Enum;
using KGIS.Framework.AE.GPHelper;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GPHelper
{
    /// <summary>
    /// The named models (IDGForNDBG.GPHelper.ExeGp): the last element of the array names the model, the
    /// others are its inputs; the caller opens the outputs by fixed names. A model is added to All.
    /// </summary>
    internal static class Models
    {
        private static readonly Dictionary<string, Action<IVariantArray>> All = new Dictionary<string, Action<IVariantArray>>()
        {
            { "CJDCQBG", a => BG(a, "CJDCQGX", "ZLDWDM", "ZLDWMC", "MSSM", "HDMC") },
            { "XZQBG", a => BG(a, "XZQGX", "XZQDM", "XZQMC", "MSSM", "HDMC") },
            { "CJDCQJX", a => JX(a, "ZLDWDM", "CJDCQGXGCJX_Unsplit") },
            { "XZQJX", a => JX(a, "XZQDM", "XZQGXGCJX_Unsplit") },
        };

        /// <summary>Runs the model the array names; throws when it is not one of All.</summary>
        internal static void Run(IVariantArray array)
        {
            string name = array.Count == 0 ? null : array.get_Element(array.Count - 1) as string;
            Action<IVariantArray> model;
            if (name == null || !All.TryGetValue(name, out model))
                throw new NotSupportedException("GPHelper has no model " + name + ".");
            model(array);
        }

        /// <summary>
        /// The change of an area layer (CJDCQBG, XZQBG). In: [0] DLTBGXGC, [1] the start-of-year areas
        /// (class CJDCQ or XZQ), [2] DLTB_NMK, [3] TempGDB.gdb, [4] Temp.sqlite. Out: gdb\gx, the year-end
        /// areas (DLTB_NMK dissolved by those of fields it has; the others are added empty); gdb\gxGC,
        /// the union of [1] with them (FID_CJDCQ / FID_CJDCQGX, the after-change fields with _1) and an
        /// empty BGXW; in Temp.sqlite the table gxGC (the same rows and OBJECTIDs) and gxGC_DLTBNM, its
        /// intersection with DLTB_NMK united with DLTBGXGC, one row per (gxGC piece, DLTB_NMK parcel)
        /// (FID_gxGC, FID_DLTB_NMK, TBMJ, XZQTZLX: a non-empty one of the DLTBGXGC records under it).
        /// </summary>
        private static void BG(IVariantArray array, string gx, params string[] fields)
        {
            IFeatureLayer nm = (IFeatureLayer)array.get_Element(2);
            string gdb = (string)array.get_Element(3), db = (string)array.get_Element(4);
            IFeatureLayer areas = Run(EnumGPType.Dissolve, nm, null, Path.Combine(gdb, gx), fields.Where(f => nm.FeatureClass.FindField(f) >= 0));
            foreach (string f in fields)
                new FeatureClassAPI(areas.FeatureClass).AddField(f, esriFieldType.esriFieldTypeString, f);
            IFeatureLayer gc = Run(EnumGPType.Union, (IFeatureLayer)array.get_Element(1), areas, Path.Combine(gdb, gx + "GC"));
            new FeatureClassAPI(gc.FeatureClass).AddField("BGXW", esriFieldType.esriFieldTypeString, "变更行为");
            Run(EnumGPType.FcToFc, gc, null, Path.Combine(db, gx + "GC"));
            IFeatureLayer tb = Run(EnumGPType.Union, nm, (IFeatureLayer)array.get_Element(0), Path.Combine(gdb, "DLTB_NMK_GXGC"));
            IFeatureClass pieces = Run(EnumGPType.Intersect, gc, tb, Path.Combine(gdb, gx + "GC_DLTBNM_GXGC")).FeatureClass;
            int gcIndex = pieces.FindField("FID_" + gx + "GC"), nmIndex = pieces.FindField("FID_DLTB_NMK"), tzlxIndex = pieces.FindField("XZQTZLX");
            List<IFeature> rows = new FeatureClassAPI(pieces).QueryFeatures(null).GroupBy(f => f.get_Value(gcIndex) + "_" + f.get_Value(nmIndex)).Select(g =>
            {
                IFeature first = FeatureAPI.MergeFeature(g.ToList());
                first.set_Value(tzlxIndex, g.Select(f => Convert.ToString(f.get_Value(tzlxIndex)).Trim()).FirstOrDefault(t => t != "") ?? "");
                return first;
            }).ToList();
            Append(new WorkspaceAPI(db, WorkspaceTypeEnum.FileGDB).CreateFeatureClass(gx + "GC_DLTBNM", ((IGeoDataset)pieces).SpatialReference, pieces.Fields).FeatureClass, rows, "", null);
        }

        /// <summary>
        /// The boundary lines of the changed areas (CJDCQJX, XZQJX). In: [0] ZL CJDCQGX / XZQGX, [1] ZL
        /// CJDCQGXGC / XZQGXGC, [2] the start-of-year areas, [3] the .gdb for the output. Out: GXTB, the
        /// changed areas ([0], and the pieces of [1] without an after-change code, from their BGH* fields)
        /// with the start-of-year areas that touch the pieces, cut by them (IsJCTB '1'), under 0.1 dropped;
        /// unsplit, GXTB's boundary lines joined per pair of neighbours (LEFT_FID, RIGHT_FID: GXTB OIDs).
        /// </summary>
        private static void JX(IVariantArray array, string code, string unsplit)
        {
            IFeatureClass gx = ((IFeatureLayer)array.get_Element(0)).FeatureClass;
            IFeatureClass gxgc = ((IFeatureLayer)array.get_Element(1)).FeatureClass;
            IFeatureLayer jc = (IFeatureLayer)array.get_Element(2);
            string gdb = (string)array.get_Element(3);
            IWorkspaceAPI ws = new WorkspaceAPI(gdb, WorkspaceTypeEnum.FileGDB);
            IFeatureClassAPI jcPart = ws.CreateFeatureClass("GXTB_JC", ((IGeoDataset)gx).SpatialReference, gx.Fields);
            IFeatureClassAPI tb = ws.CreateFeatureClass("GXTB", ((IGeoDataset)gx).SpatialReference, gx.Fields);
            jcPart.AddField("IsJCTB", esriFieldType.esriFieldTypeString, "基础图斑");
            tb.AddField("IsJCTB", esriFieldType.esriFieldTypeString, "基础图斑");
            IFeature merged = FeatureAPI.MergeFeature(new FeatureClassAPI(gxgc).QueryFeatures(null));
            if (merged != null)
                Append(jcPart.FeatureClass, FeatureAPI.Identify(merged.ShapeCopy, jc, 0.0001), "", "1");
            Append(tb.FeatureClass, new FeatureClassAPI(gx).QueryFeatures(null), "", null);
            Append(tb.FeatureClass, new FeatureClassAPI(gxgc).QueryFeatures(new QueryFilterClass() { WhereClause = "BGH" + code + " is null or BGH" + code + "=''" }), "BGH", null);
            IFeatureLayer rest = Run(EnumGPType.Erase, new FeatureLayerClass() { FeatureClass = jcPart.FeatureClass }, new FeatureLayerClass() { FeatureClass = tb.FeatureClass }, Path.Combine(gdb, "GXTB_Erase"));
            Append(tb.FeatureClass, new FeatureClassAPI(rest.FeatureClass).QueryFeatures(null), "", null);
            ((ITable)tb.FeatureClass).DeleteSearchedRows(new QueryFilterClass() { WhereClause = "SHAPE_AREA<0.1" });
            IFeatureLayer lines = Run(EnumGPType.PolygonToLine, new FeatureLayerClass() { FeatureClass = tb.FeatureClass }, null, Path.Combine(gdb, "GXTB_JX"));
            Run(EnumGPType.UnsplitLine, lines, null, Path.Combine(gdb, unsplit), new[] { "LEFT_FID", "RIGHT_FID" });
        }

        /// <summary>Runs one GP operation into output (a class path); returns the output as a layer.</summary>
        private static IFeatureLayer Run(EnumGPType type, IFeatureLayer first, IFeatureLayer second, string output, IEnumerable<string> fields = null)
        {
            string path = GeoprocessorHelper.Execute(new GPParamClass()
            {
                FirstFeatureLayer = first,
                SecondFeatureLayer = second,
                OutFeatureClassPath = output,
                ListDissolveFiledName = fields == null ? new List<string>() : fields.ToList(),
                GPType = type,
            });
            IWorkspaceAPI ws = new WorkspaceAPI(Path.GetDirectoryName(path), WorkspaceTypeEnum.FileGDB);
            return new FeatureLayerClass() { FeatureClass = ws.OpenFeatureClass(Path.GetFileName(path)).FeatureClass };
        }

        /// <summary>
        /// Inserts features into target: each of its editable fields F from the features' prefix+F;
        /// IsJCTB set to isJCTB unless that is null.
        /// </summary>
        private static void Append(IFeatureClass target, List<IFeature> features, string prefix, string isJCTB)
        {
            int isJCTBIndex = target.FindField("IsJCTB");
            IFeatureCursor cursor = target.Insert(true);
            foreach (IFeature f in features)
            {
                IFeatureBuffer buffer = target.CreateFeatureBuffer();
                buffer.Shape = f.ShapeCopy;
                for (int i = 0; i < target.Fields.FieldCount; i++)
                {
                    IField field = target.Fields.get_Field(i);
                    int from = f.Fields.FindField(prefix + field.Name);
                    if (field.Editable && field.Type != esriFieldType.esriFieldTypeGeometry && from >= 0)
                        buffer.set_Value(i, f.get_Value(from));
                }
                if (isJCTB != null)
                    buffer.set_Value(isJCTBIndex, isJCTB);
                cursor.InsertFeature(buffer);
            }
            cursor.Flush();
        }
    }
}
