using System;
using System.Net;
namespace Ralrozo.Win.Update {
	#region 委托事件

	/// <summary>
	/// 抓取网络数据流事件的自定义委托
	/// </summary>
	public delegate void DataArriveEventHandler(object sender, Byte[] e);
	/// <summary>
	/// 远程站点响应请求之后的自定义委托
	/// </summary>
    public delegate void WebRespondedEventHander(object sender, WebResponse e);

	#endregion

	#region 渐变模式枚举

	/// <summary>
	/// 渐变的模式
	/// </summary>
    public enum GradientMode {
		/// <summary>
		/// 横向渐变
		/// </summary>
		Horizontal,
		/// <summary>
		/// 横向中心渐变
		/// </summary>
		HorizontalCenter,
		/// <summary>
		/// 纵向渐变
		/// </summary>
		Vertical,
		/// <summary>
		/// 纵向中心渐变
		/// </summary>
		VerticalCenter
	}

	#endregion
}
