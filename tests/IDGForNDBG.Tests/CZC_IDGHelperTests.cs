/*
 * Drives CZC_IDGHelper end to end on small synthetic projects and checks the CZCDYDGXGC and
 * CZCDYDGX rows it writes. Each Execute test builds a project with NewCzcProject and inserts
 * start-of-year CZCDYD and DLTB pieces and increment DLTBGX / DLTBGXGC pieces, laid out with Box
 * along one strip. It then calls Run, which waits for the queued work before the assertions read
 * the ZL database. Expected rows are compared as ordered "NAME=value" strings from TestData.Rows,
 * so the rows must come back in the listed order as well as with the listed values. One test calls
 * TableToTable directly on a pair of SQLite workspaces.
 */
using ESRI.ArcGIS.Geodatabase;
using Kingo.PluginServiceInterface;
using Kingo.PluginServiceInterface.Model;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace IDGForNDBG.Tests
{
    public class CZC_IDGHelperTests
    {
        /// <summary>
        /// Base coordinates that Box adds to its offsets; every shape in these tests lies between X
        /// and X + 600 and between Y and Y + 100.
        /// </summary>
        private const double X = 39500000, Y = 4000000;
        /// <summary>
        /// Nineteen-character unit codes. Town is the first nine characters shared by Village1 and
        /// Village2, padded with zeros, so both villages fall under it; City is the first six
        /// characters padded the same way.
        /// </summary>
        private const string City = "3701160000000000000", Village1 = "3701161010010000000", Village2 = "3701161010020000000", Town = "3701161010000000000";
        /// <summary>
        /// Each entry is NAME:type as TestData.CreatePolygonClass takes it; CZCDYDGX is created
        /// from CzcFields too, so it has the same attributes as CZCDYD.
        /// </summary>
        private static readonly string[] CzcFields = { "BSM:S", "YSDM:S", "CZCLX:S", "CZCDM:S", "CZCMC:S", "CZCMJ:D" };
        private static readonly string[] GxgcFields = { "BSM:S", "BGQBSM:S", "BGHBSM:S", "BGQCZCLX:S", "BGHCZCLX:S", "BGQCZCDM:S", "BGHCZCDM:S", "BGQCZCMC:S", "BGHCZCMC:S", "BGMJ:D", "BGXW:S", "GXSJ:T" };
        private static readonly string[] DltbFields = { "BSM:S", "DLBM:S", "ZLDWDM:S", "ZLDWMC:S", "CZCSXM:S" };
        private static readonly string[] DltbGxgcFields = { "BGQTBBSM:S", "BGHTBBSM:S", "BGQZLDWDM:S", "BGHZLDWDM:S", "BGQZLDWMC:S", "BGHZLDWMC:S", "ONLYZLBG:S", "XZQTZLX:S" };

        /// <summary>A project with the start-of-year DLTB and CZCDYD, the empty ZL layers and BGTJ.sqlite with the ownership dictionary.</summary>
        private static ProjectInfo NewCzcProject(out IFeatureClass jcDltb, out IFeatureClass jcCzc, out IFeatureClass dltbgx, out IFeatureClass dltbgxgc)
        {
            ProjectInfo prj = TestData.NewProject("地类图斑=DLTB", "城镇村等用地=CZCDYD");
            IWorkspace jc = TestData.Open(prj.JCKPath), zl = TestData.Open(prj.ZLDatabase);
            jcDltb = TestData.CreatePolygonClass(jc, "DLTB", DltbFields);
            jcCzc = TestData.CreatePolygonClass(jc, "CZCDYD", CzcFields);
            TestData.CreatePolygonClass(zl, "CZCDYDGX", CzcFields);
            TestData.CreatePolygonClass(zl, "CZCDYDGXGC", GxgcFields);
            dltbgx = TestData.CreatePolygonClass(zl, "DLTBGX", DltbFields);
            dltbgxgc = TestData.CreatePolygonClass(zl, "DLTBGXGC", DltbGxgcFields);
            // The ownership dictionary is written straight into BGTJ.sqlite in the project folder,
            // and the connection is disposed before any test calls Execute.
            using (SQLiteConnection con = new SQLiteConnection("Data Source=" + Path.Combine(prj.ProjDir, "BGTJ.sqlite")))
            {
                con.Open();
                new SQLiteCommand("CREATE TABLE Sys_Dicdetail (OWNERDIC INTEGER, CODE TEXT, NAME TEXT)", con).ExecuteNonQuery();
                // Read as code/name pairs, two entries at a time, so the array must keep an even
                // length. It holds 370116, the two nine-character codes, Village1, Village2 and
                // one more village, and leaves out the codes ending 008 and 009 that the second
                // test uses.
                string[] dic = { "370116", "历城区", "370116101", "甲镇", "370116102", "乙镇", Village1, "一村", Village2, "二村", "3701161020010000000", "丙村" };
                for (int i = 0; i < dic.Length; i += 2)
                {
                    // Values are bound as parameters per row, and every entry gets OWNERDIC 1.
                    SQLiteCommand cmd = new SQLiteCommand("INSERT INTO Sys_Dicdetail (OWNERDIC, CODE, NAME) VALUES (1, @code, @name)", con);
                    cmd.Parameters.AddWithValue("@code", dic[i]);
                    cmd.Parameters.AddWithValue("@name", dic[i + 1]);
                    cmd.ExecuteNonQuery();
                }
            }
            return prj;
        }

        /// <summary>The rectangle x0..x1 (from X) by 100 (from Y) as WKT.</summary>
        private static string Box(double x0, double x1)
        {
            // Example: Box(200, 250) is the ring X+200..X+250 by Y..Y+100, 50 by 100, so its area
            // is 5000, the BGMJ the tests expect for each half-width piece. InvariantCulture keeps
            // the decimal separator a point on any machine culture.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "POLYGON(({0} {2}, {1} {2}, {1} {3}, {0} {3}, {0} {2}))", X + x0, X + x1, Y, Y + 100);
        }

        /// <summary>As test2 runs it: Execute, then wait for the KGIS thread manager.</summary>
        private static void Run(ProjectInfo prj)
        {
            new CZC_IDGHelper().Execute(new IDGParameter() { PrjInfo = prj, ExeCZC = true });
            // Polls every 50 ms until the KGIS thread manager has no active task, so the
            // assertions read finished layers rather than empty or partial ones.
            while (KGIS.Framework.ThreadManager.ThreadManager.Instance.ActiveCount > 0)
                Thread.Sleep(50);
        }

        [Fact]
        public void Execute_VillageLosesOneParcelAndGainsAnother_WritesCZCDYDGXGCAndCZCDYDGX()
        {
            IFeatureClass jcDltb, jcCzc, dltbgx, dltbgxgc;
            ProjectInfo prj = NewCzcProject(out jcDltb, out jcCzc, out dltbgx, out dltbgxgc);
            // city 0..100, village 200..300; A (200..250) leaves the village, B (300..350) joins it, K in the city only changes its land class
            TestData.Insert(jcCzc, Box(0, 100), "BSM", "370116293200000001", "CZCLX", "201", "CZCDM", City, "CZCMC", "历城区", "CZCMJ", 10000.0);
            TestData.Insert(jcCzc, Box(200, 300), "BSM", "370116293200000002", "CZCLX", "203", "CZCDM", Village1, "CZCMC", "一村", "CZCMJ", 10000.0);
            TestData.Insert(jcDltb, Box(0, 100), "BSM", "K", "DLBM", "0701", "ZLDWDM", Village2, "CZCSXM", "201");
            TestData.Insert(jcDltb, Box(200, 250), "BSM", "A", "DLBM", "0702", "ZLDWDM", Village1, "CZCSXM", "203");
            TestData.Insert(dltbgx, Box(0, 50), "BSM", "K1", "DLBM", "0810", "ZLDWDM", Village2, "CZCSXM", "201");
            TestData.Insert(dltbgx, Box(200, 250), "BSM", "A1", "DLBM", "0101", "ZLDWDM", Village1, "CZCSXM", "");
            TestData.Insert(dltbgx, Box(300, 350), "BSM", "B1", "DLBM", "0702", "ZLDWDM", Village1, "CZCSXM", "203");
            // Only A has a process row, linking A to A1 with the unit unchanged; B1 and K1 appear
            // in DLTBGX alone.
            TestData.Insert(dltbgxgc, Box(200, 250), "BGQTBBSM", "A", "BGHTBBSM", "A1", "BGQZLDWDM", Village1, "BGHZLDWDM", Village1, "ONLYZLBG", "0");

            Run(prj);

            // Traced: A (200..250) loses its CZCSXM, giving the row with empty after-change
            // fields. The rest of the village (250..300) keeps 203, and B1 (300..350) adds 203
            // land to Village1. Each piece is 50 wide, so BGMJ is 5000. K1 only changes land class
            // inside the city, and the expected list has no city row.
            Assert.Equal(new[]
            {
                "BGXW=0,BGQCZCLX=203,BGHCZCLX=,BGHCZCDM=,BGHCZCMC=,BGMJ=5000",
                "BGXW=2,BGQCZCLX=203,BGHCZCLX=203,BGHCZCDM=" + Village1 + ",BGHCZCMC=一村,BGMJ=5000",
                "BGXW=3,BGQCZCLX=,BGHCZCLX=203,BGHCZCDM=" + Village1 + ",BGHCZCMC=一村,BGMJ=5000",
            }, TestData.Rows(prj, "CZCDYDGXGC", "BGXW", "BGQCZCLX", "BGHCZCLX", "BGHCZCDM", "BGHCZCMC", "BGMJ"));
            // The update layer gets the two Village1 pieces, 250..300 and 300..350, and nothing
            // for the piece that left.
            Assert.Equal(new[] { "CZCLX=203,CZCDM=" + Village1 + ",CZCMC=一村", "CZCLX=203,CZCDM=" + Village1 + ",CZCMC=一村" }, TestData.Rows(prj, "CZCDYDGX", "CZCLX", "CZCDM", "CZCMC"));
            // Three distinct BSM values over three rows, so each process row gets its own BSM.
            Assert.Equal(3, TestData.Rows(prj, "CZCDYDGXGC", "BSM").Distinct().Count());
        }

        [Fact]
        public void Execute_UnitCodesTheDictionaryLacks_WriteNoNameOfAnotherPiece()
        {
            IFeatureClass jcDltb, jcCzc, dltbgx, dltbgxgc;
            ProjectInfo prj = NewCzcProject(out jcDltb, out jcCzc, out dltbgx, out dltbgxgc);
            // village 1 (0..100) keeps its east half, its west half goes to a village the dictionary lacks;
            // new 203 land (200..250) of village 2, then (300..350) of another village it lacks
            TestData.Insert(jcCzc, Box(0, 100), "BSM", "370116293200000021", "CZCLX", "203", "CZCDM", Village1, "CZCMC", "一村", "CZCMJ", 10000.0);
            // P1 covers the west half 0..50 with a unit code the dictionary lacks; the east half
            // 50..100 has no DLTBGX piece and keeps Village1.
            TestData.Insert(dltbgx, Box(0, 50), "BSM", "P1", "DLBM", "0702", "ZLDWDM", "3701161010080000000", "CZCSXM", "203");
            // N1 and N2 add 203 land outside the start-of-year village: N1 with a listed unit, N2
            // with an unlisted one.
            TestData.Insert(dltbgx, Box(200, 250), "BSM", "N1", "DLBM", "0702", "ZLDWDM", Village2, "CZCSXM", "203");
            TestData.Insert(dltbgx, Box(300, 350), "BSM", "N2", "DLBM", "0702", "ZLDWDM", "3701161010090000000", "CZCSXM", "203");

            Run(prj);

            // Unlisted codes are written through with an empty name rather than a name borrowed
            // from another piece, while listed codes such as Village2 get their dictionary name.
            Assert.Equal(new[]
            {
                "BGXW=2,BGHCZCDM=" + Village1 + ",BGHCZCMC=一村",
                "BGXW=2,BGHCZCDM=3701161010080000000,BGHCZCMC=",
                "BGXW=3,BGHCZCDM=" + Village2 + ",BGHCZCMC=二村",
                "BGXW=3,BGHCZCDM=3701161010090000000,BGHCZCMC=",
            }, TestData.Rows(prj, "CZCDYDGXGC", "BGXW", "BGHCZCDM", "BGHCZCMC"));
        }

        [Fact]
        public void Execute_OverlayFails_StopsBeforeClearingTheEarlierResult()
        {
            IFeatureClass jcDltb, jcCzc, dltbgx, dltbgxgc;
            ProjectInfo prj = NewCzcProject(out jcDltb, out jcCzc, out dltbgx, out dltbgxgc);
            // The one start-of-year village, 0..100.
            TestData.Insert(jcCzc, Box(0, 100), "BSM", "370116293200000031", "CZCLX", "203", "CZCDM", Village1, "CZCMC", "一村", "CZCMJ", 10000.0);
            // a self-intersecting parcel, which the overlay of the child program cannot take
            string bowTie = string.Format(System.Globalization.CultureInfo.InvariantCulture, "POLYGON(({0} {2}, {1} {3}, {1} {2}, {0} {3}, {0} {2}))", X + 50, X + 150, Y, Y + 100);
            // The bowTie ring runs corner to opposite corner and back, so its edges cross at
            // X+100, Y+50.
            TestData.Insert(dltbgx, bowTie, "BSM", "A1", "ZLDWDM", Village2, "CZCSXM", "203");
            // Seeds CZCDYDGX with one row standing for an earlier run's result. The class is
            // reopened from the ZL workspace because NewCzcProject does not hand it back.
            TestData.Insert(((IFeatureWorkspace)TestData.Open(prj.ZLDatabase)).OpenFeatureClass("CZCDYDGX"), Box(0, 100), "CZCLX", "203");

            Run(prj);

            // Still exactly one row: the failed overlay has to leave the earlier CZCDYDGX as it
            // was rather than emptying it.
            Assert.Single(TestData.Rows(prj, "CZCDYDGX", "CZCLX"));
        }

        [Fact]
        public void TableToTable_CopiesAPlainTable()
        {
            string dir = TestData.NewDir();
            // The source is a SQLite workspace holding a plain one-row table with no geometry; the
            // target starts empty.
            IWorkspace source = TestData.NewWorkspace(dir, "In.sqlite", "CREATE TABLE Sys_Dicdetail (OBJECTID INTEGER PRIMARY KEY, CODE TEXT); INSERT INTO Sys_Dicdetail (CODE) VALUES ('370116')"), target = TestData.NewWorkspace(dir, "Out.sqlite");

            // True reports the copy; the CODE value is then read back from the target's first row.
            Assert.True(new CZC_IDGHelper().TableToTable((IFeatureWorkspace)source, target, "Sys_Dicdetail"));
            IRow row = ((IFeatureWorkspace)target).OpenTable("Sys_Dicdetail").Search(null, false).NextRow();
            Assert.Equal("370116", row.get_Value(row.Fields.FindField("CODE")));
        }

        [Fact]
        public void Execute_ParcelsThatChangeOnlyTheirLocationUnit_GiveTheirTownAndVillageLandTheNewUnit()
        {
            IFeatureClass jcDltb, jcCzc, dltbgx, dltbgxgc;
            ProjectInfo prj = NewCzcProject(out jcDltb, out jcCzc, out dltbgx, out dltbgxgc);
            // village 1 (0..100), town (200..300), village 2 (400..600); P1, P2, P3 (500..550) move to another unit;
            // Q (400..450) leaves village 2 and P3 is in DLTBGX too, so village 2 is already in CZCDYDGXGC when ZLBGTBExt runs
            TestData.Insert(jcCzc, Box(0, 100), "BSM", "370116293200000011", "CZCLX", "203", "CZCDM", Village1, "CZCMC", "一村", "CZCMJ", 10000.0);
            TestData.Insert(jcCzc, Box(200, 300), "BSM", "370116293200000012", "CZCLX", "202", "CZCDM", Town, "CZCMC", "甲镇", "CZCMJ", 10000.0);
            TestData.Insert(jcCzc, Box(400, 600), "BSM", "370116293200000013", "CZCLX", "203", "CZCDM", Village2, "CZCMC", "二村", "CZCMJ", 20000.0);
            // Q1 drops CZCSXM over 400..450.
            TestData.Insert(dltbgx, Box(400, 450), "BSM", "Q1", "DLBM", "0101", "ZLDWDM", Village2, "CZCSXM", "");
            TestData.Insert(dltbgx, Box(500, 550), "BSM", "P3", "DLBM", "0702", "ZLDWDM", Village1, "CZCSXM", "203");
            // Q's process row has ONLYZLBG 0, unlike the three location-only rows added below,
            // which have ONLYZLBG 1.
            TestData.Insert(dltbgxgc, Box(400, 450), "BGQTBBSM", "Q", "BGHTBBSM", "Q1", "BGQZLDWDM", Village2, "BGHZLDWDM", Village2, "BGQZLDWMC", "二村", "BGHZLDWMC", "二村", "ONLYZLBG", "0");
            // Each entry is BSM, x offset, before unit code and name, and after unit code and
            // name; each parcel is Box(x, x + 50) and keeps BGQTBBSM equal to BGHTBBSM.
            foreach (object[] p in new[]
            {
                new object[] { "P1", 0, Village1, "一村", Village2, "二村" },
                new object[] { "P2", 200, Village1, "一村", "3701161020010000000", "丙村" },
                new object[] { "P3", 500, Village2, "二村", Village1, "一村" },
            })
            {
                // The start-of-year parcel carries land class and unit but no CZCSXM.
                TestData.Insert(jcDltb, Box((int)p[1], (int)p[1] + 50), "BSM", p[0], "DLBM", "0702", "ZLDWDM", p[2]);
                TestData.Insert(dltbgxgc, Box((int)p[1], (int)p[1] + 50), "BGQTBBSM", p[0], "BGHTBBSM", p[0], "BGQZLDWDM", p[2], "BGQZLDWMC", p[3], "BGHZLDWDM", p[4], "BGHZLDWMC", p[5], "ONLYZLBG", "1");
            }

            Run(prj);

            // Traced by 50-wide piece, each of area 5000. Q (400..450) leaves, giving BGXW 0. Town
            // land under P2 (200..250) takes 3701161020000000000, the first nine characters of
            // P2's new unit padded with zeros, named from the dictionary entry for those nine;
            // 250..300 stays Town. Village1 keeps 50..100 and gains P3 at 500..550. Village2 gains
            // P1 at 0..50 and keeps 450..500 and 550..600.
            Assert.Equal(new[]
            {
                "BGXW=0,BGQCZCLX=203,BGHCZCLX=,BGHCZCDM=,BGHCZCMC=,BGMJ=5000",
                "BGXW=2,BGQCZCLX=202,BGHCZCLX=202,BGHCZCDM=" + Town + ",BGHCZCMC=甲镇,BGMJ=5000",
                "BGXW=2,BGQCZCLX=202,BGHCZCLX=202,BGHCZCDM=3701161020000000000,BGHCZCMC=乙镇,BGMJ=5000",
                "BGXW=2,BGQCZCLX=203,BGHCZCLX=203,BGHCZCDM=" + Village1 + ",BGHCZCMC=一村,BGMJ=5000",
                "BGXW=2,BGQCZCLX=203,BGHCZCLX=203,BGHCZCDM=" + Village1 + ",BGHCZCMC=一村,BGMJ=5000",
                "BGXW=2,BGQCZCLX=203,BGHCZCLX=203,BGHCZCDM=" + Village2 + ",BGHCZCMC=二村,BGMJ=5000",
                "BGXW=2,BGQCZCLX=203,BGHCZCLX=203,BGHCZCDM=" + Village2 + ",BGHCZCMC=二村,BGMJ=5000",
                "BGXW=2,BGQCZCLX=203,BGHCZCLX=203,BGHCZCDM=" + Village2 + ",BGHCZCMC=二村,BGMJ=5000",
            }, TestData.Rows(prj, "CZCDYDGXGC", "BGXW", "BGQCZCLX", "BGHCZCLX", "BGHCZCDM", "BGHCZCMC", "BGMJ"));
            // Seven rows: every process row above except the BGXW 0 piece.
            Assert.Equal(7, TestData.Rows(prj, "CZCDYDGX", "CZCLX").Count);
        }
    }
}
