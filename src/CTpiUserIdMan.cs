using System;
using System.Data.SqlClient;
using CNKI_Fee ;

namespace TPIManager
{
	/// <summary>
	/// CTpiUserIdMan ⇒ 用户管理类(包括用户缴费管理)
	/// <para>功能：登录、查询余额、注销等管理操作、缴费业务管理处理、中心服务器连接的信息</para>
	/// </summary>
	public class CTpiUserIdMan:CTpiBase
	{
		/// <summary>
		/// 用户缴费处理类对象
		/// </summary>
		protected CNKI_Fee.CNKI_Fee m_cnkiFee = null;
		private string m_strUserId = null;

		/// <summary>
		/// CTpiUserIdMan ⇒ 用户管理类构建函数
		/// </summary>
		public CTpiUserIdMan()
		{
			// The null check is always true here, since field initializers run before the
			// constructor body and set the field to null.
			if(m_cnkiFee == null)
			{
				m_cnkiFee = new CNKI_Fee.CNKI_Fee();
			}
		}

		/// <summary>
		/// 通过IP、OSName、Browser连接服务器身份认证	
		/// </summary>
		/// <param name="IdenID">登录用户的真实身份</param> 
		/// <returns>0=连接认证失败/1=连接认证成功</returns>
		public int Init(string IdenID)
		{	
			// -1 stays the result when every attempt throws or no server is tried, so callers see
			// neither 0 nor 1.
			int nRet = -1;
			string strDbSvrIp;
			string strUserIp = GetUserIp();

			if( m_cnkiFee != null )
			{
				// Up to three servers are tried in index order, and the loop stops at the first
				// that returns 1. A SqlException on one server is logged and the next index is
				// tried.
				for(int nCount=0;nCount<3;nCount++)
				{
					strDbSvrIp = GetUserServerIP(nCount);
					try
					{
						nRet = m_cnkiFee.Init(strDbSvrIp,IdenID,strUserIp);
					}
					catch(SqlException e1)
					{
						GetCatchLogString(e1);
					}
					
					// Any result other than 1, including 0, moves on to the next server.
					if(nRet == 1)break;
				}
				// 保存身份ID
				if( nRet == 1 )
					m_strUserId = IdenID;
			}
			return nRet;
		}

		/// <summary>
		/// 检测用户是否在线（URole=Guset/正常用户）
		/// </summary>
		/// <returns></returns>
		public bool IsUserOnline()
		{
			// m_strUserId is set only by a successful Init, so before that the user is not online.
			if( m_strUserId == null )
				return false;
			string strRootId = m_strUserId.ToLower();
			bool bIsGuest = false;

			// Only a prefix match counts: "guest01" is a guest, "myguest" is not. The comparison
			// ignores case because of the ToLower above.
			if(strRootId.IndexOf("guest",0) == 0)
				bIsGuest = true;

			bool bRet = false;
			if( m_cnkiFee != null )
			{
				bRet = m_cnkiFee.isOnLine(bIsGuest,true);
			}
			return bRet;
		}

		/// <summary>
		/// 在中心数据库写下载日志
		/// </summary>
		/// <param name="ServerIP">服务器地址</param> 
		/// <param name="ObjectName">文章标题</param> 
		/// <param name="ObjectSize">页数/文件大小</param> 
		/// <param name="ObjectRange">起 止页</param> 
		/// <param name="ObjectCount">计费单位个数</param> 
		/// <param name="ObjectDescript">计费对象描述</param> 
		/// <param name="ProductID">产品编码</param> 
		/// <param name="DownLoadType">下载类型</param> 
		/// <param name="Expenses">下载费用</param> 
		/// <returns>0-失败/1-成功</returns>
		public int WriteDownloadLog( 
			string ServerIP,string ObjectName,int ObjectSize,string ObjectRange,			 
			int ObjectCount,string ObjectDescript,string ProductID,
			string DownLoadType,double Expenses)
		{	
			int nRet = -1;
			// The billing quantity equals ObjectCount, so 5 pages give IntegralNum 5.0, and each
			// download is recorded in pages.
			double IntegralNum = ObjectCount;
			string IntegralUnit = "页";
			string IntegralDescript = "下载";
			if( m_cnkiFee != null )
			{
				nRet = m_cnkiFee.action_Download(  
					ServerIP,ObjectName,ObjectSize,ObjectRange,
					ObjectCount,ObjectDescript,ProductID,
					DownLoadType,Expenses,IntegralDescript,IntegralNum,IntegralUnit);
			}
			return nRet;
		}

		/// <summary>
		/// 得到最后一次错误信息
		/// </summary>
		/// <returns></returns>
		public string GetLastError()
		{
			string strMessage = "";
			if( m_cnkiFee != null )
			{
				strMessage = m_cnkiFee.getErrorMessage();
			}
			return strMessage;
		}

		/// <summary>
		/// 得到用户的可用余额
		/// </summary>
		/// <param name="RootID">身份ID</param>
		/// <returns></returns>
		public double GetUserBanlance(string RootID,out double userTicket)
		{
			double fRet = 0.0;
			userTicket = 0.0;
			if( m_cnkiFee != null )
			{
				// The return value is the balance, and the ticket amount comes back through
				// userTicket. Both stay 0.0 when there is no fee object.
				fRet = m_cnkiFee.get_UserCurBalance(RootID,ref userTicket);
			}
			return fRet;
		}

		/// <summary>
		/// 是否缴费用户
		/// </summary>
		/// <returns></returns>
		public int IsChargeUser()
		{
			// -1 means the fee flag could not be read.
			int nRet = -1;
			if( m_cnkiFee != null )
			{
				nRet = m_cnkiFee.UserFeeFlag;
			}
			return nRet;
		}

        

        /// <summary>
		/// 获取用户名
		/// </summary>
		/// <returns></returns>
		public string GetUserName()
		{
			string strUserName = "";
			if( m_cnkiFee != null )
			{
				strUserName = m_cnkiFee.UserName;
			}
			return strUserName;
		}

		/// <summary>
		/// 检查是否重复下载
		/// </summary>
		/// <param name="ObjectName">期刊文章名</param>
		/// <param name="ObjectRange">起止页范围</param>
		/// <param name="ProductID">产品编码</param>
		/// <returns></returns>
		public int IsReDownload(string ObjectName,string ObjectRange,string ProductID)
		{
			// With no fee object this returns 0, the same value the fee check may return for a
			// first download.
			int nRet = 0;
			if( m_cnkiFee != null )
			{
				nRet = m_cnkiFee.is_ReDownLoad(ObjectName,ObjectRange,ProductID);
			}
			return nRet;
		}

		/// <summary>
		/// 检查用户是否超过下载最大次数限制
		/// </summary>
		/// <param name="Flag">超过下载最大次数限制产生的费用是否归读者所有?(默认统一计费情况下值为1,纠纷产生的错误值为 2)</param>
		/// <param name="RootID">身份id</param>
		/// <returns></returns>
		public int IsLimitTimes(int Flag,string RootID)
		{
			int nRet = 0;
			if( m_cnkiFee != null )
			{
				nRet = m_cnkiFee.is_LimitTimes(Flag, RootID);
			}
			return nRet;
		}

		/// <summary>
		/// 获取错误码
		/// </summary>
		/// <returns></returns>
		public int GetErrorCode()
		{
			int nRet = 0;
			if( m_cnkiFee != null )
			{
				nRet = m_cnkiFee.getErrorCode();
			}
			return nRet;
		}

		/// <summary>
		/// 获取错误信息
		/// </summary>
		/// <returns></returns>
		public string GetErrorMsg()
		{
			return GetErrorMsgbyCode(GetErrorCode());
		}

		/// <summary>
		/// 获取用户网络限制
		/// </summary>
		/// <param name="UserName"></param>
		/// <returns></returns>
		public int get_UserConlimitFlag(string UserName)
		{
			int nRet = 0;
			if( m_cnkiFee != null )
			{
				nRet = m_cnkiFee.get_UserConlimitFlag(UserName);
			}
			return nRet;
		}

		/// <summary>
		/// 获取共享用户在线数量
		/// </summary>
		/// <param name="UserName">网络共享用户名</param>
		/// <param name="RootID">身份ID,即产品ID(网络共享时产品ID为唯一的)</param>
		/// <param name="MaxCount">最大值</param>
		/// <returns></returns>
		public int get_OnlineUserCount(string UserName,string RootID,out int MaxCount)
		{
			int OnlineCount = 0;
			MaxCount = 0;
			if( m_cnkiFee != null )
			{
				OnlineCount = m_cnkiFee.get_OnlineUserCount(UserName,RootID,ref MaxCount);
			}
			return OnlineCount;
		}

		/// <summary>
		/// 得到在线用户数量
		/// </summary>
		/// <param name="UserName">用户名</param>
		/// <returns></returns>
		public int get_OnlineUserCount(string UserName)
		{
			int nRet = 0;
			if( m_cnkiFee != null )
			{
				nRet = m_cnkiFee.get_OnlineUserCount(UserName);
			}
			return nRet;
		}
	}
}
