/*
 * Exercises the user object that a CTpiGlobals hands out through TPILoginObj, against a rights
 * server whose state the tests set through the static TRightMngr tables Rights, Prices and Fields
 * and read back through Actions. Each test builds fresh globals, logs in where needed, writes
 * rights or prices, then checks return codes, cookies and the pipe-joined action strings the user
 * object records. Record tests also open a full-text connection and a record set on the same
 * globals, which the user object finds again by its query ID.
 */
using System;
using CNKI_Mngr;
using Xunit;

namespace TPIManager.Tests
{
    /// <summary>
    /// 登录、产品权限、操作日志、价格与余额、记录的产品编码、用户状态与限制、错误信息
    /// </summary>
    public class UserTests : PageTest
    {
        /// <summary>
        /// Holds the connection, record sets and query IDs that m_User reads in the record product
        /// tests.
        /// </summary>
        private CTpiGlobals m_Tpi;
        private CTPIUserMan m_User;

        /// <summary>
        /// xUnit creates one class instance per fact, so each test gets new globals and a new user
        /// object.
        /// </summary>
        public UserTests()
        {
            m_Tpi = new CTpiGlobals();
            // The user object is taken from the globals rather than created on its own, so both
            // work against the same state.
            m_User = m_Tpi.TPILoginObj;
        }

        [Fact]
        public void UserLoginSetsTheLoginCookieAndLogoutClearsIt()
        {
            bool bPersonality;
            // Password login returns 1, and bPersonality stays false, unlike the identity login
            // further down.
            Assert.Equal(1, m_User.UserLogin("alice", "secret", out bPersonality));
            Assert.False(bPersonality);
            Assert.Equal("alice", Cookie("LID"));
            Assert.Equal("alice", m_User.UserName);
            Assert.Equal("alice", m_User.UserID);
            Assert.Equal("alice", m_User.GetUserName());
            Assert.True(m_User.IsUserOnLine(true));
            // Passing null as the second argument gives the same answer as the one-argument form.
            Assert.True(m_User.IsUserOnLine(true, null));
            Assert.False(m_User.IsGusestLogin());

            m_User.UserLogout();
            // Logout leaves the LID cookie as an empty string, while a failed login leaves it
            // absent (null), and the tests tell the two apart.
            Assert.Equal("", Cookie("LID"));
            Assert.False(m_User.IsUserOnLine(true));
        }

        [Fact]
        public void AFailedLoginSetsNoCookieAndGivesItsMessage()
        {
            // An empty password fails with -1 and error code 5005, whose message is the
            // wrong-name-or-password text checked below.
            Assert.Equal(-1, m_User.UserLogin("alice", ""));
            Assert.Null(Cookie("LID"));
            Assert.Null(m_User.UserName);
            Assert.Equal(5005, m_User.GetErrorCode());
            Assert.Equal("登录失败。用户名或密码错误！请您输入正确的用户名和密码。", m_User.GetErrorMsg());
            Assert.NotEqual("", m_User.GetLastError());
            // A code with no known text, such as 5029, maps to the generic unknown-error message.
            Assert.Equal("未知错误！", m_User.GetErrorMsgbyCode(5029));
        }

        [Fact]
        public void IdentityAndGuestLogins()
        {
            bool bPersonality;
            // The one-argument form logs in by identity alone and sets both bPersonality and
            // Personality true.
            Assert.Equal(1, m_User.UserLogin("card7", out bPersonality));
            Assert.True(bPersonality);
            Assert.True(m_User.Personality);
            Assert.Equal("card7", Cookie("LID"));
            // An empty identity fails with -1 and error code 5001.
            Assert.Equal(-1, m_User.UserLogin("", out bPersonality));
            Assert.Equal(5001, m_User.GetErrorCode());

            Assert.Equal(1, m_User.GuestLogin());
            Assert.True(m_User.IsGusestLogin());
            Assert.StartsWith("guest", m_User.GetUserLoginID());
            // Guest login does not overwrite the LID cookie, which still holds the identity, while
            // the login ID switches to one starting with guest.
            Assert.Equal("card7", Cookie("LID"));
            string strType;
            // User type 0 is the guest type; a normal login gives 1 and the user label.
            Assert.Equal(0, m_User.GetUserType(out strType));
            Assert.Equal("游客", strType);
        }

        [Fact]
        public void WithoutALoginTheRightsCallsGiveTheirDefaults()
        {
            string strType;
            // Without any login the rights calls return -1 and the user name is null.
            Assert.Equal(-1, m_User.IsChargeUser());
            Assert.Equal(-1, m_User.GetUserType(out strType));
            Assert.Equal(-1, m_User.IsShowBalanceInfo("alice", 1));
            Assert.Null(m_User.GetUserName());
            // ProductLogin returns 0 here and, unlike a failed login, leaves error code 0 and an
            // empty last error.
            Assert.Equal(0, m_User.ProductLogin("CJFD"));
            Assert.Equal(0, m_User.GetErrorCode());
            Assert.Equal("", m_User.GetLastError());
        }

        [Fact]
        public void ProductRightsComeFromTheRightsServer()
        {
            m_User.UserLogin("alice", "secret");
            // An empty product code is rejected with -1, while a product with no configured right
            // gives 0.
            Assert.Equal(-1, m_User.ProductLogin(""));
            Assert.Equal(0, m_User.ProductLogin("CJFD"));
            Assert.False(m_User.IsOperateTypeValid("", "", "CJFD", "浏览"));

            // A right is a string of operation names run together, and IsOperateTypeValid succeeds
            // when the asked operation is part of it: 下载 passes, 检索 fails, and an empty product
            // code fails whatever the right.
            TRightMngr.Rights["CJFD"] = "浏览下载";
            Assert.Equal(1, m_User.ProductLogin("CJFD"));
            Assert.Equal("浏览下载", m_User.GetUserValidRight("CJFD"));
            Assert.True(m_User.IsOperateTypeValid("", "", "CJFD", "下载"));
            Assert.False(m_User.IsOperateTypeValid("", "", "CJFD", "检索"));
            Assert.False(m_User.IsOperateTypeValid("", "", "", "浏览"));
            string strProductName;
            Assert.Equal("CJFD", m_User.GetUserRights("alice", out strProductName));
            Assert.Equal("alice", m_User.GetUserRootID(out strProductName));
            Assert.Equal(0, m_User.GetServiceRightByName("CJFD"));
            Assert.Equal("", m_User.get_ValidNavi("alice", "CJFD"));
        }

        [Fact]
        public void LogsAreRefusedWithoutTheProductsRightOrId()
        {
            m_User.UserLogin("alice", "secret");
            // With no right set for CJFD, every log call returns -1.
            Assert.Equal(-1, m_User.WriteTPINaviLog("n", "d", "", "CJFD"));
            Assert.Equal(-1, m_User.WriteTPISearchLog("题名", "水稻", "", "CJFD"));
            Assert.Equal(-1, m_User.WriteTPIBrowseLog("o", "d", "CJFD", ""));
            Assert.Equal(-1, m_User.WriteTPIDownloadLog("o", 10, "1-10", 3, "d", "CJFD", ""));
            Assert.Equal(-1, m_User.WriteTPIDownloadLog("o", 10, "1-10", 3, 4, "d", "CJFD", ""));

            // Granting the right does not help calls whose product code is empty or null, and the
            // final check shows no refused call added an action.
            TRightMngr.Rights["CJFD"] = "导航检索浏览下载";
            Assert.Equal(-1, m_User.WriteTPISearchLog("题名", "水稻", "", ""));
            Assert.Equal(-1, m_User.WriteTurnawayDownloadLog("o", 10, "1-10", 3, "d", null, "", "无权限"));
            Assert.Equal(-1, m_User.WriteTPIOtherLog("o", 1, "", 1, "d", "", null, null, 1, null));
            Assert.Empty(TRightMngr.Actions);
        }

        [Fact]
        public void LogsAreWrittenAtThePriceTheRulesGive()
        {
            m_User.UserLogin("alice", "secret");
            TRightMngr.Rights["CJFD"] = "导航检索浏览下载";
            // Prices are keyed by operation; navigation and search have none, so their actions
            // carry 0.
            TRightMngr.Prices["下载"] = 2;
            TRightMngr.Prices["浏览"] = 3;

            Assert.Equal(1, m_User.WriteTPINaviLog(null, null, null, "CJFD"));
            Assert.Equal(1, m_User.WriteTPISearchLog("题名", "水稻", "", "CJFD"));
            Assert.Equal(1, m_User.WriteTPIBrowseLog("o", "d", "CJFD", ""));
            Assert.Equal(1, m_User.WriteTPIDownloadLog("o", 10, "1-10", 3, "d", "CJFD", ""));
            Assert.Equal(1, m_User.WriteTPIDownloadLog("o", 10, "11-20", 3, 4, "d", "CJFD", ""));
            Assert.Equal(0, m_User.WriteTPIOtherLog("o", 1, "", 1, "d", "CJFD", null, null, 1, null));
            Assert.Equal(1, m_User.WriteTurnawayDownloadLog("o", 10, "1-10", 3, "d", "CJFD", "", "无权限"));
            // Each action string names its kind and joins the arguments with product, operation,
            // charge and type. The first download charges 3 times 2 for 6, the form with the extra
            // 4 records 4 instead, browse charges its price 3, and the other log records 0 and
            // returns 0.
            Assert.Equal(new object[] {
                "action_Navi|||导航|CJFD|0|导航|1|",
                "action_Search|题名|水稻|检索|CJFD|0|检索|1|",
                "action_Browse|o|d|CJFD|浏览|3|浏览|1|",
                "action_Download||o|10|1-10|3|d|CJFD|下载|6|下载|3|",
                "action_Download||o|10|11-20|3|d|CJFD|下载|4|下载|3|",
                "action_OtherOpeate|o|1||1|d|CJFD|下载|0|其他|1|",
                "action_TurnawayDownload|o|10|1-10|3|d|CJFD|下载|6|无权限" }, TRightMngr.Actions.ToArray());
            // The range 1-10 was already logged for record o, so it counts as a re-download; 21-30
            // was never logged and gives 0.
            Assert.Equal(1, m_User.IsReDownload("o", "1-10", "CJFD"));
            Assert.Equal(0, m_User.IsReDownload("o", "21-30", "CJFD"));
        }

        [Fact]
        public void PricesAndBalance()
        {
            m_User.UserLogin("alice", "secret");
            TRightMngr.Prices["下载"] = 2;
            double dDisCount;
            // Without a product code the price and discount come back 0; with CJFD the price is
            // the configured 2 and the discount is 1.
            Assert.Equal(0, m_User.GetProductDisCountAndPrice("下载", "", null, "", out dDisCount));
            Assert.Equal(0, dDisCount);
            Assert.Equal(2, m_User.GetProductDisCountAndPrice("下载", "", "", "CJFD", out dDisCount));
            Assert.Equal(1, dDisCount);

            double dTicket;
            Assert.Equal(0, m_User.GetUserBanlance(null, out dTicket));
            // After login IsChargeUser gives 0 where it gave -1 without one.
            Assert.Equal(0, m_User.IsChargeUser());
            string strAdAddress;
            Assert.Equal(0, m_User.isAdvert(out strAdAddress));
            Assert.Equal(1, m_User.IsShowBalanceInfo("alice", 2));
        }

        [Fact]
        public void TheProductCodeOfARecordIsItsValueWithTheLongestRight()
        {
            m_User.UserLogin("alice", "secret");
            // The full-text connection is opened before AddRecordSet, and the user object later
            // finds the record set through its query ID turned into a string.
            m_Tpi.ConnectFTSServer();
            TPI.RecordSet rs = m_Tpi.AddRecordSet("select * from CJFD where");
            string strQueryId = m_Tpi.GetRecordSetQueryID(rs).ToString();
            // With no right matching the record, the result is null.
            Assert.Null(m_User.GetRecordProductId(strQueryId, 0));

            // A right keyed product;value makes the value after the semicolon the record's code.
            TRightMngr.Rights["CJFD;A"] = "浏览";
            Assert.Equal("A", m_User.GetRecordProductId(strQueryId, 0));

            // Once a field list is set for the table, its values become candidate codes
            // table_value; of S511 with 浏览 and Q943 with 浏览下载, Q943 wins because its right is
            // longer.
            TRightMngr.Fields["CJFD"] = "分类号;";
            TRightMngr.Rights["CJFD_S511"] = "浏览";
            TRightMngr.Rights["CJFD_Q943"] = "浏览下载";
            Assert.Equal("CJFD_Q943", m_User.GetRecordProductId(strQueryId, 0));
            Assert.Null(m_User.GetRecordProductId(rs, 2));
        }

        [Fact]
        public void TheTableFormStripsMarkersAndReadsTheCurrentRecord()
        {
            m_User.UserLogin("alice", "secret");
            m_Tpi.ConnectFTSServer();
            TPI.RecordSet rs = m_Tpi.AddRecordSet("select * from CJFD where");
            TRightMngr.Rights["CJFD;A"] = "浏览";
            // The field list here has no trailing semicolon and still works like the earlier form.
            TRightMngr.Fields["CJFD"] = "分类号";
            TRightMngr.Rights["CJFD_S512"] = "浏览下载打印";
            TRightMngr.Rights["CJFD_S435"] = "浏览下载";
            // Record 1 gives S435 even though S512 has the longer right, so the result depends on
            // which record is read; record 0 gives S512.
            Assert.Equal("CJFD_S435", m_User.GetRecordProductId(rs, 1));
            Assert.Equal("CJFD_S512", m_User.GetRecordProductId(rs, 0, "CJFD"));

            // With an explicit table name, a right keyed XYZ; yields XYZ with the separator
            // stripped.
            TRightMngr.Rights["XYZ;"] = "浏览";
            Assert.Equal("XYZ", m_User.GetRecordProductId(rs, 0, "XYZ"));
        }

        [Fact]
        public void OnlineStateAndLimitsOfTheUser()
        {
            m_User.UserLogin("alice", "secret");
            int nMaxCount;
            // A logged-in user counts as one online session.
            Assert.Equal(1, m_User.GetUserOnlineCount());
            Assert.Equal(1, m_User.RefreshUserOnlineState());
            Assert.Equal(1, m_User.get_OnlineUserCount("alice"));
            Assert.Equal(0, m_User.get_OnlineUserCount(""));
            // The out argument gives a maximum count of 1 when the second name is given and 0 when
            // it is empty.
            Assert.Equal(1, m_User.get_OnlineUserCount("alice", "alice", out nMaxCount));
            Assert.Equal(1, nMaxCount);
            Assert.Equal(0, m_User.get_OnlineUserCount("alice", "", out nMaxCount));
            Assert.Equal(0, nMaxCount);
            // The connection limit flag is 1 for the logged-in name and 0 for an empty one.
            Assert.Equal(1, m_User.get_UserConlimitFlag("alice"));
            Assert.Equal(0, m_User.get_UserConlimitFlag(""));
            Assert.Equal(0, m_User.IsLimitTimes(1, "alice"));
            string strType;
            Assert.Equal(1, m_User.GetUserType(out strType));
            Assert.Equal("用户", strType);
            // Station, unit, redirect URL and online pass all come back empty, and the limit date
            // call returns 0.
            Assert.Equal("", m_User.GetStationGUID());
            Assert.Equal("", m_User.get_UsersUnit());
            DateTime start, end;
            Assert.Equal(0, m_User.get_UserLimitDate(out start, out end));
            Assert.Equal("", m_User.GetUserRedirectUrl());
            Assert.Equal("", m_User.get_OnlineUserPass());
        }
    }
}
