using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using IDEParameter;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace IDGForNDBG.Tests
{
    /// <summary>GPHelper.exe run as a child through IDGForNDBG.GPHelper, on layers built here.</summary>
    public class GPHelperTests
    {
        /// <summary>DLTB: squares 1 (0..10) and 2 (10..20); DLTBBG: one square over 5..15 x 5..15.</summary>
        private static GPParamClass Overlay(EnumGPType type, out string dir)
        {
            dir = TestData.NewDir();
            IWorkspace ws = TestData.NewWorkspace(dir, "TempGDB.gdb");
            IFeatureClass jc = TestData.CreatePolygonClass(ws, "DLTB", "DLBM:S");
            TestData.Insert(jc, TestData.Square(0, 0, 10), "DLBM", "0101");
            TestData.Insert(jc, TestData.Square(10, 0, 10), "DLBM", "0201");
            IFeatureClass bg = TestData.CreatePolygonClass(ws, "DLTBBG", "DLBM:S");
            TestData.Insert(bg, TestData.Square(5, 5, 10), "DLBM", "1001");
            return new GPParamClass()
            {
                FirstFeatureLayer = new FeatureLayerClass() { FeatureClass = jc },
                SecondFeatureLayer = new FeatureLayerClass() { FeatureClass = bg },
                OutFeatureClassPath = Path.Combine(dir, "TempGDB.gdb", "Result"),
                IsGetOutPutFeature = true,
                GPType = type,
            };
        }

        /// <summary>Each feature as "field=value,..." over the given fields, with its SHAPE_Area.</summary>
        private static List<string> Rows(IFeatureLayer layer, params string[] fields)
        {
            List<string> rows = new List<string>();
            IFeatureCursor cursor = layer.FeatureClass.Search(null, false);
            IFeature f;
            while ((f = cursor.NextFeature()) != null)
                rows.Add(string.Join(",", fields.Concat(new[] { "SHAPE_Area" }).Select(n => n + "=" + Convert.ToString(f.get_Value(f.Fields.FindField(n)), System.Globalization.CultureInfo.InvariantCulture))));
            rows.Sort(StringComparer.Ordinal);
            return rows;
        }

        [Fact]
        public void Union_GivesThePiecesWithTheirSourcesOnEachSide()
        {
            string dir;
            IFeatureLayer result = null;
            GPHelper.Instance.ExeGPForProces(Overlay(EnumGPType.Union, out dir), ref result);
            Assert.Equal(new[]
            {
                "FID_DLTB=-1,DLBM=,FID_DLTBBG=1,DLBM_1=1001,SHAPE_Area=50",
                "FID_DLTB=1,DLBM=0101,FID_DLTBBG=-1,DLBM_1=,SHAPE_Area=75",
                "FID_DLTB=1,DLBM=0101,FID_DLTBBG=1,DLBM_1=1001,SHAPE_Area=25",
                "FID_DLTB=2,DLBM=0201,FID_DLTBBG=-1,DLBM_1=,SHAPE_Area=75",
                "FID_DLTB=2,DLBM=0201,FID_DLTBBG=1,DLBM_1=1001,SHAPE_Area=25",
            }, Rows(result, "FID_DLTB", "DLBM", "FID_DLTBBG", "DLBM_1"));
        }

        [Fact]
        public void Erase_KeepsWhatIsLeftOfTheFirstInputWithItsFields()
        {
            string dir;
            IFeatureLayer result = null;
            GPHelper.Instance.ExeGPForProces(Overlay(EnumGPType.Erase, out dir), ref result);
            Assert.Equal(new[] { "DLBM=0101,SHAPE_Area=75", "DLBM=0201,SHAPE_Area=75" }, Rows(result, "DLBM"));
            Assert.Equal(-1, result.FeatureClass.FindField("FID_DLTB"));
        }

        [Fact]
        public void FiveArguments_DissolveByTheFieldsOverAnExistingOutput()
        {
            string dir = TestData.NewDir();
            IWorkspace ws = TestData.NewWorkspace(dir, "NMDB.gdb");
            IFeatureClass nm = TestData.CreatePolygonClass(ws, "DLTB_NMK", "XZQDM:S", "MSSM:S", "DLBM:S");
            TestData.Insert(nm, TestData.Square(0, 0, 10), "XZQDM", "370116001", "MSSM", "00", "DLBM", "0101");
            TestData.Insert(nm, TestData.Square(10, 0, 10), "XZQDM", "370116001", "MSSM", "00", "DLBM", "0201");
            TestData.Insert(nm, TestData.Square(20, 0, 10), "XZQDM", "370116002", "MSSM", "00", "DLBM", "0101");
            TestData.Insert(TestData.CreatePolygonClass(ws, "XZQ", "OLD:S"), TestData.Square(0, 0, 1), "OLD", "x");
            string output = Path.Combine(dir, "NMDB.gdb", "XZQ");

            string stdout = GPHelper.Instance.ExeGPForProces(Path.Combine(dir, "NMDB.gdb", "DLTB_NMK"), "aa", output, "XZQDM;MSSM", "Dissolve");

            Assert.Equal(output, stdout.Trim());
            IFeatureLayer result = new FeatureLayerClass() { FeatureClass = ((IFeatureWorkspace)TestData.Open(Path.Combine(dir, "NMDB.gdb"))).OpenFeatureClass("XZQ") };
            Assert.Equal(new[] { "XZQDM=370116001,MSSM=00,SHAPE_Area=200", "XZQDM=370116002,MSSM=00,SHAPE_Area=100" }, Rows(result, "XZQDM", "MSSM"));
            Assert.Equal(-1, result.FeatureClass.FindField("DLBM"));
        }

        [Fact]
        public void MissingInput_LeavesTheResultAsItWas()
        {
            string dir;
            GPParamClass param = Overlay(EnumGPType.Erase, out dir);
            IFeatureLayer before = param.SecondFeatureLayer;
            IFeatureLayer result = before;
            param.StrFirstFeatureLayer = null;
            param.FirstFeatureClassPath = Path.Combine(dir, "None.gdb", "DLTB");

            GPHelper.Instance.ExeGPForProces(param, ref result);

            Assert.Same(before, result);
            Assert.Equal("error", GPHelper.Instance.ExeGPForProces(KGIS.Framework.Utils.SerializeAPI.SerializeToXML(param)));
        }
    }
}
