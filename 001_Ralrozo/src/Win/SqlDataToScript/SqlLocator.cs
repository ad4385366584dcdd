using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Ralrozo.Win.SqlDataToScript
{
	/// <summary>
	/// 通过 SQL Server Browser 协议查找 SQL Server 实例
	/// </summary>
	public class SqlLocator
	{
		private SqlLocator()
		{
		}

		/// <summary>
		/// 向 UDP 1434 端口发送 CLNT_BCAST_EX 请求，收集约一秒内的 SVR_RESP 应答
		/// </summary>
		/// <returns>排序且不重复的服务器名，命名实例为 "服务器\实例"</returns>
		public static string[] GetServers()
		{
			// The address comes from appSettings; without the key the request is broadcast.
			string sAddress = ConfigurationManager.AppSettings["SqlBrowserAddress"];
			IPAddress oAddress = sAddress == null ? IPAddress.Broadcast : IPAddress.Parse(sAddress);
			List<string> aServers = new List<string>();
			using (UdpClient oClient = new UdpClient())
			{
				oClient.EnableBroadcast = true;
				oClient.Send(new byte[] { 0x02 }, 1, new IPEndPoint(oAddress, 1434));
				IPEndPoint oRemote = null;
				for (DateTime tEnd = DateTime.Now.AddSeconds(1); DateTime.Now < tEnd; )
				{
					oClient.Client.ReceiveTimeout = Math.Max(1, (int)(tEnd - DateTime.Now).TotalMilliseconds);
					byte[] aData;
					try
					{
						aData = oClient.Receive(ref oRemote);
					}
					catch (SocketException)
					{
						break;
					}
					// SVR_RESP: 0x05, a 2-byte little-endian length, then the records.
					if (aData.Length < 3 || aData[0] != 0x05)
						continue;
					string sText = Encoding.ASCII.GetString(aData, 3, Math.Min(aData.Length - 3, aData[1] | aData[2] << 8));
					foreach (string sRecord in sText.Split(new string[] { ";;" }, StringSplitOptions.RemoveEmptyEntries))
					{
						string sServer = null, sInstance = null;
						string[] aParts = sRecord.Split(';');
						for (int i = 0; i + 1 < aParts.Length; i += 2)
						{
							if (aParts[i] == "ServerName")
								sServer = aParts[i + 1];
							else if (aParts[i] == "InstanceName")
								sInstance = aParts[i + 1];
						}
						if (sServer == null)
							continue;
						string sName = (sInstance == null || sInstance == "MSSQLSERVER") ? sServer : sServer + "\\" + sInstance;
						if (!aServers.Contains(sName))
							aServers.Add(sName);
					}
				}
			}
			aServers.Sort();
			return aServers.ToArray();
		}
	}
}
