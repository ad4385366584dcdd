using System;

namespace Ralrozo.Win.SqlDataToScript
{
	/// <summary>
	/// 各种编码处理
	/// </summary>
    public class EncodeUtility
	{
		private EncodeUtility()
		{
		}
        
		/// <summary>
		/// 表名转换为编码
		/// </summary>
		/// <param name="tableName">表名</param>
		/// <returns>编码之后的表名，已经处理过特殊字符</returns>
		public static string TableNameEncode( string tableName ) => 
			"[" + tableName.Replace( "]", "]]" ) + "]";


		/// <summary>
		/// 列名转换为编码
		/// </summary>
		/// <param name="columnName">列名</param>
		/// <returns>编码之后的列名，已经处理过特殊字符</returns>
		public static string ColumnNameEncode( string columnName ) => 
			"[" + columnName.Replace( "]", "]]" ) + "]";
		


	}
}
