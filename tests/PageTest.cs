/*
 * The base constructor runs before each derived test constructor, so everything a test builds sees
 * the prepared context. xUnit disposes the instance after each test, which is when the shared
 * statics are wiped.
 */
using System;
using System.IO;
using System.Web;
using System.Web.SessionState;
using CNKI_Mngr;
using Xunit;

// 替身的静态表为所有测试共用，测试逐个运行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TPIManager.Tests
{
    /// <summary>
    /// 每个测试得到 ASP.NET 给页面的环境：带请求、响应和会话的 HttpContext.Current，空的应用程序状态；
    /// 测试结束时收回测试授予的权限、价格和余额
    /// </summary>
    public abstract class PageTest : IDisposable
    {
        protected HttpContext Context;

        protected PageTest()
        {
            AppDomain domain = AppDomain.CurrentDomain;
            domain.SetData(".appPath", domain.BaseDirectory);
            domain.SetData(".appVPath", "/");
            domain.SetData(".hostingVirtualPath", "/");
            domain.SetData(".hostingInstallDir", domain.BaseDirectory);
            // Mono 的 ASP.NET 宿主所设的标记：System.Web 由此读取网站的 Web.config
            domain.SetData(".:!MonoAspNetHostedApp!:.", "yes");
            Context = new HttpContext(new HttpRequest("", "http://localhost/default.aspx", ""), new HttpResponse(new StringWriter()));
            // A new GUID per test keeps session entries such as TpiGlobals from one test out of
            // the next.
            SessionStateUtility.AddHttpSessionStateToContext(Context, new HttpSessionStateContainer(Guid.NewGuid().ToString(),
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = Context;
            // Application state is not per context, so values such as GlobalTable left by an
            // earlier test would otherwise still be there.
            Context.Application.Clear();
        }

        protected string Cookie(string strName)
        {
            HttpCookieCollection cookies = Context.Response.Cookies;
            // Checks AllKeys first because indexing Response.Cookies by a missing name adds an
            // empty cookie. An absent cookie gives null.
            return Array.IndexOf(cookies.AllKeys, strName) < 0 ? null : cookies[strName].Value;
        }

        public void Dispose()
        {
            TRightMngr.Rights.Clear();
            TRightMngr.Prices.Clear();
            TRightMngr.Fields.Clear();
            TRightMngr.Actions.Clear();
            CNKI_Fee.CNKI_Fee.Balance = 0;
            HttpContext.Current = null;
        }
    }
}
