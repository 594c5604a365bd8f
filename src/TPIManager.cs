/*
 * Manages access to a TPI server from an ASP.NET application. CTpiConnectMan owns one TPI.Client
 * and reuses it for as long as IsActiveCon reports true. CTpiRecordSetMan must first receive a
 * connection manager through SetTpiClient; it then opens record sets through that client and keeps
 * them, along with other objects, in two queues capped at 300 entries, closing the oldest entries
 * when full. CTpiBase reads server settings from appSettings, falling back to other keys and then
 * to defaults. It also returns the session's CTpiGlobals connection, builds a DataTable shared
 * through application state under "GlobalTable", and turns numeric error codes into message text.
 * Most methods catch exceptions and return null, false or -1 rather than throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Web;
using System.Web.SessionState;
using System.Data.SqlClient;
using System.Data;

using System.Configuration;

namespace TPIManager
{
    /// <summary>
	/// 与TPI数据库的连接管理类
	/// </summary>
    public class CTpiConnectMan  
    {
        /// <summary>
        /// The only client handle. It is null until the first ConnectServer call and is reset to
        /// null by DisconnectServer, but only when the client reports that it is connected.
        /// </summary>
        private TPI.Client m_TpiClientConnect = null;
        public CTpiConnectMan()
        { }
        /// <summary>
        /// 析构函数
        /// </summary>
        ~CTpiConnectMan()
        {
            // Exceptions are swallowed because an exception escaping a finalizer would terminate
            // the process.
            try
            {
                if (m_TpiClientConnect != null)
                {
                    this.DisconnectServer();
                }
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// 连接TPI Server的方法
        /// </summary>
        public bool ConnectServer(string strIP, int nPort, string strUserName, string strPassword)
        {
            try
            {
                // The client is created lazily and then kept, so later ConnectServer calls reuse
                // the same object instead of building a new one.
                if (m_TpiClientConnect == null)
                {
                    m_TpiClientConnect = new TPI.Client();
                }
                //判断是否处于连接状态
                if (m_TpiClientConnect.IsActiveCon())
                {
                    // When the existing client is already active, the given address and
                    // credentials are ignored and no reconnect happens, even if they differ from
                    // the ones used before.
                    return true;
                }
                // The result of Connect is passed straight back, so false means the server refused
                // or could not be reached.
                return m_TpiClientConnect.Connect(strIP, nPort, strUserName, strPassword);
            }
            catch (Exception e)
            {
            }
            // Reached only after an exception, so callers get the same false for an exception as
            // for a refused connection.
            return false;
        }



        /// <summary>
        /// 连接TPI Server的方法
        /// </summary>
        public bool ConnectServer(string strIP, int nPort, string strUserName, string strPassword,string strUserIp)
        {
            try
            {
                // Same lazy creation as the four-argument overload; both overloads share the one
                // client field.
                if (m_TpiClientConnect == null)
                {
                    m_TpiClientConnect = new TPI.Client();
                }
                //判断是否处于连接状态
                if (m_TpiClientConnect.IsActiveCon())
                {
                    // An active client short-circuits here as well, so the user IP of a later call
                    // is not sent to the server.
                    return true;
                }
                // Unlike the other overload, this one passes the caller's IP as a fifth argument
                // to Connect.
                return m_TpiClientConnect.Connect(strIP, nPort, strUserName, strPassword, strUserIp);
            }
            catch (Exception e)
            {
            }
            return false;
        }



        /// <summary>
        /// 断开TPI Server的连接
        /// </summary>
        public void DisconnectServer()
        {
            try
            {
                // Calling this with no client, or calling it twice, does nothing.
                if (m_TpiClientConnect == null)
                {
                    return;
                }
                // This checks IsConnected, not the IsActiveCon used by ConnectServer; a client
                // that is not connected is neither closed nor nulled, so the next ConnectServer
                // reuses it.
                if (m_TpiClientConnect.IsConnected())
                {
                    m_TpiClientConnect.Close();
                    // Dropping the reference makes the next ConnectServer create a fresh client,
                    // and stops the finalizer from closing it again.
                    m_TpiClientConnect = null;
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// 取得TPI的连接句柄
        /// </summary>
        public TPI.Client GetClientConnect()
        {
            // Returns the raw handle without checking it, so the result may be null or inactive;
            // GetClientFromSession adds those checks on its own path.
            return m_TpiClientConnect;
        }
 
    }

 
    /// <summary>
	/// TPI的记录集管理
    /// </summary>
    public class CTpiRecordSetMan
    {
        /// <summary>
        /// 数据库TPI的操作句柄
        /// </summary>
        private CTpiConnectMan m_TpiConnectMan = null;

        /// <summary>
        /// 记录集的队列最大长度，保证记录集及时有效的释放
        /// </summary>
        private int nSaveRecordSetCount = 300;

        /// <summary>
        /// 记录集对象的队列对象
        /// </summary>
        private Queue m_QueueRecordSet = null;

        /// <summary>
        /// 记录集对象的队列对象
        /// </summary>
        private Queue m_QueueObj = null;
        /// <summary>
        /// 构造函数
        /// </summary>
        public CTpiRecordSetMan()
        {
            try
            {
                // Both queues start with a capacity equal to the 300-entry cap, which PackQueue
                // and AddObject hold their counts to.
                m_QueueRecordSet = new Queue(nSaveRecordSetCount);
                m_QueueObj = new Queue(nSaveRecordSetCount);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// 析构函数
        /// </summary>
        ~CTpiRecordSetMan()
        {
            // The finalizer closes everything still held in both queues; CloseAll catches its own
            // exceptions.
            this.CloseAll();
        }

        /// <summary>
        /// 为TPI句柄管理类设置TPI的连接句柄
        /// </summary>
        public void SetTpiClient(ref CTpiConnectMan TpiConnectMan)
        {
            // Only the reference is stored, and the caller's variable is never reassigned.
            // Add(string) needs this call first; without it the null manager throws inside Add,
            // and Add returns null.
            m_TpiConnectMan = TpiConnectMan;
        }

        /// <summary>
        /// 将队列中无效的RecordSet对象清除
        /// </summary>
        private void PackQueue()
        {
            // Packing runs only once the queue has reached the cap, so the scan costs nothing
            // while fewer than 300 record sets are held.
            if (m_QueueRecordSet.Count >= nSaveRecordSetCount)
            {
                int i;
                int nCount = m_QueueRecordSet.Count;
                TPI.RecordSet recordset;
                // Rotates the queue exactly once: each entry is dequeued, and only open, non-null
                // record sets are put back at the tail, which keeps their order. Example: 300
                // entries with 40 closed leaves 260 in the same order, and nothing is evicted.
                for (i = 0; i < nCount; i++)
                {
                    recordset = m_QueueRecordSet.Peek() as TPI.RecordSet;
                    m_QueueRecordSet.Dequeue();
                    if (recordset != null && !recordset.IsClosed())
                    {
                        m_QueueRecordSet.Enqueue(recordset);
                    }
                }
                // Shrinks the queue's internal buffer to the number of entries left after the
                // closed ones are dropped.
                m_QueueRecordSet.TrimToSize();//清除用不到的栈占用空间

                //如果记录集依然很多，则优先清除最久的记录集对象
                if (m_QueueRecordSet.Count >= nSaveRecordSetCount)
                {
                    // Every entry was still open, so the oldest one is removed and closed. That
                    // leaves 299, and the Enqueue in Add brings the count back to 300. Only one
                    // entry is evicted per call.
                    recordset = m_QueueRecordSet.Dequeue() as TPI.RecordSet;
                    if (recordset != null && !recordset.IsClosed())
                    {
                        recordset.Close();
                    }
                    m_QueueRecordSet.TrimToSize();//清除用不到的栈占用空间
                }
            }
        }
        /// <summary>
        /// 依据查询语句创建并保存记录集
        /// </summary>
        public TPI.RecordSet Add(string strSQL)
        {
            // Null or empty SQL returns null without contacting the server.
            if (strSQL == null || strSQL == "")
            {
                return null;
            }
            // The query runs on the client held by the connection manager. A missing manager, a
            // null client or a failing OpenRecordSet all end in the catch and return null.
            try
            {
                //创建新的记录集
                TPI.RecordSet recordset = m_TpiConnectMan.GetClientConnect().OpenRecordSet(strSQL);
                if (recordset == null)
                {
                    return null;
                }
                // Goes through the record-set overload so that packing and queuing happen in one
                // place.
                return this.Add(recordset);
            }
            catch (Exception e)
            {
                return null;
            }
        }
        /// <summary>
        /// 直接将已创建的记录集加入管理队列
        /// </summary>
        public TPI.RecordSet Add(TPI.RecordSet recordSet)
        {
            if (recordSet == null)
            {
                return null;
            }
            // Packing before the enqueue is what keeps the queue from growing past the cap.
            try
            {
                //将队列中无效的记录集清除
                this.PackQueue();
                //加入记录集队列
                m_QueueRecordSet.Enqueue(recordSet);
                // The same object is returned, so a caller can wrap an open call in Add and keep
                // using the result.
                return recordSet;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// 直接将对象加入管理队列
        /// </summary>
        public object AddObject(object obj)
        {
            try
            {

                // The object is queued before the cap check, so the count can reach 300 for a
                // moment before the oldest entry is evicted.
                m_QueueObj.Enqueue(obj);
                // Example: 299 objects are held; adding one makes 300, so the oldest is closed and
                // removed, leaving 299. Unlike PackQueue, the evicted entry is closed without
                // checking whether it is already closed.
                if(m_QueueObj.Count>=nSaveRecordSetCount)
                {
                    // Close only acts on TPI.RecordSet instances; any other object type is
                    // dequeued here without anything happening to it.
                    Close(m_QueueObj.Peek());
                    m_QueueObj.Dequeue();
                    m_QueueObj.TrimToSize();     //清除用不到的栈占用空间
                }
             
                // Returns the same object on success, or null if an exception occurred, so null
                // also means "not queued".
                return obj;
            }
            catch (Exception e)
            {

            }
            return null;
        }

        /// <summary>
        /// 释放并rs对象
        /// </summary>
        public void  Close(object obj)
        {
            try
            {
                // A null passes the cast and is skipped. A non-RecordSet object throws
                // InvalidCastException, which is swallowed, so Close silently does nothing for it.
                // The object is never removed from either queue here.
                TPI.RecordSet recordSet=(TPI.RecordSet)obj;
                if (recordSet != null)
                {
                    recordSet.Close();
                }
                
            }
            catch (Exception e)
            {

            }
          
        }


        /// <summary>
        /// 获取记录集对象的查询号
        /// </summary>
        public long GetRecordSetQueryID(TPI.RecordSet recordSet)
        {
            // Null gets -1, the same value used for "not managed", so callers can't tell the two
            // cases apart.
            if (recordSet == null)
            {
                return -1;
            }
            try
            {
                //确认记录集已在管理队列中
                if (m_QueueRecordSet.Contains(recordSet))
                {
                    // Only record sets in the record-set queue count; objects added through
                    // AddObject, or record sets already evicted by PackQueue, yield -1. The
                    // Handler value is the ID the lookup methods below search for.
                    return recordSet.Handler;
                }
            }
            catch (Exception e)
            {
                return -1;
            }
            return -1;
        }
        /// <summary>
        /// 从查询号获取记录集对象
        /// </summary>
        public TPI.RecordSet GetRecordSetFromQueryID(long lRecordSetQueryID)
        {
            // Negative IDs are rejected because -1 is the "not found" value returned by
            // GetRecordSetQueryID.
            if (lRecordSetQueryID < 0)
            {
                return null;
            }
            try
            {
                TPI.RecordSet recordSet;              
                //逐一查询
                System.Collections.IEnumerator ienum = m_QueueRecordSet.GetEnumerator();
                ienum.Reset();
                // Linear scan from oldest to newest, and the first matching Handler wins. Closed
                // record sets that are still queued can be returned, because IsClosed is not
                // checked.
                while (ienum.MoveNext())
                {
                    recordSet = (TPI.RecordSet)ienum.Current;
                    if (recordSet != null)
                    {
                        if (recordSet.Handler == lRecordSetQueryID)
                        {
                            return recordSet;
                        }
                    }
                } //end while
            }
            catch (Exception e)
            {
                return null;
            }
            return null;
        }
        /// <summary>
        /// 从查询号获取记录集对象
        /// </summary>
        public TPI.RecordSet GetRecordSetFromQueryID(string sRecordSetQueryID)
        {
            // Null or empty text returns null without a scan.
            if (sRecordSetQueryID == "" || sRecordSetQueryID == null)
            {
                return null;
            }
            // The text goes through Convert.ToInt32; text that cannot be converted throws and ends
            // in the catch, so the result is null.
            try
            {
                //类型转化
                long lRecordSetQueryID = Convert.ToInt32(sRecordSetQueryID);
                
                TPI.RecordSet recordSet;
                //逐一查询
                System.Collections.IEnumerator ienum = m_QueueRecordSet.GetEnumerator();
                ienum.Reset();
                // Same oldest-to-newest scan as the long overload, comparing each Handler with the
                // converted number.
                while (ienum.MoveNext())
                {
                    
                    recordSet = (TPI.RecordSet)ienum.Current;
                    if (recordSet != null)
                    {
                        if (recordSet.Handler == lRecordSetQueryID)
                        {
                            return recordSet;
                        }
                    }
                } //end while
            }
            catch (Exception e)
            {
            }
            // Reached when no entry matches or when conversion failed; both give null.
            return null;
        }

        /// <summary>
        /// 释放管理中的所有记录集对象
        /// </summary>
        public void CloseAll()
        {
            try
            {
                // Closes every entry but leaves it in its queue; the closed record sets are
                // dropped the next time PackQueue runs at the cap.
                System.Collections.IEnumerator ienum = m_QueueRecordSet.GetEnumerator();
                ienum.Reset();
                while (ienum.MoveNext())
                {
                    // Close swallows its own exceptions, so one bad entry does not stop the loop;
                    // only a failure of the enumerator itself ends the loop early.
                    this.Close(ienum.Current);
                }

                ienum = m_QueueObj.GetEnumerator();
                ienum.Reset();
                while (ienum.MoveNext())
                {
                    // Objects from AddObject go through the same Close, so entries that are not
                    // record sets are left untouched.
                    this.Close(ienum.Current);
                }

            }
            catch (Exception e)
            {
            }
        }
    }

    /// <summary>
	/// TPI的本地管理类
    /// </summary>
    public class CTpiBase
    {
        public string SysTableName="CNKI_百库源数据";
        /// <summary>
        /// Reassigned from HttpContext.Current in each method that uses it, so it holds the last
        /// call's context, not lasting state.
        /// </summary>
        private HttpContext httpCont = null;
        /// <summary>
        /// Receives the table built by CreateMemTable; InitMemTable publishes it to application
        /// state only if the build succeeds.
        /// </summary>
        private DataTable MemTable = null;
        private HttpApplicationState CnkiApplication = null;
        public CTpiBase()
        {    }
        /// <summary>
        /// 获取用户的ip地址
        /// </summary>
        public string GetUserIp()
        {
            // Without an HTTP request, for example off a request thread, the loopback address is
            // returned.
            string strUserIp = "127.0.0.1";
            httpCont = HttpContext.Current;
            if (httpCont!=null)
            {
                // Reads the client address the web server recorded for the current request.
                strUserIp = httpCont.Request.ServerVariables["Remote_Addr"];
            }
            return strUserIp;
        }

        public void SetCookieValue(string sKey, string sValue)
        {
            httpCont = HttpContext.Current;
            if (httpCont!=null)
            {
                // Indexing Response.Cookies by name adds the cookie when it does not exist yet, so
                // this both creates and overwrites. No expiry is set.
                httpCont.Response.Cookies[sKey].Value = sValue;
            }
        }
 
        /// <summary>
        /// 读取配置文件中对应key参数的值
        /// </summary>
        public string GetConfigValue(string sKey)
        {
            string strConfigValue = null;
            // AppSettings returns null for a missing key, and every getter below relies on that
            // null to choose its fallback.
            strConfigValue = System.Configuration.ConfigurationSettings.AppSettings[sKey];
            return strConfigValue;
        }
        /// <summary>
        /// 返回手工指定的服务器IP地址
        /// </summary>
        public string GetFtsServerIP()
        {
            string strServerIP=null;
            strServerIP = GetConfigValue("FtsServerIP");
            
            if (strServerIP == null)
            {
                // With no configured key, the server is assumed to be the local machine.
                strServerIP = "127.0.0.1";
            }
            return strServerIP;
        }

        /// <summary>
        /// 返回手工指定的服务器IP地址
        /// </summary>
        public string GetFtsServerIP(int nIndex)
        {
            string strServerIP = null;
            // Index 0 reads the base key, and any other index n reads the key with n appended; for
            // example, 2 reads "FtsServerIP2".
            if (nIndex ==0 )
            {
                strServerIP = GetConfigValue("FtsServerIP");
            }
            else
            {
                strServerIP = GetConfigValue("FtsServerIP" + Convert.ToString(nIndex));
            }
            
            if (strServerIP == null)
            {
                // A missing indexed key falls back to the base key and then to loopback, so
                // several indexes can resolve to the same server.
                strServerIP = GetFtsServerIP();
            }
            return strServerIP;
        }
        /// <summary>
        /// 统一资源认证返回手工指定的服务器IP地址
        /// </summary>
        public string GetUserServerIP()
        {
            string strServerIP = null;
            strServerIP = GetConfigValue("UserServerIP");

            if (strServerIP == null)
            {
                strServerIP = "127.0.0.1";
            }
            return strServerIP;
        }

        /// <summary>
        /// 统一资源认证返回手工指定的服务器IP地址
        /// </summary>
        public string GetUserServerIP(int nIndex)
        {
            string strServerIP = null;
            if (nIndex ==0 )
            {
                strServerIP = GetConfigValue("UserServerIP");
            }
            else
            {
                strServerIP = GetConfigValue("UserServerIP" + Convert.ToString(nIndex));
            }
            
            if (strServerIP == null)
            {
                // Same chain: "UserServerIP" plus the index, then "UserServerIP", then loopback.
                strServerIP = GetUserServerIP();
            }
            return strServerIP;
        }


        /// <summary>
        /// 统一资源认证返回手工指定的服务器IP地址
        /// </summary>
        public string GetGuestServerIP()
        {
            string strServerIP = null;
            strServerIP = GetConfigValue("GuestServerIP");


            if (strServerIP == null)
            {
                // Guest settings fall back to the user server setting, so a missing GuestServerIP
                // yields UserServerIP or loopback.
                strServerIP =GetUserServerIP();
            }
            return strServerIP;
        }
        /// <summary>
        /// 统一资源认证返回手工指定的服务器IP地址
        /// </summary>
        public string GetGuestServerIP(int nIndex)
        {
            string strServerIP = null;
            if (nIndex == 0)
            {
                strServerIP = GetConfigValue("GuestServerIP");
            }
            else
            {
                strServerIP = GetConfigValue("GuestServerIP" + Convert.ToString(nIndex));
            }


            if (strServerIP == null)
            {
                // Example: GetGuestServerIP(2) tries "GuestServerIP2", then "GuestServerIP", then
                // "UserServerIP", and finally loopback.
                strServerIP = GetGuestServerIP();
            }
            return strServerIP;
        }
        /// <summary>
        /// 返回手工指定的服务器端口
        /// </summary>
        public int GetFtsServerPort()
        {
            string strServerPort = GetConfigValue("FtsServerPort");
            if (strServerPort != null)
            {
                // Parsed as base-10. Text that is not a number throws FormatException to the
                // caller, because nothing here catches it.
                int n = Convert.ToInt32(strServerPort, 10);
                // Zero is accepted, but a negative value falls through to the default port below.
                if (n>= 0)
                {
                    return n;
                }
            }
            return 4567;
        }
        /// <summary>
        /// 返回手工指定的服务器用户名
        /// </summary>
        public string GetFtsServerUserName()
        {
            string strServerUserName = GetConfigValue("FtsServerUserName");
            
            if (strServerUserName == null)
            {
                // A built-in user name is used when the key is missing.
                strServerUserName = "DBOWN";
            }
            return strServerUserName;
        }
        /// <summary>
        /// 返回手工指定的服务器密钥
        /// </summary>
        public string GetFtsServerPsw()
        {
            string strServerPsw = GetConfigValue("FtsServerPsw");

            if (strServerPsw == null)
            {
                // A missing key yields a non-null empty string, so Connect never receives null for
                // the password.
                strServerPsw = "";
            }
            return strServerPsw;
        }
        /// <summary>
        /// 获取与TPI的连接
        /// </summary>
        public TPI.Client GetClientFromSession()
        {
            //取得当前session存储的连接管理类
            CTpiGlobals TpiGlobal = this.GetTpiGlobals();
            // No session settings means no connection; this method never connects or reconnects by
            // itself.
            if (TpiGlobal == null)
            {
                return null;
            }
            //通过连接管理类取得真正的连接
            TPI.Client client = TpiGlobal.TPIConnObj.GetClientConnect();
            // The session's manager may not have connected yet, or it may have been disconnected,
            // which leaves its client null.
            if (client == null)
            {
                return null;
            }
            //判断连接是否有效
            if (!client.IsActiveCon())
            {
                // An inactive client is reported as null, so callers must treat null as "connect
                // first".
                return null;
            }
            //返回有效连接
            return client;
        }
        /// <summary>
        /// 获取session中记录的创建TPI连接所需的参数
        /// </summary>
        public CTpiGlobals GetTpiGlobals()
        {
            //取得当前session的上下文
            httpCont = HttpContext.Current;
            // Without a request context there is no session to read from.
            if (httpCont == null)
            {
                return null;
            }
            //取得与连接相关的session列表
            HttpSessionState session = httpCont.Session;
            
            // Session is null when session state is not enabled for the current handler.
            if (session == null || session.SessionID==null)
            {
                return null;
            }
            //是否创建连接参数
            if (session["TpiGlobals"] == null)
            {
                // The key is absent until some other code stores a CTpiGlobals in the session.
                return null;
            }
            //返回与连接相关的参数
            return (CTpiGlobals)session["TpiGlobals"];
        }



        /// <summary>
        /// 创建系统的缓存表
        /// </summary>
        public void InitMemTable(string strTableName)
        {
            //获取当前资源共享变化

            httpCont = HttpContext.Current;
            // Without an HTTP context or application state, nothing is built and nothing is
            // published.
            if (httpCont==null)
            {
                return;
            }
            CnkiApplication = httpCont.Application;
            if (CnkiApplication == null)
            {
                return;
            }
            //非空，检查
            if (CnkiApplication["GlobalTable"] != null)
            {
                DataTable MemTemp = (DataTable)CnkiApplication["GlobalTable"];
                // A table that already has rows is kept, so the build normally happens once per
                // application. A missing or empty table is rebuilt on every call.
                if (MemTemp.Rows.Count > 0)
                {
                    return;
                }
            }
            // strTableName is used both as the DataTable's name and as the TPI table that
            // CreateMemTable reads.
            MemTable = new DataTable(strTableName);

            if (this.CreateMemTable(strTableName))
            {
                // Only a successful build replaces the shared table, so a failed build leaves the
                // previous value, or none, in place.
                CnkiApplication["GlobalTable"] = MemTable;
            }
     
        }
        /// <summary>
        /// 从资源管理中取得系统资源缓存表
        /// </summary>
        public DataTable GetMemTable(string strTableName)
        {
            //获取当前资源共享变量
            httpCont = HttpContext.Current;
            // strTableName is not used here; the single "GlobalTable" entry is returned whatever
            // name is passed.
            if (httpCont==null)
            {
                return null;
            }
            CnkiApplication = httpCont.Application;
            if (CnkiApplication == null)
            {
                return null;
            }
            // Null until InitMemTable has succeeded; a value of another type stored under the key
            // would make this cast throw.
            return (DataTable)CnkiApplication["GlobalTable"];
        }
        /// <summary>
        /// 从TPI的源数据表中读取有效数据，构建系统的缓存表
        /// </summary>
        private bool CreateMemTable(string strTableName)
        {
            //设置数据库连接
            TPI.Client client = new TPI.Client();
            // Settings are read once before the attempts. This client is separate from the session
            // connections and is closed before a successful return.
            int nServerPort = GetFtsServerPort();
            string strServerUserName = GetFtsServerUserName();
            string strServerPsw = GetFtsServerPsw();
            string strUserIp = GetUserIp();
            bool bIsConnected=false;

            //设置数据库IP
            string strServerIP;


            // Tries up to three servers, index 0, 1 and 2, through the fallback chain of
            // GetFtsServerIP(int), and stops at the first successful Connect. With only the base
            // key set, all three attempts go to the same address.
            for (int i = 0; i < 3; i++)
            {
                strServerIP = GetFtsServerIP(i);
                bIsConnected = client.Connect(strServerIP, nServerPort, strServerUserName, strServerPsw, strUserIp);
                if (bIsConnected)
                {
                    break;
                }
            }

            // With no connection, the table is left without columns and InitMemTable does not
            // publish it.
            if (!bIsConnected )
            {
                return false;
            }
            
            // The field count bounds both the column loop and the value loop, so it is expected to
            // match the length of the field-info array.
            int nCol = client.GetFieldCount(strTableName);
            TPI.FieldInfo[] myFieldInfo = client.GetTableFieldInfo(strTableName);
            MemTable.Clear();
            
            //构建系统的缓存表
            for (int j = 0; j < nCol; j++)
            {
                 // Every field becomes a string column named after the field, whatever its type on
                 // the server.
                 MemTable.Columns.Add(myFieldInfo[j].Name, typeof(string));
            }
            
            string strSql = "select * from " + strTableName + " where";
            TPI.RecordSet rs = client.OpenRecordSet(strSql);
            // A failed query closes the connection before reporting failure.
            if (rs == null)
            {
                client.Close();
                return false;
            }
            // The record count bounds the row loop below.
            int nRecordCount = rs.GetCount();

            //检查有效数据
            if (nRecordCount <= 0)
            {
                rs.Close();
                client.Close();
                return false;
            }
 
            // The cursor is set to the first record before reading; the loop then reads exactly
            // nRecordCount records, calling MoveNext after each one.
            rs.MoveFirst();
 
            string strValue = "";
            for (int i = 0; i < nRecordCount; i++)
            {
                DataRow MemRow = MemTable.NewRow();
                for (int j = 0; j < nCol; j++)
                {
 
                    // Values are read by column index j, which relies on GetValue using the same
                    // field order as GetTableFieldInfo.
                    strValue = rs.GetValue(j);
                    MemRow[myFieldInfo[j].Name] = strValue;
                   
                }
                MemTable.Rows.Add(MemRow);
                rs.MoveNext();
            }
            // Both the record set and the client are closed after the copy; the rows now live only
            // in MemTable.
            rs.Close();
            client.Close();
            return true;
        }

        /// <summary>
        /// 读取TPi服务器的错误错误
        /// </summary>
        public string GetErrorMsgbyCode(int nErrCode)
        {
            string strErrorMsg = null;
            // The codes listed are 4998, 4999, and 5000 to 5054 except 5029 and 5030. Those two,
            // like any other code, fall to the default case, so the result is never null.
            switch (nErrCode)
	        {
                //4xxx：程序自动生成，2xxx：业务程序自动生成，3xxx：用户误操作时生成
                case 4998:
                    strErrorMsg = "未知错误！";                    
                    break;
                case 4999:
                    strErrorMsg = "数据库连接失败！请联系系统管理员！";
                    break;
                case 5000:
                    strErrorMsg = "Guest登录失败！";                    
                    break;
                case 5001:
                    strErrorMsg = "登录失败。登录名称和登陆ip地址都为空，用户不能识别！";
                    break;
                case 5002:
                    strErrorMsg = "登录失败。您的用户还没有生效，当前时间不在有效期范围内！";
                    break;
                case 5003:
                    strErrorMsg = "登录失败。子用户已经过期！";
                    break;
                case 5004:
                    strErrorMsg = "登录失败。该用户已经被停用！";
                    break;
                case 5005:
                    strErrorMsg = "登录失败。用户名或密码错误！请您输入正确的用户名和密码。";
                    break;
                case 5006:
                    strErrorMsg = "登录失败。该用户没有登录权限！";
                    break;
                case 5007:
                    strErrorMsg = "登录失败。该卡已经挂失，不能用来登录！";
                    break;
                case 5008:
                    strErrorMsg = "登录失败。该卡已经停用，不能用来登录！";
                    break;
                case 5009:
                    strErrorMsg = "登录失败。该卡已经被充值过，不能再用来登录！";
                    break;
                case 5010:
                    strErrorMsg = "登录失败。该卡已经注册！";
                    break;
                case 5011:
                    strErrorMsg = "登录失败。用户建立失败，请先注册一个用户，然后用该卡充值！";
                    break;
                case 5012:
                    strErrorMsg = "登录失败。处理券信息失败！";
                    break;
                case 5013:
                    strErrorMsg = "登录失败。处理修券历史信息失败！";
                    break;
                case 5014:
                    strErrorMsg = "登录失败。修改券信息序列失败！";
                    break;
                case 5015:
                    strErrorMsg = "登录失败。生成新的权限组信息失败！";
                    break;
                case 5016:
                    strErrorMsg = "登录失败。修改权限组、用户的序列号失败！";
                    break;
                case 5017:
                    strErrorMsg = "登录失败。添加权限组id到卡信息表失败！";
                    break;
                case 5018:
                    strErrorMsg = "登录失败。添加权限组id到卡信息表失败！";
                    break;
                case 5019:
                    strErrorMsg = "登录失败。最大并发数已满，请稍后再试！";
                    break;
                case 5020:
                    strErrorMsg = "登录失败。处理ip限制失败！";
                    break;
                case 5021:
                    strErrorMsg = "登录失败。处理子帐户信息失败！";
                    break;
                case 5022:
                    strErrorMsg = "登录失败。用户资金历史记录失败！";
                    break;
                case 5023:
                    strErrorMsg = "登录失败。用户名或密码错误！请您输入正确的用户名和密码。";
                    break;
                case 5024:
                    strErrorMsg = "登录失败。用户IP地址非法，请您输入正确的用户名和密码登录。";
                    break;
                     case 5025:
                    strErrorMsg = "登录失败。插入登录标识数据记录失败！";
                    break;
                     case 5026:
                    strErrorMsg = "登录失败。插入日志数据记录失败！";
                    break;
                     case 5027:
                    strErrorMsg = "登录失败。用户过期或已经禁用！";
                    break;
                case 5028:
                    strErrorMsg = "登录失败。非法IP登录！请您输入正确的用户名和密码登录。";
                    break;
                case 5031:
                    strErrorMsg = "删除登录标识数据记录失败！";
                    break;
                case 5032:
                    strErrorMsg = "修改最大并发数数据记录失败！";
                    break;
                case 5033:
                    strErrorMsg = "登录超时！请您输入正确的用户名和密码重新登录。";
                    break;
                case 5034:
                    strErrorMsg = "产品类型不正确！";
                    break;
                case 5035:
                    strErrorMsg = "最大并发数标志信息错误！";
                    break;
                case 5036:
                    strErrorMsg = "插入OtherData数据记录失败！";
                    break;
                case 5037:
                    strErrorMsg = "修改登录标识数据记录失败！";
                    break;
                case 5038:
                    strErrorMsg = "插入检索日志数据记录失败！";
                    break;
                case 5039:
                    strErrorMsg = "用户余额不足！请您充值！";
                    break;
                case 5040:
                    strErrorMsg = "扣费失败！";
                    break;
                case 5041:
                    strErrorMsg = "修改积分失败！";
                    break;
                case 5042:
                    strErrorMsg = "用户权限不足，请联系管理员！";
                    break;
                case 5043:
                    strErrorMsg = "镜象站点ip地址非法！";
                    break;
                case 5044:
                    strErrorMsg = "产品名称不正确！";
                    break;
                case 5045:
                    strErrorMsg = "插入浏览日志数据记录失败！";
                    break;
                case 5046:
                    strErrorMsg = "插入其他日志数据记录失败！";
                    break;
                case 5047:
                    strErrorMsg = "插入导航日志数据记录失败！";
                    break;
                case 5048:
                    strErrorMsg = "插入登录日志数据记录失败！";
                    break;
                case 5049:
                    strErrorMsg = "插入下载日志数据记录失败！";
                    break;
                 case 5050:
                    strErrorMsg = "下载服务器ip地址不正确！";
                    break;
                case 5051:
                    strErrorMsg = "记录过路费日志失败！";
                    break;
                case 5052:
                    strErrorMsg = "参数错误！";
                    break;
                case 5053:
                    strErrorMsg = "加密字段校验失败，请联系管理员！";
                    break;
                case 5054:
                    strErrorMsg = "产品最大并发数已满，请您稍后重试！";
                    break;
                default:
                    strErrorMsg = "未知错误！";
                    break;
            }
            return strErrorMsg;
        }
        /// <summary>
        /// 生成一个ErrorMsg，当系统组建出错时，get取得返回的错误日志信息。
        /// </summary>
        public void GetCatchLogString(SqlException e)
        {
            // Builds a block of text for each SqlError in the exception. Example: with two errors,
            // the text holds an "Index #0" block followed by an "Index #1" block.
            string strErrorMsg = "";
         
            for (int i = 0; i < e.Errors.Count; i++)
            {
                // Each block lists the message, line number, source and procedure, one per line,
                // separated by "\n".
                strErrorMsg +=  "Index #" + i + "\n" +
                    "Message: " + e.Errors[i].Message + "\n" +
                    "LineNumber: " + e.Errors[i].LineNumber + "\n" +
                    "Source: " + e.Errors[i].Source + "\n" +
                    "Procedure: " + e.Errors[i].Procedure + "\n";
            }
 
        }
  

        public void WriteDebugErrorMsg(Exception e)
        {
        }
    }
}
