// 替身（stand-in）：权限服务器 CNKI_Mngr.TRightMngr（登录、产品权限、价格、操作日志）。此处无法获得真正的服务器；不持有付费权限和金额，静态表只由测试自己填写。
using System;
using System.Collections;

namespace CNKI_Mngr
{
    /// <summary>
    /// 权限服务器的登录上下文
    /// </summary>
    public class TRightMngr
    {
        /// <summary>
        /// 产品ID、产品标志或记录ID ⇒ 已付费的操作类型（仅供测试）
        /// </summary>
        public static Hashtable Rights = new Hashtable();
        /// <summary>
        /// 操作类型 ⇒ 单价（仅供测试）
        /// </summary>
        public static Hashtable Prices = new Hashtable();
        /// <summary>
        /// 表名 ⇒ 产品编码字段（仅供测试）
        /// </summary>
        public static Hashtable Fields = new Hashtable();
        /// <summary>
        /// 已记录的操作：方法名与参数以 "|" 连接
        /// </summary>
        public static ArrayList Actions = new ArrayList();

        private string m_strServer;
        private string m_strUserName = null;
        private string m_strIdenId = null;
        private bool m_bGuest = false;
        private bool m_bOnline = false;
        private int m_nErrorCode = 0;
        private string m_strErrorMsg = "";

        public TRightMngr(string strServer)
        {
            m_strServer = strServer;
        }

        private int SetError(int nCode, string strMsg)
        {
            m_nErrorCode = nCode;
            m_strErrorMsg = strMsg;
            return -1;
        }

        private int SetLogin(string strUserName, string strIdenId, bool bGuest)
        {
            m_strUserName = strUserName;
            m_strIdenId = strIdenId;
            m_bGuest = bGuest;
            m_bOnline = true;
            return 1;
        }

        private static int Log(string strAction, params object[] args)
        {
            Actions.Add(strAction + "|" + string.Join("|", args));
            return 1;
        }

        public int UserLogin(string strUserName, string strPassword, string strIp, ref bool bPersonality)
        {
            if (string.IsNullOrEmpty(strUserName) || string.IsNullOrEmpty(strPassword))
            {
                return SetError(5005, "用户名或密码为空");
            }
            bPersonality = false;
            return SetLogin(strUserName, strUserName, false);
        }

        public int UserLogin(string strIdenId, string strIp, ref bool bPersonality)
        {
            if (string.IsNullOrEmpty(strIdenId))
            {
                return SetError(5001, "身份ID为空");
            }
            bPersonality = true;
            return SetLogin(strIdenId, strIdenId, false);
        }

        public int GuestLogin(string strIp)
        {
            return SetLogin("guest", "guest" + strIp, true);
        }

        public void UserLogout()
        {
            m_bOnline = false;
        }

        public bool isOnLine(bool bGuest, bool bQuery)
        {
            return m_bOnline;
        }

        public bool isOnLine(bool bGuest, bool bQuery, string strIp)
        {
            return m_bOnline;
        }

        public int is_Guest()
        {
            return m_bGuest ? 1 : 0;
        }

        public string UserName
        {
            get { return m_strUserName; }
        }

        public string UserIdenID
        {
            get { return m_strIdenId; }
        }

        public int ProductLogin(string strProduct)
        {
            return Rights.ContainsKey(strProduct) ? 1 : 0;
        }

        public string getOperateType(string RootID, string ParentID, string ProductID)
        {
            return Rights.ContainsKey(ProductID) ? (string)Rights[ProductID] : "-1";
        }

        public string get_ValidProducts(string strDbName)
        {
            return Rights.ContainsKey(strDbName) ? (string)Rights[strDbName] : "";
        }

        public string getFieldName(string strTableName)
        {
            return Fields.ContainsKey(strTableName) ? (string)Fields[strTableName] : "-1";
        }

        public string get_UserRights(string RootID, ref string strProductName)
        {
            strProductName = "";
            string[] keys = new string[Rights.Count];
            Rights.Keys.CopyTo(keys, 0);
            return string.Join(";", keys);
        }

        public string get_UserRootID(ref string strProductName)
        {
            strProductName = "";
            return m_strIdenId;
        }

        public double get_Price(string OperateType, string RootID, string ParentID, string ProductID, ref bool bTicket, ref bool bReplace, ref double DisCount)
        {
            bTicket = false;
            bReplace = false;
            DisCount = 1.0;
            return Prices.ContainsKey(OperateType) ? Convert.ToDouble(Prices[OperateType]) : 0;
        }

        public int action_Navi(string ObjectName, string ObjectDescript, string NaviType, string ProductID, double Price, string OperateType, double Size, string RootID)
        {
            return Log("action_Navi", ObjectName, ObjectDescript, NaviType, ProductID, Price, OperateType, Size, RootID);
        }

        public int action_Search(string SearchField, string SearchWord, string SearchType, string ProductID, double Price, string OperateType, double Size, string RootID)
        {
            return Log("action_Search", SearchField, SearchWord, SearchType, ProductID, Price, OperateType, Size, RootID);
        }

        public int action_Browse(string ObjectName, string ObjectDescript, string ProductID, string BrowseType, double Price, string OperateType, double Size, string RootID)
        {
            return Log("action_Browse", ObjectName, ObjectDescript, ProductID, BrowseType, Price, OperateType, Size, RootID);
        }

        public int action_Download(string ContentID, string ObjectName, int ObjectSize, string ObjectRange, int ObjectCount, string ObjectDescript, string ProductID, string DownLoadType, double Price, string OperateType, double Size, string RootID)
        {
            return Log("action_Download", ContentID, ObjectName, ObjectSize, ObjectRange, ObjectCount, ObjectDescript, ProductID, DownLoadType, Price, OperateType, Size, RootID);
        }

        public int action_TurnawayDownload(string ObjectName, int ObjectSize, string ObjectRange, int ObjectCount, string ObjectDescript, string ProductID, string DownLoadType, double Price, string Reason)
        {
            return Log("action_TurnawayDownload", ObjectName, ObjectSize, ObjectRange, ObjectCount, ObjectDescript, ProductID, DownLoadType, Price, Reason);
        }

        public int action_OtherOpeate(string ObjectName, int ObjectSize, string ObjectRange, int ObjectCount, string ObjectDescript, string ProductID, string DownLoadType, double Price, string OperateName, double TotalSize, string IntegralType)
        {
            return Log("action_OtherOpeate", ObjectName, ObjectSize, ObjectRange, ObjectCount, ObjectDescript, ProductID, DownLoadType, Price, OperateName, TotalSize, IntegralType);
        }

        /// <summary>
        /// 该名称、范围和产品是否已由 action_Download 记录
        /// </summary>
        public int is_ReDownLoad(string ObjectName, string ObjectRange, string ProductID)
        {
            foreach (string strAction in Actions)
            {
                string[] args = strAction.Split('|');
                if (args[0] == "action_Download" && args[2] == ObjectName && args[4] == ObjectRange && args[7] == ProductID)
                {
                    return 1;
                }
            }
            return 0;
        }

        public double get_UserCurBalance(string RootID, ref double userTicket)
        {
            userTicket = 0;
            return 0;
        }

        public int UserFeeFlag
        {
            get { return 0; }
        }

        public int isAdvert(ref string AdAddress)
        {
            AdAddress = "";
            return 0;
        }

        public int is_showBalanceInfo(string RootID, double Expenses)
        {
            return 1;
        }

        public int is_LimitTimes(int Flag, string RootID)
        {
            return 0;
        }

        public int get_UserConlimitFlag(string UserName)
        {
            return 1;
        }

        public int get_OnlineUserCount(string UserName)
        {
            return m_bOnline && UserName == m_strUserName ? 1 : 0;
        }

        public int get_OnlineUserCount(string UserName, string RootID, ref int MaxCount)
        {
            MaxCount = 1;
            return get_OnlineUserCount(UserName);
        }

        public int OnlineUserCount
        {
            get { return m_bOnline ? 1 : 0; }
        }

        public int RefreshUserOnlineState()
        {
            return OnlineUserCount;
        }

        public int get_ServiceType(string ServiceName)
        {
            return 0;
        }

        public int get_UserType(ref string TypeName)
        {
            TypeName = m_bGuest ? "游客" : "用户";
            return m_bGuest ? 0 : 1;
        }

        public int get_UserLimitDate(ref DateTime StartTime, ref DateTime EndTime)
        {
            return 0;
        }

        public string UsersUnit
        {
            get { return ""; }
        }

        public string URL
        {
            get { return ""; }
        }

        public string StationGUID
        {
            get { return ""; }
        }

        public string OnlineUserPass
        {
            get { return ""; }
        }

        public string get_ValidNavi(string RootID, string KeyStr)
        {
            return "";
        }

        public int getErrorCode()
        {
            return m_nErrorCode;
        }

        public string getErrorMessage()
        {
            return m_strErrorMsg;
        }
    }
}
