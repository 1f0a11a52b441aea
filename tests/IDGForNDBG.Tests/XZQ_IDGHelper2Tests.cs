/*
 * Checks XZQ_IDGHelper2 in three ways. Full runs through AreaProject.Run move the strip 60..100
 * from town A into town B. Then the XZQGXGC, XZQGX and XZQJXGX rows it writes are compared.
 * SetAttribueForXZQ is called alone on a hand-built overlay class, with its private IDGParm set by
 * reflection first. The static TableToTable is checked on a plain SQLite table.
 */
using ESRI.ArcGIS.Geodatabase;
using KGIS.Framework.AE.ExtensionMethod;
using Kingo.PluginServiceInterface;
using Kingo.PluginServiceInterface.Model;
using System.Collections.Generic;
using System.Reflection;
using Xunit;

namespace IDGForNDBG.Tests
{
    public class XZQ_IDGHelper2Tests
    {
        /// <summary>
        /// Three township codes: A, B and C in the test names and helpers.
        /// </summary>
        private static readonly string[] Towns = { "370116101", "370116102", "370116103" };

        private static void Parcel(ProjectInfo prj, double x, double width, string xzqdm)
        {
            // The parcel area is passed as width × 100, so a 60-wide strip carries 6000.
            AreaProject.Parcel(prj, AreaProject.Strip(x, width), width * 100, "XZQDM", xzqdm);
        }

        /// <summary>The year-end parcels after the strip 60..100 of A moved into B.</summary>
        private static ProjectInfo StripOfAMovedIntoB()
        {
            ProjectInfo prj = AreaProject.New("行政区", "XZQ", "XZQDM", "XZQMC", Towns, "660200", "XZQDM");
            // Gives the towns the names 村A, 村B and 村C through the dictionary helper of the CJDCQ
            // tests.
            CJDCQ_IDGHelper2Tests.Dictionary(prj, Towns, "村A", "村B", "村C");
            Parcel(prj, 0, 60, Towns[0]);
            // B's parcel over 60..100 is the moved strip, so A keeps only 0..60.
            Parcel(prj, 60, 40, Towns[1]);
            Parcel(prj, 100, 100, Towns[1]);
            Parcel(prj, 200, 100, Towns[2]);
            // Only the strip is marked as changed.
            AreaProject.Change(prj, AreaProject.Strip(60, 40), "0");
            return prj;
        }

        [Fact]
        public void ExeXZQ_StripOfAMovedIntoB_WritesTheSplitAndMergeWithNewBSMsAndTheirLines()
        {
            ProjectInfo prj = StripOfAMovedIntoB();

            AreaProject.Run(new XZQ_IDGHelper2().Execute, new IDGParameter() { PrjInfo = prj, ExeXZQ = true });

            // A's region 001 splits into its remainder, which gets the new BSM 005, and the strip.
            // The strip joins B's old region 002, and both go under one new BSM 007.
            Assert.Equal(new[] {
                "BGXW=2,BGQXZQDM=370116101,BGHXZQDM=370116101,BGHXZQMC=村A,BGQBSM=370116121000000001,BGHBSM=370116121000000005",
                "BGXW=2,BGQXZQDM=370116101,BGHXZQDM=370116102,BGHXZQMC=村B,BGQBSM=370116121000000001,BGHBSM=370116121000000007",
                "BGXW=2,BGQXZQDM=370116102,BGHXZQDM=370116102,BGHXZQMC=村B,BGQBSM=370116121000000002,BGHBSM=370116121000000007" },
                TestData.Rows(prj, "XZQGXGC", "BGXW", "BGQXZQDM", "BGHXZQDM", "BGHXZQMC", "BGQBSM", "BGHBSM"));
            // Only the two touched regions appear; C is absent.
            Assert.Equal(new[] { "XZQDM=370116101,XZQMC=村A,BSM=370116121000000005", "XZQDM=370116102,XZQMC=村B,BSM=370116121000000007" },
                TestData.Rows(prj, "XZQGX", "XZQDM", "XZQMC", "BSM"));
            Assert.Equal(AreaProject.LinesAfterTheMove("660200"), TestData.Rows(prj, "XZQJXGX", "BGXW", "JXLX", "SHAPE_Length"));
        }

        [Fact]
        public void SetAttribueForXZQ_PieceOfAnUnsplitRegion_GetsItsEllipsoidalArea()
        {
            // One start-of-year region and one overlay piece covering it exactly. The piece
            // carries the FID_ and _1 fields an overlay of JC_XZQ with XZQGX would have.
            IWorkspace ws = TestData.NewWorkspace(TestData.NewDir(), "Temp.gdb");
            IFeatureClass jc = TestData.CreatePolygonClass(ws, "JC_XZQ", "BSM:S");
            TestData.Insert(jc, TestData.Rect(0, 0, 100, 100), "BSM", "370116121000000001");
            IFeatureClass gc = TestData.CreatePolygonClass(ws, "XZQGXGC", "FID_JC_XZQ:I", "BSM_1:S", "FID_XZQGX:I", "XZQDM:S", "XZQTZLX:S");
            int oid = TestData.Insert(gc, TestData.Rect(0, 0, 100, 100), "FID_JC_XZQ", 1, "BSM_1", "370116121000000001", "FID_XZQGX", 1, "XZQDM", Towns[1]);
            XZQ_IDGHelper2 helper = new XZQ_IDGHelper2();
            // IDGParm is set by ExeXZQ; the BSMs read its CODE
            typeof(XZQ_IDGHelper2).GetField("IDGParm", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(helper, new IDGParameter() { PrjInfo = new ProjectInfo() { CODE = "370116" } });
            Dictionary<int, BGHAttributeModel> bghAttr = new Dictionary<int, BGHAttributeModel>();
            Dictionary<int, GXAttributeModel> gxAttr = new Dictionary<int, GXAttributeModel>();

            // jc is passed for both class arguments after the overlay class.
            helper.SetAttribueForXZQ(gc, jc, jc, ref bghAttr, ref gxAttr);

            // The piece is 100 × 100 in plane metres, but its ellipsoidal area lies a little under
            // 10000, so the check is only > 9000.
            double area = gc.GetFeature(oid).ShapeCopy.GetEllipseArea();
            Assert.True(area > 9000);
            // Both dictionaries must carry that same ellipsoidal area, not the plane 10000.
            Assert.Equal(area, bghAttr[oid].BGMJ);
            Assert.Equal(area, gxAttr[1].TBMJ);
        }

        [Fact]
        public void TableToTable_AnAttributeTable_IsCopied()
        {
            string dir = TestData.NewDir();
            // The source is a plain SQLite table with one row and no geometry; the target
            // workspace is empty.
            IWorkspace source = TestData.NewWorkspace(dir, "In.sqlite", "CREATE TABLE XZQDIC (OBJECTID INTEGER PRIMARY KEY, XZQDM TEXT); INSERT INTO XZQDIC (XZQDM) VALUES ('370116101')"), target = TestData.NewWorkspace(dir, "Out.sqlite");

            Assert.True(XZQ_IDGHelper2.TableToTable((IFeatureWorkspace)source, target, "XZQDIC"));
            ITable copy = ((IFeatureWorkspace)target).OpenTable("XZQDIC");
            // The copied row keeps its XZQDM value.
            Assert.Equal("370116101", copy.Search(null, false).NextRow().get_Value(copy.FindField("XZQDM")));
        }

        [Fact]
        public void ExeXZQ_StartOfYearLinesWithoutAnEighteenCharacterBSM_StillWritesTheLines()
        {
            ProjectInfo prj = StripOfAMovedIntoB();
            // Every start-of-year line BSM becomes J plus its OID, far shorter than 18 characters.
            AreaProject.LineBSMs(prj, "XZQJX", oid => "J" + oid);

            AreaProject.Run(new XZQ_IDGHelper2().Execute, new IDGParameter() { PrjInfo = prj, ExeXZQ = true });

            // The lines must still match those of the normal run.
            Assert.Equal(AreaProject.LinesAfterTheMove("660200"), TestData.Rows(prj, "XZQJXGX", "BGXW", "JXLX", "SHAPE_Length"));
        }
    }
}
