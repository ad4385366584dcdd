using System;
using System.Globalization;

namespace Ralrozo.Win.SqlDataToScript
{
	/// <summary>
	/// 字段（列）数据输出格式类
	/// </summary>
    public class ColumnValueFormatUtility
	{

		private ColumnValueFormatUtility()
		{
		}

		/// <summary>
		/// 格式化为 SQL 字段值格式类
		/// </summary>
		/// <param name="columnValue">字段的原始值</param>
		/// <returns>转换为可以直接拼接到 SQL 里面的字段值，比如字符串值变为 'value'</returns>
		public static string FormatSqlValue( object columnValue )
		{
			// DBNull becomes the bare keyword null; a C# null is not matched here and becomes an
			// empty string literal below.
			if( columnValue == System.DBNull.Value )
				return "null";
			else if( columnValue is bool )
				return Convert.ToInt32( columnValue ).ToString();
			else if( columnValue is DateTime )
				return "'" + ( ( DateTime ) columnValue ).ToString( "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture ) + "'";
			else if( columnValue is byte[] )
				return "0x" + BitConverter.ToString( ( byte[] ) columnValue ).Replace( "-", "" );
			else
				return "'" + Convert.ToString( columnValue, CultureInfo.InvariantCulture ).Replace( "'", "''" ) + "'";
			
		}

		/// <summary>
		/// 格式化一组 SQL 字段（列）值
		/// </summary>
		/// <param name="columnValues">字段的原始值</param>
		/// <returns>转换为可以直接拼接到 SQL 里面的字段值，比如字符串值变为 'value'</returns>
		/// <see cref="FormatSqlValue"/>
		public static string[] FormatSqlValuesFromArray( object[] columnValues )
		{
			// Output has the same length and order as the input; an empty array gives an empty
			// array.
			string[] columnStrValues = new string[ columnValues.Length ];
			for( int ci = 0; ci < columnValues.Length; ci++ )
				columnStrValues[ ci ] = FormatSqlValue( columnValues[ ci ] );
			return columnStrValues;
		}


	}
}
