/*
 * Runs CJDCQ_IDGHelper2 on the three-village project from AreaProject and checks the rows it
 * writes to CJDCQGXGC, CJDCQGX and CJDCQJXGX. Each test builds the project through NewProject,
 * which also writes BGTJ.sqlite so that village names come from Sys_Dicdetail. It then lays
 * year-end parcels with Parcel and DLTBGXGC pieces with AreaProject.Change, and calls Run, which
 * returns only once the thread manager has no active work. The expected BSMs are the project code,
 * then 1210 for areas or 1250 for lines, then an 8-digit number, so 370116121000000001 is the
 * first start-of-year village.
 */
using ESRI.ArcGIS.Geodatabase;
using Kingo.PluginServiceInterface;
using Kingo.PluginServiceInterface.Model;
using System;
using System.Data.SQLite;
using System.IO;
using Xunit;

namespace IDGForNDBG.Tests
{
    // Both versions empty <cwd>\Temp\CJDCQJXGX at the start of their line step: their runs must not overlap.
    [Collection("CJDCQJXGX")]
    public class CJDCQ_IDGHelper2Tests
    {
        /// <summary>BGTJ.sqlite with the names of codes in Sys_Dicdetail (OWNERDIC 1), as the *_IDGHelper2 classes read them.</summary>
        internal static void Dictionary(ProjectInfo prj, string[] codes, params string[] names)
        {
            // The file sits in the project directory, so each project gets its own dictionary; the
            // using block disposes the connection.
            using (SQLiteConnection c = new SQLiteConnection("Data Source=" + Path.Combine(prj.ProjDir, "BGTJ.sqlite")))
            {
                c.Open();
                // CREATE TABLE fails if the table already exists, so this may be called only once
                // per project.
                new SQLiteCommand("CREATE TABLE Sys_Dicdetail (OWNERDIC INTEGER, CODE TEXT, NAME TEXT)", c).ExecuteNonQuery();
                // The loop runs over codes, so names must have at least as many entries; each pair
                // becomes one row with OWNERDIC 1, e.g. codes[1] with 村B2.
                for (int i = 0; i < codes.Length; i++)
                {
                    SQLiteCommand cmd = new SQLiteCommand("INSERT INTO Sys_Dicdetail VALUES (1, @code, @name)", c);
                    cmd.Parameters.AddWithValue("@code", codes[i]);
                    cmd.Parameters.AddWithValue("@name", names[i]);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// This is the same array as AreaProject.Villages, not a copy; V[i] is the ZLDWDM of
        /// village i.
        /// </summary>
        private static readonly string[] V = AreaProject.Villages;

        /// <summary>The AreaProject of villages; the dictionary names them names.</summary>
        private static ProjectInfo NewProject(params string[] names)
        {
            ProjectInfo prj = AreaProject.New("村级调查区", "CJDCQ", "ZLDWDM", "ZLDWMC", V, "670500", "ZLDWDM", "ZLDWMC");
            // Names pair with V by position, so the first name belongs to V[0].
            Dictionary(prj, V, names);
            return prj;
        }

        private static void Parcel(ProjectInfo prj, double x, double width, int village)
        {
            // The parcel always carries ZLDWMC 村A, 村B or 村C, so a renamed village's new name can
            // reach the output only through the dictionary. TBMJ is width * 100 because strips are
            // 100 high, e.g. width 60 gives 6000.
            AreaProject.Parcel(prj, AreaProject.Strip(x, width), width * 100, "ZLDWDM", V[village], "ZLDWMC", "村" + "ABC"[village]);
        }

        private static void Run(ProjectInfo prj)
        {
            AreaProject.Run(new CJDCQ_IDGHelper2().Execute, new IDGParameter() { PrjInfo = prj, ExeCJDCQ = true });
        }

        /// <summary>The year-end parcels after the strip 60..100 of A moved into B.</summary>
        private static ProjectInfo StripOfAMovedIntoB()
        {
            ProjectInfo prj = NewProject("村A", "村B", "村C");
            Parcel(prj, 0, 60, 0);
            Parcel(prj, 60, 40, 1);
            Parcel(prj, 100, 100, 1);
            Parcel(prj, 200, 100, 2);
            // Only the moved strip is marked in DLTBGXGC, with XZQTZLX 0; the 60..100 parcel above
            // already carries B's code.
            AreaProject.Change(prj, AreaProject.Strip(60, 40), "0");
            return prj;
        }

        [Fact]
        public void ExeCJDCQ_StripOfAMovedIntoB_WritesTheSplitAndMergeWithNewBSMsAndTheirLines()
        {
            ProjectInfo prj = StripOfAMovedIntoB();

            Run(prj);

            // C did not change: neither in the process layer nor in CJDCQGX
            Assert.Equal(new[] {
                "BGXW=2,BGQZLDWDM=" + V[0] + ",BGHZLDWDM=" + V[0] + ",BGQBSM=370116121000000001,BGHBSM=370116121000000005,BGMJ=5963.04",
                "BGXW=2,BGQZLDWDM=" + V[0] + ",BGHZLDWDM=" + V[1] + ",BGQBSM=370116121000000001,BGHBSM=370116121000000007,BGMJ=3975.36",
                "BGXW=2,BGQZLDWDM=" + V[1] + ",BGHZLDWDM=" + V[1] + ",BGQBSM=370116121000000002,BGHBSM=370116121000000007,BGMJ=9938.42" },
                TestData.Rows(prj, "CJDCQGXGC", "BGXW", "BGQZLDWDM", "BGHZLDWDM", "BGQBSM", "BGHBSM", "BGMJ"));
            // B's DCMJ is the sum of its two BGMJ rows: 3975.36 + 9938.42 = 13913.78. These areas
            // differ from the planar 4000 and 10000 expected in the CJDCQ_IDGHelper tests.
            Assert.Equal(new[] { "ZLDWDM=" + V[0] + ",ZLDWMC=村A,BSM=370116121000000005,DCMJ=5963.04", "ZLDWDM=" + V[1] + ",ZLDWMC=村B,BSM=370116121000000007,DCMJ=13913.78" },
                TestData.Rows(prj, "CJDCQGX", "ZLDWDM", "ZLDWMC", "BSM", "DCMJ"));
            Assert.Equal(AreaProject.LinesAfterTheMove("670500"), TestData.Rows(prj, "CJDCQJXGX", "BGXW", "JXLX", "SHAPE_Length"));
        }

        [Fact]
        public void ExeCJDCQ_StartOfYearLinesWithoutBSM_WritesTheLinesWithBSMsFromTheCode()
        {
            ProjectInfo prj = StripOfAMovedIntoB();
            // Returning DBNull for every OID clears the BSM of all three start-of-year lines.
            AreaProject.LineBSMs(prj, "CJDCQJX", oid => DBNull.Value);

            Run(prj);

            Assert.Equal(AreaProject.LinesAfterTheMove("670500"), TestData.Rows(prj, "CJDCQJXGX", "BGXW", "JXLX", "SHAPE_Length"));
            // Only the new lines (BGXW 3) are checked; their BSMs must start with the project code
            // and 1250, like the start-of-year line BSMs set in AreaProject.New.
            Assert.All(TestData.Rows(prj, "CJDCQJXGX", "BGXW", "BSM").FindAll(r => r.StartsWith("BGXW=3")), r => Assert.StartsWith("BGXW=3,BSM=3701161250", r));
        }

        [Fact]
        public void ExeCJDCQ_LineUpdateLayerWithoutBZ_Fails()
        {
            ProjectInfo prj = StripOfAMovedIntoB();
            IWorkspace zl = TestData.Open(prj.ZLDatabase);
            ((IDataset)((IFeatureWorkspace)zl).OpenFeatureClass("CJDCQJXGX")).Delete();
            // The class is recreated with the line fields of AreaProject.New minus BZ.
            AreaProject.CreateLineClass(zl, "CJDCQJXGX", "BSM:S", "JXLX:S", "JXXZ:S", "JXSM:S", "YSDM:S", "BGXW:S", "GXSJ:T");

            // ExeCJDCQ is called directly with a TaskParameter wrapping the IDGParameter rather
            // than through Run, and the exception must reach this call for the assert to pass.
            Assert.ThrowsAny<Exception>(() => new CJDCQ_IDGHelper2().ExeCJDCQ(new Kingo.ThreadManager.TaskParameter() { Data = new IDGParameter() { PrjInfo = prj, ExeCJDCQ = true } }));
        }

        [Fact]
        public void ExeCJDCQ_RenamedVillageAndTerritoryLeavingAndJoiningTheCounty_KeepsTheBSMOfTheRenamedOne()
        {
            // The dictionary names village 1 村B2, while its parcel below still says 村B.
            ProjectInfo prj = NewProject("村A", "村B2", "村C");
            Parcel(prj, 0, 60, 0);
            // No parcel covers 60..100, because that strip of A leaves with XZQTZLX 2; 300..340
            // joins C with XZQTZLX 3.
            Parcel(prj, 100, 100, 1);
            Parcel(prj, 200, 100, 2);
            Parcel(prj, 300, 40, 2);
            AreaProject.Change(prj, AreaProject.Strip(60, 40), "2");
            AreaProject.Change(prj, AreaProject.Strip(300, 40), "3");

            Run(prj);

            // the strip of A that left has no year-end village (0), B only got a new name (1), the strip that joined C had none (3)
            Assert.Equal(new[] {
                "BGXW=0,BGQZLDWDM=" + V[0] + ",BGHZLDWDM=,BGHZLDWMC=,BGHBSM=,XZQTZLX=2",
                "BGXW=1,BGQZLDWDM=" + V[1] + ",BGHZLDWDM=" + V[1] + ",BGHZLDWMC=村B2,BGHBSM=370116121000000002,XZQTZLX=",
                "BGXW=2,BGQZLDWDM=" + V[0] + ",BGHZLDWDM=" + V[0] + ",BGHZLDWMC=村A,BGHBSM=370116121000000005,XZQTZLX=",
                "BGXW=2,BGQZLDWDM=" + V[2] + ",BGHZLDWDM=" + V[2] + ",BGHZLDWMC=村C,BGHBSM=370116121000000008,XZQTZLX=",
                "BGXW=3,BGQZLDWDM=,BGHZLDWDM=" + V[2] + ",BGHZLDWMC=村C,BGHBSM=370116121000000008,XZQTZLX=3" },
                TestData.Rows(prj, "CJDCQGXGC", "BGXW", "BGQZLDWDM", "BGHZLDWDM", "BGHZLDWMC", "BGHBSM", "XZQTZLX"));
            // B keeps its start-of-year BSM ...02 after the rename, while A and C get new ones.
            Assert.Equal(new[] { "ZLDWDM=" + V[0] + ",BSM=370116121000000005", "ZLDWDM=" + V[1] + ",BSM=370116121000000002", "ZLDWDM=" + V[2] + ",BSM=370116121000000008" },
                TestData.Rows(prj, "CJDCQGX", "ZLDWDM", "BSM"));
        }
    }
}
