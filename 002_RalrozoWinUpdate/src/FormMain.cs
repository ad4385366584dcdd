/*
 * A self-updater. The command line gives a process name, a target file path and a download URL.
 * WebSnapHelper.Snap runs on a background thread, and each chunk it downloads is written to
 * Buffer.tmp in the startup folder while the status bar and progress bar track the byte count.
 * When the download completes, the named process is killed, the target file is replaced by the
 * downloaded file and started, and the application exits. Download events arrive on the worker
 * thread and are re-invoked on the UI thread. The temporary FileStream is opened by the first
 * chunk and closed on completion, on error or on dispose.
 */
using System;
using System.Threading;
using System.Net;
using System.Windows.Forms;
using System.IO;
using System.Resources;

namespace Ralrozo.Win.Update
{
	public class FormMain : System.Windows.Forms.Form
	{
		#region 域
		private System.Windows.Forms.StatusBar StatusMain;
		private Ralrozo.Win.Update.ProgressBarEx ProgressBarMain;
		private System.ComponentModel.Container components = null;
		private Thread m_oThread;
		private WebSnapHelper m_oWebSnapHelper;
		/// <summary>
		/// Starts at 0 and is set to -1 when the response has no parseable Content-Length; only a
		/// positive value turns on the KB total and the percentage.
		/// </summary>
		private long m_iContentLength;
		private long m_iDownloadedLength;
		private string m_sParamProcessName;
		private string m_sParamTargetFileName;
		private string m_sParamDownloadUrl;
		private string m_sTmpFilePath;
		private FileStream m_oFileStream;
		#endregion

		#region 静态方法
		[STAThread]
		static void Main(string[] args)
		{
			// Unhandled exceptions on the UI thread, such as one raised while writing a chunk, are
			// reported in a message box and do not end the process.
			Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
			Application.EnableVisualStyles();
			Application.Run(new FormMain(args));
		}

		private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			MessageBox.Show("更新过程中有错误发生：" + e.Exception.Message);
		}
		#endregion

		#region 构造

		public FormMain(string[] param):base()
		{
			InitializeComponent();

			// With fewer than three arguments no download starts, and the form stays idle until it
			// is closed.
			if ( param != null && param.Length >= 3 )
			{
				try
				{
					// Arguments may arrive wrapped in quotes, so the surrounding quote characters
					// are removed before use.
					m_sParamProcessName = param[0].Trim('\"');
					m_sParamTargetFileName = param[1].Trim('\"');
					m_sParamDownloadUrl = param[2].Trim('\"');
					// Both a non-empty file name and a non-empty URL are required, or nothing is
					// started; Path.GetFileName can throw on invalid path characters, and the
					// catch below reports that.
					if ( m_sParamTargetFileName != null
						&& Path.GetFileName(m_sParamTargetFileName).Length > 0
						&& m_sParamDownloadUrl != null
						&& m_sParamDownloadUrl.Length > 0 )
					{
						// Every run uses the same fixed temporary path, so a file left by an
						// earlier run is overwritten when the first chunk arrives.
						m_sTmpFilePath = Path.Combine(Application.StartupPath,"Buffer.tmp");
						m_oWebSnapHelper = new WebSnapHelper(m_sParamDownloadUrl);
						m_oWebSnapHelper.DataArrive += new DataArriveEventHandler(WebSnapHelper_DataArrive);
						m_oWebSnapHelper.DataComplete += new EventHandler(WebSnapHelper_DataComplete);
						m_oWebSnapHelper.Exception += new ThreadExceptionEventHandler(WebSnapHelper_Exception);
						m_oWebSnapHelper.WebResponded +=new WebRespondedEventHander(WebSnapHelper_WebResponded);

						m_oThread = new Thread(new ThreadStart(m_oWebSnapHelper.Snap));
						// As a background thread, it does not keep the process alive after the
						// form closes.
						m_oThread.IsBackground = true;
						this.StatusMain.Text = "正在等待服务器响应...";
						m_oThread.Start();
					}
				}
				catch(Exception e)
				{
					MessageBox.Show(this, "参数解析失败：" + e.Message);
				}
			}
		}
		#endregion

		#region 方法
		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
				if ( m_oFileStream != null )
				{
					m_oFileStream.Close();
					m_oFileStream = null;
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// 设计器支持所需的方法 - 不要使用代码编辑器修改
		/// 此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			ResourceManager resources = new ResourceManager(typeof(FormMain));
			this.StatusMain = new System.Windows.Forms.StatusBar();
			this.ProgressBarMain = new Ralrozo.Win.Update.ProgressBarEx();
			this.SuspendLayout();
			// 
			// StatusMain
			// 
			this.StatusMain.Location = new System.Drawing.Point(0, 42);
			this.StatusMain.Name = "StatusMain";
			this.StatusMain.Size = new System.Drawing.Size(292, 22);
			this.StatusMain.TabIndex = 0;
			// 
			// ProgressBarMain
			// 
			this.ProgressBarMain.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.ProgressBarMain.Location = new System.Drawing.Point(16, 12);
			this.ProgressBarMain.Name = "ProgressBarMain";
			this.ProgressBarMain.StepDistance = 0;
			this.ProgressBarMain.Size = new System.Drawing.Size(260, 23);
			this.ProgressBarMain.TabIndex = 1;
			// 
			// FormMain
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 14);
			this.ClientSize = new System.Drawing.Size(292, 64);
			this.Controls.Add(this.ProgressBarMain);
			this.Controls.Add(this.StatusMain);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormMain";
			this.ResumeLayout(false);
		}
		#endregion

		#region 事件响应
		private void WebSnapHelper_DataArrive(object sender, byte[] e)
		{
			if ( this.StatusMain.InvokeRequired )
			{
				// Invoke blocks the worker until the chunk has been written, so chunks reach the
				// file in the order they arrive.
				this.StatusMain.Invoke(new DataArriveEventHandler(WebSnapHelper_DataArrive), new object[]{sender, e});
			}
			else
			{
				if ( m_oFileStream == null )
				{
					// OpenOrCreate followed by SetLength(0) truncates any leftover Buffer.tmp
					// content before the first write.
					m_oFileStream = new FileStream(m_sTmpFilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read);
					m_oFileStream.SetLength(0);
				}
				m_oFileStream.Write(e,0,e.Length);

				m_iDownloadedLength += e.Length;
				// Integer KB values: 51200 bytes of 204800 shows "50/200 KB".
				StatusMain.Text = "正在下载更新(" + (m_iDownloadedLength / 1024).ToString("0.#") + (m_iContentLength > 0 ? "/" + (m_iContentLength / 1024).ToString("0.#") : "") + " KB)...";
				if ( m_iContentLength > 0 )
				{
					// Example: 51200*100/204800 = 25%. The clamp matters because
					// ProgressBarEx.Value throws above Maximum if more bytes arrive than
					// Content-Length announced.
					ProgressBarMain.Value = Math.Min(ProgressBarMain.Maximum, Convert.ToInt32(m_iDownloadedLength * 100 / m_iContentLength));
					ProgressBarMain.Text = ProgressBarMain.Value.ToString() + "%";
				}
			}
		}

		private void WebSnapHelper_DataComplete(object sender, EventArgs e)
		{
			if ( this.StatusMain.InvokeRequired )
			{
				this.StatusMain.Invoke(new EventHandler(WebSnapHelper_DataComplete), new object[]{sender, e});
			}
			else
			{
				// The stream must be closed before File.Move below, or the temporary file would
				// still be open.
				m_oFileStream.Close();
				m_oFileStream = null;

				this.StatusMain.Text = "下载更新完成，正在终止进程...";

				// The loop exists only to retry the kill; every path through it ends in break.
				while(true)
				{
					if ( m_sParamProcessName != null && m_sParamProcessName.Length > 0 )
					{
						if ( !UpdateHelper.KillProcessByName(m_sParamProcessName) )
						{
							// Retry runs the kill again; any other answer gives up, leaving the
							// target file unchanged.
							if ( MessageBox.Show(this,"未能终止名称为 " + m_sParamProcessName + " 的进程。","终止进程失败",MessageBoxButtons.RetryCancel) != DialogResult.Retry )
							{
								break;
							}
							continue;
						}
					}
					// A short pause before touching the target file, after the kill.
					Thread.Sleep(300);

					this.StatusMain.Text = "正在拷贝文件...";
					try
					{
						// File.Move throws when the destination exists, so any existing target is
						// deleted first.
						if ( File.Exists(m_sParamTargetFileName) )
							File.Delete(m_sParamTargetFileName);
						File.Move(m_sTmpFilePath, m_sParamTargetFileName);
						this.StatusMain.Text = "更新文件成功，正在启动应用程序...";
						Thread.Sleep(300);
						try
						{
							System.Diagnostics.Process.Start(m_sParamTargetFileName);
						}
						catch(Exception ex)
						{
							this.StatusMain.Text = "启动应用程序失败：" + ex.Message;
						}
					}
					catch(Exception ex)
					{
						this.StatusMain.Text = "更新文件失败：" + ex.Message;
					}
					break;
				}

				// Exits on every path, including failed copy or launch, so the failure text set
				// just above is shown only briefly.
				Application.Exit();
			}
		}

		private void WebSnapHelper_WebResponded(object sender, WebResponse e)
		{
			try
			{
				// Runs on the worker thread without marshalling. A missing header makes long.Parse
				// throw, which falls to -1.
				m_iContentLength = long.Parse(e.Headers["Content-Length"]);
			}
			catch
			{
				m_iContentLength = -1;
			}
		}

		private void WebSnapHelper_Exception(object sender, System.Threading.ThreadExceptionEventArgs e)
		{
			if ( this.InvokeRequired )
			{
				this.Invoke(new ThreadExceptionEventHandler(WebSnapHelper_Exception), new object[]{sender, e});
			}
			else
			{
				// Closes the partial temporary file; the form stays open and shows the error text.
				if ( m_oFileStream != null )
				{
					m_oFileStream.Close();
					m_oFileStream = null;
				}
				this.StatusMain.Text = "下载更新失败：" + e.Exception.Message;
			}
		}

		#endregion
	}
}
