/*
 * Shared server setup for the integration tests. Api has one handler for each mix of
 * RequestHeader, Response, Match and GroupCollection parameters and return types, all below /api.
 * Misc, registered through an instance, adds handlers for a POST-only route, a redirect,
 * Cache-Control, an exception, JSON, XML and an instance method. ServerFixture builds a temp web
 * folder with a file just outside it and starts the server on a free loopback port. Raw and Get
 * send a hand-written request and split the reply into head and body.
 */
using System;
using System.IO;
using System.Net;
using System.Net.ApiService;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// The html_response test changes the working directory, and some tests switch server settings.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Handlers of every form, below the class prefix /api</summary>
[Route("/api")]
public class Api
{
    [Route("/hr")] public static void HR(RequestHeader h, Response r) => r.FromString("hr " + h.Path);
    [Route("/h-resp")] public static Response HResp(RequestHeader h) { Response r = new Response(); r.FromString("h-resp", "text/plain"); return r; }
    [Route("/h-str")] public static string HStr(RequestHeader h) => "h-str";
    /// <summary>
    /// The test expects a false result as {"status":"failed","code":200,"value":0}.
    /// </summary>
    [Route("/h-bool")] public static bool HBool(RequestHeader h) => false;
    [Route("/h-obj")] public static object HObj(RequestHeader h) => new int[]{ 1, 2 };
    [Route("/r")] public static void R(Response r) => r.FromString("r");
    [Route("/hrm/(\\w+)")] public static void HRM(RequestHeader h, Response r, Match m) => r.FromString("hrm " + m.Groups[1].Value);
    [Route("/hm/(\\w+)")] public static string HM(RequestHeader h, Match m) => "hm " + m.Groups[1].Value;
    [Route("/rm/(\\w+)")] public static void RM(Response r, Match m) => r.FromString("rm " + m.Groups[1].Value);
    [Route("/hrg/(\\w+)")] public static void HRG(RequestHeader h, Response r, GroupCollection g) => r.FromString("hrg " + g[1].Value);
    /// <summary>
    /// This is true only when the captured segment is "yes", which gives the "ok" status object.
    /// </summary>
    [Route("/hg/(\\w+)")] public static bool HG(RequestHeader h, GroupCollection g) => g[1].Value == "yes";
    [Route("/rg/(\\w+)")] public static void RG(Response r, GroupCollection g) => r.FromString("rg " + g[1].Value);
}

/// <summary>Handlers registered by instance</summary>
public class Misc
{
    /// <summary>
    /// Only POST may reach this route. The tests expect a GET to get an empty body.
    /// </summary>
    [Route("/post-only", HttpMethod.POST)] public static string PostOnly(RequestHeader h) => "posted";
    [Route("/redirect")] public static void Redirect(Response r) { r.Code = 302; r.RedirectLocation = "/api/r"; }
    [Route("/cached")]
    public static void Cached(Response r)
    {
        r.FromString("cached");
        r.CacheControl.NoCache = true;
        r.CacheControl.MaxAge = 60;
        r.Connection = Response.eConnectionType.KeepAlive;
    }
    [Route("/json")] public static void Json(Response r) => r.FromString("{\"Name\":\"n\",\"Count\":2}", "application/json");
    [Route("/xml")] public static void Xml(Response r) => r.FromString("<item><name>n</name></item>", "application/xml");
    /// <summary>
    /// The tests expect the exception to become a 500 reply.
    /// </summary>
    [Route("/throws")] public static void Throws(Response r) => throw new InvalidOperationException();
    /// <summary>
    /// This method is not static, so it needs the Misc instance passed to RegisterClass. Misc has
    /// no class Route, so the path has no prefix.
    /// </summary>
    [Route("/instance")] public string Instance(RequestHeader h) => "instance";
}

/// <summary>A server with the handlers above and a web folder holding a.txt, on a free loopback port</summary>
public class ServerFixture : IDisposable
{
    public readonly HttpApiServer Server;
    /// <summary>
    /// www becomes the web folder and secret.txt sits one level above it, so "/../secret.txt" can
    /// check that files outside the folder can't be reached.
    /// </summary>
    public readonly string Root = Directory.CreateTempSubdirectory().FullName;
    public readonly ushort Port = FreePort();
    public string Url => "http://127.0.0.1:" + Port;

    public ServerFixture()
    {
        Directory.CreateDirectory(Path.Combine(Root, "www"));
        File.WriteAllText(Path.Combine(Root, "www", "a.txt"), "file a");
        File.WriteAllText(Path.Combine(Root, "secret.txt"), "secret");
        Server = new HttpApiServer(Path.Combine(Root, "www"), Port);
        Server.RegisterClass(new Type[]{ typeof(Api) });
        Server.RegisterClass(new object[]{ new Misc() });
        Server.Start();
    }

    /// <summary>
    /// The port was free only when checked, and another process could bind it before the server
    /// does.
    /// </summary>
    public static ushort FreePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        ushort port = (ushort)((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>Sends a request and reads the reply until the server closes the connection</summary>
    public static (string Head, byte[] Body) Raw(int port, string path, string headers = "", string method = "GET", string body = "")
    {
        using TcpClient c = new TcpClient("127.0.0.1", port);
        // If the server never closes the connection, the read throws after 5 seconds instead of
        // hanging.
        c.ReceiveTimeout = 5000;
        NetworkStream s = c.GetStream();
        // Each extra header must end with "\r\n". The added "\r\n" ends the head, and body follows
        // it unchanged.
        s.Write(Encoding.ASCII.GetBytes(method + " " + path + " HTTP/1.1\r\nHost: test\r\n" + headers + "\r\n" + body));
        MemoryStream reply = new MemoryStream();
        // Copies until the server closes the connection, so replies without Content-Length still
        // end.
        s.CopyTo(reply);
        byte[] all = reply.ToArray();
        // end points just past the blank line that ends the head.
        int end = all.AsSpan().IndexOf("\r\n\r\n"u8) + 4;
        return (Encoding.ASCII.GetString(all, 0, end), all[end..]);
    }

    public (string Head, string Body) Get(string path, string headers = "", string method = "GET", string body = "")
    {
        var (head, reply) = Raw(Port, path, headers, method, body);
        // The body is decoded as UTF-8 text. Compressed bodies must be read through Raw instead.
        return (head, Encoding.UTF8.GetString(reply));
    }

    public void Dispose()
    {
        Server.Stop();
    }
}
