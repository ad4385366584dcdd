/*
 * Sends an HTTP request built from a URL, a method, headers, cookies and name/value pairs, then
 * streams the response body out in chunks of at most 1024 bytes through events. Callers set the
 * properties and fill the collections before calling Snap. Snap URL-encodes the values, appends
 * them to the URL for GET or writes them as the body for POST, and raises WebResponded with the
 * response. It then raises DataArrive for each chunk and DataComplete at the end of the stream.
 * Failures are reported through the Exception event rather than thrown, and the constructor
 * callback runs after every Snap.
 */
#region Using Directives

using System;
using System.Net;
using System.Text;
using System.IO;
using System.Collections.Specialized;
using System.Threading;
using System.Web;

#endregion

namespace Ralrozo.Win.Update {
	#region WebSnapHelper
	public class WebSnapHelper {
		#region 属性字段

		/// <summary>
		/// 抓取内容完成后的回调函数
		/// </summary>
		private EventHandler m_oCallback = null;
        /// <summary>
        /// Parsed once in the constructor. A GET request appends the query string to its
        /// AbsoluteUri, and every cookie sent is scoped to this Uri.
        /// </summary>
        private Uri m_oUri = null;
		/// <summary>
		/// 表头集合
		/// </summary>
        private WebHeaderCollection m_oHeader = new WebHeaderCollection();
		/// <summary>
		/// Cookie集合
		/// </summary>
        private NameValueCollection m_oCookie = new NameValueCollection();
		/// <summary>
		/// 远程站点的响应结果
		/// </summary>
        private WebHeaderCollection m_oResponseHeader = null;
		/// <summary>
		/// 传值集合
		/// </summary>
        private NameValueCollection m_oValue = new NameValueCollection();
		/// <summary>
		/// 微软已经赋好类型的事件
		/// </summary>
		private ThreadExceptionEventHandler m_eException = null;
		/// <summary>
		/// 自定义委托事件
		/// </summary>
		private DataArriveEventHandler m_eDataArrive = null;
		/// <summary>
		/// 自定义委托事件
		/// </summary>
		private WebRespondedEventHander m_eWebResponded = null;
		/// <summary>
		/// 自定义委托事件
		/// </summary>
		private EventHandler m_eDataComplete = null;
		/// <summary>
		/// 每次抓取的字节数
		/// </summary>
        private const int BytesPerTime = 1024;
		/// <summary>
		/// Accept
		/// </summary>
		private string m_sAccept = null;
		/// <summary>
		/// 请求方式
		/// </summary>
		private string m_sHttpMethod = null;
		/// <summary>
		/// 用户浏览器代理字符串
		/// </summary>
		private string m_sUserAgent = null;
		/// <summary>
		/// 来路地址
		/// </summary>
		private string m_sRefererUrl = null;
		/// <summary>
		/// 字符编码方式
		/// </summary>
		private Encoding m_oContentEncoding = null;

		#endregion
		#region 构造方法与终结器

		/// <summary>
		/// 构造方法
		/// </summary>
		/// <param name="url">抓取数据的地址</param>
		public WebSnapHelper(string  url):this(url, null) {}
		/// <summary>
		/// 构造方法
		/// </summary>
		/// <param name="url">抓取数据的地址</param>
		/// <param name="callback">抓取数据后的回调函数</param>
        public WebSnapHelper(string url, EventHandler callback) {
			// Uri throws here for a malformed or relative string, so a bad address fails at
			// construction rather than in Snap.
			m_oUri		= new Uri(url);
			m_sHttpMethod		= "GET";
			// This encoding is only used to URL-encode names and values; response bytes are passed
			// on undecoded.
			m_oContentEncoding	= Encoding.Default;

			m_oCallback = callback;
		}

		#endregion
		#region 属性

		/// <summary>
		/// 获取或设置Accept
		/// </summary>
		public string Accept {
			get { return m_sAccept; }
			set { m_sAccept = value; }
		}
		/// <summary>
		/// 获取或设置字符编码方式
		/// </summary>
		public Encoding ContentEncoding {
			get { return m_oContentEncoding;  }
			set { 
				// Null is rejected because Snap passes this encoding to HttpUtility.UrlEncode.
				if( value == null)
					throw new ArgumentNullException("ContentEncoding");

				m_oContentEncoding = value; 
			}
		}
		/// <summary>
		/// 异常发生的事件
		/// </summary>
		public event ThreadExceptionEventHandler Exception {
			add { m_eException += value; }
			remove { m_eException -= value; }
		}
		/// <summary>
		/// 获取Cookie集合
		/// </summary>
        public NameValueCollection Cookie {
			// The same live collection is returned each time, so callers add cookie pairs to it
			// directly before calling Snap.
			get { return m_oCookie; }
		}
		/// <summary>
		/// 获取传值集合
		/// </summary>
		public NameValueCollection Value {
			get { return m_oValue; }
		}
		/// <summary>
		/// 获取表头集合
		/// </summary>
        public WebHeaderCollection Header {
			get { return m_oHeader; }
		}
		/// <summary>
		/// 获取或设置请求方式
		/// </summary>
		public string HttpMethod {
			get { return m_sHttpMethod; }
			set { 
				// Null is rejected because Snap calls ToUpper on the method.
				if( value == null)
					throw new ArgumentNullException("HttpMethod");

				m_sHttpMethod = value; 
			}
		}
		/// <summary>
		/// 获取或设置来路地址
		/// </summary>
		public string RefererUrl {
			get { return m_sRefererUrl; }
			set { m_sRefererUrl = value; }
		}
        /// <summary>
        /// 获取远程站点的响应结果
        /// </summary>
        public WebHeaderCollection ResponseHeader {
            get { return m_oResponseHeader; }
        }
		/// <summary>
		/// 获取或设置用户浏览器代理字符串
		/// </summary>
		public string UserAgent {
			get { return m_sUserAgent; }
			set { m_sUserAgent = value; }
		}

		#endregion
		#region 事件

		/// <summary>
		/// 抓取数据时的事件
		/// </summary>
		public event DataArriveEventHandler DataArrive {
			add { m_eDataArrive += value; }
			remove { m_eDataArrive -= value; }
		}
		/// <summary>
        /// 抓取数据完成后的事件
        /// </summary>
        public event EventHandler DataComplete {
			add {  m_eDataComplete += value;  }
			remove { m_eDataComplete -= value;  }
		}
		/// <summary>
		/// 远程站点响应请求之后发生的事件
		/// </summary>
		public event WebRespondedEventHander WebResponded {
			add { m_eWebResponded += value; }
			remove { m_eWebResponded -= value; }
		}

		#endregion
		#region 保护方法

		/// <summary>
		/// 抓取数据时发生的指针方法
		/// </summary>
		/// <param name="e">抓取数据的FileStream事件参数</param>
        protected void OnDataArrive(Byte[] e) {
			// The null check covers the case with no subscribers. Handlers run synchronously on
			// the thread that called Snap.
			if( m_eDataArrive != null )
				m_eDataArrive(this, e);
		}
		/// <summary>
		/// 抓取数据完成后的指针方法
		/// </summary>
		/// <param name="e">抓取数据的FileStream事件参数</param>
		protected void OnDataComplete(EventArgs e) {
			if( m_eDataComplete != null )
				m_eDataComplete(this, e);
		}
		/// <summary>
		/// 异常发生时的指针方法
		/// </summary>
		/// <param name="e">包含引发指针方法的异常</param>
		protected void OnException(ThreadExceptionEventArgs e) {
			if( m_eException != null )
				m_eException(this, e);
		}
		/// <summary>
		/// 如果远程站点响应请求执行此方法
		/// </summary>
		/// <param name="e">返回对象</param>
		protected void OnWebResponded(WebResponse e) {
			if( m_eWebResponded != null)
				m_eWebResponded(this, e);
		}

		#endregion
		#region 公共方法

        /// <summary>
        /// 抓取网络数据
        /// </summary>
        public void Snap() {
            HttpWebResponse oResponse = null;
            try {
                #region 定义URL

                // Example: values a=1 and b="x y" build "&a=1&b=x+y". After the leading '&' is
                // removed, the result is "a=1&b=x+y".
                StringBuilder sbQueryString = new StringBuilder();
                for (int i = 0; i < m_oValue.Count; i++) {
                    sbQueryString.Append("&").Append(HttpUtility.UrlEncode(m_oValue.Keys[i].ToString(), m_oContentEncoding)).Append("=");
                    sbQueryString.Append(HttpUtility.UrlEncode(m_oValue[i].ToString(), m_oContentEncoding));
                }
                // Only strips when something was appended; with no values the query string stays
                // empty.
                if (sbQueryString.Length > 0) sbQueryString.Remove(0, 1);

                HttpWebRequest oRequest = HttpWebRequest.Create(m_sHttpMethod.ToUpper() == "GET" ? m_oUri.AbsoluteUri + (m_oUri.AbsoluteUri.IndexOf("?") > -1 ? "&" : "?") + sbQueryString.ToString() : m_oUri.AbsoluteUri) as HttpWebRequest;
                oRequest.Accept = m_sAccept;
                // Content type is set for every method, including GET.
                oRequest.ContentType = "application/x-www-form-urlencoded";
                oRequest.Method = m_sHttpMethod;
                oRequest.UserAgent = m_sUserAgent;
                if (m_sRefererUrl != null) oRequest.Referer = m_sRefererUrl;
                oRequest.Headers.Add(m_oHeader);

                // A new container is created on every call, so cookies returned by an earlier
                // response are not resent; only pairs in the Cookie collection go out.
                oRequest.CookieContainer = new CookieContainer();
                if (m_oCookie != null && m_oCookie.Count > 0) {
                    for (int i = 0; i < m_oCookie.Count; i++)
                        oRequest.CookieContainer.Add(m_oUri, new Cookie(m_oCookie.Keys[i], m_oCookie[i]));
                }

                if (m_sHttpMethod.ToUpper() == "POST" && sbQueryString.Length > 0) {
                    // The character count equals the byte count because URL-encoded text is ASCII,
                    // which is also the encoding used for the body.
                    oRequest.ContentLength = sbQueryString.Length;
                    Byte[] requestStringBytes = System.Text.Encoding.ASCII.GetBytes(sbQueryString.ToString());

                    Stream requestStream = null;
                    try {
                        requestStream = oRequest.GetRequestStream();
                        requestStream.Write(requestStringBytes, 0, requestStringBytes.Length);
                        requestStream.Flush();
                    }
                    finally {
                        // Closing the request stream finishes the body, which must happen before
                        // GetResponse is called.
                        if (requestStream != null) { requestStream.Close(); requestStream = null; }
                    }
                }

                #endregion
                #region 返回信息相关
                // An error status makes GetResponse throw a WebException, which skips the events
                // below and lands in the catch block.
                oResponse = oRequest.GetResponse() as HttpWebResponse;
                if (oRequest.HaveResponse) {
                    OnWebResponded(oResponse);
                    // Only set when a response arrived, so after a failed call this still holds
                    // the previous response's headers.
                    m_oResponseHeader = oResponse.Headers;

                    Stream stream = null;
                    try {
                        stream = oResponse.GetResponseStream();
                        while (true) {
                            Byte[] btArray = new Byte[BytesPerTime];
                            // Read can return fewer bytes than requested before the stream ends,
                            // so the end is detected only by a zero count.
                            int realRecivedBytes = stream.Read(btArray, 0, btArray.Length);
                            // Trims the chunk so each array's length equals the bytes read; a read
                            // of 300 bytes raises a 300-byte array.
                            if (realRecivedBytes < BytesPerTime) {
                                Byte[] tempArray = new Byte[realRecivedBytes];
                                Array.Copy(btArray, 0, tempArray, 0, realRecivedBytes);
                                btArray = tempArray;
                            }
                            // When Read returns 0, an empty array is still raised here before
                            // DataComplete, so handlers must accept zero-length chunks.
                            OnDataArrive(btArray);

                            if (realRecivedBytes <= 0) {
                                OnDataComplete(EventArgs.Empty);
                                break;
                            }
                        }
                    }
                    finally {
                        if (stream != null) { stream.Close(); stream = null; }
                    }
                }

                #endregion
            }
            catch (Exception exception) {
                // Exceptions thrown by event handlers also land here. If nothing subscribes to
                // Exception, the error goes unreported.
                OnException(new ThreadExceptionEventArgs(exception));
                // An error status comes with a response of its own, which is released here.
                WebException oWebException = exception as WebException;
                if (oWebException != null && oWebException.Response != null) oWebException.Response.Close();
            }
            finally {
                // The response is closed and the callback invoked on every path, success or
                // failure. An exception thrown by the callback itself propagates to the caller of
                // Snap.
                if (oResponse != null) { oResponse.Close(); oResponse = null; }

                if (m_oCallback != null)
                    m_oCallback(this, EventArgs.Empty);
            }
        }

		#endregion
	}
	#endregion
}
