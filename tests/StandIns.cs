using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ralrozo.Tests
{
	/// <summary>Starts one stand-in from stubs/ as its own process on a free loopback port.</summary>
	public abstract class StandIn : IDisposable
	{
		/// <summary>
		/// Goes four levels up from the output folder, as from tests/bin/Debug/&lt;framework&gt;/
		/// to the folder that holds both tests and stubs.
		/// </summary>
		public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
		readonly Process m_oProcess;
		public readonly int Port;

		protected StandIn(string project, string dll, string arguments)
		{
			// Binding to port 0 lets the system pick a free port. The listener stops at once so
			// the child process can bind that number.
			TcpListener free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			Port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			// The build configuration, such as Debug, is the name of the folder above the output
			// folder, so the stub runs from the matching build.
			string configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
			ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(Root, "stubs", project, "bin", configuration, "net10.0", dll) + "\" " + arguments.Replace("{port}", Port.ToString()))
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
			};
			m_oProcess = Process.Start(info);
			// Each stand-in prints a line with its address once it listens.
			string line;
			// Lines before the ready line are echoed to the console. A null line means the process
			// ended before it started listening.
			while ((line = m_oProcess.StandardOutput.ReadLine()) != null && !line.Contains("127.0.0.1:" + Port))
				Console.WriteLine(line);
			Assert.True(line != null, "stand-in did not start");
			// Output is drained from here on so that a full pipe cannot stall the child.
			m_oProcess.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
		}

		public void Dispose()
		{
			// WaitForExit after Kill makes sure the process is gone before disposal returns.
			m_oProcess.Kill();
			m_oProcess.WaitForExit();
		}
	}

	public class SqlServerStandIn : StandIn
	{
		public const string Password = "Sa#12345";
		/// <summary>
		/// The process gets the sample data folder, the login name and password, the port and the
		/// address to listen on.
		/// </summary>
		public SqlServerStandIn() : base("SqlServer", "SqlServerStandIn.dll", "\"" + Path.Combine(Root, "stubs", "SqlServer", "sample") + "\" sa " + Password + " {port} 127.0.0.1") { }
		public string ConnectionString(string database) => "Data Source=127.0.0.1," + Port + ";Initial Catalog=" + database + ";User ID=sa;Password=" + Password + ";";
	}

	public class UpdateSiteStandIn : StandIn
	{
		/// <summary>
		/// A new temporary folder for each run, created when the type is first used; the site
		/// process serves files from it.
		/// </summary>
		public static readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "update-site-" + Guid.NewGuid().ToString("N"))).FullName;
		public UpdateSiteStandIn() : base("UpdateServer", "UpdateServerStandIn.dll", "\"" + Folder + "\" {port}") { }

		/// <summary>Writes a small program with the given name and version into the site's folder.</summary>
		public static string Publish(string name, string version)
		{
			// The file takes the name; the assembly gets its own, apart from those loaded here.
			AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Published" + Guid.NewGuid().ToString("N")) { Version = new Version(version) }, AssemblyBuilderAccess.Save, Folder);
			// The module file is named name.exe, so the site lists it under that name.
			TypeBuilder type = assembly.DefineDynamicModule(name, name + ".exe").DefineType("Program");
			MethodBuilder main = type.DefineMethod("Main", MethodAttributes.Static | MethodAttributes.Public, typeof(void), Type.EmptyTypes);
			// Main only returns. The file matters only for its name, version, size and write time.
			main.GetILGenerator().Emit(OpCodes.Ret);
			type.CreateType();
			assembly.SetEntryPoint(main);
			assembly.Save(name + ".exe");
			return Path.Combine(Folder, name + ".exe");
		}
	}

	[CollectionDefinition("stand-ins")]
	public class StandIns : ICollectionFixture<SqlServerStandIn>, ICollectionFixture<UpdateSiteStandIn> { }
}
