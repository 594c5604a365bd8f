/*
 * Wraps one TRightMngr rights session, held in m_cnkiRight, behind the login, online-check,
 * pricing, rights-check and usage-log methods for the current user. The login methods create the
 * session object lazily by trying up to three server addresses and keeping the first one whose
 * constructor does not throw a SqlException. Until that happens, nearly every other method returns
 * a fixed default such as 0, -1, null or "". A successful name/password or passport login stores
 * the manager's identity ID in the LID cookie, and UserLogout blanks that cookie. The log writers
 * check the product's operate-type rights and work out a price before handing the action to the
 * manager. GetRecordProductId turns a record of a TPI record set into a product code, using a
 * memory lookup table plus the field names and operate types the manager reports.
 */
using System;
using System.Data;
using CNKI_Mngr;

namespace TPIManager
{
    /// <summary>
    /// The properties fill the user fields lazily. The user name, client IP and login ID are each
    /// fetched on the first read while empty and cached after that, so a value assigned through a
    /// setter stays until a login or lookup method overwrites it.
    /// </summary>
    public class CTPIUserMan:CTpiBase
    {
        //用户名
        protected string m_strUserName = null;

        /// <summary>
        /// The name is read from the rights manager only when no name is cached, and it is cached
        /// only if the manager reports the user as online. It stays null or "" when there is no
        /// manager or the online check fails.
        /// </summary>
        public string UserName
        {
            get
            {
                if (m_strUserName == null || m_strUserName == "")
                {
                    if (m_cnkiRight != null)
                    {
                        // For a non-guest the second argument to isOnLine is true; for a guest it
                        // is false. IsGusestLogin also reports true when there is no manager, but
                        // that case never reaches this point.
                        bool bReStart = false;
                        bool bIsGuest = this.IsGusestLogin();
                        if (!bIsGuest)
                        {
                            bReStart = true;
                        }
                        if (m_cnkiRight.isOnLine(bIsGuest, bReStart))
                            m_strUserName = m_cnkiRight.UserName;
                    }
                }
                // After UserLogout this can still return the old cached name, because logout does
                // not clear m_strUserName.
                return m_strUserName;
            }
            set { m_strUserName = value; }
        }
        //用户密码
        protected string m_strPassword = null;
        //用户IP
        protected string m_strUserIp = null;
        //用户登陆ID
        protected string m_strUserId = null;
        //用户登陆域名
        protected string m_strDbType = null;

        // 当前的登录上下文
        protected TRightMngr m_cnkiRight = null;

        // 是否只有通行权限而无游客权限
        protected bool m_bPersonality = false;

        /// <summary>
        ///机构权限管理对象
        /// </summary>
        public TRightMngr RightMngr
        {
            // This is null until one of the login methods has reached a rights server.
            get { return m_cnkiRight; }
        }

        /// <summary>
        ///用户客户端IP
        /// </summary>
        public string UserClientIP
        {
            get
            {
                // The first read asks the base-class GetUserIp and caches the result. Later reads
                // return the cached value, even though every login method refreshes m_strUserIp
                // itself.
                if (m_strUserIp == null || m_strUserIp == "")
                    m_strUserIp = this.GetUserIp();
                return m_strUserIp;
            }
            set { m_strUserIp = value; }
        }

        /// <summary>
        ///用户登录ID
        /// </summary>
        public string UserID
        {
            get
            {
                // GetUserLoginID stores the manager's UserIdenID in m_strUserId as a side effect.
                // It returns null when there is no manager, so reads keep retrying until a session
                // exists.
                if (m_strUserId == null || m_strUserId == "")
                    m_strUserId = this.GetUserLoginID();
                return m_strUserId;
            }
            set { m_strUserId = value; }
        }

        /// <summary>
        ///是否只有通行权限而无游客权限
        /// </summary>
        public bool Personality
        {
            // Set only by a successful name/password or passport login, and never reset by logout.
            get { return m_bPersonality; }
        }

        //连接权限库
        public CTPIUserMan()
            : base()
        {
        }

        /// <summary>
        /// Tries server addresses 0, 1 and 2 in turn and stops at the first one whose TRightMngr
        /// constructor returns. A SqlException is logged and the next address is tried; any other
        /// exception type propagates. If all three attempts fail, m_cnkiRight stays null.
        /// </summary>
        protected void GetUserRightObj()
        {
            string sItem;
            for (int k = 0; k < 3; k++)
            {
                sItem = GetUserServerIP(k);
                try
                {
                    m_cnkiRight = new TRightMngr(sItem);
                }
                catch (System.Data.SqlClient.SqlException eException)
                {
                    // The field is reset because the loop's exit test reads it.
                    m_cnkiRight = null;
                    GetCatchLogString(eException);
                }
                if (m_cnkiRight != null)
                    break;
            }
        }

        /// <summary>
        /// Works like GetUserRightObj, but takes its addresses from the base-class GetGuestServerIP
        /// list.
        /// </summary>
        protected void GetGuestRightObj()
        {
            string strGuest;
            for (int k = 0; k < 3; k++)
            {
                strGuest = GetGuestServerIP(k);
                try
                {
                    m_cnkiRight = new TRightMngr(strGuest);
                }
                catch (System.Data.SqlClient.SqlException eException)
                {
                    m_cnkiRight = null;
                    GetCatchLogString(eException);
                }
                if (m_cnkiRight != null)
                    break;
            }
        }

        /// <summary>
	    ///用户登录 
	    /// </summary>
        /// <param name="strUserName">用户名</param>
        /// <param name="strPsw">密码</param>
        /// <param name="bPersonality">登录时是否同时检查用户个人信息</param>
        /// <returns>成功-登录ID，失败-负数</returns>
        public int UserLogin(string strUserName, string strPsw, out bool bPersonality)
        {
            // The name is stored before connecting and then cleared on every failure path below,
            // so the UserName getter never keeps a name whose login did not succeed.
            m_strUserName = strUserName;
            m_strPassword = strPsw;

            // The IP is refreshed on every call, replacing any value assigned through
            // UserClientIP.
            m_strUserIp = this.GetUserIp();
            int iFlag = -1;
            bPersonality = false;
            try
            {
                // An existing manager is reused, so repeated logins share the same rights object
                // and server connection.
                if (m_cnkiRight == null)
                    GetUserRightObj();
                // With no reachable rights server the method returns -1 without touching the
                // cookie, and forgets the attempted name.
                if (m_cnkiRight == null)
                {
                    m_strUserName = null;
                    return iFlag;
                }
                // A session that is already online is logged out first, so a new login replaces
                // it. IsUserOnLine returns false if its own query throws a SqlException.
                if (IsUserOnLine(true))
                    m_cnkiRight.UserLogout();
                // A value of 1 or more means success. bPersonality starts false and keeps whatever
                // the manager writes into it.
                iFlag = m_cnkiRight.UserLogin(m_strUserName, m_strPassword, m_strUserIp, ref bPersonality);
                if (iFlag >= 1)
                {
                    // This refreshes the cached login ID from the manager, and that same ID
                    // becomes the LID cookie value.
                    string strSession = this.GetUserLoginID();
                    m_bPersonality = bPersonality;
                    this.SetCookieValue("LID", strSession);
                }
                else
                {
                    // On a failed login the cached name is dropped, so a later UserName read goes
                    // back to the manager.
                    m_strUserName = null;
                    this.UserName = null;
                }
            }
            catch (System.Data.SqlClient.SqlException eException)
            {
                // The method returns iFlag as it stood when the exception was thrown, which is -1
                // if the manager's login call had not returned yet.
                m_strUserName = null;
                GetCatchLogString(eException);
            }
            return iFlag;
        }

        /// <summary>
        ///用户登录 
        /// </summary>
        /// <param name="strUserName">用户名</param>
        /// <param name="strPsw">密码</param>
        /// <returns>成功-登录ID，失败-负数</returns>
        public int UserLogin(string strUserName, string strPsw)
        {
            // Convenience overload that throws away the personality flag.
            int iRet;
            bool bPersonality = false;
            iRet = this.UserLogin(strUserName, strPsw, out bPersonality);
            return iRet;
        }

        /// <summary>
        ///用户个人通行证号登录 
        /// </summary>
        /// <param name="bPersonality">登录时是否同时检查用户个人信息</param>
        /// <param name="UserIdenID">通行证ID</param>
        /// <returns>成功-登录ID，失败-负数</returns>
        public int UserLogin(string UserIdenID, out bool bPersonality)
        {
            // Passport-ID login. Unlike the name/password form, it does not log out an existing
            // session first and does not set the cached user name on success. It returns -1 when
            // no rights server could be reached.
            int iFlag = -1;
            bPersonality = false;
            try
            {
                if (m_cnkiRight == null)
                    GetUserRightObj();
                if (m_cnkiRight != null)
                {
                    // The IP is refreshed only after a manager exists.
                    m_strUserIp = this.GetUserIp();
                    
                    iFlag = m_cnkiRight.UserLogin(UserIdenID, m_strUserIp, ref bPersonality);
                    if (iFlag >= 1)
                    {
                        string strSession = this.GetUserLoginID();
                        m_bPersonality = bPersonality;
                        this.SetCookieValue("LID", strSession);
                    }
                    else
                    {
                        m_strUserName = null;
                        this.UserName = null;
                    }
                }
            }
            catch (System.Data.SqlClient.SqlException eException)
            {
                // On a SqlException the cached user name is left untouched, unlike the
                // name/password overload.
                GetCatchLogString(eException);
                return iFlag;
            }
            return iFlag;
        }

        /// <summary>
        ///产品登录（有些产品用通用登录不能连接）
        /// </summary>
        /// <param name="strProduct">产品名称</param>
        /// <returns>成功1，失败0 -1</returns>
        public int ProductLogin(string strProduct)
        {
            // Returns -1 for an empty product, and 0 when no manager exists. This method never
            // creates the manager itself.
            if (strProduct == null || strProduct == "")
                return -1;
            int iRet = 0;
            if (m_cnkiRight != null)
            {
                iRet = m_cnkiRight.ProductLogin(strProduct);
            }
            return iRet;
        }

        /// <summary>
        ///获取用户对指定数据库的权限
        /// </summary>
        /// <param name="strDbName">产品名称</param>
        /// <returns>成功返回权限描述,"":无权限，null失败</returns>
        public string GetUserValidRight(string strDbName)
        {
            // An empty database name gives "", the same value that means "no right". A null result
            // means there is no manager.
            if (strDbName == null || strDbName == "")
                return "";

            string strRight = null;
            if (m_cnkiRight != null)
            {
                strRight = m_cnkiRight.get_ValidProducts(strDbName);
            }
            return strRight;

        }

        /// <summary>
        ///游客登录
        /// </summary>
        /// <returns>成功-登录ID，失败-负数</returns>
        public int GuestLogin()
        {
            //赋予用户的ip地址或机器的IP地址
            m_strUserIp = this.GetUserIp();
            //进行登录
            int iFlag = -1;
            try
            {
                // The guest login also creates its manager through GetUserRightObj, the user
                // server list.
                if (m_cnkiRight == null)
                    GetUserRightObj();
                if (m_cnkiRight != null)
                {
                    // Any session that is currently online is logged out before the guest login.
                    if (IsUserOnLine(true))
                        m_cnkiRight.UserLogout();
                    iFlag = m_cnkiRight.GuestLogin(m_strUserIp);
                    if (iFlag >= 1)
                    {
                        //登录成功，取出登录标识
                        string strSession = GetUserLoginID();
                    }
                    // When a manager exists, the result is returned from here. The return at the
                    // end is reached only when no manager exists or a SqlException was caught, and
                    // both of those give -1.
                    return iFlag;
                }

            }
            catch (System.Data.SqlClient.SqlException eException)
            {
                GetCatchLogString(eException);
            }
            return iFlag;

        }

        /// <summary>
        ///获取登录ID
        /// </summary>
        /// <returns>登录ID</returns>
        public string GetUserLoginID()
        {
            // Each call refreshes the cached ID. Without a manager the method returns null but
            // leaves the cached m_strUserId as it was.
            if (m_cnkiRight != null)
            {
                m_strUserId = m_cnkiRight.UserIdenID;
                return m_strUserId;
            }
            return null;
        }

        /// <summary>
        ///检测是否为游客
        /// </summary>
        /// <returns> true验证成功，false验证失败</returns>
        public bool IsGusestLogin()
        {
            // is_Guest returning 0 means a registered user, and any other value means a guest.
            // With no manager the method also reports a guest.
            int iFlag = -1;
            if (m_cnkiRight != null)
            {
                iFlag = m_cnkiRight.is_Guest();
                if (iFlag == 0)
                    return false;
                else
                    return true;
            }
            return true;
        }

        /// <summary>
        ///验证用户是否已经登录
        /// </summary>
        /// <returns> true验证成功，false验证失败</returns>
        public bool IsUserOnLine(bool isQuery)
        {
            try
            {
                // Returns false when there is no manager, when the manager says the user is
                // offline, or when a SqlException is caught and logged. Other exception types
                // propagate.
                if (m_cnkiRight != null && m_cnkiRight.isOnLine(IsGusestLogin(), isQuery))
                {
                    return true;
                }
            }
            catch (System.Data.SqlClient.SqlException eException)
            {
                this.GetCatchLogString(eException);
                return false;
            }
            return false;
        }

        /// <summary>
        ///验证用户是否已经登录
        /// </summary>
        /// <returns> true验证成功，false验证失败</returns>
        public bool IsUserOnLine(bool isQuery, string UserIP)
        {
            // An empty IP is replaced with a fresh GetUserIp result, not with the cached
            // m_strUserIp.
            if (UserIP == null || UserIP == "")
                UserIP = GetUserIp();
            try
            {
                if (m_cnkiRight != null && m_cnkiRight.isOnLine(IsGusestLogin(), isQuery, UserIP))
                {
                    return true;
                }
            }
            catch (System.Data.SqlClient.SqlException eException)
            {
                this.GetCatchLogString(eException);
                return false;
            }
            return false;
        }

        /// <summary>
        ///退出登录
        /// </summary>
        /// <returns>无返回值</returns>
        public void UserLogout()
        {
            // The LID cookie is blanked only when a manager exists. The cached name, ID and
            // personality flag are left as they are.
            if (m_cnkiRight != null)
            {
                m_cnkiRight.UserLogout();
                this.SetCookieValue("LID", "");
            }
        }

        /// <summary>
        ///根据服务名称查询用户的服务类型
        /// </summary>
        public int GetServiceRightByName(string ServiceName)
        {
            // Returns 0 when there is no manager, and otherwise the manager's service type for the
            // given name.
            int i = 0;
            if (m_cnkiRight != null)
            {
                i = m_cnkiRight.get_ServiceType(ServiceName);
            }
            return i;
        }

        /// <summary>
        ///向图书情报系统写导航日志 
        /// </summary>
        /// <param name="ObjectName">导航对象</param>
        /// <param name="ObjectDescript">导航描述</param>
        /// <param name="NaviType">导航类型</param>
        /// <param name="ProductID">产品ID</param>
        /// <returns>-1:无权限 </returns>
        public int WriteTPINaviLog(string ObjectName, string ObjectDescript, string NaviType, string ProductID)
        {
            // An empty product ID returns -1 before any rights check, the same code as "no right".
            if (ProductID == null || ProductID == "")
                return -1;

            //对参数检查
            if (ObjectName == null) ObjectName = "";
            if (ObjectDescript == null) ObjectDescript = "";
            // A null or empty NaviType falls back to the default. Null object fields become "" so
            // the manager never receives null.
            if (NaviType == null || NaviType == "") NaviType = "导航";

            // The fixed operation type drives both the rights check and the price. NaviType is
            // only passed through to the manager as a label.
            string strOptType = "导航";
            double dSize = 1;
            string strRootID = "";
            int iOp = -1;
            //权限检查，只检查产品权限，不检查操作类型权限
            bool bValid = this.IsOperateTypeValid(ProductID, "", ProductID, strOptType);
            // The product ID serves as both root and product ID in this check. IsOperateTypeValid
            // returns false when there is no manager, and it also logs into the product through
            // the manager as a side effect.
            if (bValid == false)
            {
                return iOp;
            }

            if (m_cnkiRight != null)
            {
                //获取价格
                double dPrice = 0;
                // The discounted unit price is used, and a negative price is clamped to 0. For
                // example, a list price of 2.0 with a 0.5 discount logs 1.0.
                dPrice = this.GetProductOperatePrice(strOptType, "", "", ProductID);
                if (dPrice < 0)
                    dPrice = 0;
                // The operation size is fixed at 1 and no root ID is sent.
                iOp = m_cnkiRight.action_Navi(ObjectName, ObjectDescript, NaviType, ProductID, dPrice, strOptType, dSize, strRootID);
            }
            return iOp;
        }


        /// <summary>
        ///往图书情报系统写检索操作日志 
        /// </summary>
        /// <param name="SearchField">检索字段</param>
        /// <param name="SearchWord">检索词</param>
        /// <param name="SearchType">检索类型</param>
        /// <param name="ProductID">产品ID</param>
        /// <returns>-1,无权限</returns>
        public int WriteTPISearchLog(string SearchField, string SearchWord, string SearchType, string ProductID)
        {
            // Follows the same sequence as WriteTPINaviLog: reject an empty product, default null
            // arguments, check the fixed search operate type, price it, and log it.
            if (ProductID == null || ProductID == "")
                return -1;
            if (SearchField == null) SearchField = "";
            if (SearchWord == null) SearchWord = "";
            if (SearchType == null || SearchType == "") SearchType = "检索";
            string strOptType = "检索";
            double dSize = 1;
            string strRootID = "";
            int iOp = -1;
            // The search is logged only if the product's operate-type list contains the search
            // type.
            bool bValid = this.IsOperateTypeValid(ProductID, "", ProductID, strOptType);
            if (bValid == false)
            {
                return iOp;
            }
            if (m_cnkiRight != null)
            {
                double dPrice = 0;
                // A negative discounted price is clamped to 0 before logging.
                dPrice = this.GetProductOperatePrice(strOptType, "", "", ProductID);
                if (dPrice < 0)
                    dPrice = 0;
                iOp = m_cnkiRight.action_Search(SearchField, SearchWord, SearchType, ProductID, dPrice, strOptType, dSize, strRootID);
            }
            return iOp;
        }

        /// <summary>
        ///往图书情报系统写下载日志 
        /// </summary>
        /// <param  name="ObjectName"> 被下载对象名称</param>
        /// <param  name="ObjectSize"> 被下载对象大小</param>
        /// <param  name="ObjectRange"> 被下载对象范围</param>
        /// <param  name="ObjectCount"> 被下载对象计数</param>
        /// <param  name="ObjectDescript"> 被下载对象描述</param>
        /// <param  name="ProductID"> 产品ID</param>
        /// <param  name="DownLoadType"> 下载类型</param>
        /// <returns>-1,无权限</returns>
        public int WriteTPIDownloadLog(string ObjectName, int ObjectSize, string ObjectRange, int ObjectCount, string ObjectDescript, string ProductID, string DownLoadType)
        {
            // The download log uses ObjectCount both as the logged size and as the price
            // multiplier. ObjectSize is passed through unchanged.
            if (ProductID == null || ProductID == "")
                return -1;
            if (ObjectName == null) ObjectName = "";
            if (ObjectRange == null) ObjectRange = "";
            if (ObjectDescript == null) ObjectDescript = "";
            if (DownLoadType == null || DownLoadType == "") DownLoadType = "下载";

            string strOptType = "下载";
            string strRootID = "";
            string strContentID = "";
            // The count becomes the operation size, so 3 objects are logged with size 3.0.
            double dSize = ObjectCount;
            int iOp = -1;

            // Downloads are refused with -1 unless the product's operate types include the
            // download type.
            bool bValid = this.IsOperateTypeValid(ProductID, "", ProductID, strOptType);
            if (bValid == false)
            {
                return iOp;
            }

            if (m_cnkiRight != null)
            {
                //获取价格
                double dPrice = 0;
                dPrice = this.GetProductOperatePrice(strOptType, "", "", ProductID);
                // The discounted unit price is multiplied by the count. For example, 0.5 per
                // object with 3 objects logs 1.5, while a unit price of 0 or less logs 0.
                if (dPrice > 0)
                    dPrice = ObjectCount * dPrice;
                else
                    dPrice = 0;
                iOp = m_cnkiRight.action_Download(strContentID, ObjectName, ObjectSize, ObjectRange, ObjectCount, ObjectDescript, ProductID, DownLoadType, dPrice, strOptType, dSize, strRootID);
            }
            return iOp;
        }
        /// <summary>
        ///往图书情报系统写下载日志 
        /// </summary>
        /// <param  name="ObjectName"> 被下载对象名称</param>
        /// <param  name="ObjectSize"> 被下载对象大小</param>
        /// <param  name="ObjectRange"> 被下载对象范围</param>
        /// <param  name="ObjectCount"> 被下载对象计数</param>
        /// <param  name="dPrice"> 被下载对象单价</param>
        /// <param  name="ObjectDescript"> 被下载对象描述</param>
        /// <param  name="ProductID"> 产品ID</param>
        /// <param  name="DownLoadType"> 下载类型</param>
        /// <returns>-1,无权限</returns>
        public int WriteTPIDownloadLog(string ObjectName, int ObjectSize, string ObjectRange, int ObjectCount, double dPrice, string ObjectDescript, string ProductID, string DownLoadType)
        {
            // This overload uses the caller's price as given. It is neither multiplied by
            // ObjectCount nor clamped, though the rights check still applies.
            if (ProductID == null || ProductID == "")
                return -1;
            if (ObjectName == null) ObjectName = "";
            if (ObjectRange == null) ObjectRange = "";
            if (ObjectDescript == null) ObjectDescript = "";
            if (DownLoadType == null || DownLoadType == "") DownLoadType = "下载";

            string strOptType = "下载";
            string strRootID = "";
            string strContentID = "";
            double dSize = ObjectCount;
            int iOp = -1;

            bool bValid = this.IsOperateTypeValid(ProductID, "", ProductID, strOptType);
            if (bValid == false)
            {
                return iOp;
            }

            if (m_cnkiRight != null)
            {
                // dPrice here is the caller's value exactly as passed in.
                iOp = m_cnkiRight.action_Download(strContentID, ObjectName, ObjectSize, ObjectRange, ObjectCount, ObjectDescript, ProductID, DownLoadType, dPrice, strOptType, dSize, strRootID);
            }
            return iOp;
        }

        /// <summary>
        /// Records a refused download. Unlike the other log writers, it runs no operate-type rights
        /// check, so it logs whenever a manager exists.
        /// </summary>
        public int WriteTurnawayDownloadLog(string ObjectName, int ObjectSize, string ObjectRange, int ObjectCount, string ObjectDescript, string ProductID, string DownLoadType, string Reasion)
        {
            if (ProductID == null || ProductID == "")
                return -1;
            if (ObjectName == null) ObjectName = "";
            if (ObjectRange == null) ObjectRange = "";
            if (ObjectDescript == null) ObjectDescript = "";
            if (DownLoadType == null || DownLoadType == "") DownLoadType = "下载";

            string strOptType = "下载";
            int iOp = -1;

            if (m_cnkiRight != null)
            {
                //获取价格
                double dPrice = 0;
                // The price is worked out as for WriteTPIDownloadLog: discounted unit price times
                // ObjectCount, or 0 when the unit price is not positive.
                dPrice = this.GetProductOperatePrice(strOptType, "", "", ProductID);
                if (dPrice > 0)
                    dPrice = ObjectCount * dPrice;
                else
                    dPrice = 0;

                // The caller's reason string is passed through unchanged. The result is -1 only if
                // no manager exists, or if the manager itself returns -1.
                iOp = m_cnkiRight.action_TurnawayDownload(ObjectName, ObjectSize, ObjectRange, ObjectCount, ObjectDescript, ProductID, DownLoadType, dPrice, Reasion);
            }
            return iOp;
        }

        /// <summary>
        ///向图书情报系统写浏览日志 
        /// </summary>
        /// <param  name="ObjectName"> 被浏览对象名称</param>
        /// <param  name="ObjectDescript"> 被浏览对象描述</param>
        /// <param  name="ProductID"> 产品ID</param>
        /// <param  name="BrowseType"> 浏览类型</param>
        /// <returns>-1,无权限</returns>
        public int WriteTPIBrowseLog(string ObjectName, string ObjectDescript, string ProductID, string BrowseType)
        {
            // Follows the same sequence as the navigation log, using the fixed browse operate type
            // and a size of 1.
            if (ProductID == null || ProductID == "")
                return -1;
            //对参数检查
            if (ObjectName == null) ObjectName = "";
            if (ObjectDescript == null) ObjectDescript = "";
            if (BrowseType == null || BrowseType == "") BrowseType = "浏览";
            string strOptType = "浏览";
            string strRootID = "";
            double dSize = 1;
            int iOp = -1;
            // A browse is logged only when the product lists the browse operate type.
            bool bValid = this.IsOperateTypeValid(ProductID, "", ProductID, strOptType);
            if (bValid == false)
            {
                return iOp;
            }
            if (m_cnkiRight != null)
            {
                //获取价格
                double dPrice = 0;
                // A negative discounted price becomes 0 before the browse is logged.
                dPrice = this.GetProductOperatePrice(strOptType, "", "", ProductID);
                if (dPrice < 0)
                    dPrice = 0;
                iOp = m_cnkiRight.action_Browse(ObjectName, ObjectDescript, ProductID, BrowseType, dPrice, strOptType, dSize, strRootID);
            }
            return iOp;
        }

        /// <summary>
        ///写用户其他操作信息（例如检索策略，用户更改密码）
        /// </summary>
        /// <param name="ObjectName">被操作对象名称</param>
        /// <param name="ObjectSize">被操作对象大小</param>
        /// <param name="ObjectRange"  > 被操作对象范围</param>
        /// <param name="ObjectCount"  > 被操作对象计数</param>
        /// <param name="ObjectDescript">被操作对象描述</param>
        /// <param name="ProductID">     产品ID</param>
        /// <param name="DownLoadType">操作类型</param>
        /// <param name="OperateName">  操作名称</param>
        /// <param name="TotalSize">用户自定义的操作总量</param>
        /// <param name="IntegralType"> 库中终端用户操作对应的积分类型：浏览、搜索、下载、打印、邮寄、阅读、购买</param>
        /// <returns>-1,无权限</returns>
        public int WriteTPIOtherLog(string ObjectName, int ObjectSize, string ObjectRange, int ObjectCount, string ObjectDescript, string ProductID, string DownLoadType, string OperateName, double TotalSize, string IntegralType)
        {
            // No rights check is made and nothing is priced. The method returns 0 whenever the
            // product ID is non-empty, whether or not anything was logged.
            if (ProductID == null || ProductID == "")
                return -1;

            //对参数检查
            if (ObjectName == null) ObjectName = "";
            if (ObjectRange == null) ObjectRange = "";
            if (ObjectDescript == null) ObjectDescript = "";
            // Only null gets a default here. An empty DownLoadType or OperateName is passed on as
            // "", unlike the other log writers.
            if (DownLoadType == null) DownLoadType = "下载";
            if (OperateName == null) OperateName = "其他";
            if (IntegralType == null) IntegralType = "";

            double dPrice = 0;

            if (m_cnkiRight != null)
            {
                // The manager's result is not checked, and TotalSize goes through as the caller's
                // own operation total.
                m_cnkiRight.action_OtherOpeate(ObjectName, ObjectSize, ObjectRange, ObjectCount, ObjectDescript, ProductID, DownLoadType, dPrice, OperateName, TotalSize, IntegralType);
            }
            return 0;
        }

        /// <summary>
        ///获取用户余额；
        /// </summary>
        /// <param name="RootID">父账户号</param>
        /// <param name="userTicket">用户抵价券</param>
        /// <returns exception="应该为0，如果为1，表示需要删除cookies">返回用户余额,</returns>
        public double GetUserBanlance(string RootID, out double userTicket)
        {
            // A null root ID becomes "". With no manager, both the balance and the voucher amount
            // come back as 0.
            if (RootID == null)
            {
                RootID = "";
            }
            userTicket = 0;
            double dMoney = 0;

            if (m_cnkiRight != null)
            {
                dMoney = m_cnkiRight.get_UserCurBalance(RootID, ref userTicket);

            }

            return dMoney;

        }
        /// <summary>
        ///获取登录的用户名
        /// </summary>
        /// <returns>成功返回字符串，失败null</returns>
        public string GetUserName()
        {
            // Reads the name straight from the manager, with no caching and no online check,
            // unlike the UserName property.
            string strUser = null;
            if (m_cnkiRight != null)
            {
                strUser = m_cnkiRight.UserName;
            }
            return strUser;

        }

        /// <summary>
        ///查询是否计费用户
        /// </summary>
        /// <returns>成功返回权限，失败-1</returns>
        public int IsChargeUser()
        {
            // Returns -1 when there is no manager, and otherwise the manager's UserFeeFlag.
            int iFlag = -1;
            if (m_cnkiRight != null)
            {
                iFlag = m_cnkiRight.UserFeeFlag;
            }
            return iFlag;
        }

        public string GetUserCustomData(string Key, out string Value)
        {
            Value = null;
            return Value;
        }

        public int SetUserCustomData(string Key, string Value)
        {
            int iReturn = -1;
            return iReturn;
        }

        /// <summary>
        ///获取用户对某产品的优惠价;
        /// </summary>
        /// <param name="OperateType">操作类型</param>
        /// <param name="RootID">    父账户号</param>
        /// <param name="ParentID">  父产品代码</param>
        /// <param name="ProductID">子产品代码</param>
        /// <param name="DisCount">  折扣</param>
        /// <returns>成功返回用户价格，失败返回0.0</returns>
        public double GetProductDisCountAndPrice(string OperateType, string RootID, string ParentID, string ProductID, out double DisCount)
        {
            // Returns the undiscounted price and reports the discount separately through DisCount,
            // so the caller applies it.
            double dMoney = 0.0;
            //必要的参数检查
            bool bTicket = false;
            bool bReplace = false;

            DisCount = 0.0;
            // The method gives up only when all three IDs are empty, and in that case DisCount is
            // 0.
            if (RootID == null || RootID == "")
                if (ParentID == null || ParentID == "")
                    if (ProductID == null || ProductID == "")
                        return dMoney;

            // An empty root ID falls back to the product ID, which can itself be empty when only
            // ParentID was given.
            if (RootID == null || RootID == "")
                RootID = ProductID;
            if (OperateType == null)
                return dMoney;

            // The discount is set to 1.0 before the call, so with no manager the result is a price
            // of 0 and a discount of 1.0.
            DisCount = 1.0;
            //获取价格
            if (m_cnkiRight != null)
            {
                // The voucher and replacement flags the manager writes back are discarded.
                dMoney = m_cnkiRight.get_Price(OperateType, RootID, ParentID, ProductID, ref bTicket, ref bReplace, ref DisCount);

            }
            return dMoney;

        }

        /// <summary>
        ///获取用户对某产品的价格
        /// </summary>
        /// <param name="OperateType">操作类型</param>
        /// <param name="RootID">父账户号</param>
        /// <param name="ParentID">父产品代码</param>
        /// <param name="ProductID">子产品代码</param>
        /// <returns>成功返回用户价格，失败返回0.0</returns>
        private double GetProductOperatePrice(string OperateType, string RootID, string ParentID, string ProductID)
        {
            // Returns the price already multiplied by the discount. Unlike
            // GetProductDisCountAndPrice, an empty RootID is passed on as "" rather than replaced
            // by ProductID.
            double dMoney = 0.0;
            double dDiscount = 1.0;
            //必要的参数检查
            if (RootID == null || RootID == "")
                if (ParentID == null || ParentID == "")
                    if (ProductID == null || ProductID == "")
                        return dMoney;
            if (OperateType == null)
                return dMoney;
            //获取价格
            if (m_cnkiRight != null)
            {
                bool Ticket = false;
                bool Replace = false;
                dMoney = m_cnkiRight.get_Price(OperateType, RootID, ParentID, ProductID, ref Ticket, ref Replace, ref dDiscount);
                // For example, a price of 10 with a discount of 0.8 gives 8. If the manager leaves
                // the discount at its starting value of 1.0, the price is unchanged.
                dMoney = dMoney * dDiscount;
            }
            return dMoney;

        }

        /// <summary>
        ///获取用户通过ProductId获取操作类型
        /// </summary>
        /// <param name="RootID">父账户号</param>
        /// <param name="ParentID">父产品代码</param>
        /// <param name="ProductID">子产品代码</param>
        /// <returns>成功返回字符串，失败null</returns>
        private string GetOperateType(string RootID, string ParentID, string ProductID)
        {
            // Returns null when all three IDs are empty or there is no manager; otherwise it
            // returns the manager's operate-type string as given.
            if (RootID == null || RootID == "")
                if (ParentID == null || ParentID == "")
                    if (ProductID == null || ProductID == "")
                        return null;
            string strRet = null;
            if (m_cnkiRight != null)
            {
                strRet = m_cnkiRight.getOperateType(RootID, ParentID, ProductID);

            }
            return strRet;

        }

        /// <summary>
        ///检查用户某个产品是否有某种操作类型的权限
        /// </summary>
        /// <param name="RootID">父账户号</param>
        /// <param name="ParentID">父产品代码</param>
        /// <param name="ProductID">子产品代码</param>
        /// <param name="OperateType">操作类型</param>
        /// <returns>有权限返回true，没有权限返回false</returns>
        public bool IsOperateTypeValid(string RootID, string ParentID, string ProductID, string OperateType)
        {
            // Returns false when the root, parent and product IDs are all empty.
            if (RootID == null || RootID == "")
                if (ParentID == null || ParentID == "")
                    if (ProductID == null || ProductID == "")
                        return false;

            // An empty root ID falls back to the product ID, as in GetProductDisCountAndPrice.
            if (RootID == null || RootID == "")
                RootID = ProductID;
            string strRet = null;
            if (m_cnkiRight != null)
            {
                int iOp = -1;
                // The product login must run before the operate-type query. Only a result of -1
                // blocks the query; 0 still lets it go ahead.
                iOp = m_cnkiRight.ProductLogin(ProductID);
                if (iOp != -1)
                {
                    strRet = m_cnkiRight.getOperateType(RootID, ParentID, ProductID);
                }
            }
            // A null result, meaning no manager or a failed product login, and the string "-1"
            // both count as no right.
            if (strRet == null || strRet == "-1")
                return false;
            // This is a substring test. An operate-type list that contains "下载" anywhere passes a
            // "下载" check, an empty OperateType passes any non-"-1" list, and a null OperateType
            // makes IndexOf throw ArgumentNullException.
            if (strRet.IndexOf(OperateType, 0) >= 0)
                return true;
            return false;
        }

        /// <summary>
        ///通过用户的记录集来获取产品编码
        /// </summary>
        /// <param name="QueryId">查询ID</param>
        /// <param name="lRecNo">记录号</param>
        /// <returns>成功返回字符串，失败null</returns>
        public string GetRecordProductId(string QueryId, int lRecNo)
        {
            // Finds the query's record set through the TPI globals. It returns null if either the
            // globals or the record set is missing, and otherwise hands off to the record-set
            // overload.
            CTpiGlobals tpi = GetTpiGlobals();
            if (tpi == null)
                return null;

            TPI.RecordSet rs = tpi.GetRecordSetFromQueryID(QueryId);
            if (rs == null)
                return null;

            return GetRecordProductId(rs, lRecNo);
        }

        /// <summary>
        ///从表名获取代码
        /// </summary>
        /// <param name="strTableName">表名</param>
        /// <returns>成功代码，失败null</returns>
        public string GetCodeFromTableName(string strTableName)
        {
            // The system lookup table is loaded on first use. If it is still missing after
            // InitMemTable, the method returns null.
            DataTable dt = this.GetMemTable(SysTableName);

            if (dt == null)
            {
                this.InitMemTable(SysTableName);
                dt = this.GetMemTable(SysTableName);

                if (dt == null)
                    return null;
            }
            // Single quotes are doubled, as DataTable.Select filter syntax requires, so ab'c
            // becomes the filter literal 'ab''c'. A null name matches the empty prefix.
            string filstr = "数据库前缀='" + (strTableName == null ? "" : strTableName.Replace("'", "''")) + "'";
            DataRow[] dr;

            dr = dt.Select(filstr);
            string strCode = null;
            // If several rows match, the last one wins. No match returns null, and a DBNull code
            // becomes "" through ToString.
            for (int i = 0; i < dr.GetLength(0); i++)
            {
                strCode = dr[i]["代码"].ToString();
            }
            return strCode;

        }
    
        /// <summary>
        /// Looks up the code by the view column instead of the database prefix, with the same lazy
        /// table load, quote escaping and last-match rule as GetCodeFromTableName.
        /// </summary>
        public string GetCodeFromViewName(string strViewName)
        {
            DataTable dt = this.GetMemTable(SysTableName);

            if (dt == null)
            {
                this.InitMemTable(SysTableName);
                dt = this.GetMemTable(SysTableName);

                if (dt == null)
                    return null;
            }
            string filstr = "视图='" + (strViewName == null ? "" : strViewName.Replace("'", "''")) + "'";
            DataRow[] dr;

            dr = dt.Select(filstr);
            string strCode = null;
            for (int i = 0; i < dr.GetLength(0); i++)
            {
                strCode = dr[i]["代码"].ToString();
            }
            return strCode;

        }

        /// <summary>
        ///通过用户的记录集来获取产品编码
        /// </summary>
        /// <param name="rst">记录集</param>
        /// <param name="lRecNo">记录号</param>
        /// <returns>成功返回字符串，失败null</returns>
        public string GetRecordProductId(TPI.RecordSet rst, int lRecNo)
        {
            // Moves to the record, reads its table name, logs into the matching product, and then
            // uses the manager's rights field names to pick the product ID with the longest
            // operate-type list. It returns null at any failing step.
            if (rst == null)
                return null;
            string strTableName = null;
            // If Move fails, the table name stays null and the method returns null.
            if (rst.Move(lRecNo))
                strTableName = rst.GetRecordTableName();
            if (strTableName == null)
                return null;
            //获取库代码
            string strCode = null;
            // A table with no lookup code continues with an empty code.
            strCode = this.GetCodeFromTableName(strTableName);
            if (strCode == null)
                strCode = "";

            //在权限中登录获取权限
            //宏展根库的库名带有前缀，所以连接库时要加入它的库代码

            //通过权限动态获取权限表名

            bool bRight = false;
            string sFieldName = null;
            string strProductFlag = null;
            if (m_cnkiRight != null)
            {
                strProductFlag = "";
                // Builds the product login key. Table ABC; with code X gives ABC;X. Table ABC with
                // code X also gives ABC;X. Table ABC with code ABC, or with an empty code, gives
                // ABC;.
                if (strTableName.EndsWith(";"))
                    strProductFlag = strTableName + strCode;
                else
                    if (strTableName != strCode)
                        strProductFlag = strTableName + ";" + strCode;
                    else
                        strProductFlag = strTableName + ";";
                // Only a result of exactly 1 counts as access. Any other value ends the lookup
                // with null.
                if (m_cnkiRight.ProductLogin(strProductFlag) == 1)
                {
                    bRight = true;
                    // The manager returns a semicolon-separated list of rights field names, or
                    // "-1", which is treated as none.
                    sFieldName = m_cnkiRight.getFieldName(strTableName);
                    if (sFieldName == "-1")
                        sFieldName = "";
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }

            //如果取到的权限为系统参数表名则直接返回
            //根据需求，如果取到产品表名则返回（库前缀+产品代码）
            if (sFieldName == "" || sFieldName == ";")
            {
                // With no field names, the lookup code is returned, or else the table name.
                if (strCode != null && strCode != "")
                    return strCode;
                if (strTableName != null && strTableName != "")
                    return strTableName;
            }

            //取出产品编码
            string strNaviId = null;
            // A trailing semicolon is added so Split always yields one empty last element. The
            // loop bound is the upper index, so that element is skipped. For example, F1;F2
            // becomes F1;F2;, splits into F1, F2 and "", and the loop visits the first two.
            if (!sFieldName.EndsWith(";"))
                sFieldName = sFieldName + ";";
            // The record set caches the same fields, given as a comma list such as F1,F2,.
            string strFieldCache = sFieldName.Replace(";", ",");
            rst.SetCacheFields(strFieldCache);

            string[] sFieldArray = null;
            char[] cSplitArray = { ';' };
            sFieldArray = sFieldName.Split(cSplitArray);
            int iCount = sFieldArray.GetUpperBound(0);
            string strOneField = null;
            string strFieldValue = null;
            string strLongestType = "";
            for (int i = 0; i < iCount; i++)
            {
                strOneField = sFieldArray[i];
                if (strOneField == null || strOneField == "")
                    continue;
                // A field whose value is null adds no candidates.
                strFieldValue = rst.GetValue(strOneField);
                if (strFieldValue != null)
                {
                    // Each field value can hold several semicolon-separated IDs, and the same
                    // trailing-semicolon rule skips the empty last piece.
                    if (!strFieldValue.EndsWith(";"))
                        strFieldValue = strFieldValue + ";";

                    string[] sFieldValArray = null;
                    char[] cSplitArray2 = { ';' };
                    sFieldValArray = strFieldValue.Split(cSplitArray2);
                    int iCount2 = sFieldValArray.GetUpperBound(0);
                    string strTemID = "";
                    string strOperateType = "";
                    for (int j = 0; j < iCount2; j++)
                    {
                        // Every path that reaches this loop set bRight at the successful
                        // ProductLogin, so the candidate is the table name, an underscore, and the
                        // value. For example, table ABC and value 12 give ABC_12.
                        if (bRight == true)
                            strTemID = strTableName + "_" + sFieldValArray[j];
                        else
                            strTemID = strCode + "_" + sFieldValArray[j];
                        // The table name is passed as both the root and the parent. The candidate
                        // whose non-empty operate-type string is longest wins, and a tie keeps the
                        // earlier one; for example, 浏览;下载 beats 浏览.
                        strOperateType = m_cnkiRight.getOperateType(strTableName, strTableName, strTemID);
                        if (strOperateType != null && strOperateType != "" && strOperateType.Length > strLongestType.Length)
                        {
                            strLongestType = strOperateType;
                            strNaviId = strTemID;
                        }
                    }
                }
            }
            // Trailing semicolons are trimmed from the winner. The result is null when no
            // candidate had any operate type.
            if (strNaviId != null && strNaviId != "")
                strNaviId = strNaviId.TrimEnd(';');
            return strNaviId;
        }

        /// <summary>
        ///只获取测绘的数字图书的内置id
        /// </summary>
        /// <param name="rst">记录集</param>
        /// <returns>成功返回字符串，失败null</returns>
        private string GetCdmdDoctorCode(string strTableName, TPI.RecordSet rst)
        {
           return null;
        }

        /// <summary>
        ///通过用户的记录集来获取产品编码
        /// </summary>
        /// <param name="rst">记录集</param>
        /// <param name="lRecNo">记录号</param>
        /// <param name="TableName">表名</param>
        /// <returns>成功返回字符串，失败null</returns>
        public string GetRecordProductId(TPI.RecordSet rst, int lRecNo, string TableName)
        {
            // Like the two-argument overload, but the caller supplies the table name. Move is not
            // called, so values come from whatever record rst is currently on.
            if (rst == null)
                return null;
            string strTableName = TableName;
            if (strTableName == null)
                return null;
            //获取库代码
            string strCode = null;
            strCode = this.GetCodeFromTableName(strTableName);
            // A table with no lookup code continues with an empty code, and that affects the
            // product login key built next.
            if (strCode == null)
                strCode = "";

            //在权限中登录获取权限
            //宏展根库的库名带有前缀，所以连接库时要加入它的库代码

            //通过权限动态获取权限表名

            bool bRight = false;
            string sFieldName = null;
            string strProductFlag = null;
            if (m_cnkiRight != null)
            {
                strProductFlag = "";
                // The login key is built with the same three cases as the two-argument overload.
                if (strTableName.EndsWith(";"))
                    strProductFlag = strTableName + strCode;
                else
                    if (strTableName != strCode)
                        strProductFlag = strTableName + ";" + strCode;
                    else
                        strProductFlag = strTableName + ";";
                // Anything other than exactly 1 from the product login returns null.
                if (m_cnkiRight.ProductLogin(strProductFlag) == 1)
                {
                    bRight = true;
                    sFieldName = m_cnkiRight.getFieldName(strTableName);
                    if (sFieldName == "-1")
                        sFieldName = "";
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }

            //如果取到的权限为系统参数表名则直接返回
            //根据需求，如果取到产品表名则返回（库前缀+产品代码）
            if (sFieldName == "" || sFieldName == ";")
            {
                if (strCode != null && strCode != "")
                    return strCode;
                if (strTableName != null && strTableName != "")
                    return strTableName;
            }

            //取出产品编码
            string strNaviId = null;
            // The field list is normalized to end in a semicolon, so the loop bound skips the
            // empty last element.
            if (!sFieldName.EndsWith(";"))
                sFieldName = sFieldName + ";";
            string strFieldCache = sFieldName.Replace(";", ",");
            rst.SetCacheFields(strFieldCache);

            string[] sFieldArray = null;
            char[] cSplitArray = { ';' };
            sFieldArray = sFieldName.Split(cSplitArray);
            int iCount = sFieldArray.GetUpperBound(0);
            string strOneField = null;
            string strFieldValue = null;
            string strLongestType = "";
            for (int i = 0; i < iCount; i++)
            {
                strOneField = sFieldArray[i];
                if (strOneField == null || strOneField == "")
                    continue;
                strFieldValue = rst.GetValue(strOneField);
                if (strFieldValue != null)
                {
                    if (!strFieldValue.EndsWith(";"))
                        strFieldValue = strFieldValue + ";";
                    // Unlike the two-argument overload, the ### and $$$ markers are stripped
                    // before splitting. For example, 12###;34 becomes 12;34; and yields the IDs 12
                    // and 34.
                    strFieldValue = strFieldValue.Replace("###", "").Replace("$$$", "");
                    string[] sFieldValArray = null;
                    char[] cSplitArray2 = { ';' };
                    sFieldValArray = strFieldValue.Split(cSplitArray2);
                    int iCount2 = sFieldValArray.GetUpperBound(0);
                    string strTemID = "";
                    string strOperateType = "";
                    for (int j = 0; j < iCount2; j++)
                    {
                        if (bRight == true)
                            strTemID = strTableName + "_" + sFieldValArray[j];
                        else
                            strTemID = strCode + "_" + sFieldValArray[j];
                        // As in the other overload, the candidate with the longest non-empty
                        // operate-type string wins.
                        strOperateType = m_cnkiRight.getOperateType(strTableName, strTableName, strTemID);
                        if (strOperateType != null && strOperateType != "" && strOperateType.Length > strLongestType.Length)
                        {
                            strLongestType = strOperateType;
                            strNaviId = strTemID;
                        }
                    }
                }
            }
            if (strNaviId != null && strNaviId != "")
                strNaviId = strNaviId.TrimEnd(';');
            return strNaviId;
        }


        /// <summary>
        ///得到最后的错误信息
        /// </summary>
        /// <returns>成功字符串，失败null</returns>
        public string GetLastError()
        {
            // Returns "" rather than null when there is no manager.
            string strError = "";
            if (m_cnkiRight != null)
            {
                strError = m_cnkiRight.getErrorMessage();

            }
            return strError;
        }
        /// <summary>
        ///检查是否重复下载
        /// </summary>
        /// <param name="ProductID">产品ID</param>
        /// <param name="ObjectName">被下载对象的编码（例如篇名指向StrContentID; 论文字段指向StrPageId）</param>
        /// <param name="ObjectRange">文件范围</param>
        /// <returns>1重复下载，0不是重复下载</returns>
        public int IsReDownload(string ObjectName, string ObjectRange, string ProductID)
        {
            // Without a manager the download is reported as not repeated (0).
            int iFlag = 0;
            if (m_cnkiRight != null)
            {
                iFlag = m_cnkiRight.is_ReDownLoad(ObjectName, ObjectRange, ProductID);
            }
            return iFlag;
        }

        /// <summary>
        ///检查是否免费用户
        /// </summary>
        /// <param name="AdAddress">广告图片地址</param>
        /// return 0免费用户，1收费用户
        public int isAdvert(out string AdAddress)
        {
            // With no manager the method returns 0 and an empty advert address, the value the
            // summary gives for a free user.
            int iReturn = 0;
            AdAddress = "";
            if (m_cnkiRight != null)
            {
                iReturn = m_cnkiRight.isAdvert(ref AdAddress);
            }
            return iReturn;
        }
        ///<summary>
        ///获取当前用户的在线并发数量
        ///</summary>
        ///
        public int GetUserOnlineCount()
        {
            // Returns 0 both when there is no manager and when reading the count throws any
            // exception.
            int rst = 0;

            try
            {
                if (m_cnkiRight != null)
                    rst = m_cnkiRight.OnlineUserCount;
            }
            catch (Exception e1)
            {
                return rst;
            }
            return rst;
        }

        /// <summary>
        /// Returns null when there is no manager, and otherwise the manager's OnlineUserPass.
        /// </summary>
        public string get_OnlineUserPass()
        {
            string strPass = null;
            if (m_cnkiRight != null)
                strPass = m_cnkiRight.OnlineUserPass;
            return strPass;
        }
        ///<summary>
        ///刷新当前用户的在线状态
        ///</summary>
        ///
        public int RefreshUserOnlineState()
        {
            // Returns 0 when there is no manager or when the refresh throws any exception.
            int rst = 0;

            try
            {
                if (m_cnkiRight != null)
                    rst = m_cnkiRight.RefreshUserOnlineState();
            }
            catch (Exception e1)
            {
                return rst;
            }
            return rst;
        }

        /// <summary>
        /// Returns 0 without a manager; otherwise Flag and RootID are passed straight to the
        /// manager.
        /// </summary>
        public int IsLimitTimes(int Flag, string RootID)
        {
            int iLimitTimes = 0;
            if (m_cnkiRight != null)
            {
                iLimitTimes = m_cnkiRight.is_LimitTimes(Flag, RootID);

            }
            return iLimitTimes;
        }
        /// <summary>
        ///获取登录用户所属机构（只适用于单位用户）
        /// </summary>
        /// <returns>成功返回字符串，失败null</returns>
        public string get_UsersUnit()
        {
            // Returns null when there is no manager, and otherwise the manager's UsersUnit.
            if (m_cnkiRight != null)
            {
                return m_cnkiRight.UsersUnit;
            }
            return null;
        }

        /// <summary>
        ///从上下文中获取产品导航
        /// </summary>
        /// <param name="RootID"> 用户ＩＤ</param>
        /// <param name="KeyStr"> 关键字 </param>
        /// <returns>成功返回字符串，失败null</returns>
        public string get_ValidNavi(string RootID, string KeyStr)
        {
            // Returns null without a manager; otherwise the call goes straight to the manager.
            if (m_cnkiRight != null)
            {
                return m_cnkiRight.get_ValidNavi(RootID, KeyStr);
            }
            return null;
        }
        /// <summary>
        /// 取用户的使用年限
        /// </summary>
        ///<param name="StartTime"> 开始时间 </param>
        ///<param name="EndTime"> 结束时间 </param>
        /// <returns>0为有限次使用,</returns>
        public int get_UserLimitDate(out DateTime StartTime, out DateTime EndTime)
        {
            // Both dates start as the current time, so without a manager the method returns 0 with
            // both set to now.
            StartTime = DateTime.Now;
            EndTime = DateTime.Now;

            if (m_cnkiRight != null)
            {
                return m_cnkiRight.get_UserLimitDate(ref StartTime, ref EndTime);
            }
            return 0;
        }
        /// <summary>
        ///获取用户单位登录转发URL
        /// </summary>
        /// <returns>成功返回字符串，失败null</returns>
        public string GetUserRedirectUrl()
        {
            // Returns null when there is no manager, and otherwise the manager's URL.
            if (m_cnkiRight != null)
                return m_cnkiRight.URL;
            return null;
        }
        /// <summary>
        /// 获取用户的操作权限列表
        /// </summary>
        /// <param name="RootID"> 用户ＩＤ</param>
        /// <param name="strProductName"> 产品名称 </param>
        /// <returns>成功返回字符串，失败null</returns>
        public string GetUserRights(string RootID, out string strProductName)
        {
            // The product name out value stays null when there is no manager.
            strProductName = null;
            if (m_cnkiRight != null)
            {
                return m_cnkiRight.get_UserRights(RootID, ref strProductName);
            }
            return null;
        }

        /// <summary>
        ///获取用户的根帐户号
        /// </summary>
        /// <param name="strProductName"> 产品名称 </param>
        /// <returns>成功返回字符串，失败null</returns>
        public string GetUserRootID(out string strProductName)
        {
            // Returns null and a null product name when there is no manager.
            strProductName = null;
            if (m_cnkiRight != null)
            {
                return m_cnkiRight.get_UserRootID(ref strProductName);
            }
            return null;
        }

        /// <summary>
        /// 获取对远端数据库最近一次操作的错误代码
        /// </summary>
        /// returns: 0: 无错误 负数: 数据库错误 正数: 非数据库错误
        public int GetErrorCode()
        {
            // Without a manager the code is 0, which the summary describes as no error.
            int iCode = 0;
            if (m_cnkiRight != null)
            {
                iCode = m_cnkiRight.getErrorCode();
            }
            return iCode;
        }


        /// <summary>
        /// 获取对远端数据库最近一次操作的错误信息
        /// </summary>
        /// <returns>成功字符串，失败null</returns>
        public string GetErrorMsg()
        {
            // Translates the current error code with the base-class GetErrorMsgbyCode, so with no
            // manager it translates code 0.
            return GetErrorMsgbyCode(GetErrorCode());
        }

        /// <summary>
        /// 获取指定用户登录是否受限
        /// </summary>
        /// <param name="UserName"> 用户姓名</param>
        /// returns: 0: 受限 1: 不受限 1: 非数据库错误
        public int get_UserConlimitFlag(string UserName)
        {
            // An empty user name, a missing manager and any thrown exception all give 0.
            int Result = 0;
            if (UserName == null || UserName == "")
                return Result;
            try
            {
                if (m_cnkiRight != null)
                    Result = m_cnkiRight.get_UserConlimitFlag(UserName);
            }
            catch (Exception e)
            {
                return Result;
            }
            return Result;
        }

        /// <summary>
        ///获取某用户的某产品在线并发数量
        /// </summary>
        /// <param name="UserName"> 用户姓名</param>
        /// returns: -1: 失败 0: 数据库错误 大于0: 正确
        public int get_OnlineUserCount(string UserName, string RootID, out int MaxCount)
        {
            // MaxCount is set to 0 first, so every early return, and any exception, reports a
            // maximum of 0 together with a count of 0.
            int Result = 0;
            MaxCount = 0;
            if (UserName == null || UserName == "" || RootID == null || RootID == "")
                return Result;
            try
            {
                if (m_cnkiRight != null)
                    Result = m_cnkiRight.get_OnlineUserCount(UserName, RootID, ref MaxCount);
            }
            catch (Exception e)
            {
                return Result;
            }
            return Result;
        }

        /// <summary>
        ///获取某用户的在线并发数量
        /// </summary>
        /// <param name="UserName"> 用户姓名</param>
        /// returns: -1: 失败 0: 数据库错误 大于0: 正确
        public int get_OnlineUserCount(string UserName)
        {
            // An empty name, a missing manager and any exception all give 0.
            int Result = 0;
            if (UserName == null || UserName == "")
                return Result;

            try
            {
                if (m_cnkiRight != null)
                    Result = m_cnkiRight.get_OnlineUserCount(UserName);
            }
            catch (Exception e)
            {
                return Result;
            }
            return Result;
        }

        /// <summary>
        ///取用户的使用类型
        /// </summary>
        ///<param name="TypeName">使用类型</param>
        /// <returns>总是为正数；负数表时错误；另外类型48, 49, 50, 51,52返回的TypeName与以前不一样</returns>
        public int GetUserType(out string TypeName)
        {
            // Returns -1 with an empty type name when there is no manager or when the call throws
            // any exception.
            int Type = -1;
            TypeName = "";

            try
            {
                if (m_cnkiRight != null)
                    Type = m_cnkiRight.get_UserType(ref TypeName);
            }
            catch (Exception e)
            {
                TypeName = "";
                return Type;
            }
            return Type;
        }

        /// <summary>
        ///取出IP下的分站编号
        /// </summary>
        /// <returns>分站编号</returns>
        public string GetStationGUID()
        {
            // Returns "" when there is no manager or when reading StationGUID throws any
            // exception.
            string strStationGUID = "";
            try
            {
                if (m_cnkiRight != null)
                    strStationGUID = m_cnkiRight.StationGUID;
            }
            catch (Exception e)
            {
                strStationGUID = "";
                return strStationGUID;
            }
            return strStationGUID;
        }

        /// <summary>
        ///返回是否显示用户余额信息，如果返回1显示，0返回其它（不定义此接口，按显示处理）
        /// </summary>
        /// <param name="RootID">继承的产品编号</param>
        /// <param name="Expenses">显示内容</param>
        /// <returns>成功返回0或１,失败－１</returns>
        public int IsShowBalanceInfo(string RootID, double Expenses)
        {
            // Returns -1 when there is no manager or when the call throws any exception; otherwise
            // RootID and Expenses are passed straight to the manager.
            int iValue = -1;
            try
            {
                if (m_cnkiRight != null)
                    iValue = m_cnkiRight.is_showBalanceInfo(RootID, Expenses);
            }
            catch (Exception e)
            {
                return iValue;
            }
            return iValue;
        }
    }
}
