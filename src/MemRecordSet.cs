using System.Data;
using System.Data.SqlClient;

namespace TPIManager
{
	/// <summary>
	/// MemRecordSet ⇒ 内存记录集类
	/// <para>功能：查询内存的表生成记录集支持基本方法 从类的构造函数中的表名查询表（根据数据元文档配置表中的关键字选项）</para> 
	/// <para>目前无此功能</para>
	/// </summary>
	public class MemRecordSet:CTpiBase
	{
		/// <summary>
		/// CurRec is a zero-based cursor and is never negative: MovePrev stops at 0 and Move
		/// ignores negative targets.
		/// </summary>
		private int CurRec = 0;
		private DataTable dTable = null;
		private DataRow dRow = null;
		private string memtablename = null;

		/// <summary>
		/// MemRecordSet ⇒ 构造函数
		/// </summary>
		/// <param name="tablename">数据库表名称</param>
		public MemRecordSet(string tablename)
		{
			memtablename  = tablename;
			
		}

		/// <summary>
		/// Open ⇒ 打开sql查询记录集
		/// </summary>
		/// <param name="sql">sql查询语句</param>
		/// <returns></returns>
		public bool Open(string sql)
		{
			// Every operation returns false or null, so callers cannot tell a failure from an
			// empty result.
			return false;
		}
		
		/// <summary>
		/// Open ⇒ 打开数据表查询记录集
		/// </summary>
		/// <param name="sql">sql查询语句</param>
		/// <param name="tablename">数据表名称</param>
		/// <returns></returns>
		public bool Open(string sql,string tablename)
		{
			return false;
		}	
		
		/// <summary>
		/// Close ⇒ 记录集关闭
		/// </summary>
		/// <returns></returns>
		public bool Close()
		{
			return false;
		}

		/// <summary>
		/// MoveFirst ⇒ 记录集分页方法
		/// <para>把指针移到第一条记录</para>
		/// </summary>
		/// <returns></returns>
		public bool MoveFirst()
		{
			CurRec = 0;
			return false;
		}

		/// <summary>
		/// MoveLast ⇒ 记录集分页方法
		/// <para>把指针移到最后一条记录</para>
		/// </summary>
		/// <returns></returns>
		public bool MoveLast()
		{
			return false;
		}
		
		/// <summary>
		/// MoveNext ⇒ 记录集分页方法
		/// <para>把指针移到下一条记录</para>
		/// </summary>
		/// <returns></returns>
		public bool MoveNext()
		{
			// There is no upper bound, since there is no row count to check against.
			CurRec++;
			return false;
		}
		
		/// <summary>
		/// MovePrev ⇒ 记录集分页方法
		/// <para>把指针移到上一条记录</para>
		/// </summary>
		/// <returns></returns>
		public bool MovePrev()
		{
			if(CurRec > 0)
				CurRec --;
			return false;
		}

		/// <summary>
		/// Move ⇒ 记录集分页方法
		/// <para>把指针移到指定位置的记录</para>
		/// </summary>
		/// <param name="nRec">记录个数</param>
		/// <returns></returns>
		public bool Move(int nRec)
		{
			// A negative nRec leaves the cursor where it is instead of clamping it to 0.
			if(nRec >= 0)
				CurRec = nRec;
			return false;
		}
		
		/// <summary>
		/// GetValue ⇒ 获取记录集中指定列的值
		/// </summary>
		/// <param name="nCol">列号数</param>
		/// <returns></returns>
		public string GetValue(int nCol)
		{
			return null;
		}
		
		/// <summary>
		/// GetValue ⇒ 获取记录集中指定字段值
		/// </summary>
		/// <param name="FieldName">字段名称</param>
		/// <returns></returns>
		public string GetValue(string FieldName)
		{
			return null;
		}
	}
}
