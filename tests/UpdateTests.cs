/*
 * Tests SqlDataToScript's update check, the separate updater window and its helper classes against
 * UpdateSiteStandIn. The constructor sends every WebRequest through that process as a proxy, so
 * requests for the fixed Site host are answered from the folder Publish writes to. Dispose puts
 * back the proxy saved in m_oProxy and removes the published SqlDataToScript.exe. Each test
 * publishes a program with a chosen version and file time, then checks what the client reads or
 * shows from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Ralrozo.Win.SqlDataToScript;
using Ralrozo.Win.Update;
using Xunit;

namespace Ralrozo.Tests
{
	/// <summary>The update check and the updater, against the update site stand-in reached as a proxy.</summary>
	[Collection("stand-ins")]
	public class UpdateTests : IDisposable
	{
		const string Site = "http://www.software-updates.example";
		/// <summary>
		/// The field initializer runs before the constructor body, so this keeps the proxy that was
		/// in place before the constructor replaces it.
		/// </summary>
		readonly IWebProxy m_oProxy = WebRequest.DefaultWebProxy;
		readonly List<string> m_oMessages = new List<string>();

		public UpdateTests(UpdateSiteStandIn site)
		{
			// The second argument is BypassOnLocal, so local addresses are not sent through this
			// proxy.
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + site.Port, true);
		}

		public void Dispose()
		{
			WebRequest.DefaultWebProxy = m_oProxy;
			Ui.StopAnswering();
			File.Delete(Path.Combine(UpdateSiteStandIn.Folder, "SqlDataToScript.exe"));
		}

		[Fact]
		public void UpdateInfoIsReadFromTheSite()
		{
			string file = UpdateSiteStandIn.Publish("SqlDataToScript", "1.2.3.4");
			File.SetLastWriteTime(file, new DateTime(2026, 3, 4, 5, 6, 7));
			// The name, version, size, publish time and download address all come from the
			// published file. The size is the file's length, and the time is the last write time
			// set above.
			UpdateUtility info = UpdateUtility.GetUpdateInfo();
			Assert.Equal("SqlDataToScript", info.Name);
			Assert.Equal(new Version(1, 2, 3, 4), info.Version);
			Assert.Equal(new FileInfo(file).Length, info.Size);
			Assert.Equal(new DateTime(2026, 3, 4, 5, 6, 7), info.PublishDate);
			Assert.Equal(Site + "/download/SqlDataToScript.exe", info.DownloadUrl);

			File.Delete(file);
			// Without the file, the site answers with an HTTP error, which surfaces as a
			// WebException with ProtocolError.
			Assert.Equal(WebExceptionStatus.ProtocolError, Assert.Throws<WebException>(() => UpdateUtility.GetUpdateInfo()).Status);
		}

		[Fact]
		public void CheckForUpdatesOffersOnlyANewerVersion()
		{
			using (Ralrozo.Win.SqlDataToScript.FormMain main = new Ralrozo.Win.SqlDataToScript.FormMain())
			{
				Ui.Answer("FormLogin", login => Ui.Get<Button>(login, "BtnCancel").PerformClick());
				main.Show();
				MenuItem item = new MenuItem();
				string file = UpdateSiteStandIn.Publish("SqlDataToScript", "1.1.0.0");
				File.SetLastWriteTime(file, new DateTime(2026, 5, 6));
				bool formThread = false;
				Ui.Answer("MessageBoxForm", box =>
				{
					// InvokeRequired being false shows the box runs on the form's thread.
					formThread = !box.InvokeRequired;
					m_oMessages.Add(Ui.Get<string>(box, "msgbox_text"));
					box.DialogResult = DialogResult.Cancel;
				});
				// The menu runs the check on a thread-pool timer; its message box opens on the form's thread.
				Ui.Raise(main, "MMHelpCheckUpdate_Click", item);
				// The menu item stays disabled while the check runs and is enabled again when the
				// check ends.
				Assert.False(item.Enabled);
				Ui.Pump(() => item.Enabled);
				Assert.True(formThread);
				// The version shows three parts and the size shows KB with one decimal, so 2048
				// bytes reads 2.0 KB. The time is the file's write time in year-month-day form.
				Assert.Equal("检测到新版本：\r\n\r\n\t版 本 号：1.1.0\r\n\t文件大小：" + (new FileInfo(file).Length / 1024d).ToString("0.0 KB")
					+ "\r\n\t发布时间：2026-05-06\r\n\r\n点击“确定”立即下载新版本！", m_oMessages[0]);
				Assert.True(item.Enabled);

				UpdateSiteStandIn.Publish("SqlDataToScript", "1.0.0.0");
				Ui.AnswerMessageBox(DialogResult.OK, m_oMessages);
				Ui.Call(main, "TimerCallBack", item);
				Assert.Equal("您所使用的 " + main.Text + " 已是最新版本！", m_oMessages[1]);

				File.Delete(file);
				Ui.AnswerMessageBox(DialogResult.OK, m_oMessages);
				Ui.Call(main, "TimerCallBack", item);
				// With no file, the failure message carries the site's HTTP 404.
				Assert.StartsWith("获取新版本信息失败：\r\n    ", m_oMessages[2]);
				Assert.Contains("404", m_oMessages[2]);
			}
		}

		static List<string> RunUpdater(string target, string url)
		{
			List<string> statuses = new List<string>();
			// The updater form runs on its own thread, and Join waits for it, so the status list
			// is complete when returned.
			Thread thread = new Thread(() =>
			{
				// The arguments are the process to end, the file to replace and the download
				// address, each in quotes. A name that matches no process leaves nothing to end.
				Ralrozo.Win.Update.FormMain form = new Ralrozo.Win.Update.FormMain(new[] { "\"NoSuchProcessToEnd\"", "\"" + target + "\"", "\"" + url + "\"" });
				// Every status text is recorded so the test can follow the updater's steps in
				// order.
				Ui.Get<StatusBar>(form, "StatusMain").TextChanged += (s, e) => statuses.Add(((StatusBar)s).Text);
				form.Show();
				// A finished update ends with Application.Exit, which disposes the form.
				Ui.Pump(() => form.IsDisposed || statuses.Any(t => t.StartsWith("下载更新失败")));
				// After success the form is already disposed, so this matters only when the
				// download failed.
				form.Dispose();
			});
			thread.Start();
			thread.Join();
			return statuses;
		}

		[Fact]
		public void UpdaterDownloadsAndReplacesTheTarget()
		{
			string payload = UpdateSiteStandIn.Publish("Payload", "2.0.0.0");
			string target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".exe");
			File.WriteAllText(target, "old");
			List<string> statuses = RunUpdater(target, Site + "/download/Payload.exe");
			// After a run, the target holds exactly the published bytes, and the last status
			// reports success.
			Assert.Equal(File.ReadAllBytes(payload), File.ReadAllBytes(target));
			Assert.Contains("正在拷贝文件...", statuses);
			Assert.Equal("更新文件成功，正在启动应用程序...", statuses.Last());

			statuses = RunUpdater(target + ".missing", Site + "/download/Missing.exe");
			Assert.StartsWith("下载更新失败：", statuses.Last());
			// A failed download creates no file at the target path.
			Assert.False(File.Exists(target + ".missing"));
			File.Delete(target);
		}

		[Fact]
		public void ProgressBarFillsItsShareOfTheRange()
		{
			using (ProgressBarEx bar = new ProgressBarEx { Size = new System.Drawing.Size(110, 20), StepDistance = 0 })
			using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(110, 20))
			using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
			{
				PaintEventArgs paint = new PaintEventArgs(graphics, new System.Drawing.Rectangle(0, 0, 110, 20));
				// Value 100 is halfway from 50 to 150, so about half of the 110 pixels is filled.
				// Pixel 30 is painted over, while pixel 80 still shows the back colour.
				bar.Maximum = 150;
				bar.Mininum = 50;
				bar.Value = 100;
				Ui.Call(bar, "OnPaint", paint);
				Assert.NotEqual(bar.BackColor.ToArgb(), bitmap.GetPixel(30, 10).ToArgb());
				Assert.Equal(bar.BackColor.ToArgb(), bitmap.GetPixel(80, 10).ToArgb());
				// An empty range draws an empty bar.
				bar.Value = 50;
				bar.Maximum = 50;
				Ui.Call(bar, "OnPaint", paint);
				Assert.Equal(bar.BackColor.ToArgb(), bitmap.GetPixel(30, 10).ToArgb());
			}
		}

		[Fact]
		public void SnapBuildsTheQueryFromValueAndReportsFailures()
		{
			HttpListener listener = new HttpListener();
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			List<string> requests = new List<string>();
			Thread server = new Thread(() =>
			{
				// The server answers exactly two requests, recording each one's method, path, body
				// and Cookie header, then stops.
				for (int i = 0; i < 2; i++)
				{
					HttpListenerContext context = listener.GetContext();
					requests.Add(context.Request.HttpMethod + " " + context.Request.RawUrl + " " + new StreamReader(context.Request.InputStream).ReadToEnd() + " " + context.Request.Headers["Cookie"]);
					byte[] reply = Encoding.ASCII.GetBytes("hello");
					context.Response.OutputStream.Write(reply, 0, reply.Length);
					context.Response.Close();
				}
			});
			server.Start();

			List<byte> data = new List<byte>();
			bool completed = false, called = false;
			WebSnapHelper get = new WebSnapHelper("http://127.0.0.1:" + port + "/q?x=1", (s, e) => called = true) { ContentEncoding = Encoding.UTF8 };
			// GET values are appended to the existing query with &, encoded as UTF-8 with + for
			// spaces. So a b becomes a+b, and the character becomes %E4%B8%AD.
			get.Value.Add("a b", "中");
			get.Value.Add("k", "v");
			get.Cookie.Add("sid", "7");
			get.DataArrive += (s, e) => data.AddRange(e);
			get.DataComplete += (s, e) => completed = true;
			get.Snap();
			Assert.Equal("hello", Encoding.ASCII.GetString(data.ToArray()));
			// The callback given to the constructor runs as well as the DataComplete event.
			Assert.True(completed && called);
			Assert.NotNull(get.ResponseHeader);

			WebSnapHelper post = new WebSnapHelper("http://127.0.0.1:" + port + "/p") { HttpMethod = "POST" };
			// POST sends the values as the body, k=v+w, and adds nothing to the path. With no
			// cookie set, the last field is empty.
			post.Value.Add("k", "v w");
			post.Snap();
			server.Join();
			listener.Stop();
			Assert.Equal(new[] { "GET /q?x=1&a+b=%E4%B8%AD&k=v  sid=7", "POST /p k=v+w " }, requests);

			Exception failure = null;
			completed = called = false;
			WebSnapHelper refused = new WebSnapHelper("http://127.0.0.1:" + port + "/", (s, e) => called = true);
			refused.Exception += (s, e) => failure = e.Exception;
			refused.DataComplete += (s, e) => completed = true;
			// The listener is stopped, so the connection is refused. Exception fires with a
			// WebException and DataComplete does not, yet the constructor's callback still runs.
			refused.Snap();
			Assert.IsType<WebException>(failure);
			Assert.False(completed);
			Assert.True(called);
		}
	}
}
