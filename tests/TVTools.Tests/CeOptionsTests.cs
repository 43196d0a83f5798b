using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    public class CeOptionsTests
    {
        [Fact]
        public void L1_company_options_saved_come_back()
        {
            using (var ce = new CeDatabase())
            {
                TVTOptionsEVW o = ce.Db.CreateOptionsCE(3, 0);
                Assert.NotNull(o);
                o.bufSX[4] = "videos-folder";
                o.bufVX[7] = 42;
                ce.Db.sauveOptions(o, 3);
                Assert.Null(ce.Db.error);
                TVTOptionsEVW back = ce.Db.chargeOptionsCE(3);
                Assert.Equal("videos-folder", back.bufSX[4]);
                Assert.Equal(42, back.bufVX[7]);
            }
        }
    }
}
