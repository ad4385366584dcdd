// STAND-IN FOR THE SOFTWARE UPDATE SITE. Not part of the product: a small working replacement for
// the site that SqlDataToScript's UpdateUtility and RalrozoUpdate's WebSnapHelper call. The
// programs reach it through the standard http_proxy setting, so their addresses stay as they are.
//   GET /SoftwareUpdate.aspx?s=NAME  where the folder holds NAME.exe: its Name, Version (the
//                                    assembly version), Size, Date and Url, in gb2312
//   GET /download/FILE               the file's bytes
// Usage: UpdateServerStandIn <folder> <port>   (binds 127.0.0.1)
using System.Reflection;
using System.Text;

if (args.Length < 2)
{
	Console.Error.WriteLine("usage: UpdateServerStandIn <folder> <port>");
	return 2;
}
string folder = Path.GetFullPath(args[0]);
Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
Encoding gb2312 = Encoding.GetEncoding("gb2312");

WebApplicationBuilder builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
WebApplication app = builder.Build();

app.MapGet("/SoftwareUpdate.aspx", (string s) =>
{
	string file = Path.Combine(folder, Path.GetFileName(s ?? "") + ".exe");
	if (string.IsNullOrEmpty(s) || !File.Exists(file))
		return Results.NotFound();
	FileInfo info = new FileInfo(file);
	string text = "Name:" + s + "\n"
		+ "Version:" + AssemblyName.GetAssemblyName(file).Version + "\n"
		+ "Size:" + info.Length + "\n"
		+ "Date:" + info.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss") + "\n"
		+ "Url:/download/" + info.Name + "\n";
	return Results.Bytes(gb2312.GetBytes(text), "text/plain; charset=gb2312");
});

app.MapGet("/download/{name}", (string name) =>
{
	string file = Path.Combine(folder, Path.GetFileName(name));
	return File.Exists(file) ? Results.Bytes(File.ReadAllBytes(file), "application/octet-stream") : Results.NotFound();
});

Console.WriteLine("update site stand-in on 127.0.0.1:" + args[1] + ", serving " + folder);
app.Run("http://127.0.0.1:" + args[1]);
return 0;
