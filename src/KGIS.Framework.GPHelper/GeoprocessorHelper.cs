using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using IDEParameter;
using NetTopologySuite.Geometries;
using NetTopologySuite.Index.Strtree;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace KGIS.Framework.AE.GPHelper
{
    /// <summary>
    /// The geoprocessing operations GPHelper.exe runs, over NTS (the geometry is FeatureAPI's).
    /// Inputs: FirstFeatureLayer / SecondFeatureLayer, or FirstFeatureClassPath / SecondFeatureClassPath.
    /// Output (overwritten when it exists): OutFeatureClassPath (a class path, or a .gdb holding FcName);
    /// else TempGDBPath\FcName; else a new .gdb under the temp folder.
    /// </summary>
    public static class GeoprocessorHelper
    {
        /// <summary>Runs gPParam.GPType; returns the output class path (native separators). Throws on failure.</summary>
        public static string Execute(GPParamClass gPParam)
        {
            string path;
            switch (gPParam.GPType)
            {
                case EnumGPType.Dissolve:
                    Dissolve(gPParam, true, false, out path);
                    break;
                case EnumGPType.UnsplitLine:
                    Dissolve(gPParam, false, true, out path);
                    break;
                case EnumGPType.Intersect when IsPreChange(gPParam):
                    PreChange(gPParam, out path);
                    break;
                case EnumGPType.Intersect:
                case EnumGPType.Union:
                case EnumGPType.Identify:
                case EnumGPType.Erase:
                    Overlay(gPParam, out path);
                    break;
                case EnumGPType.Update:
                    Update(gPParam, out path);
                    break;
                case EnumGPType.SpatialJoin:
                    SpatialJoin(gPParam, out path);
                    break;
                case EnumGPType.PolygonToLine:
                    PolygonToLine(gPParam, out path);
                    break;
                case EnumGPType.MultipartToSinglePath:
                    MultipartToSinglepart(gPParam, out path);
                    break;
                case EnumGPType.FcToFc:
                case EnumGPType.SelectLayerByAttribute:
                    Copy(gPParam, gPParam.Where_clause, out path);
                    break;
                case EnumGPType.Get20XDLTB:
                    Get20XDLTB(gPParam, out path);
                    break;
                case EnumGPType.Sort:
                    // no sort field is ever given: the rows keep the order they are read in
                    Copy(gPParam, null, out path);
                    break;
                default:
                    throw new NotSupportedException("GPHelper does not run " + gPParam.GPType + ".");
            }
            return Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
        }

        /// <summary>
        /// Dissolve (ArcGIS Dissolve's multi_part and unsplit_lines): the first input grouped by
        /// ListDissolveFiledName (none: everything in one group), each group's shapes merged. multi_part:
        /// one feature per group, else one per part; unsplit_lines: lines are joined only end to end
        /// (one feature per joined line unless multi_part). The output holds the dissolve fields only.
        /// layer becomes the output.
        /// </summary>
        public static void DissolveAnalysis(GPParamClass gPParam, ref IFeatureLayer layer, bool multi_part, bool unsplit_lines)
        {
            string path;
            layer = new FeatureLayerClass() { FeatureClass = Dissolve(gPParam, multi_part, unsplit_lines, out path) };
        }

        private static IFeatureClass Dissolve(GPParamClass p, bool multiPart, bool unsplitLines, out string path)
        {
            IFeatureClass input = First(p);
            Schema schema = new Schema();
            List<int> from = new List<int>();
            foreach (string name in (p.ListDissolveFiledName ?? new List<string>()).Where(n => !string.IsNullOrWhiteSpace(n)))
            {
                int i = input.FindField(name);
                if (i < 0)
                    throw new ArgumentException("No field " + name + " in " + ClassName(input) + ".");
                from.Add(i);
                schema.Add(input.Fields.get_Field(i));
            }
            Dictionary<string, List<IFeature>> groups = new Dictionary<string, List<IFeature>>();
            List<string> order = new List<string>();
            foreach (IFeature f in new FeatureClassAPI(input).QueryFeatures(null))
            {
                string key = string.Join("\u0001", from.Select(i => f.get_Value(i) is DBNull ? "\u0002" : Convert.ToString(f.get_Value(i))));
                if (!groups.ContainsKey(key))
                {
                    groups[key] = new List<IFeature>();
                    order.Add(key);
                }
                groups[key].Add(f);
            }
            IFeatureClass output = schema.Create(p, input.ShapeType, SR(input), out path);
            Writer w = new Writer(output);
            foreach (string key in order)
            {
                NtsGeometry merged = FeatureAPI.Union(groups[key].Select(f => FeatureAPI.Nts(f.Shape)));
                if (merged.IsEmpty)
                    continue;
                List<NtsGeometry> parts = unsplitLines && input.ShapeType == esriGeometryType.esriGeometryPolyline
                    ? FeatureAPI.MergeLines(merged).Cast<NtsGeometry>().ToList() : FeatureAPI.Parts(merged);
                if (multiPart)
                    parts = new List<NtsGeometry>() { merged.Factory.BuildGeometry(parts) };
                foreach (NtsGeometry part in parts)
                    w.Add(part, w.Map(groups[key][0], from, schema.Names));
            }
            w.Flush();
            return output;
        }

        /// <summary>
        /// Intersect (the pieces a ∩ b), Identify (those and a minus all b), Union (those and b minus all
        /// a) and Erase (a minus all b, first input's fields only). Columns: FID_&lt;first class&gt;, its
        /// fields, FID_&lt;second class&gt;, its fields (a clashing name gets _1); -1 where a piece has no
        /// source on that side.
        /// </summary>
        private static IFeatureClass Overlay(GPParamClass p, out string path)
        {
            EnumGPType type = p.GPType;
            IFeatureClass a = First(p);
            IFeatureClass b = Second(p);
            bool fids = type != EnumGPType.Erase;
            Schema schema = new Schema();
            Side sa = new Side(a, schema, fids);
            Side sb = b == null || !fids ? null : new Side(b, schema, true);
            List<IFeature> fb = b == null ? new List<IFeature>() : new FeatureClassAPI(b).QueryFeatures(null);
            Index ib = new Index(fb);
            IFeatureClass output = schema.Create(p, a.ShapeType, SR(a), out path);
            Writer w = new Writer(output);
            List<IFeature> fa = new FeatureClassAPI(a).QueryFeatures(null);
            foreach (IFeature f in fa)
            {
                NtsGeometry g = FeatureAPI.Nts(f.Shape);
                List<int> hits = ib.Intersecting(g);
                if (type != EnumGPType.Erase)
                {
                    foreach (int j in hits)
                        w.Add(FeatureAPI.Intersection(g, ib.Shapes[j]), sa.Values(w, f), sb.Values(w, fb[j]));
                }
                if (type != EnumGPType.Intersect)
                    w.Add(hits.Count == 0 ? g : FeatureAPI.Difference(g, FeatureAPI.Union(hits.Select(j => ib.Shapes[j]))), sa.Values(w, f), sb == null ? null : sb.Values(w, null));
            }
            if (type == EnumGPType.Union && b != null)
            {
                Index ia = new Index(fa);
                for (int j = 0; j < fb.Count; j++)
                {
                    List<int> hits = ia.Intersecting(ib.Shapes[j]);
                    w.Add(hits.Count == 0 ? ib.Shapes[j] : FeatureAPI.Difference(ib.Shapes[j], FeatureAPI.Union(hits.Select(i => ia.Shapes[i]))), sa.Values(w, null), sb.Values(w, fb[j]));
                }
            }
            w.Flush();
            return output;
        }

        /// <summary>
        /// The pre-change request (预变更): an Intersect with TempGDBPath (a folder) and XZQDM and no output.
        /// </summary>
        private static bool IsPreChange(GPParamClass p)
        {
            return string.IsNullOrWhiteSpace(p.OutFeatureClassPath) && !string.IsNullOrWhiteSpace(p.TempGDBPath) && !string.IsNullOrWhiteSpace(p.XZQDM);
        }

        /// <summary>
        /// Pre-change (预变更) in the folder TempGDBPath, named N: the start-of-year parcels (first input) and
        /// the change parcels (second) that pass Where_clause, as DLTB and DLTBBG in N.gdb; their Identify
        /// overlay cut into single parts as GXGC_Multipart in N.sqlite (FID_DLTB, FID_DLTBBG: OBJECTIDs in
        /// N.gdb, -1 where no change parcel covers the piece; the fields of both; an empty BGXW).
        /// path is GXGC_Multipart.
        /// </summary>
        private static void PreChange(GPParamClass p, out string path)
        {
            string dir = p.TempGDBPath.Trim().TrimEnd('\\', '/');
            string name = dir.Substring(dir.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            string gdb = Join(dir, name + ".gdb");
            if (!Directory.Exists(gdb))
                new FileGDBWorkspaceFactoryClass().Create(dir, name + ".gdb", null, 0);
            string dltb, dltbbg, gxgc;
            Copy(new GPParamClass() { StrFirstFeatureLayer = p.StrFirstFeatureLayer, FirstFeatureClassPath = p.FirstFeatureClassPath, OutFeatureClassPath = Join(gdb, "DLTB") }, p.Where_clause, out dltb);
            Copy(new GPParamClass() { StrFirstFeatureLayer = p.StrSecondFeatureLayer, FirstFeatureClassPath = p.SecondFeatureClassPath, OutFeatureClassPath = Join(gdb, "DLTBBG") }, p.Where_clause, out dltbbg);
            Overlay(new GPParamClass() { GPType = EnumGPType.Identify, FirstFeatureClassPath = dltb, SecondFeatureClassPath = dltbbg, OutFeatureClassPath = Join(gdb, "GXGC") }, out gxgc);
            IFeatureClass output = MultipartToSinglepart(new GPParamClass() { FirstFeatureClassPath = gxgc, OutFeatureClassPath = Join(Join(dir, name + ".sqlite"), "GXGC_Multipart") }, out path);
            if (output.FindField("BGXW") == -1)
                output.AddField(new FieldClass() { Name = "BGXW", Type = esriFieldType.esriFieldTypeString, Length = 255 });
        }

        /// <summary>Update: the first input minus the second, then the second's features; the first input's fields, filled from same-named fields of the second.</summary>
        private static IFeatureClass Update(GPParamClass p, out string path)
        {
            IFeatureClass a = First(p);
            IFeatureClass b = Second(p);
            Schema schema = new Schema();
            Side sa = new Side(a, schema, false);
            List<IFeature> fb = new FeatureClassAPI(b).QueryFeatures(null);
            Index ib = new Index(fb);
            IFeatureClass output = schema.Create(p, a.ShapeType, SR(a), out path);
            Writer w = new Writer(output);
            foreach (IFeature f in new FeatureClassAPI(a).QueryFeatures(null))
            {
                NtsGeometry g = FeatureAPI.Nts(f.Shape);
                List<int> hits = ib.Intersecting(g);
                w.Add(hits.Count == 0 ? g : FeatureAPI.Difference(g, FeatureAPI.Union(hits.Select(j => ib.Shapes[j]))), sa.Values(w, f));
            }
            List<int> same = sa.Names.Select(n => b.FindField(n)).ToList();
            for (int j = 0; j < fb.Count; j++)
                w.Add(ib.Shapes[j], w.Map(fb[j], same, sa.Names));
            w.Flush();
            return output;
        }

        /// <summary>
        /// Spatial Join as GDDB asks it: ARE_IDENTICAL_TO, KEEP_ALL, one to one. Every target feature once,
        /// with Join_Count, TARGET_FID, its fields and the fields of the first join feature of the same shape
        /// (a clashing name gets _1; empty when none matches).
        /// </summary>
        private static IFeatureClass SpatialJoin(GPParamClass p, out string path)
        {
            if (!string.Equals(p.Match_option, "ARE_IDENTICAL_TO", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Spatial join match option " + p.Match_option + ".");
            IFeatureClass a = First(p);
            IFeatureClass b = Second(p);
            Schema schema = new Schema();
            string count = schema.Add(new FieldClass() { Name = "Join_Count", Type = esriFieldType.esriFieldTypeInteger });
            string target = schema.Add(new FieldClass() { Name = "TARGET_FID", Type = esriFieldType.esriFieldTypeInteger });
            Side sa = new Side(a, schema, false);
            Side sb = new Side(b, schema, false);
            List<IFeature> fb = new FeatureClassAPI(b).QueryFeatures(null);
            Index ib = new Index(fb);
            IFeatureClass output = schema.Create(p, a.ShapeType, SR(a), out path);
            Writer w = new Writer(output);
            foreach (IFeature f in new FeatureClassAPI(a).QueryFeatures(null))
            {
                NtsGeometry g = FeatureAPI.Nts(f.Shape);
                int match = ib.Intersecting(g).Where(j => FeatureAPI.GetEqual(f.Shape, fb[j].Shape) && FeatureAPI.GetEqual(fb[j].Shape, f.Shape)).DefaultIfEmpty(-1).First();
                w.Add(g, new Dictionary<string, object>() { { count, match < 0 ? 0 : 1 }, { target, f.OID } }, sa.Values(w, f), sb.Values(w, match < 0 ? null : fb[match]));
            }
            w.Flush();
            return output;
        }

        /// <summary>
        /// Polygon To Line with neighbours: the polygons' boundaries cut where the neighbour changes, joined
        /// end to end per pair; LEFT_FID / RIGHT_FID are the OBJECTIDs of the polygons on each side (-1 outside).
        /// Each line runs with the polygon of the lower OBJECTID (or the only polygon) on its right.
        /// </summary>
        private static IFeatureClass PolygonToLine(GPParamClass p, out string path)
        {
            IFeatureClass a = First(p);
            List<IFeature> fa = new FeatureClassAPI(a).QueryFeatures(null);
            Index ia = new Index(fa);
            Schema schema = new Schema();
            string left = schema.Add(new FieldClass() { Name = "LEFT_FID", Type = esriFieldType.esriFieldTypeInteger });
            string right = schema.Add(new FieldClass() { Name = "RIGHT_FID", Type = esriFieldType.esriFieldTypeInteger });
            IFeatureClass output = schema.Create(p, esriGeometryType.esriGeometryPolyline, SR(a), out path);
            Writer w = new Writer(output);
            Dictionary<Tuple<int, int>, List<NtsGeometry>> byPair = new Dictionary<Tuple<int, int>, List<NtsGeometry>>();
            List<Tuple<int, int>> order = new List<Tuple<int, int>>();
            foreach (NtsGeometry edge in FeatureAPI.Parts(FeatureAPI.Union(ia.Shapes.Select(g => g.Boundary))))
            {
                LineString line = (LineString)edge;
                int l = ia.SideOf(line, true), r = ia.SideOf(line, false);
                if (r == -1 || (l != -1 && l < r))
                {
                    line = (LineString)line.Reverse();
                    int t = l;
                    l = r;
                    r = t;
                }
                int lOid = l < 0 ? -1 : fa[l].OID, rOid = r < 0 ? -1 : fa[r].OID;
                Tuple<int, int> pair = Tuple.Create(lOid, rOid);
                if (!byPair.ContainsKey(pair))
                {
                    byPair[pair] = new List<NtsGeometry>();
                    order.Add(pair);
                }
                byPair[pair].Add(line);
            }
            foreach (Tuple<int, int> pair in order)
            {
                NtsGeometry lines = byPair[pair][0].Factory.BuildGeometry(byPair[pair]);
                foreach (LineString merged in FeatureAPI.MergeLines(lines))
                    w.Add(merged, new Dictionary<string, object>() { { left, pair.Item1 }, { right, pair.Item2 } });
            }
            w.Flush();
            return output;
        }

        /// <summary>Multipart To Singlepart: each part of each feature, with the feature's fields.</summary>
        private static IFeatureClass MultipartToSinglepart(GPParamClass p, out string path)
        {
            IFeatureClass a = First(p);
            Schema schema = new Schema();
            Side sa = new Side(a, schema, false);
            IFeatureClass output = schema.Create(p, a.ShapeType, SR(a), out path);
            Writer w = new Writer(output);
            foreach (IFeature f in new FeatureClassAPI(a).QueryFeatures(null))
            {
                foreach (NtsGeometry part in FeatureAPI.Parts(FeatureAPI.Nts(f.Shape)))
                    w.Add(part, sa.Values(w, f));
            }
            w.Flush();
            return output;
        }

        /// <summary>Copy / export / select by attribute: the first input's features that pass where (all when empty), in OBJECTID order.</summary>
        private static IFeatureClass Copy(GPParamClass p, string where, out string path)
        {
            IFeatureClass a = First(p);
            Schema schema = new Schema();
            Side sa = new Side(a, schema, false);
            IFeatureClass output = schema.Create(p, a.ShapeType, SR(a), out path);
            Writer w = new Writer(output);
            IFeatureCursor cursor = a.Search(new QueryFilterClass() { WhereClause = where }, false);
            IFeature f;
            while ((f = cursor.NextFeature()) != null)
                w.Add(FeatureAPI.Nts(f.Shape), sa.Values(w, f));
            w.Flush();
            return output;
        }

        /// <summary>
        /// Get20XDLTB, town/village land (城镇村等用地) as CZC_IDGHelper reads it; first input: the start-of-year
        /// land (CZCLX, CZCDM), second: the changed parcels (CZCSXM, ZLDWDM). In TempGDBPath: &lt;first class&gt;, its
        /// features the parcels touch; TempDLTBGX, the year-end land there (those features less the parcels, with
        /// CZCSXM = CZCLX and ZLDWDM = CZCDM, and the parcels that have a CZCSXM, ZLDWDM made the town/village code);
        /// CZC20X, that dissolved by CZCSXM and ZLDWDM; JC20X_20X, the union of &lt;first class&gt; and CZC20X less its
        /// new 203 land (on no start-of-year land, CZCSXM 203...), which goes to FcName (Xz203), the path returned.
        /// </summary>
        private static void Get20XDLTB(GPParamClass p, out string path)
        {
            IFeatureClass a = First(p);
            IFeatureClass b = Second(p);
            string gdb = p.TempGDBPath.Trim().TrimEnd('\\', '/');
            List<IFeature> fb = new FeatureClassAPI(b).QueryFeatures(null);
            Index ib = new Index(fb);
            Schema jcSchema = new Schema();
            Side sa = new Side(a, jcSchema, false);
            string jcPath, yearEndPath, czcPath, unionPath;
            Writer jc = new Writer(jcSchema.Create(new GPParamClass() { OutFeatureClassPath = Join(gdb, ClassName(a)) }, a.ShapeType, SR(a), out jcPath));
            Schema yearEndSchema = new Schema();
            int sxm = b.FindField("CZCSXM"), zldwdm = b.FindField("ZLDWDM"), czclx = a.FindField("CZCLX"), czcdm = a.FindField("CZCDM");
            string sxmName = yearEndSchema.Add(b.Fields.get_Field(sxm)), dmName = yearEndSchema.Add(b.Fields.get_Field(zldwdm));
            Writer yearEnd = new Writer(yearEndSchema.Create(new GPParamClass() { OutFeatureClassPath = Join(gdb, "TempDLTBGX") }, a.ShapeType, SR(a), out yearEndPath));
            foreach (IFeature f in new FeatureClassAPI(a).QueryFeatures(null))
            {
                NtsGeometry g = FeatureAPI.Nts(f.Shape);
                List<int> hits = ib.Intersecting(g);
                if (hits.Count == 0)
                    continue;
                jc.Add(g, sa.Values(jc, f));
                yearEnd.Add(FeatureAPI.Difference(g, FeatureAPI.Union(hits.Select(j => ib.Shapes[j]))), new Dictionary<string, object>() { { sxmName, f.get_Value(czclx) }, { dmName, f.get_Value(czcdm) } });
            }
            for (int j = 0; j < fb.Count; j++)
            {
                string code = Convert.ToString(fb[j].get_Value(sxm)).Trim();
                if (code.Length > 0)
                    yearEnd.Add(ib.Shapes[j], new Dictionary<string, object>() { { sxmName, code }, { dmName, CzcCode(code, Convert.ToString(fb[j].get_Value(zldwdm)).Trim(), p.XZQDM) } });
            }
            jc.Flush();
            yearEnd.Flush();
            Dissolve(new GPParamClass() { FirstFeatureClassPath = yearEndPath, ListDissolveFiledName = new List<string>() { sxmName, dmName }, OutFeatureClassPath = Join(gdb, "CZC20X") }, false, false, out czcPath);
            Overlay(new GPParamClass() { FirstFeatureClassPath = jcPath, SecondFeatureClassPath = czcPath, OutFeatureClassPath = Join(gdb, "JC20X_20X"), GPType = EnumGPType.Union }, out unionPath);
            string new203 = "FID_" + ClassName(a) + " = -1 AND CZCSXM LIKE '203%'";
            Copy(new GPParamClass() { FirstFeatureClassPath = unionPath, TempGDBPath = gdb, FcName = p.FcName }, new203, out path);
            ((ITable)Open(unionPath)).DeleteSearchedRows(new QueryFilterClass() { WhereClause = new203 });
        }

        /// <summary>The town/village code (城镇村代码) of a parcel: 201 the county XZQDM, 202 the town (the first 9 digits of ZLDWDM), padded with 0 to 19; else ZLDWDM.</summary>
        private static string CzcCode(string czcsxm, string zldwdm, string xzqdm)
        {
            if (czcsxm.StartsWith("201"))
                return (xzqdm ?? "").PadRight(19, '0');
            if (czcsxm.StartsWith("202") && zldwdm.Length >= 9)
                return zldwdm.Substring(0, 9).PadRight(19, '0');
            return zldwdm;
        }

        // ---- inputs and outputs ----

        private static IFeatureClass First(GPParamClass p)
        {
            IFeatureLayer layer = p.FirstFeatureLayer;
            return layer != null ? layer.FeatureClass : Open(p.FirstFeatureClassPath);
        }

        /// <summary>The second input; null when none is given.</summary>
        private static IFeatureClass Second(GPParamClass p)
        {
            IFeatureLayer layer = p.SecondFeatureLayer;
            if (layer != null)
                return layer.FeatureClass;
            return string.IsNullOrWhiteSpace(p.SecondFeatureClassPath) ? null : Open(p.SecondFeatureClassPath);
        }

        /// <summary>Opens "workspace\class".</summary>
        private static IFeatureClass Open(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                throw new ArgumentException("No input feature class.");
            int cut = path.TrimEnd('\\', '/').LastIndexOfAny(new[] { '\\', '/' });
            IWorkspace ws = new FileGDBWorkspaceFactoryClass().OpenFromFile(path.Substring(0, cut), 0);
            return ((IFeatureWorkspace)ws).OpenFeatureClass(path.Substring(cut + 1).TrimEnd('\\', '/'));
        }

        /// <summary>Where the output goes (see the class summary); the .gdb is made when GPHelper picks it.</summary>
        private static string OutputPath(GPParamClass p)
        {
            string outPath = (p.OutFeatureClassPath ?? "").Trim().TrimEnd('\\', '/');
            if (outPath.Length > 0)
                return outPath.EndsWith(".gdb", StringComparison.OrdinalIgnoreCase) ? Join(outPath, p.FcName) : outPath;
            if (!string.IsNullOrWhiteSpace(p.TempGDBPath) && !string.IsNullOrWhiteSpace(p.FcName))
                return Join(p.TempGDBPath.Trim().TrimEnd('\\', '/'), p.FcName);
            string dir = Path.Combine(Path.GetTempPath(), "GPHelper");
            Directory.CreateDirectory(dir);
            IWorkspaceName ws = new FileGDBWorkspaceFactoryClass().Create(dir, Guid.NewGuid().ToString("N") + ".gdb", null, 0);
            return Join(ws.PathName, p.GPType.ToString());
        }

        private static string Join(string workspace, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("No output feature class name (FcName).");
            return workspace + (workspace.IndexOf('\\') >= 0 || Path.DirectorySeparatorChar == '\\' ? "\\" : "/") + name;
        }

        private static string ClassName(IFeatureClass fc)
        {
            return ((IDataset)fc).Name;
        }

        private static ISpatialReference SR(IFeatureClass fc)
        {
            return ((IGeoDataset)fc).SpatialReference;
        }

        /// <summary>The output's fields; a name already taken gets _1 (then _2, ...).</summary>
        private class Schema
        {
            private readonly FieldsClass fields = new FieldsClass();
            private readonly HashSet<string> taken = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "OBJECTID", "SHAPE", "SHAPE_Length", "SHAPE_Area" };
            internal readonly List<string> Names = new List<string>();

            /// <summary>Adds a field like field; returns the name it got.</summary>
            internal string Add(IField field)
            {
                string name = field.Name;
                for (int n = 1; !taken.Add(name); n++)
                    name = field.Name + "_" + n;
                fields.AddField(new FieldClass() { Name = name, AliasName = field.AliasName, Type = field.Type, Length = field.Length });
                Names.Add(name);
                return name;
            }

            /// <summary>Creates the output class at its location, replacing one that is there.</summary>
            internal IFeatureClass Create(GPParamClass p, esriGeometryType type, ISpatialReference sr, out string path)
            {
                path = OutputPath(p);
                int cut = path.LastIndexOfAny(new[] { '\\', '/' });
                IWorkspace ws = new FileGDBWorkspaceFactoryClass().OpenFromFile(path.Substring(0, cut), 0);
                string name = path.Substring(cut + 1);
                if (((IWorkspace2)ws).get_NameExists(esriDatasetType.esriDTAny, name))
                    ((IDataset)((IFeatureWorkspace)ws).OpenTable(name)).Delete();
                FieldsClass all = new FieldsClass();
                all.AddField(new FieldClass() { Name = "SHAPE", Type = esriFieldType.esriFieldTypeGeometry, GeometryType = type, SpatialReference = sr });
                for (int i = 0; i < fields.FieldCount; i++)
                    all.AddField(fields.get_Field(i));
                return ((IFeatureWorkspace)ws).CreateFeatureClass(name, all, "SHAPE");
            }
        }

        /// <summary>One input's columns in the output: FID_&lt;class&gt; (when asked) and its editable fields.</summary>
        private class Side
        {
            private readonly string fid;
            private readonly List<int> from = new List<int>();
            internal readonly List<string> Names = new List<string>();

            internal Side(IFeatureClass fc, Schema schema, bool withFid)
            {
                if (withFid)
                    fid = schema.Add(new FieldClass() { Name = "FID_" + ClassName(fc), Type = esriFieldType.esriFieldTypeInteger });
                for (int i = 0; i < fc.Fields.FieldCount; i++)
                {
                    IField f = fc.Fields.get_Field(i);
                    if (f.Editable && f.Type != esriFieldType.esriFieldTypeGeometry && f.Type != esriFieldType.esriFieldTypeOID)
                    {
                        from.Add(i);
                        Names.Add(schema.Add(f));
                    }
                }
            }

            /// <summary>The output values from feature f; FID -1 and empty fields when f is null.</summary>
            internal Dictionary<string, object> Values(Writer w, IFeature f)
            {
                Dictionary<string, object> values = w.Map(f, from, Names);
                if (fid != null)
                    values[fid] = f == null ? -1 : f.OID;
                return values;
            }
        }

        /// <summary>Inserts features into the output.</summary>
        private class Writer
        {
            private readonly IFeatureClass output;
            private readonly IFeatureCursor cursor;

            internal Writer(IFeatureClass output)
            {
                this.output = output;
                cursor = output.Insert(true);
            }

            /// <summary>Output name -> value of f's field at from[k] (nothing when f is null or from[k] is -1).</summary>
            internal Dictionary<string, object> Map(IFeature f, List<int> from, List<string> names)
            {
                Dictionary<string, object> values = new Dictionary<string, object>();
                for (int k = 0; f != null && k < from.Count; k++)
                {
                    if (from[k] >= 0)
                        values[names[k]] = f.get_Value(from[k]);
                }
                return values;
            }

            /// <summary>Writes shape with the values; an empty shape is not written.</summary>
            internal void Add(NtsGeometry shape, params Dictionary<string, object>[] values)
            {
                if (shape == null || shape.IsEmpty)
                    return;
                IFeatureBuffer buffer = output.CreateFeatureBuffer();
                buffer.Shape = GeometryConvert.FromNts(shape, SR(output));
                foreach (Dictionary<string, object> part in values.Where(v => v != null))
                {
                    foreach (KeyValuePair<string, object> v in part)
                        buffer.set_Value(output.FindField(v.Key), v.Value);
                }
                cursor.InsertFeature(buffer);
            }

            internal void Flush()
            {
                cursor.Flush();
            }
        }

        /// <summary>The shapes of a list of features with an envelope index.</summary>
        private class Index
        {
            private const double SideOffset = 0.001;
            internal readonly List<NtsGeometry> Shapes;
            private readonly STRtree<int> tree = new STRtree<int>();

            internal Index(List<IFeature> features)
            {
                Shapes = features.Select(f => FeatureAPI.Nts(f.Shape)).ToList();
                for (int i = 0; i < Shapes.Count; i++)
                {
                    if (!Shapes[i].IsEmpty)
                        tree.Insert(Shapes[i].EnvelopeInternal, i);
                }
            }

            /// <summary>Indexes of the shapes that g intersects, in list order.</summary>
            internal List<int> Intersecting(NtsGeometry g)
            {
                if (g.IsEmpty)
                    return new List<int>();
                return tree.Query(g.EnvelopeInternal).Where(i => Shapes[i].Intersects(g)).OrderBy(i => i).ToList();
            }

            /// <summary>The polygon just left (or right) of the middle of line's longest segment; -1 when none.</summary>
            internal int SideOf(LineString line, bool leftSide)
            {
                Coordinate[] c = line.Coordinates;
                int s = Enumerable.Range(0, c.Length - 1).OrderByDescending(i => c[i].Distance(c[i + 1])).First();
                double length = c[s].Distance(c[s + 1]);
                double nx = -(c[s + 1].Y - c[s].Y) / length, ny = (c[s + 1].X - c[s].X) / length;
                double sign = leftSide ? SideOffset : -SideOffset;
                Point probe = line.Factory.CreatePoint(new Coordinate((c[s].X + c[s + 1].X) / 2 + nx * sign, (c[s].Y + c[s + 1].Y) / 2 + ny * sign));
                return tree.Query(probe.EnvelopeInternal).Where(i => Shapes[i].Contains(probe)).DefaultIfEmpty(-1).Min();
            }
        }
    }
}
