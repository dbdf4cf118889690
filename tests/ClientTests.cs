/*
 * Exercises the static client helpers against the shared fixture server: JSON, XML, string and
 * object replies, fetched by GET and POST with a query dictionary, a form dictionary or both. The
 * last test skips the fixture. It listens on its own loopback port, captures the raw request the
 * client sends and answers it by hand, so it can check the request line and the form body. Item is
 * the type the JSON replies are read into.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.ApiService;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

public class Item
{
    public string Name { get; set; }
    public int Count { get; set; }
}

public class ClientTests : IClassFixture<ServerFixture>
{
    readonly ServerFixture _f;
    /// <summary>
    /// The space in the value is expected to reach the query string as "q=a+b".
    /// </summary>
    readonly Dictionary<string,string> _query = new Dictionary<string,string>{ { "q", "a b" } };
    /// <summary>
    /// Entry order gives the expected form body "a=1&amp;b=2".
    /// </summary>
    readonly Dictionary<string,string> _post = new Dictionary<string,string>{ { "a", "1" }, { "b", "2" } };

    public ClientTests(ServerFixture f)
    {
        _f = f;
    }

    [Fact]
    public void Json()
    {
        // The /json route names no method, so it answers every method, and GET and POST read the
        // same {"Name":"n","Count":2} object.
        Assert.Equal("n", client.Get_Json<Item>(_f.Url + "/json", _query).Name);
        Assert.Equal(2, client.Get_Json(_f.Url + "/json").RootElement.GetProperty("Count").GetInt32());
        Assert.Equal(2, client.Post_Json<Item>(_f.Url + "/json", _post).Count);
        Assert.Equal("n", client.Post_Json(_f.Url + "/json", _query, _post).RootElement.GetProperty("Name").GetString());
    }

    [Fact]
    public void Xml()
    {
        Assert.Equal("n", client.Get_Xml(_f.Url + "/xml").SelectSingleNode("/item/name").InnerText);
        Assert.Equal("n", client.Post_Xml(_f.Url + "/xml", _post).SelectSingleNode("/item/name").InnerText);
    }

    [Fact]
    public void StringsOfACompressedReplyAreReadPlain()
    {
        // The client accepts br, so the server sends this text/html reply brotli-compressed.
        Assert.Equal("h-str", client.Get_String(_f.Url + "/api/h-str"));
        Assert.Equal("posted", client.Post_String(_f.Url + "/post-only", _query, _post));
    }

    [Fact]
    public void Objects()
    {
        // ServerTests expects an object result to arrive as Base64 text, and Get_Object is
        // expected to turn it back into int[]{1,2}.
        Assert.Equal(new[]{ 1, 2 }, client.Get_Object<int[]>(_f.Url + "/api/h-obj", _query));
        Assert.Equal(new[]{ 1, 2 }, client.Post_Object<int[]>(_f.Url + "/api/h-obj", _post));
    }

    [Fact]
    public async Task PostSendsAFormBody()
    {
        // Port 0 lets the system pick a free port. The client runs on another task because
        // AcceptSocket blocks this thread.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        string url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/form";
        Task<string> call = Task.Run(() => client.Post_String(url, _query, _post));
        string request;
        using (Socket socket = listener.AcceptSocket())
        {
            socket.ReceiveTimeout = 5000;
            request = "";
            byte[] buffer = new byte[4096];
            // Reads until the head and the whole form body have arrived. A zero-byte receive means
            // the client closed early and fails the test instead of looping, and the 5 second
            // timeout makes a stalled client throw.
            while (!request.EndsWith("\r\n\r\na=1&b=2"))
            {
                int received = socket.Receive(buffer);
                Assert.NotEqual(0, received);
                request += Encoding.ASCII.GetString(buffer, 0, received);
            }
            // Content-Length and Connection: close let the client finish reading "ok" and return
            // it.
            socket.Send(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok"));
        }
        listener.Stop();
        Assert.Equal("ok", await call);
        Assert.StartsWith("POST /form?q=a+b HTTP/1.1\r\n", request);
        Assert.Contains("Content-Type: application/x-www-form-urlencoded\r\n", request);
    }
}
