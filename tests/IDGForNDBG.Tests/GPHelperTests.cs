/*
 * Runs GPHelper.ExeGPForProces on two small polygon classes built in a fresh file geodatabase. One
 * test checks the overlay output row by row. The other checks that a bad input path leaves the
 * caller's layer untouched. Overlay builds both classes and the parameter object, and each test
 * can change that object before the call.
 */
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using IDEParameter;
using System.IO;
using Xunit;

namespace IDGForNDBG.Tests
{
    /// <summary>GPHelper.exe run as a child through IDGForNDBG.GPHelper, on layers built here.</summary>
    public class GPHelperTests
    {
        /// <summary>DLTB: squares 1 (0..10) and 2 (10..20); DLTBBG: one square over 5..15 x 5..15.</summary>
        private static GPParamClass Overlay(EnumGPType type, out string dir)
        {
            // Every call gets its own new folder, so the Result class written there never meets an
            // earlier run's output.
            dir = TestData.NewDir();
            IWorkspace ws = TestData.NewWorkspace(dir, "TempGDB.gdb");
            IFeatureClass jc = TestData.CreatePolygonClass(ws, "DLTB", "DLBM:S");
            TestData.Insert(jc, TestData.Square(0, 0, 10), "DLBM", "0101");
            TestData.Insert(jc, TestData.Square(10, 0, 10), "DLBM", "0201");
            IFeatureClass bg = TestData.CreatePolygonClass(ws, "DLTBBG", "DLBM:S");
            TestData.Insert(bg, TestData.Square(5, 5, 10), "DLBM", "1001");
            // The output is written to Result in the same geodatabase as the inputs, and
            // IsGetOutPutFeature is true for every test.
            return new GPParamClass()
            {
                FirstFeatureLayer = new FeatureLayerClass() { FeatureClass = jc },
                SecondFeatureLayer = new FeatureLayerClass() { FeatureClass = bg },
                OutFeatureClassPath = Path.Combine(dir, "TempGDB.gdb", "Result"),
                IsGetOutPutFeature = true,
                GPType = type,
            };
        }

        [Fact]
        public void Union_GivesThePiecesWithTheirSourcesOnEachSide()
        {
            string dir;
            IFeatureLayer result = null;
            GPHelper.Instance.ExeGPForProces(Overlay(EnumGPType.Union, out dir), ref result);
            // The areas are worked from the squares. Square 1 meets DLTBBG on 5..10 × 5..10, which
            // gives 25, and its remainder is 100 − 25 = 75. Square 2 meets it on 10..15 × 5..10,
            // again 25 and 75. The DLTBBG piece outside both squares is 100 − 25 − 25 = 50. An FID
            // of -1 marks the side with no source.
            Assert.Equal(new[]
            {
                "FID_DLTB=-1,DLBM=,FID_DLTBBG=1,DLBM_1=1001,SHAPE_Area=50",
                "FID_DLTB=1,DLBM=0101,FID_DLTBBG=-1,DLBM_1=,SHAPE_Area=75",
                "FID_DLTB=1,DLBM=0101,FID_DLTBBG=1,DLBM_1=1001,SHAPE_Area=25",
                "FID_DLTB=2,DLBM=0201,FID_DLTBBG=-1,DLBM_1=,SHAPE_Area=75",
                "FID_DLTB=2,DLBM=0201,FID_DLTBBG=1,DLBM_1=1001,SHAPE_Area=25",
            }, TestData.Rows(result.FeatureClass, "FID_DLTB", "DLBM", "FID_DLTBBG", "DLBM_1", "SHAPE_Area"));
        }

        [Fact]
        public void MissingInput_LeavesTheResultAsItWas()
        {
            string dir;
            GPParamClass param = Overlay(EnumGPType.Erase, out dir);
            IFeatureLayer before = param.SecondFeatureLayer;
            IFeatureLayer result = before;
            // StrFirstFeatureLayer is cleared and FirstFeatureClassPath names a .gdb that is never
            // created.
            param.StrFirstFeatureLayer = null;
            param.FirstFeatureClassPath = Path.Combine(dir, "None.gdb", "DLTB");

            GPHelper.Instance.ExeGPForProces(param, ref result);

            // The ref argument must come back as the very same object, neither null nor a new
            // layer.
            Assert.Same(before, result);
            // The string overload takes the same parameters serialized as XML and returns "error"
            // for this input.
            Assert.Equal("error", GPHelper.Instance.ExeGPForProces(KGIS.Framework.Utils.SerializeAPI.SerializeToXML(param)));
        }
    }
}
