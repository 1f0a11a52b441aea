using Kingo.PluginServiceInterface;
using Kingo.PluginServiceInterface.Model;
using Xunit;

namespace IDGForNDBG.Tests
{
    public class XZQ_IDGHelper2Tests
    {
        private static readonly string[] Towns = { "370116101", "370116102", "370116103" };

        private static void Parcel(ProjectInfo prj, double x, double width, string xzqdm)
        {
            AreaProject.Parcel(prj, AreaProject.Strip(x, width), width * 100, "XZQDM", xzqdm);
        }

        [Fact]
        public void ExeXZQ_StripOfAMovedIntoB_WritesTheSplitAndMergeWithNewBSMsAndTheirLines()
        {
            ProjectInfo prj = AreaProject.New("行政区", "XZQ", "XZQDM", "XZQMC", Towns, "660200", "XZQDM");
            CJDCQ_IDGHelper2Tests.Dictionary(prj, Towns, "村A", "村B", "村C");
            Parcel(prj, 0, 60, Towns[0]);
            Parcel(prj, 60, 40, Towns[1]);
            Parcel(prj, 100, 100, Towns[1]);
            Parcel(prj, 200, 100, Towns[2]);
            AreaProject.Change(prj, AreaProject.Strip(60, 40), "0");

            AreaProject.Run(new XZQ_IDGHelper2().Execute, new IDGParameter() { PrjInfo = prj, ExeXZQ = true });

            Assert.Equal(new[] {
                "BGXW=2,BGQXZQDM=370116101,BGHXZQDM=370116101,BGHXZQMC=村A,BGQBSM=370116121000000001,BGHBSM=370116121000000005",
                "BGXW=2,BGQXZQDM=370116101,BGHXZQDM=370116102,BGHXZQMC=村B,BGQBSM=370116121000000001,BGHBSM=370116121000000007",
                "BGXW=2,BGQXZQDM=370116102,BGHXZQDM=370116102,BGHXZQMC=村B,BGQBSM=370116121000000002,BGHBSM=370116121000000007" },
                TestData.Rows(prj, "XZQGXGC", "BGXW", "BGQXZQDM", "BGHXZQDM", "BGHXZQMC", "BGQBSM", "BGHBSM"));
            Assert.Equal(new[] { "XZQDM=370116101,XZQMC=村A,BSM=370116121000000005", "XZQDM=370116102,XZQMC=村B,BSM=370116121000000007" },
                TestData.Rows(prj, "XZQGX", "XZQDM", "XZQMC", "BSM"));
            Assert.Equal(AreaProject.LinesAfterTheMove("660200"), TestData.Rows(prj, "XZQJXGX", "BGXW", "JXLX", "SHAPE_Length"));
        }
    }
}
