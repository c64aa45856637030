// Stand-in for the licence server, which cannot be had here. It is not the real server: it
// answers every activation ("key=Reg") with code 404 (serial not found or cannot be activated)
// and every deactivation ("key=AntiReg") with code 408 (no activation record for this machine),
// as JSON {"code":"..."} that AgtLicenseResponseParser reads as a known refusal. It never
// accepts a serial. Listens on 127.0.0.1 only.
// Start: dotnet run stubs/AgtLicenseServerStub.cs -- [port]   (port defaults to 5080)
// Then:  AGT_LICENSE_SERVER_URL=http://127.0.0.1:<port>/
using System.Globalization;
using System.Net;
using System.Text;

int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 5080;
string prefix = $"http://127.0.0.1:{port}/";
using var listener = new HttpListener();
listener.Prefixes.Add(prefix);
listener.Start();
Console.WriteLine($"Licence server stand-in listening on {prefix} (refuses every request)");

while (true)
{
    HttpListenerContext context = await listener.GetContextAsync();
    string body;
    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
    {
        body = await reader.ReadToEndAsync();
    }

    string key = ReadFormField(body, "key");
    string code = string.Equals(key, "AntiReg", StringComparison.OrdinalIgnoreCase) ? "408" : "404";
    byte[] reply = Encoding.UTF8.GetBytes("{\"code\":\"" + code + "\"}");
    context.Response.ContentType = "application/json; charset=utf-8";
    context.Response.ContentLength64 = reply.Length;
    await context.Response.OutputStream.WriteAsync(reply);
    context.Response.Close();
    Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url?.AbsolutePath} key={key} -> refused with code {code}");
}

static string ReadFormField(string body, string name)
{
    foreach (string part in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
    {
        int index = part.IndexOf('=');
        if (index > 0 && string.Equals(WebUtility.UrlDecode(part[..index]), name, StringComparison.OrdinalIgnoreCase))
        {
            return WebUtility.UrlDecode(part[(index + 1)..]);
        }
    }

    return string.Empty;
}
