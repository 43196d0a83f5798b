using QuaviZo.sources;
using Xunit;

namespace TVTools.Tests
{
    public class SqlOptionsTests
    {
        [Fact]
        public void L1_company_options_saved_come_back_on_sql()
        {
            using (var sql = new SqlDatabase())
            {
                TVTOptionsEVW o = sql.Db.chargeOptions(5, true);
                Assert.NotNull(o);
                o.bufSX[4] = "videos-folder";
                o.bufVX[7] = 42;
                sql.Db.sauveOptions(o, 5);
                TVTOptionsEVW back = sql.Db.chargeOptions(5, false);
                Assert.Equal("videos-folder", back.bufSX[4]);
                Assert.Equal(42, back.bufVX[7]);
            }
        }
    }
}
