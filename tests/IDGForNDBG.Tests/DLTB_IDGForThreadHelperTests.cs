/*
 * Unit-tests three members of DLTB_IDGForThreadHelper on small workspaces, without running an
 * extraction. GetNewBSM needs the private Parm field, which NewHelper sets by reflection.
 * TableToTable is checked copying from a file geodatabase to SQLite with a filter, refusing a
 * missing name, and copying a plain SQLite table into a file geodatabase.
 */
using ESRI.ArcGIS.Geodatabase;
using Kingo.PluginServiceInterface;
using Kingo.PluginServiceInterface.Model;
using System.Collections.Generic;
using System.Reflection;
using Xunit;

namespace IDGForNDBG.Tests
{
    public class DLTB_IDGForThreadHelperTests
    {
        private static DLTB_IDGForThreadHelper NewHelper(string code)
        {
            // If Parm is renamed or made static, GetField returns null and SetValue throws, so
            // these tests stop working.
            var helper = new DLTB_IDGForThreadHelper();
            // Parm is set by the extraction entry (ExecuteForThread); the fallback prefix reads its CODE.
            typeof(DLTB_IDGForThreadHelper).GetField("Parm", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(helper, new IDGParameter() { PrjInfo = new ProjectInfo() { CODE = code } });
            return helper;
        }

        [Fact]
        public void GetNewBSM_WithoutAnEighteenCharacterBSM_StartsFromTheProjectCode()
        {
            IWorkspace ws = TestData.NewWorkspace(TestData.NewDir(), "BG.gdb");
            IFeatureClass a = TestData.CreatePolygonClass(ws, "DLTBBG", "BSM:S");
            IFeatureClass noBsm = TestData.CreatePolygonClass(ws, "PDTGX", "PDJB:S");
            // The only BSM has ten characters and PDTGX has no BSM field, so neither class
            // supplies a base number.
            TestData.Insert(a, TestData.Square(0, 0, 1), "BSM", "3701161210");

            // The expected value starts with the project code 370114, not the 370116 of the short
            // BSM, and ends in 000000001, eighteen characters in all.
            Assert.Equal("370114121000000001", NewHelper("370114").GetNewBSM(new List<IFeatureClass>() { a, noBsm }));
        }

        [Fact]
        public void TableToTable_CopiesIntoTheOtherWorkspace_AndRefusesAMissingName()
        {
            string dir = TestData.NewDir();
            IWorkspace source = TestData.NewWorkspace(dir, "ZLDB.gdb");
            IWorkspace target = TestData.NewWorkspace(dir, "Temp.sqlite");
            IFeatureClass fc = TestData.CreatePolygonClass(source, "DLTBGX", "DLBM:S", "TBMJ:D");
            TestData.Insert(fc, TestData.Square(0, 0, 10), "DLBM", "0101", "TBMJ", 100.0);
            TestData.Insert(fc, TestData.Square(20, 0, 10), "DLBM", "0201", "TBMJ", 100.0);

            var helper = new DLTB_IDGForThreadHelper();
            // The filter limits the copy to DLBM 0101, so the second feature stays behind; NextRow
            // returning null after one row confirms it.
            Assert.True(helper.TableToTable((IFeatureWorkspace)source, target, "DLTBGX", new QueryFilterClass() { WhereClause = "DLBM = '0101'" }));
            ITable copy = ((IFeatureWorkspace)target).OpenTable("DLTBGX");
            ICursor cursor = copy.Search(null, false);
            IRow row = cursor.NextRow();
            Assert.Equal("0101", row.get_Value(copy.FindField("DLBM")));
            Assert.Null(cursor.NextRow());

            // A name absent from the source gives false rather than an exception.
            Assert.False(helper.TableToTable((IFeatureWorkspace)source, target, "CZCDYDGX"));
        }

        [Fact]
        public void TableToTable_CopiesAPlainTableOfTheTemporaryDatabase()
        {
            string dir = TestData.NewDir();
            IWorkspace source = TestData.NewWorkspace(dir, "Temp.sqlite", "CREATE TABLE ZLHZ (OBJECTID INTEGER PRIMARY KEY, DLBM TEXT); INSERT INTO ZLHZ (DLBM) VALUES ('0101')");
            IWorkspace target = TestData.NewWorkspace(dir, "ZL.gdb");

            // The reverse direction of the test above: a non-spatial SQLite table goes into a file
            // geodatabase.
            Assert.True(new DLTB_IDGForThreadHelper().TableToTable((IFeatureWorkspace)source, target, "ZLHZ"));
            ITable copy = ((IFeatureWorkspace)target).OpenTable("ZLHZ");
            Assert.Equal("0101", copy.Search(null, false).NextRow().get_Value(copy.FindField("DLBM")));
        }
    }
}
