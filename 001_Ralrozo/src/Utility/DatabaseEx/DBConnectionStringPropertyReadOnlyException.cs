using System;

namespace Ralrozo.Utility.DatabaseEx
{
	/// <summary>
	/// 数据库连接已打开时设置 ConnectionString 属性引发的异常
	/// </summary>
	public class DBConnectionStringPropertyReadOnlyException : InvalidOperationException
	{
		/// <param name="message">异常信息</param>
		public DBConnectionStringPropertyReadOnlyException( string message ) : base( message )
		{
		}
	}
}
