/*
 * Plays both roles of an ASP.NET request in one console run. It first builds and installs the
 * HttpContext a host would provide. It then uses CTpiGlobals and CTPIUserMan as a page does:
 * connecting, querying and printing rows, logging in, writing a search log and releasing, printing
 * each result. It stops early only when the query gives no record set.
 */
using System;
using System.IO;
using System.Web;
using System.Web.SessionState;

namespace TPIManager.Example
{
    /// <summary>
    /// 示例：为一次请求做 ASP.NET 宿主的工作，然后像页面一样使用本库并打印每个结果
    /// <para>用法：Example.exe [用户名] [密码] [SQL]</para>
    /// </summary>
    public class Example
    {
        public static void Main(string[] args)
        {
            string strUserName = args.Length > 0 ? args[0] : "alice";
            string strPassword = args.Length > 1 ? args[1] : "secret";
            string strSQL = args.Length > 2 ? args[2] : "select * from CJFD where 作者='李明'";

            // 宿主的工作：带请求、响应、会话和应用程序状态的 HttpContext
            AppDomain domain = AppDomain.CurrentDomain;
            // System.Web reads the application's physical and virtual paths from these AppDomain
            // entries. With no host to set them, they point at the program's own folder and the
            // root path.
            domain.SetData(".appPath", domain.BaseDirectory);
            domain.SetData(".appVPath", "/");
            domain.SetData(".hostingVirtualPath", "/");
            domain.SetData(".hostingInstallDir", domain.BaseDirectory);
            HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/default.aspx", ""), new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("example",
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            // Must come before CTpiGlobals is created, because the library works on the current
            // context's session and response.
            HttpContext.Current = context;

            // 页面的工作
            CTpiGlobals tpi = new CTpiGlobals();
            CTPIUserMan user = tpi.TPILoginObj;
            Console.WriteLine("ConnectFTSServer: " + tpi.ConnectFTSServer());
            TPI.RecordSet rs = tpi.AddRecordSet(strSQL);
            if (rs == null)
            {
                Console.WriteLine("AddRecordSet: null");
                return;
            }
            string strTableName = rs.GetRecordTableName();
            // Counts the table's columns, not the fields named in the SQL; the two agree for the
            // default select *.
            int nCol = tpi.GetClient().GetFieldCount(strTableName);
            Console.WriteLine("AddRecordSet: " + rs.GetCount() + " rows, query ID " + tpi.GetRecordSetQueryID(rs));
            // MoveFirst is false on an empty result, so no row is printed.
            for (bool bRow = rs.MoveFirst(); bRow; bRow = rs.MoveNext())
            {
                string[] values = new string[nCol];
                for (int i = 0; i < nCol; i++)
                {
                    values[i] = rs.GetValue(i);
                }
                Console.WriteLine("  " + string.Join(" | ", values));
            }

            int nLogin = user.UserLogin(strUserName, strPassword);
            Console.WriteLine("UserLogin: " + nLogin);
            if (nLogin >= 1)
            {
                // A successful login is expected to have set the LID cookie on the response.
                Console.WriteLine("LID cookie: " + context.Response.Cookies["LID"].Value);
            }
            else
            {
                Console.WriteLine("GetErrorMsg: " + user.GetErrorMsg());
            }
            string strCode = user.GetCodeFromTableName(strTableName);
            Console.WriteLine("GetCodeFromTableName(" + strTableName + "): " + strCode);
            Console.WriteLine("WriteTPISearchLog(" + strCode + "): " + user.WriteTPISearchLog("", strSQL, "", strCode));
            tpi.ReleaseAll();
            Console.WriteLine("ReleaseAll: connected " + tpi.IsConnected() + ", session entry " + (context.Session["TpiGlobals"] == null ? "cleared" : "kept"));
        }
    }
}
