/*
 * Exercises CTpiGlobals, CTpiRecordSetMan and CTPIUserMan inside the page environment that
 * PageTest sets up. The TPI client in stubs accepts only local addresses, and queries read the
 * CJFD table of the TpiData file, where the shared SQL matches two records. The queue tests build
 * their own client and manager so they can count entries up to the 300 limit.
 */
using System.Data;
using Xunit;

namespace TPIManager.Tests
{
    /// <summary>
    /// 会话全局类、连接、记录集、释放、配置、系统表查询
    /// </summary>
    public class GlobalsTests : PageTest
    {
        /// <summary>
        /// The TPI client hands the where clause to DataTable.Select, where * is the LIKE wildcard.
        /// </summary>
        private const string Sql = "select * from CJFD where 分类号 like '*S51*'";

        [Fact]
        public void GlobalsAreKeptInSessionAndLoadTheSystemTable()
        {
            CTpiGlobals tpi = new CTpiGlobals();

            // Constructing the object is expected to register it in the session under TpiGlobals
            // and to load the system table into application state.
            Assert.Same(tpi, Context.Session["TpiGlobals"]);
            Assert.Same(tpi, tpi.GetTpiGlobals());
            DataTable table = tpi.GetMemTable(tpi.SysTableName);
            Assert.Same(table, Context.Application["GlobalTable"]);
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("CDMD_VIEW", table.Rows[1]["视图"]);
        }

        [Fact]
        public void OnlyTheFirstGlobalsOfASessionAreKept()
        {
            CTpiGlobals first = new CTpiGlobals();
            // A second object in the same session is expected to leave the first one registered.
            new CTpiGlobals();

            Assert.Same(first, first.GetTpiGlobals());
        }

        [Fact]
        public void ConnectFallsOverToTheNextServer()
        {
            CTpiGlobals tpi = new CTpiGlobals();
            Assert.Null(tpi.GetClientFromSession());

            Assert.True(tpi.ConnectFTSServer());
            Assert.True(tpi.IsConnected());
            Assert.Same(tpi.GetClient(), tpi.GetClientFromSession());

            tpi.DisConnectServer();
            Assert.False(tpi.IsConnected());
            Assert.Null(tpi.GetClientFromSession());
        }

        [Fact]
        public void ConnectToAServerByAddress()
        {
            CTpiGlobals tpi = new CTpiGlobals();

            // The address GetFtsServerIP() gives is expected to be refused, while localhost counts
            // as local for the TPI client.
            Assert.False(tpi.ConnectFTSServer(tpi.GetFtsServerIP(), 4567, "DBOWN", ""));
            Assert.True(tpi.ConnectFTSServer("localhost", 4567, "DBOWN", ""));
            Assert.NotNull(tpi.AddRecordSet(Sql));
        }

        [Fact]
        public void AQueryIsFoundAgainByItsQueryId()
        {
            CTpiGlobals tpi = new CTpiGlobals();
            tpi.ConnectFTSServer();

            TPI.RecordSet rs = tpi.AddRecordSet(Sql);
            Assert.Equal(2, rs.GetCount());
            // Move is zero-based, so 1 selects the second of the two records.
            Assert.True(rs.Move(1));
            Assert.Equal("小麦病害", rs.GetValue("篇名"));
            long id = tpi.GetRecordSetQueryID(rs);
            Assert.Same(rs, tpi.GetRecordSetFromQueryID(id));
            Assert.Same(rs, tpi.GetRecordSetFromQueryID(id.ToString()));
            Assert.Null(tpi.GetRecordSetFromQueryID(-1));

            tpi.CloseRecordSet(rs);
            Assert.True(rs.IsClosed());
        }

        [Fact]
        public void OnlyAddedRecordSetsHaveAQueryId()
        {
            CTpiGlobals tpi = new CTpiGlobals();
            tpi.ConnectFTSServer();

            // An empty where clause gives DataTable.Select an empty filter, which returns every
            // row.
            TPI.RecordSet rs = tpi.OpenRecordSet("select 篇名 from CJFD where");
            Assert.Equal(2, rs.GetCount());
            Assert.Equal(-1, tpi.GetRecordSetQueryID(rs));
            Assert.Same(rs, tpi.AddRecordSet(rs));
            Assert.Equal(rs.Handler, tpi.GetRecordSetQueryID(rs));
            // The TPI client returns null for an unknown table and for SQL that is not a SELECT,
            // so AddRecordSet is expected to return null for both.
            Assert.Null(tpi.AddRecordSet("select * from NOTABLE"));
            Assert.Null(tpi.AddRecordSet(""));
        }

        [Fact]
        public void TheRecordSetQueueKeepsAtMost300()
        {
            TPI.Client client = new TPI.Client();
            client.Connect("127.0.0.1", 4567, "DBOWN", "");
            CTpiRecordSetMan man = new CTpiRecordSetMan();
            TPI.RecordSet[] rs = new TPI.RecordSet[302];
            for (int i = 0; i < rs.Length; i++)
            {
                rs[i] = client.OpenRecordSet(Sql);
            }
            for (int i = 0; i < 300; i++)
            {
                man.Add(rs[i]);
            }
            // Closing rs[1] inside the full queue of 300 lets rs[300] in without evicting rs[0],
            // because the closed set is dropped instead. The queue is then full again, so rs[301]
            // evicts the oldest, rs[0], closing it and forgetting its ID.
            rs[1].Close();

            man.Add(rs[300]);
            Assert.Equal(-1, man.GetRecordSetQueryID(rs[1]));
            Assert.False(rs[0].IsClosed());

            man.Add(rs[301]);
            Assert.True(rs[0].IsClosed());
            Assert.Equal(-1, man.GetRecordSetQueryID(rs[0]));
            Assert.Equal(rs[301].Handler, man.GetRecordSetQueryID(rs[301]));

            man.CloseAll();
            Assert.True(rs[301].IsClosed());
        }

        [Fact]
        public void AddObjectClosesTheOldestAt300()
        {
            TPI.Client client = new TPI.Client();
            client.Connect("127.0.0.1", 4567, "DBOWN", "");
            CTpiRecordSetMan man = new CTpiRecordSetMan();
            TPI.RecordSet first = client.OpenRecordSet(Sql);
            man.AddObject(first);
            // One record set plus 298 strings makes 299 entries. The 300th added object closes the
            // oldest, even though most entries are not record sets.
            for (int i = 1; i < 299; i++)
            {
                man.AddObject("not a record set");
            }
            Assert.False(first.IsClosed());

            man.AddObject(client.OpenRecordSet(Sql));
            Assert.True(first.IsClosed());
        }

        [Fact]
        public void ReleaseAllClosesDisconnectsLogsOutAndLeavesTheSession()
        {
            CTpiGlobals tpi = new CTpiGlobals();
            tpi.ConnectFTSServer();
            TPI.Client client = tpi.GetClient();
            TPI.RecordSet rs = tpi.AddRecordSet(Sql);
            // Logging in sets the LID cookie that ReleaseAll is expected to empty.
            tpi.TPILoginObj.UserLogin("alice", "secret");

            tpi.ReleaseAll();

            Assert.True(rs.IsClosed());
            Assert.False(client.IsConnected());
            Assert.Null(tpi.TPIConnObj);
            Assert.Equal("", Cookie("LID"));
            Assert.Null(Context.Session["TpiGlobals"]);
        }

        [Fact]
        public void SettingsFallBackToTheirDefaults()
        {
            CTpiGlobals tpi = new CTpiGlobals();

            Assert.Equal("tpi.invalid", tpi.GetFtsServerIP(0));
            Assert.Equal("127.0.0.1", tpi.GetFtsServerIP(1));
            Assert.Equal("tpi.invalid", tpi.GetFtsServerIP(2));
            Assert.Equal(4567, tpi.GetFtsServerPort());
            Assert.Equal("DBOWN", tpi.GetFtsServerUserName());
            Assert.Equal("", tpi.GetFtsServerPsw());
            Assert.Equal("127.0.0.1", tpi.GetUserServerIP(1));
            Assert.Equal("user.invalid", tpi.GetUserServerIP(2));
            // GuestServerIP is not configured, as the null below shows, so this address is
            // expected to come from a default.
            Assert.Equal("user.invalid", tpi.GetGuestServerIP(1));
            Assert.Equal("tpi.xml", tpi.GetConfigValue("TpiData"));
            Assert.Null(tpi.GetConfigValue("GuestServerIP"));

            tpi.SetCookieValue("LID", "x");
            Assert.Equal("x", Cookie("LID"));
            // With no current context, GetUserIp is expected to give the loopback address.
            System.Web.HttpContext.Current = null;
            Assert.Equal("127.0.0.1", tpi.GetUserIp());
        }

        [Fact]
        public void SystemTableLookups()
        {
            CTPIUserMan user = new CTPIUserMan();

            Assert.Equal("A", user.GetCodeFromTableName("CJFD"));
            Assert.Equal("B", user.GetCodeFromViewName("CDMD_VIEW"));
            Assert.Null(user.GetCodeFromTableName("NONE"));
            // A table name containing a quote is expected to give null rather than a match or an
            // exception.
            Assert.Null(user.GetCodeFromTableName("C'JFD"));
            Assert.Null(user.GetCodeFromViewName(null));
        }
    }
}
