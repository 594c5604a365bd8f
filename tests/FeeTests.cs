/*
 * Checks the fee identity object from CTpiGlobals against the CNKI_Fee class in stubs. It covers
 * falling over between user servers on Init and charging downloads against that class's static
 * balance, which PageTest resets to 0 after each test.
 */
using Xunit;

namespace TPIManager.Tests
{
    /// <summary>
    /// 计费身份 CTpiUserIdMan
    /// </summary>
    public class FeeTests : PageTest
    {
        private CTpiUserIdMan m_Fee;

        public FeeTests()
        {
            // Runs after the PageTest constructor, so HttpContext.Current already exists when
            // CTpiGlobals is built.
            m_Fee = new CTpiGlobals().TPILoginObjEx;
        }

        [Fact]
        public void InitFallsOverToTheNextUserServer()
        {
            Assert.Equal("user.invalid", m_Fee.GetUserServerIP(0));
            // The first user server is not local, so the CNKI_Fee Init returns 0 there and sets no
            // error. 5001, the empty-identity code, is set only when the server is local.
            Assert.Equal(0, m_Fee.Init(""));
            Assert.Equal(5001, m_Fee.GetErrorCode());
            Assert.NotEqual("", m_Fee.GetLastError());
            Assert.False(m_Fee.IsUserOnline());

            Assert.Equal(1, m_Fee.Init("Guest01"));
            Assert.True(m_Fee.IsUserOnline());
            Assert.Equal("Guest01", m_Fee.GetUserName());
            int nMaxCount;
            Assert.Equal(1, m_Fee.get_OnlineUserCount("Guest01"));
            Assert.Equal(1, m_Fee.get_OnlineUserCount("Guest01", "Guest01", out nMaxCount));
            Assert.Equal(1, m_Fee.get_UserConlimitFlag("Guest01"));
            Assert.Equal(0, m_Fee.IsLimitTimes(1, "Guest01"));
            Assert.Equal(0, m_Fee.IsChargeUser());
        }

        [Fact]
        public void DownloadsAreChargedAgainstTheBalance()
        {
            m_Fee.Init("alice");
            CNKI_Fee.CNKI_Fee.Balance = 10;
            double dTicket;

            // 10 − 6 leaves a balance of 4. The second download, also 6, exceeds it, so it is
            // refused and not recorded, and the balance stays 4.
            Assert.Equal(1, m_Fee.WriteDownloadLog("127.0.0.1", "o", 10, "1-10", 3, "d", "CJFD", "下载", 6));
            Assert.Equal(4, m_Fee.GetUserBanlance("alice", out dTicket));
            Assert.Equal(1, m_Fee.IsReDownload("o", "1-10", "CJFD"));

            Assert.Equal(0, m_Fee.WriteDownloadLog("127.0.0.1", "o", 10, "11-20", 3, "d", "CJFD", "下载", 6));
            Assert.Equal(5039, m_Fee.GetErrorCode());
            Assert.Equal("用户余额不足！请您充值！", m_Fee.GetErrorMsg());
            Assert.Equal(0, m_Fee.IsReDownload("o", "11-20", "CJFD"));
            Assert.Equal(4, m_Fee.GetUserBanlance("alice", out dTicket));
        }
    }
}
