/*
 * Runs XZQ_IDGHelper.Execute on AreaProject data with three townships. Names come from a
 * BGTJ.sqlite dictionary that NewProject writes. Each case lays out year-end parcels, marks one or
 * two strips as changed, runs the region step alone, and compares the rows of XZQGXGC, XZQGX and
 * XZQJXGX. The cases cover a moved strip, line BSMs without 18 characters, an imported region
 * class, and a change of code together with territory leaving and joining the county.
 */
using Kingo.PluginServiceInterface;
using Kingo.PluginServiceInterface.Model;
using System;
using System.Data.SQLite;
using System.IO;
using Xunit;

namespace IDGForNDBG.Tests
{
    public class XZQ_IDGHelperTests
    {
        private static readonly string[] Towns = { "370116101", "370116102", "370116103" };

        /// <summary>The AreaProject with townships A, B, C, and BGTJ.sqlite naming their codes and 370116104 (QSDM).</summary>
        private static ProjectInfo NewProject()
        {
            // The same layout as the XZQ_IDGHelper2 tests, but the names come from BGTJ.sqlite.
            ProjectInfo prj = AreaProject.New("行政区", "XZQ", "XZQDM", "XZQMC", Towns, "660200", "XZQDM");
            using (SQLiteConnection c = new SQLiteConnection("Data Source=" + Path.Combine(prj.ProjDir, "BGTJ.sqlite")))
            {
                c.Open();
                // The dictionary is the Sys_DicManage entry with ALIASNAME QSDM and ID 7; each
                // Sys_Dicdetail row points to it through OWNERDIC.
                new SQLiteCommand("CREATE TABLE Sys_DicManage (ID INTEGER, ALIASNAME TEXT); CREATE TABLE Sys_Dicdetail (OWNERDIC INTEGER, CODE TEXT, NAME TEXT); INSERT INTO Sys_DicManage VALUES (7, 'QSDM')", c).ExecuteNonQuery();
                // 370116104 with 丁镇 has no parcel in the other cases; only the new-code test uses
                // it.
                string[] codes = { Towns[0], Towns[1], Towns[2], "370116104" }, names = { "村A", "村B", "村C", "丁镇" };
                for (int i = 0; i < codes.Length; i++)
                {
                    SQLiteCommand cmd = new SQLiteCommand("INSERT INTO Sys_Dicdetail VALUES (7, @code, @name)", c);
                    cmd.Parameters.AddWithValue("@code", codes[i]);
                    cmd.Parameters.AddWithValue("@name", names[i]);
                    cmd.ExecuteNonQuery();
                }
            }
            return prj;
        }

        /// <summary>A year-end parcel (DLTB_NMK has XZQDM but no XZQMC: the names come from the dictionary).</summary>
        private static void Parcel(ProjectInfo prj, double x, double width, string xzqdm)
        {
            AreaProject.Parcel(prj, AreaProject.Strip(x, width), width * 100, "XZQDM", xzqdm);
        }

        /// <summary>The year-end parcels after the strip 60..100 of A moved into B.</summary>
        private static ProjectInfo StripOfAMovedIntoB()
        {
            ProjectInfo prj = NewProject();
            Parcel(prj, 0, 60, Towns[0]);
            Parcel(prj, 60, 40, Towns[1]);
            Parcel(prj, 100, 100, Towns[1]);
            Parcel(prj, 200, 100, Towns[2]);
            AreaProject.Change(prj, AreaProject.Strip(60, 40), "0");
            return prj;
        }

        private static void Run(ProjectInfo prj)
        {
            // Only ExeXZQ is set, so only the region step runs.
            AreaProject.Run(new XZQ_IDGHelper().Execute, new IDGParameter() { PrjInfo = prj, ExeXZQ = true });
        }

        [Fact]
        public void ExeXZQ_AsTest2RunsIt_WritesTheChangeOfTheTwoRegionsAndTheirLines()
        {
            ProjectInfo prj = StripOfAMovedIntoB();

            Run(prj);

            // A keeps 0..60 under the new BSM 004 with BGMJ 6000. The strip, 40 × 100 = 4000, and
            // B's old 10000 both go to B's new region 005.
            Assert.Equal(new[] {
                "BGXW=2,BGQXZQDM=370116101,BGHXZQDM=370116101,BGHXZQMC=村A,BGQBSM=370116121000000001,BGHBSM=370116121000000004,BGMJ=6000",
                "BGXW=2,BGQXZQDM=370116101,BGHXZQDM=370116102,BGHXZQMC=村B,BGQBSM=370116121000000001,BGHBSM=370116121000000005,BGMJ=4000",
                "BGXW=2,BGQXZQDM=370116102,BGHXZQDM=370116102,BGHXZQMC=村B,BGQBSM=370116121000000002,BGHBSM=370116121000000005,BGMJ=10000" },
                TestData.Rows(prj, "XZQGXGC", "BGXW", "BGQXZQDM", "BGHXZQDM", "BGHXZQMC", "BGQBSM", "BGHBSM", "BGMJ"));
            // B's DCMJ is 4000 + 10000 = 14000.
            Assert.Equal(new[] { "XZQDM=370116101,XZQMC=村A,BSM=370116121000000004,DCMJ=6000", "XZQDM=370116102,XZQMC=村B,BSM=370116121000000005,DCMJ=14000" },
                TestData.Rows(prj, "XZQGX", "XZQDM", "XZQMC", "BSM", "DCMJ"));
            Assert.Equal(AreaProject.LinesAfterTheMove("660200"), TestData.Rows(prj, "XZQJXGX", "BGXW", "JXLX", "SHAPE_Length"));
        }

        [Fact]
        public void ExeXZQ_StartOfYearLinesWithoutAnEighteenCharacterBSM_NumberTheNewLinesFromTheCode()
        {
            ProjectInfo prj = StripOfAMovedIntoB();
            AreaProject.LineBSMs(prj, "XZQJX", oid => "J" + oid);

            Run(prj);

            Assert.Equal(AreaProject.LinesAfterTheMove("660200"), TestData.Rows(prj, "XZQJXGX", "BGXW", "JXLX", "SHAPE_Length"));
            // Only the new lines (BGXW=3) are checked. Their BSMs begin with the project CODE
            // 370116 and the digits shown, and none comes from the J-prefixed start-of-year ones.
            Assert.All(TestData.Rows(prj, "XZQJXGX", "BGXW", "BSM").FindAll(r => r.StartsWith("BGXW=3")), r => Assert.StartsWith("BGXW=3,BSM=3701161220", r));
        }

        [Fact]
        public void ExeXZQ_ImportedRegionsGdbClass_UpdateTheStartOfYearRegionsOnce()
        {
            ProjectInfo prj = NewProject();
            // imported DR.gdb\XZQDR: A 0..80 and B 80..200 (the A|B boundary moved to 80); C stays as at the start of the year
            ESRI.ArcGIS.Geodatabase.IFeatureClass dr = TestData.CreatePolygonClass(TestData.NewWorkspace(prj.ProjDir, "DR.gdb"), "XZQDR", "XZQDM:S", "XZQMC:S", "MSSM:S");
            TestData.Insert(dr, AreaProject.Strip(0, 80), "XZQDM", Towns[0], "XZQMC", "村A", "MSSM", "00");
            TestData.Insert(dr, AreaProject.Strip(80, 120), "XZQDM", Towns[1], "XZQMC", "村B", "MSSM", "00");
            // Setting DR_XZQPath puts the imported class into the run.
            prj.DR_XZQPath = Path.Combine(prj.ProjDir, "DR.gdb", "XZQDR");
            Parcel(prj, 0, 60, Towns[0]);
            // The change strip is now 60..80, matching the imported A|B boundary.
            Parcel(prj, 60, 20, Towns[1]);
            Parcel(prj, 80, 120, Towns[1]);
            Parcel(prj, 200, 100, Towns[2]);
            AreaProject.Change(prj, AreaProject.Strip(60, 20), "0");

            Run(prj);

            // A keeps 6000, the strip moves 20 × 100 = 2000 from A to B, and B's 80..200 stays at
            // 12000.
            Assert.Equal(new[] {
                "BGXW=2,BGQXZQDM=370116101,BGHXZQDM=370116101,BGMJ=6000",
                "BGXW=2,BGQXZQDM=370116101,BGHXZQDM=370116102,BGMJ=2000",
                "BGXW=2,BGQXZQDM=370116102,BGHXZQDM=370116102,BGMJ=12000" },
                TestData.Rows(prj, "XZQGXGC", "BGXW", "BGQXZQDM", "BGHXZQDM", "BGMJ"));
            // B's DCMJ is 2000 + 12000 = 14000; C is unchanged and absent.
            Assert.Equal(new[] { "XZQDM=370116101,BSM=370116121000000004,DCMJ=6000", "XZQDM=370116102,BSM=370116121000000005,DCMJ=14000" },
                TestData.Rows(prj, "XZQGX", "XZQDM", "BSM", "DCMJ"));
        }

        [Fact]
        public void ExeXZQ_NewCodeAndTerritoryLeavingAndJoiningTheCounty_FollowRules()
        {
            ProjectInfo prj = NewProject();
            Parcel(prj, 0, 60, Towns[0]);
            // B's territory 100..200 now carries 370116104, and the strip 60..100 has no year-end
            // parcel.
            Parcel(prj, 100, 100, "370116104");
            Parcel(prj, 200, 100, Towns[2]);
            // A new strip east of C, 300..340, also carrying C's code.
            Parcel(prj, 300, 40, Towns[2]);
            // The two strips are passed the change kinds "2" and "3".
            AreaProject.Change(prj, AreaProject.Strip(60, 40), "2");
            AreaProject.Change(prj, AreaProject.Strip(300, 40), "3");

            // The strip that left has no parcel, and its BGMJ 3975.36 is the only one that is not
            // a width × 100 value.
            Run(prj);

            // B only gets a new code (BGXW 1, its BSM kept, the name from the dictionary); the strip of A that left
            // has no after-change region (type 2); the territory that joined C has no start-of-year region (type 3)
            Assert.Equal(new[] {
                "BGXW=1,BGQXZQDM=370116102,BGHXZQDM=370116104,BGHXZQMC=丁镇,BGHBSM=370116121000000002,BGMJ=10000",
                "BGXW=2,BGQXZQDM=370116101,BGHXZQDM=,BGHXZQMC=,BGHBSM=,BGMJ=3975.36",
                "BGXW=2,BGQXZQDM=370116101,BGHXZQDM=370116101,BGHXZQMC=村A,BGHBSM=370116121000000004,BGMJ=6000",
                "BGXW=2,BGQXZQDM=370116103,BGHXZQDM=370116103,BGHXZQMC=村C,BGHBSM=370116121000000005,BGMJ=10000",
                "BGXW=3,BGQXZQDM=,BGHXZQDM=370116103,BGHXZQMC=村C,BGHBSM=370116121000000005,BGMJ=4000" },
                TestData.Rows(prj, "XZQGXGC", "BGXW", "BGQXZQDM", "BGHXZQDM", "BGHXZQMC", "BGHBSM", "BGMJ"));
            // C's new region holds 10000 + 4000 = 14000, and the 丁镇 region keeps B's start-of-year
            // BSM 002.
            Assert.Equal(new[] { "XZQDM=370116101,XZQMC=村A,BSM=370116121000000004,DCMJ=6000", "XZQDM=370116103,XZQMC=村C,BSM=370116121000000005,DCMJ=14000",
                "XZQDM=370116104,XZQMC=丁镇,BSM=370116121000000002,DCMJ=10000" },
                TestData.Rows(prj, "XZQGX", "XZQDM", "XZQMC", "BSM", "DCMJ"));
        }
    }
}
