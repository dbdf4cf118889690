/*
 * Integration tests against the fixture server over raw sockets. They cover each handler form and
 * its body, the Request event with its null and exception cases, and methods that are refused.
 * They also cover static files kept to the web folder, compression chosen by Accept-Encoding, the
 * redirect, Cache-Control and Connection headers, and moving and stopping a second server. Tests
 * that change the shared server's event handler or Compression setting undo it in finally.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.ApiService;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

public class ServerTests : IClassFixture<ServerFixture>
{
    readonly ServerFixture _f;

    public ServerTests(ServerFixture f)
    {
        _f = f;
    }

    [Theory]
    [InlineData("/api/hr", "hr /api/hr")]
    [InlineData("/api/h-resp", "h-resp")]
    [InlineData("/api/h-str", "h-str")]
    [InlineData("/api/h-bool", "{\"status\":\"failed\",\"code\":200,\"value\":0}")]
    [InlineData("/api/h-obj", "WzEsMl0=")]
    [InlineData("/api/r?x=1", "r")]
    [InlineData("/api/hrm/a", "hrm a")]
    [InlineData("/api/hm/b", "hm b")]
    [InlineData("/api/rm/c", "rm c")]
    [InlineData("/api/hrg/d", "hrg d")]
    [InlineData("/api/hg/yes", "{\"status\":\"ok\",\"code\":200,\"value\":1}")]
    [InlineData("/api/rg/e", "rg e")]
    [InlineData("/instance", "instance")]
    [InlineData("/r", "")]
    [InlineData("/api/rg/e/f", "")]
    public void RoutesCallEachHandlerForm(string path, string body)
    {
        var (head, text) = _f.Get(path);
        Assert.StartsWith("HTTP/1.1 200 OK\r\n", head);
        Assert.Equal(body, text);
    }

    [Fact]
    public void RequestEventRunsAfterRoutesAndFailuresGive500()
    {
        // The event runs after the route. It replaces the response of /api/r and sets a null
        // response for /null, which should give 500.
        EventHandler<RequestEventArgs> handler = (sender, e) =>
        {
            if (e.Request.Path == "/api/r")
            {
                e.Response = new Response();
                e.Response.FromString("replaced");
            }
            else if (e.Request.Path == "/null")
                e.Response = null;
        };
        _f.Server.Request += handler;
        try
        {
            Assert.Equal("replaced", _f.Get("/api/r").Body);
            Assert.StartsWith("HTTP/1.1 500 Internal Server Error\r\n", _f.Get("/null").Head);
            Assert.StartsWith("HTTP/1.1 500 Internal Server Error\r\n", _f.Get("/throws").Head);
            // A client that resets its connection ends only its own request.
            TcpClient reset = new TcpClient("127.0.0.1", _f.Port);
            Thread.Sleep(200);
            reset.Client.Close(0);
            Assert.Equal("replaced", _f.Get("/api/r").Body);
        }
        finally
        {
            _f.Server.Request -= handler;
        }
    }

    [Fact]
    public void MethodsOutsideAllowedOrRouteAreRefused()
    {
        // The /api/r route accepts every method, yet PUT is expected to get 405.
        Assert.StartsWith("HTTP/1.1 405 Method Not Allowed\r\n", _f.Get("/api/r", method: "PUT").Head);
        // A GET on the POST-only route gets no body.
        Assert.Equal("", _f.Get("/post-only").Body);
        Assert.Equal("posted", _f.Get("/post-only", method: "POST").Body);
        // A body longer than one read is received whole before the reply.
        Assert.Equal("posted", _f.Get("/post-only", "Content-Length: 3000\r\n", "POST", new string('a', 3000)).Body);
    }

    [Fact]
    public void StaticFilesComeFromTheWebFolderOnly()
    {
        var (head, body) = _f.Get("/a.txt");
        Assert.Contains("Content-Type: text/plain\r\n", head);
        Assert.Equal("file a", body);
        // The test expects "/.." not to reach secret.txt above the web folder.
        Assert.Equal("", _f.Get("/../secret.txt").Body);
    }

    [Fact]
    public void CompressionFollowsAcceptEncoding()
    {
        string plain = "h-str";
        foreach (string encoding in new[]{ "br", "gzip", "deflate" })
        {
            // "identity" is no eEncoder and is ignored, and ";q=0.8" is cut off, so the single
            // listed encoding is expected to be used.
            var (head, body) = ServerFixture.Raw(_f.Port, "/api/h-str", "Accept-Encoding: identity, " + encoding + ";q=0.8\r\n");
            Assert.Contains("Content-Encoding: " + encoding + "\r\n", head);
            Stream input = new MemoryStream(body);
            input = encoding == "br" ? new BrotliStream(input, CompressionMode.Decompress)
                  : encoding == "gzip" ? new GZipStream(input, CompressionMode.Decompress)
                  : new DeflateStream(input, CompressionMode.Decompress);
            Assert.Equal(plain, new StreamReader(input).ReadToEnd());
        }
        // Without Accept-Encoding the body comes plain.
        Assert.Equal(plain, _f.Get("/api/h-str").Body);
        // Headers after the first 1024 bytes are read too.
        Assert.Contains("Content-Encoding: gzip\r\n", _f.Get("/api/h-str", "Cookie: " + new string('a', 1500) + "\r\nAccept-Encoding: gzip\r\n").Head);
        // With Compression off, the body stays plain even when all three encodings are offered.
        // The finally block turns it back on for the other tests.
        _f.Server.Compression = false;
        try
        {
            Assert.Equal(plain, _f.Get("/api/h-str", "Accept-Encoding: gzip, deflate, br\r\n").Body);
        }
        finally
        {
            _f.Server.Compression = true;
        }
    }

    [Fact]
    public void RedirectCacheControlAndConnectionAreSent()
    {
        // Raw reads until the server closes the connection, so a reply without Content-Length ends.
        var (head, body) = _f.Get("/redirect");
        // The reason phrase "Found" comes from Response.CodeName for 302.
        Assert.StartsWith("HTTP/1.1 302 Found\r\n", head);
        Assert.Contains("Location: /api/r\r\n", head);
        head = _f.Get("/cached").Head;
        // The order no-cache, then max-age follows CacheControl.ToString.
        Assert.Contains("Cache-Control: no-cache, max-age=60\r\n", head);
        // KeepAlive is expected on the wire as "keep-alive".
        Assert.Contains("Connection: keep-alive\r\n", head);
    }

    [Fact]
    public void StartStopAndPortChange()
    {
        ushort first = ServerFixture.FreePort();
        // This server has no web folder argument, and only the Api routes are registered.
        HttpApiServer server = new HttpApiServer(first);
        server.RegisterClass(typeof(Api));
        server.Start();
        try
        {
            Assert.Equal("r", Encoding.UTF8.GetString(ServerFixture.Raw(first, "/api/r").Body));
            ushort second = ServerFixture.FreePort();
            // Setting Port is expected to rebind: the new port answers and the old one refuses
            // connections.
            server.Port = second;
            Assert.Equal("r", Encoding.UTF8.GetString(ServerFixture.Raw(second, "/api/r").Body));
            Assert.ThrowsAny<SocketException>(() => new TcpClient("127.0.0.1", first));
            server.Stop();
            Assert.ThrowsAny<SocketException>(() => new TcpClient("127.0.0.1", second));
        }
        finally
        {
            // Stop runs again in finally so the server stops even if an assertion fails first. On
            // the success path this is a second call.
            server.Stop();
        }
    }
}
