/*
 * Drives IDEForNDBG.exe's Program.Exe and Program.Test through reflection on data each test writes
 * first. For Exe, NewExeProject builds a project in four file geodatabases and saves it as XML.
 * Job wraps that file's path in an encoded IDGParameter. The test then reads back the ZL output
 * classes and the SQLite summary that ZlhzRows finds under Temp. For Test, PutDltbNmk writes a
 * fixed year-end workspace. The command reaches Program.Test through a replaced standard input,
 * and the resulting XZQ class is read back.
 */
using ESRI.ArcGIS.Geodatabase;
using KGIS.Framework.Utils;
using Kingo.PluginServiceInterface;
using Kingo.PluginServiceInterface.Model;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;

namespace IDGForNDBG.Tests
{
    /// <summary>
    /// IDEForNDBG.exe's jobs, behind its licence check: Program.Exe and Program.Test called by reflection.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// ZLDWDM values for the two pairs of parcels in NewExeProject: ZlA for A1 and A2, ZlB for
        /// B1 and B2.
        /// </summary>
        private const string ZlA = "3701161010010000000", ZlB = "3701171020020000000";
        /// <summary>The year-end workspace test3 and test4 read (DLTB_NMK) and write (XZQ), as their code names it.</summary>
        private const string NmdbDir = @"D:\测试\年度变更建库\莱芜区(370116)\工程目录\莱芜1102";
        /// <summary>
        /// Field specs in CreatePolygonClass's NAME:type form for the empty DLTBGXGC class the job
        /// fills.
        /// </summary>
        private static readonly string[] GxgcFields = { "BGXW:S", "TBBGMJ:D", "BGQTBBSM:S", "BGQDLBM:S", "BGQZLDWDM:S", "BGQMSSM:S", "BGQCZCSXM:S", "BGHTBBSM:S", "BGHDLBM:S", "BGHZLDWDM:S", "BGHGDPDJB:S", "BGHGDLX:S", "BGHKCXS:D", "BGHMSSM:S", "BGHCZCSXM:S" };
        /// <summary>
        /// The GDDB fields are reused for GDDBGX with the date field GXSJ added.
        /// </summary>
        private static readonly string[] GddbFields = { "BSM:S", "ZLDWDM:S", "GDDB:S", "LYD:S", "KCDLMJ:D", "TBDLMJ:D" };

        private static object Call(string method, params object[] args)
        {
            // Program is found by its full name in the exe, which must sit in the test output
            // folder. The method is taken by name from its non-public statics. Any exception it
            // throws reaches the test wrapped in a TargetInvocationException.
            Type program = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IDEForNDBG.exe")).GetType("IDEForNDBG.Program");
            return program.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        /// <summary>
        /// County 370116: A1 (0201) becomes 0101, A2 (0103) stays; county 370117: B1 (0201) becomes 0101, B2 stays.
        /// Grades 3 on A1 and 5 on B1; a town (202) over A1's western half; the year-end parcels as the change leaves
        /// them, the new ones under the numbers the extraction gives them. Returns the project file.
        /// </summary>
        private static string NewExeProject(out ProjectInfo prj)
        {
            // Three start-of-year layers, each given as the name the job looks up and mapped to a
            // class of the same name in JC.gdb.
            prj = TestData.NewProject("地类图斑=DLTB", "耕地等别=GDDB", "城镇村等用地=CZCDYD");
            IWorkspace jc = TestData.Open(prj.JCKPath), zl = TestData.Open(prj.ZLDatabase);
            IFeatureClass dltb = TestData.CreatePolygonClass(jc, "DLTB", TestData.TbFields);
            // Each parcel is a 100 × 100 rectangle, 10000 m², the same as its TBMJ. The A parcels
            // lie at y 0..100 and the B parcels at y 200..300.
            TestData.Insert(dltb, TestData.Rect(0, 0, 100, 100), "BSM", "370116121000000001", "TBBH", "1", "TBMJ", 10000.0, "DLBM", "0201", "ZLDWDM", ZlA);
            TestData.Insert(dltb, TestData.Rect(100, 0, 100, 100), "BSM", "370116121000000002", "TBBH", "2", "TBMJ", 10000.0, "DLBM", "0103", "ZLDWDM", ZlA, "GDPDJB", "2", "GDLX", "PD");
            TestData.Insert(dltb, TestData.Rect(0, 200, 100, 100), "BSM", "370116121000000003", "TBBH", "1", "TBMJ", 10000.0, "DLBM", "0201", "ZLDWDM", ZlB);
            TestData.Insert(dltb, TestData.Rect(100, 200, 100, 100), "BSM", "370116121000000004", "TBBH", "2", "TBMJ", 10000.0, "DLBM", "0301", "ZLDWDM", ZlB);
            // One slope polygon covers the whole area, so both changed parcels come out with
            // BGHGDPDJB 2 in the Exe test.
            TestData.Insert(TestData.CreatePolygonClass(jc, "PDT", "PDJB:S"), TestData.Rect(0, 0, 300, 300), "PDJB", "2");
            IFeatureClass gddb = TestData.CreatePolygonClass(jc, "GDDB", GddbFields);
            // G1 and G2 cover A1 and B1 exactly, so the new parcels on them get LYD 3 and 5.
            TestData.Insert(gddb, TestData.Rect(0, 0, 100, 100), "BSM", "G1", "GDDB", "3");
            TestData.Insert(gddb, TestData.Rect(0, 200, 100, 100), "BSM", "G2", "GDDB", "5");
            // The town covers x 0..50 of A1 only: 50 × 100 = 5000 m² inside and 5000 m² outside.
            TestData.Insert(TestData.CreatePolygonClass(jc, "CZCDYD", "BSM:S", "CZCLX:S", "CZCMC:S"), TestData.Rect(0, 0, 50, 100), "BSM", "C1", "CZCLX", "202", "CZCMC", "镇");
            // The change layer holds only A1 and B1, both now 0101; A2 and B2 have no change
            // polygon.
            IFeatureClass bg = TestData.CreatePolygonClass(TestData.Open(prj.BGDatabase), "DLTBBG", TestData.TbFields);
            TestData.Insert(bg, TestData.Rect(0, 0, 100, 100), "TBMJ", 10000.0, "DLBM", "0101", "ZLDWDM", ZlA);
            TestData.Insert(bg, TestData.Rect(0, 200, 100, 100), "TBMJ", 10000.0, "DLBM", "0101", "ZLDWDM", ZlB);
            // The output classes start empty, so the assertions see only what the job writes.
            TestData.CreatePolygonClass(zl, "DLTBGXGC", GxgcFields);
            TestData.CreatePolygonClass(zl, "DLTBGX", TestData.TbFields);
            TestData.CreatePolygonClass(zl, "GDDBGX", GddbFields.Concat(new[] { "GXSJ:T" }).ToArray());
            // Year-end parcels: the changed ones carry the new BSMs 005 and 006, and the unchanged
            // ones keep their start-of-year 002 and 004.
            IFeatureClass nmk = TestData.CreatePolygonClass(TestData.Open(prj.NMDatabase), "DLTB_NMK", "BSM:S", "DLBM:S", "ZLDWDM:S", "TBMJ:D", "KCMJ:D");
            TestData.Insert(nmk, TestData.Rect(0, 0, 100, 100), "BSM", "370116121000000005", "DLBM", "0101", "ZLDWDM", ZlA, "TBMJ", 10000.0, "KCMJ", 0.0);
            TestData.Insert(nmk, TestData.Rect(100, 0, 100, 100), "BSM", "370116121000000002", "DLBM", "0103", "ZLDWDM", ZlA, "TBMJ", 10000.0, "KCMJ", 340.0);
            TestData.Insert(nmk, TestData.Rect(0, 200, 100, 100), "BSM", "370116121000000006", "DLBM", "0101", "ZLDWDM", ZlB, "TBMJ", 10000.0, "KCMJ", 0.0);
            TestData.Insert(nmk, TestData.Rect(100, 200, 100, 100), "BSM", "370116121000000004", "DLBM", "0301", "ZLDWDM", ZlB, "TBMJ", 10000.0, "KCMJ", 0.0);
            string file = Path.Combine(prj.ProjDir, "project.xml");
            // The job gets only this file's path, so the project must be on disk before Exe runs.
            File.WriteAllText(file, SerializeAPI.SerializeToXML(prj), Encoding.UTF8);
            return file;
        }

        /// <summary>The job's argument: Base64 of the UTF-8 XML of an IDGParameter.</summary>
        private static string Job(string projectFile)
        {
            // All three job flags are set, and the Exe test checks the output of each.
            string xml = SerializeAPI.SerializeToXML(new IDGParameter() { StrProjInfo = projectFile, ExeDLTB = true, ExeGDDB = true, ExeZLHZ = true });
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(xml));
        }

        /// <summary>The ZLHZ rows of the first summary database under Temp, made after since, that names one of the start-of-year parcels bsm; areas to 100 m².</summary>
        private static List<string> ZlhzRows(DateTime since, ICollection<string> bsm)
        {
            // Summaries are written to Temp/ZLHZ_* beside the test binaries. A folder created up
            // to one second before since still counts.
            foreach (string dir in Directory.GetDirectories(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp"), "ZLHZ_*").Where(d => Directory.GetCreationTime(d) >= since.AddSeconds(-1)))
            {
                List<string> rows = new List<string>();
                using (var conn = new SQLiteConnection("Data Source=" + Path.Combine(dir, "Temp.sqlite")))
                using (var cmd = new SQLiteCommand("select BGQTBBSM,BGQCZCSXM,IsIntersect,round(MJ/100)*100 from ZLHZ", conn))
                {
                    conn.Open();
                    // Each row becomes four fields joined with '|', in invariant culture. MJ is
                    // rounded to the nearest 100 in SQL, so 5012.6 becomes round(50.126) × 100 =
                    // 5000.
                    using (var reader = cmd.ExecuteReader())
                        while (reader.Read())
                            rows.Add(string.Join("|", Enumerable.Range(0, 4).Select(i => Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture))));
                }
                // Summaries left by other runs may also sit under Temp. Only one whose first
                // column names a given start-of-year BSM is returned, sorted ordinally to match
                // the expected array.
                if (rows.Any(r => bsm.Contains(r.Split('|')[0])))
                    return rows.OrderBy(r => r, StringComparer.Ordinal).ToList();
            }
            // With no match the list is empty, and the equality check then fails showing the full
            // expected rows.
            return new List<string>();
        }

        [Fact]
        public void Exe_JobWithDLTBGDDBAndZLHZ_FillsTheIncrementLayersAndTheSummary()
        {
            ProjectInfo prj;
            string file = NewExeProject(out prj);
            // Taken before the run so that ZlhzRows skips summary folders older than this one.
            DateTime start = DateTime.Now;

            // Exe gets the Base64 job string as its only argument.
            Call("Exe", Job(file));

            // Only A1 and B1 appear. Their grade 2 comes from PDT, since DLTB carries no GDPDJB
            // for them.
            Assert.Equal(new[] { "BGQTBBSM=370116121000000001,BGQDLBM=0201,BGHDLBM=0101,BGHGDPDJB=2,BGHGDLX=TT", "BGQTBBSM=370116121000000003,BGQDLBM=0201,BGHDLBM=0101,BGHGDPDJB=2,BGHGDLX=TT" },
                TestData.Rows(prj, "DLTBGXGC", "BGQTBBSM", "BGQDLBM", "BGHDLBM", "BGHGDPDJB", "BGHGDLX"));
            // Both new parcels take their year-end BSMs and TBBH 3, where each ZLDWDM already uses
            // TBBH 1 and 2.
            Assert.Equal(new[] { "BSM=370116121000000005,TBBH=3,DLBM=0101,ZLDWDM=" + ZlA, "BSM=370116121000000006,TBBH=3,DLBM=0101,ZLDWDM=" + ZlB }, TestData.Rows(prj, "DLTBGX", "BSM", "TBBH", "DLBM", "ZLDWDM"));
            // GDDBGX also lists 002 (A2, 0103) with an empty LYD, beside the two new parcels with
            // the grades 3 and 5 that lie under them.
            Assert.Equal(new[] { "BSM=370116121000000002,LYD=", "BSM=370116121000000005,LYD=3", "BSM=370116121000000006,LYD=5" }, TestData.Rows(prj, "GDDBGX", "BSM", "LYD"));
            // The change parcel A1 cut by the town: half its area inside (202), half outside.
            Assert.Equal(new[] { "370116121000000001|202|1|5000", "370116121000000001||0|5000", "370116121000000003||0|10000" },
                ZlhzRows(start, new[] { "370116121000000001", "370116121000000003" }));
        }

        /// <summary>
        /// DLTB_NMK in the year-end workspace test3 and test4 read: two squares and a detached one in 370116002
        /// (MSSM 00), two squares with MSSM 00 and one with 01 in 370116001.
        /// </summary>
        private static void PutDltbNmk()
        {
            string gdb = Path.Combine(NmdbDir, "NMDB.gdb").Replace('\\', '/');
            // The folder is fixed and outlives each run, so a leftover NMDB.gdb is deleted to
            // start from an empty class.
            if (Directory.Exists(gdb))
                Directory.Delete(gdb, true);
            // These areas are plane sums of Square coordinates near the origin. Group 001/00 has 2
            // × 10000 = 20000 and 001/01 has 10000. Group 002/00 has 20000 plus the detached 50 ×
            // 50 = 2500.
            IFeatureClass nmk = TestData.CreatePolygonClass(TestData.NewWorkspace(NmdbDir, "NMDB.gdb"), "DLTB_NMK", "XZQDM:S", "MSSM:S", "DLBM:S");
            TestData.Insert(nmk, TestData.Square(0, 0, 100), "XZQDM", "370116001", "MSSM", "00", "DLBM", "0101");
            TestData.Insert(nmk, TestData.Square(100, 0, 100), "XZQDM", "370116001", "MSSM", "00", "DLBM", "0201");
            TestData.Insert(nmk, TestData.Square(200, 0, 100), "XZQDM", "370116001", "MSSM", "01", "DLBM", "0101");
            TestData.Insert(nmk, TestData.Square(0, 100, 100), "XZQDM", "370116002", "MSSM", "00", "DLBM", "0301");
            TestData.Insert(nmk, TestData.Square(100, 100, 100), "XZQDM", "370116002", "MSSM", "00", "DLBM", "0101");
            TestData.Insert(nmk, TestData.Square(500, 500, 50), "XZQDM", "370116002", "MSSM", "00", "DLBM", "0101");
        }

        /// <summary>
        /// test3: the child's five-argument dissolve, one multipart feature per group; test4: the dissolve in
        /// process, one feature per part.
        /// </summary>
        [Theory]
        [InlineData("test3", new[] { "XZQDM=370116001,MSSM=00,SHAPE_Area=20000", "XZQDM=370116001,MSSM=01,SHAPE_Area=10000", "XZQDM=370116002,MSSM=00,SHAPE_Area=22500" })]
        [InlineData("test4", new[] { "XZQDM=370116001,MSSM=00,SHAPE_Area=20000", "XZQDM=370116001,MSSM=01,SHAPE_Area=10000", "XZQDM=370116002,MSSM=00,SHAPE_Area=20000", "XZQDM=370116002,MSSM=00,SHAPE_Area=2500" })]
        public void Test_DissolvesDLTB_NMKByXZQDMAndMSSMIntoXZQ(string command, string[] expected)
        {
            PutDltbNmk();
            // Test reads its commands from standard input, so the input is replaced by the command
            // followed by ext.
            TextReader stdin = Console.In;
            Console.SetIn(new StringReader(command + "\next\n"));
            try
            {
                Call("Test");
            }
            finally
            {
                // Restored even if Test throws, so later tests read the real console.
                Console.SetIn(stdin);
            }

            // XZQ is read from the same year-end workspace that DLTB_NMK was written to.
            IFeatureClass xzq = ((IFeatureWorkspace)TestData.Open(Path.Combine(NmdbDir, "NMDB.gdb"))).OpenFeatureClass("XZQ");
            // test3 gives group 002/00 as one row of 22500, and test4 gives it as two rows of
            // 20000 and 2500.
            Assert.Equal(expected, TestData.Rows(xzq, "XZQDM", "MSSM", "SHAPE_Area"));
        }
    }
}
