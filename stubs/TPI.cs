// 替身（stand-in）：TPI 全文服务器的客户端。此处无法获得真正的服务器，表数据取自设置 TpiData 所指的 XML 文件。
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace TPI
{
    /// <summary>
    /// 字段信息
    /// </summary>
    public class FieldInfo
    {
        public string Name;
    }

    /// <summary>
    /// TPI 服务器的连接
    /// </summary>
    public class Client
    {
        private static Regex s_SelectSql = new Regex(@"^\s*select\s+(\*|[\w\s,]+?)\s+from\s+(\S+)(\s+where\b(.*))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private DataSet m_Data = null;
        private bool m_bConnected = false;

        /// <summary>
        /// 地址是否为本机
        /// </summary>
        internal static bool IsLocal(string strIP)
        {
            return strIP == "127.0.0.1" || strIP == "localhost" || strIP == "::1";
        }

        public bool Connect(string strIP, int nPort, string strUserName, string strPassword)
        {
            return Connect(strIP, nPort, strUserName, strPassword, null);
        }

        /// <summary>
        /// 连接本机：读入 TpiData 文件中的表
        /// </summary>
        public bool Connect(string strIP, int nPort, string strUserName, string strPassword, string strUserIp)
        {
            m_bConnected = false;
            string strFile = ConfigurationManager.AppSettings["TpiData"];
            if (!IsLocal(strIP) || strFile == null)
            {
                return false;
            }
            try
            {
                m_Data = new DataSet();
                m_Data.ReadXml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, strFile));
                m_bConnected = true;
            }
            catch (Exception e)
            {
            }
            return m_bConnected;
        }

        public bool IsConnected()
        {
            return m_bConnected;
        }

        public bool IsActiveCon()
        {
            return m_bConnected;
        }

        public void Close()
        {
            m_bConnected = false;
        }

        /// <summary>
        /// 执行 SELECT 查询，条件交给 DataTable.Select
        /// </summary>
        public RecordSet OpenRecordSet(string strSQL)
        {
            Match match = s_SelectSql.Match(strSQL);
            if (!m_bConnected || !match.Success || !m_Data.Tables.Contains(match.Groups[2].Value))
            {
                return null;
            }
            DataTable table = m_Data.Tables[match.Groups[2].Value];
            string strFields = match.Groups[1].Value.Trim();
            string[] fields = new string[table.Columns.Count];
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i] = table.Columns[i].ColumnName;
            }
            if (strFields != "*")
            {
                fields = Regex.Split(strFields, @"\s*,\s*");
            }
            // 记录按表中的顺序返回（Mono 的 Select 可能按条件列排序）
            DataRow[] rows = table.Select(match.Groups[4].Value.Trim());
            Array.Sort(rows, (a, b) => table.Rows.IndexOf(a).CompareTo(table.Rows.IndexOf(b)));
            return new RecordSet(table.TableName, fields, rows);
        }

        public int GetFieldCount(string strTableName)
        {
            return m_Data.Tables.Contains(strTableName) ? m_Data.Tables[strTableName].Columns.Count : 0;
        }

        public FieldInfo[] GetTableFieldInfo(string strTableName)
        {
            FieldInfo[] fields = new FieldInfo[GetFieldCount(strTableName)];
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i] = new FieldInfo();
                fields[i].Name = m_Data.Tables[strTableName].Columns[i].ColumnName;
            }
            return fields;
        }
    }

    /// <summary>
    /// 查询结果的记录集
    /// </summary>
    public class RecordSet
    {
        private static long s_lLastHandler = 0;
        private long m_lHandler;
        private string m_strTableName;
        private string[] m_Fields;
        private DataRow[] m_Rows;
        private int m_nCurRec = 0;
        private bool m_bClosed = false;

        internal RecordSet(string strTableName, string[] fields, DataRow[] rows)
        {
            m_lHandler = Interlocked.Increment(ref s_lLastHandler);
            m_strTableName = strTableName;
            m_Fields = fields;
            m_Rows = rows;
        }

        /// <summary>
        /// 查询号，进程内唯一
        /// </summary>
        public long Handler
        {
            get { return m_lHandler; }
        }

        public int GetCount()
        {
            return m_Rows.Length;
        }

        public bool MoveFirst()
        {
            return Move(0);
        }

        public bool MoveNext()
        {
            return Move(m_nCurRec + 1);
        }

        /// <summary>
        /// 移到第 nRec 条记录（从 0 开始）
        /// </summary>
        public bool Move(int nRec)
        {
            if (nRec < 0 || nRec >= m_Rows.Length)
            {
                return false;
            }
            m_nCurRec = nRec;
            return true;
        }

        public string GetValue(int nCol)
        {
            if (nCol < 0 || nCol >= m_Fields.Length || m_nCurRec >= m_Rows.Length)
            {
                return null;
            }
            DataRow row = m_Rows[m_nCurRec];
            return row.Table.Columns.Contains(m_Fields[nCol]) ? row[m_Fields[nCol]] as string : null;
        }

        public string GetValue(string strFieldName)
        {
            return GetValue(Array.IndexOf(m_Fields, strFieldName));
        }

        public string GetRecordTableName()
        {
            return m_strTableName;
        }

        public void SetCacheFields(string strFields)
        {
            // 所有字段都已在内存中，无需缓存。
        }

        public void Close()
        {
            m_bClosed = true;
        }

        public bool IsClosed()
        {
            return m_bClosed;
        }
    }
}
