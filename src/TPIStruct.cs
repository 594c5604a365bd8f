namespace TPIManager
{
	/// <summary>
	/// TPILogTypes ⇒ 日志类型枚举
	/// </summary>
	public enum TPILogTypes
	{
		/// <summary>
		/// 登录日志
		/// </summary>
		LOGIN = 1,
		/// <summary>
		/// 导航日志
		/// </summary>
		NAVIGATE,
		/// <summary>
		/// 检索日志
		/// </summary>
		SEARCH,
		/// <summary>
		/// 浏览日志
		/// </summary>
		BROWSE, 
		/// <summary>
		/// 下载日志
		/// </summary>
		DOWNLOAD
	}


	/// <summary>
	/// OperateTypes ⇒ 操作类型枚举
	/// </summary>
	public enum OperateTypes
	{
		/// <summary>
		/// 下载操作
		/// </summary>
		下载=1,
		/// <summary>
		/// 登录操作
		/// </summary>
		登录,
		/// <summary>
		/// 导航操作
		/// </summary>
		导航,
		/// <summary>
		/// 检索操作
		/// </summary>
		检索,
		/// <summary>
		/// 浏览操作
		/// </summary>
		浏览,
		/// <summary>
		/// 其他操作
		/// </summary>
		其他
	}

	/// <summary>
	/// IntegralUnit ⇒ 计费单位枚举
	/// </summary>
	public enum IntegralUnit
	{
		/// <summary>
		/// 次
		/// </summary>
		次=1,
		/// <summary>
		/// 页
		/// </summary>
		页
	}

	/// <summary>
	/// ErrorMessages ⇒ 错误信息枚举
	/// </summary>
	public enum ErrorMessages
	{
		/// <summary>
		/// 初始化失败
		/// </summary>
		InitFailed = -1,
		/// <summary>
		/// 连接失败
		/// </summary>
		ConnectFailed = -2,
		/// <summary>
		/// 打开数据集失败
		/// </summary>
		OpenRecordSetFailed = -3,
		/// <summary>
		/// 用户名称失败
		/// </summary>
		UserNameFailed = -4,
		/// <summary>
		/// 用户密码失败
		/// </summary>
		UserPasswordFailed = -5,
		/// <summary>
		/// 查询号为空
		/// </summary>
		QuerIdNull = -6,
		/// <summary>
		/// 登录失败
		/// </summary>
		LoginIdError = -7
	}
}
