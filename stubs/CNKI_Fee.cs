// 替身（stand-in）：计费服务器 CNKI_Fee（身份、余额、计费下载）。此处无法获得真正的服务器；余额为 0，只由测试自己设置。
using System.Collections;

namespace CNKI_Fee
{
    /// <summary>
    /// 计费服务器的用户身份
    /// </summary>
    public class CNKI_Fee
    {
        /// <summary>
        /// 用户余额（仅供测试）
        /// </summary>
        public static double Balance = 0;

        private string m_strIdenId = null;
        private bool m_bOnline = false;
        private ArrayList m_Downloads = new ArrayList();
        private int m_nErrorCode = 0;
        private string m_strErrorMsg = "";

        private int SetError(int nCode, string strMsg)
        {
            m_nErrorCode = nCode;
            m_strErrorMsg = strMsg;
            return 0;
        }

        /// <summary>
        /// 在本机的计费服务器上认证身份
        /// </summary>
        public int Init(string strServer, string strIdenId, string strUserIp)
        {
            if (!TPI.Client.IsLocal(strServer))
            {
                return 0;
            }
            if (string.IsNullOrEmpty(strIdenId))
            {
                return SetError(5001, "身份ID为空");
            }
            m_strIdenId = strIdenId;
            m_bOnline = true;
            return 1;
        }

        public bool isOnLine(bool bGuest, bool bQuery)
        {
            return m_bOnline;
        }

        public string UserName
        {
            get { return m_strIdenId; }
        }

        /// <summary>
        /// 计费下载：从余额中扣除费用
        /// </summary>
        public int action_Download(string ServerIP, string ObjectName, int ObjectSize, string ObjectRange, int ObjectCount, string ObjectDescript, string ProductID, string DownLoadType, double Expenses, string IntegralDescript, double IntegralNum, string IntegralUnit)
        {
            if (Expenses > Balance)
            {
                return SetError(5039, "余额不足");
            }
            Balance -= Expenses;
            m_Downloads.Add(ObjectName + "|" + ObjectRange + "|" + ProductID);
            return 1;
        }

        public int is_ReDownLoad(string ObjectName, string ObjectRange, string ProductID)
        {
            return m_Downloads.Contains(ObjectName + "|" + ObjectRange + "|" + ProductID) ? 1 : 0;
        }

        public int UserFeeFlag
        {
            get { return 0; }
        }

        public double get_UserCurBalance(string RootID, ref double userTicket)
        {
            userTicket = 0;
            return Balance;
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
            return m_bOnline && UserName == m_strIdenId ? 1 : 0;
        }

        public int get_OnlineUserCount(string UserName, string RootID, ref int MaxCount)
        {
            MaxCount = 1;
            return get_OnlineUserCount(UserName);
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
