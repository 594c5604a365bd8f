/*
 * Holds one set of TPI managers for record sets, the server connection, login and user identity.
 * Inside a request whose session has no "TpiGlobals" entry yet, it stores itself in that entry.
 * ConnectFTSServer opens the connection and, only when that succeeds, binds the connection to the
 * record-set manager, so record-set calls need a successful connect first. ReleaseAll closes and
 * nulls the managers, then clears the session entry; the finalizer calls it as well. Exceptions in
 * the constructor, ReleaseAll, connect and disconnect are logged through WriteDebugErrorMsg
 * instead of being thrown.
 */
using System;
using System.Web;
using System.Configuration;
using TPI;

namespace TPIManager
{
	/// <summary>
	/// CTpiGlobals ⇒ TPI全局类
	/// <para>构架TPI系统资源平台,在各个模块中均使用此类调动系统的全局资源</para>
	/// </summary>
	public class CTpiGlobals:CTpiBase
	{
		private System.Web.HttpContext httpCont = null;
		private System.Web.SessionState.HttpSessionState Session = null;		

		private bool m_bWriteLogFlag = false;
		private CTPIUserMan m_pLoginCom = null;
		private CTpiUserIdMan m_pUserIDCom = null;
		private CTpiConnectMan m_TpiConn = null;
		private CTpiRecordSetMan m_TpiRecordMan = null;
		
		/// <summary>
		/// CTpiGlobals ⇒ 构造函数
		/// </summary>
		public CTpiGlobals()
		{
			try
			{			
				// 创建Http对象
				httpCont = HttpContext.Current;
				if( httpCont != null )
				{
					Session = httpCont.Session;
					// Only the first instance in a session stores itself, so a later instance
					// leaves the existing entry alone and Session["TpiGlobals"] may point to a
					// different object.
					if( Session != null && Session.SessionID != null && Session["TpiGlobals"] == null )
					{
						Session["TpiGlobals"] = this;
					}
				}
				// 客户集对象
				m_TpiRecordMan = new CTpiRecordSetMan();
				// 登录管理对象
				m_pLoginCom = new CTPIUserMan();
				// 连接管理对象
				m_TpiConn = new CTpiConnectMan();
				// 用户身份管理对象
				m_pUserIDCom = new CTpiUserIdMan();
				// 配置文件
				InitMemTable(SysTableName);
			}
			catch(Exception e)
			{
				WriteDebugErrorMsg(e);
			}
		}

		/// <summary>
		/// 获取配置文件参数
		/// </summary>
		private void GetAllWebConfig()
		{			
			int i_count = System.Configuration.ConfigurationSettings.AppSettings.Count;
			for(int i=0;i<i_count;i++)              //遍历全部Web.Config内容
			{
				string strValue = System.Configuration.ConfigurationSettings.AppSettings[i];
			}
		}


		/// <summary>
		/// CTpiGlobals ⇒ 析构函函数
		/// </summary>
		~CTpiGlobals()
		{			
			ReleaseAll();
		}


		/// <summary>
		/// 释放WEB服务器的全部资源
		/// <para>1、连接管理连接对象     </para>
		/// <para>2、全部用户登录对象     </para>
		/// <para>3、客户集管理资源       </para>
		/// <para>4、Session全局类变量Null</para>
		/// </summary>
		public void ReleaseAll()
		{
			try
			{
				// Record sets are closed before the connection they were bound to is dropped. Each
				// field is nulled, so a second call, such as the finalizer after an explicit
				// ReleaseAll, skips managers that are already released.
				if( m_TpiRecordMan != null )
				{
					//清楚内部Recordset对象
					m_TpiRecordMan.CloseAll();
					m_TpiRecordMan = null;
				}
				if( m_TpiConn != null )
				{
					//断开服务器链接
					m_TpiConn.DisconnectServer();
					m_TpiConn = null;					
				}
				if( m_pLoginCom != null )
				{
					//用户登出管理
					m_pLoginCom.UserLogout();
					m_pLoginCom = null;
				}
				if( m_pUserIDCom != null )
				{
					m_pUserIDCom = null;
				}
				// Reads HttpContext.Current again instead of the stored context, so with no
				// current request the session entry is left untouched. When there is a request,
				// the entry is cleared whichever object it holds.
				httpCont = HttpContext.Current;
				if( httpCont != null )
				{
					Session = httpCont.Session;
					if( Session != null && Session.SessionID != null )
					{
						Session["TpiGlobals"] = null;
					}
				}
			}
			catch(Exception e)
			{
				WriteDebugErrorMsg(e);
			}
		}

		/// <summary>
		/// 连接FTS资源数据中心（连接数据库服务器）
		/// </summary>
		/// <param name="strIP">服务器IP地址</param>
		/// <param name="nPort">连接端口</param>
		/// <param name="strUserName">服务器用户名</param>
		/// <param name="strPassword">服务器用户密码</param>
		/// <returns>true连接成功/false连接失败</returns>
		public bool ConnectFTSServer(string strIP,int nPort,string strUserName,string strPassword)
		{
			try
			{
				// Recreates the managers that ReleaseAll nulled, so the object can connect again
				// after a release.
				if( m_TpiConn == null )
				{
					m_TpiConn = new CTpiConnectMan();
				}
				if( m_TpiRecordMan == null )
					m_TpiRecordMan = new CTpiRecordSetMan();
				TPI.Client tpiClient = null;
				tpiClient = m_TpiConn.GetClientConnect();
				// Closes a previous client that is still active before the new ConnectServer
				// attempt.
				if(tpiClient != null && tpiClient.IsActiveCon())
				{
					tpiClient.Close();
				}
				bool bRet = false;
				bRet = m_TpiConn.ConnectServer(strIP,nPort,strUserName,strPassword);
				// The record-set manager is rebound only on success; on failure it keeps whatever
				// client it had before.
				if(bRet)
					m_TpiRecordMan.SetTpiClient(ref m_TpiConn);
				return bRet;
			}
			catch(Exception e)
			{
				WriteDebugErrorMsg(e);
				return false;
			}
		}

		/// <summary>
		/// 连接FTS资源数据中心（连接数据库服务器）
		/// </summary>
		/// <returns></returns>
		public bool ConnectFTSServer()
		{
			try
			{
				if( m_TpiConn == null )
				{
					m_TpiConn = new CTpiConnectMan();
				}
				if( m_TpiRecordMan == null )
					m_TpiRecordMan = new CTpiRecordSetMan();
				TPI.Client tpiClient = null;
				tpiClient = m_TpiConn.GetClientConnect();
				if(tpiClient != null && tpiClient.IsActiveCon())
				{
					tpiClient.Close();
				}
				// The port and credentials come from the base class's settings and are shared by
				// every attempt; the user IP is passed as an extra argument.
				string strInnerIP = GetUserIp();
				string strIP = null;
				int nPort = GetFtsServerPort();
				string strUserName = GetFtsServerUserName();
				string strPassword = GetFtsServerPsw();
				bool bRet = false;
				
				// Tries server addresses 0, 1 and 2 in order and stops at the first success. For
				// example, if 0 fails and 1 connects, 2 is never tried; if all three fail, bRet
				// stays false and the record-set manager is not rebound.
				for(int nCount=0;nCount<3;nCount++)
				{
					strIP = GetFtsServerIP(nCount);
					bRet = m_TpiConn.ConnectServer(strIP,nPort,strUserName,strPassword,strInnerIP);
					if(bRet)break;
				}
				if(bRet)
					m_TpiRecordMan.SetTpiClient(ref m_TpiConn);
				return bRet;
			}
			catch(Exception e)
			{
				WriteDebugErrorMsg(e);
				return false;
			}
		}

		/// <summary>
		/// 断开FTS资源数据中心（释放数据库服务器）
		/// </summary>
		public void DisConnectServer()
		{
			try
			{
				// Unlike ReleaseAll, this keeps the manager object, so a later ConnectFTSServer
				// reuses it.
				if( m_TpiConn != null )
				{
					m_TpiConn.DisconnectServer();
				}
			}
			catch(Exception e)
			{
				WriteDebugErrorMsg(e);
			}
		}

		/// <summary>
		/// 得到TPIClient对象
		/// </summary>
		/// <returns></returns>
		public TPI.Client GetClient()
		{
			if( m_TpiConn != null )
			{
				return m_TpiConn.GetClientConnect();
			}
			return null;
		}

		/// <summary>
		/// 判断是否连接
		/// </summary>
		/// <returns>true已连接成功/false未连接或miss连接</returns>
		public bool IsConnected()
		{
			if( m_TpiConn != null )
			{
				TPI.Client tpiClient = null;
				tpiClient = m_TpiConn.GetClientConnect();
				// Uses IsConnected, while the connect methods test IsActiveCon; returns false when
				// there is no manager or no client.
				if(tpiClient != null && tpiClient.IsConnected())
				{
					return true;
				}
			}
			return false;
		}
	
		/// <summary>
		/// 执行检索，把检索的Recordset记入到TPIRecordSetMan对象中分配了一个或多个RecordSet对象及Identify明细号
		/// <para>处理类见</para>
		/// </summary>
		/// <example>
		/// <list type="auto">
		/// <para>数据中心类表</para>
		/// <item>MTPIRecordSet</item>
		/// <item>MTPISearchLog</item>
		/// <item>MTPIBrowseLog</item>
		/// <item>MTPiDownLoadLog</item>
		/// </list>
		/// </example>
		/// <param name="strSQL">执行SQL查询语句</param>
		/// <returns>返回RecordSet对象</returns>
		public RecordSet OpenRecordSet(string strSQL)
		{
			TPI.Client tpiClient = null;
			tpiClient = GetClient();
			// The record set is opened straight on the client and not passed to m_TpiRecordMan,
			// unlike AddRecordSet.
			if( tpiClient != null )
			{
				return tpiClient.OpenRecordSet(strSQL);
			}
			return null;
		}		
		
		/// <summary>
		/// 获取RecordSet数据集
		/// </summary>
		/// <param name="strSQL">SQL语句</param>
		/// <returns>返回RecordSet对象</returns>
		public RecordSet AddRecordSet(string strSQL)
		{
			// This and the record-set calls below throw NullReferenceException after ReleaseAll,
			// because m_TpiRecordMan is set to null there until ConnectFTSServer makes a new one.
			return m_TpiRecordMan.Add(strSQL);
		}

		/// <summary>
		/// RecordSet数据集添加
		/// </summary>
		/// <param name="rst">RecordSet对象</param>
		/// <returns>返回RecordSet对象</returns>
		public RecordSet AddRecordSet(RecordSet rst)
		{
			return m_TpiRecordMan.Add(rst);
		}

		/// <summary>
		/// 关闭并释放RecordSet对象
		/// </summary>
		/// <param name="obj">RecordSet对象</param>
		public void CloseRecordSet(object obj)
		{
			m_TpiRecordMan.Close(obj);
		}

		/// <summary>
		/// 获取RecordSetQueryID
		/// </summary>
		/// <param name="recordSet">RecordSet对象</param>
		/// <returns>返回long型RecordSetQueryID</returns>
		public long GetRecordSetQueryID(RecordSet recordSet)
		{
			// GetRecordSetQueryID gives a record set's ID, and the GetRecordSetFromQueryID
			// overloads map that ID, as a long or as a string, back through the same manager.
			return m_TpiRecordMan.GetRecordSetQueryID(recordSet);
		}

		/// <summary>
		/// 从RecordSet获取RecordSetQueryID
		/// </summary>
		/// <param name="lRecordSetQueryID">RecordSetQueryID</param>
		/// <returns>返回RecordSet对象</returns>
		public RecordSet GetRecordSetFromQueryID(long lRecordSetQueryID)
		{
			return m_TpiRecordMan.GetRecordSetFromQueryID(lRecordSetQueryID);
		}

		/// <summary>
		/// 从RecordSet字符串获取RecordSetQueryID
		/// </summary>
		/// <param name="sRecordSetQueryID">RecordSetQueryID</param>
		/// <returns>返回RecordSet对象</returns>
		public RecordSet GetRecordSetFromQueryID(string sRecordSetQueryID)
		{
			return m_TpiRecordMan.GetRecordSetFromQueryID(sRecordSetQueryID);
		}
		
		/// <summary>
		/// 输出记录日志
		/// </summary>
		public bool bWriteLog
		{
			get
			{
				// The flag is only stored and returned here.
				return m_bWriteLogFlag;
			}
			set
			{
				m_bWriteLogFlag = value;
			}
		}

		/// <summary>
		/// 得到连接类
		/// </summary>
		public TPIManager.CTpiConnectMan TPIConnObj
		{
			get
			{
				// These getters return the live fields, so all three return null after ReleaseAll;
				// ConnectFTSServer recreates only the connection manager, not the login or
				// identity managers.
				return m_TpiConn;
			}
		}
		
		/// <summary>
		/// 得到登录类
		/// </summary>
		public TPIManager.CTPIUserMan TPILoginObj
		{
			get
			{
				return m_pLoginCom;
			}
		}

		/// <summary>
		/// 得到登录用户类
		/// </summary>
		public TPIManager.CTpiUserIdMan TPILoginObjEx
		{
			get
			{
				return m_pUserIDCom;
			}
		}
	}
}
