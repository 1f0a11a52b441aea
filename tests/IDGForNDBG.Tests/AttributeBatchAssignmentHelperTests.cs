using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using IDGForNDBG.Helper;
using System;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace IDGForNDBG.Tests
{
    public class AttributeBatchAssignmentHelperTests
    {
        /// <summary>dir\BGTJ.sqlite with the Sys_DicDetail rows the helper reads: land classes (2), 种植属性 (32).</summary>
        private static void NewBgtj(string dir)
        {
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + Path.Combine(dir, "BGTJ.sqlite")))
            {
                connection.Open();
                new SQLiteCommand("CREATE TABLE Sys_DicDetail (ID INTEGER PRIMARY KEY, OWNERDIC TEXT, CODE TEXT, NAME TEXT)", connection).ExecuteNonQuery();
                foreach (string[] row in new[] { new[] { "2", "0101", "水田" }, new[] { "2", "0201", "果园" }, new[] { "32", "LS", "粮食作物" } })
                {
                    SQLiteCommand command = new SQLiteCommand("INSERT INTO Sys_DicDetail (OWNERDIC, CODE, NAME) VALUES (@o, @c, @n)", connection);
                    command.Parameters.AddWithValue("@o", row[0]);
                    command.Parameters.AddWithValue("@c", row[1]);
                    command.Parameters.AddWithValue("@n", row[2]);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Start of year: J1 (0..100, 甲村, QSXZ 30) and J2 (100..200, 乙村). Change parcels: B1 (20..120, 0101,
        /// blank ownership) lies mostly on J1; B2 (60..200, 0201, own QSDWDM, QSXZ 21, farmland attributes)
        /// lies mostly on J2; B3 lies on neither.
        /// </summary>
        [Fact]
        public void AttributeBatchAssignment_FillsFromTheLargestOverlap_ClearsFarmlandAttributes_SkipsAParcelWithoutOverlap()
        {
            string dir = TestData.NewDir();
            IFeatureClass dltb = TestData.CreatePolygonClass(TestData.NewWorkspace(dir, "JC.gdb"), "DLTB", "DLBM:S", "QSDWDM:S", "QSDWMC:S", "ZLDWDM:S", "ZLDWMC:S", "MSSM:S", "QSXZ:S", "FRDBS:S");
            TestData.Insert(dltb, TestData.Square(0, 0, 100), "DLBM", "0101", "QSDWDM", "3701161010010000000", "QSDWMC", "甲村", "ZLDWDM", "3701161010010000000", "ZLDWMC", "甲村", "QSXZ", "30");
            TestData.Insert(dltb, TestData.Square(100, 0, 100), "DLBM", "0201", "QSDWDM", "3701161020020000000", "QSDWMC", "乙村", "ZLDWDM", "3701161020020000000", "ZLDWMC", "乙村", "QSXZ", "20");
            IFeatureClass bgtb = TestData.CreatePolygonClass(TestData.NewWorkspace(dir, "BG.gdb"), "DLTBBG", "BSM:S", "DLBM:S", "DLMC:S", "QSDWDM:S", "QSDWMC:S", "ZLDWDM:S", "ZLDWMC:S", "MSSM:S", "QSXZ:S",
                "GDPDJB:S", "KCXS:D", "KCDLBM:S", "GDLX:S", "GDDB:S", "TBXHDM:S", "TBXHMC:S", "ZZSXDM:S", "ZZSXMC:S", "CZCSXM:S", "XZDWKD:D", "BZ:S", "FRDBS:S");
            int b1 = TestData.Insert(bgtb, "POLYGON((20 0, 120 0, 120 100, 20 100, 20 0))", "DLBM", "0101", "GDDB", "5", "KCXS", 0.1, "GDPDJB", "2", "GDLX", "TT", "ZZSXDM", "LS");
            int b2 = TestData.Insert(bgtb, "POLYGON((60 0, 200 0, 200 100, 60 100, 60 0))", "DLBM", "0201", "QSDWDM", "3701161990990000000", "QSXZ", "21",
                "GDDB", "3", "KCXS", 0.05, "GDPDJB", "3", "KCDLBM", "0201", "GDLX", "PD", "ZZSXDM", "LS");
            int b3 = TestData.Insert(bgtb, TestData.Square(1000, 1000, 50), "DLBM", "0201");
            NewBgtj(dir);

            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                new AttributeBatchAssignmentHelper().AttributeBatchAssignment(new FeatureLayerClass() { FeatureClass = dltb }, new FeatureLayerClass() { FeatureClass = bgtb }, "370116", dir);
            }
            finally
            {
                Console.SetOut(console);
            }

            IFeatureClass after = ((IFeatureWorkspace)TestData.Open(Path.Combine(dir, "BG.gdb"))).OpenFeatureClass("DLTBBG");
            string[] fields = { "BSM", "QSDWDM", "QSDWMC", "ZLDWDM", "ZLDWMC", "QSXZ", "MSSM", "DLMC", "GDDB", "KCXS", "GDPDJB", "KCDLBM", "GDLX", "ZZSXDM", "ZZSXMC" };
            Func<int, string> row = oid => string.Join("|", fields.Select(n => after.GetFeature(oid).get_Value(after.FindField(n))).Select(v => v is DBNull ? "<null>" : Convert.ToString(v, CultureInfo.InvariantCulture)));
            Assert.Equal("370116211000000001|3701161010010000000|甲村|3701161010010000000|甲村|30|<null>|水田|5|0.1|2|<null>|TT|LS|粮食作物", row(b1));
            Assert.Equal("370116211000000002|3701161990990000000|乙村|3701161020020000000|乙村|21|01|果园|<null>|0|<null>|<null>|||", row(b2));
            Assert.Equal(DBNull.Value, after.GetFeature(b3).get_Value(after.FindField("BSM")));
            Assert.Contains("Warning:属性批量维护失败：未查找到" + b3 + "对应的基础地类图斑数据！", output.ToString());
        }
    }
}
