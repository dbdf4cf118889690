/*
 * Runs a small demo server. Main takes an optional port (default 8080) and web folder (default
 * example/www) from the arguments, registers the attributed static handlers of ExampleRoutes below
 * their class prefix /api, and adds a Request event handler that answers /time. It then serves
 * until Enter is read and stops the server.
 */
using System;
using System.Text.RegularExpressions;
using System.Net.ApiService;

/// <summary>
/// Routes of the example, all below /api
/// </summary>
[Route("/api")]
public class ExampleRoutes
{
    /// <summary>
    /// The class prefix is put in front, so GET /api/hello/bob matches, Groups[1] holds "bob" and
    /// the reply is "Hello bob".
    /// </summary>
    [Route("/hello/(\\w+)", HttpMethod.GET)]
    public static string Hello(RequestHeader request, Match match)
    {
        return "Hello " + match.Groups[1].Value;
    }

    [Route("/ok")]
    public static bool Ok(RequestHeader request)
    {
        return true;
    }

    [Route("/point")]
    public static object Point(RequestHeader request)
    {
        return new int[]{ 3, 4 };
    }

    [Route("/old")]
    public static void Old(Response response)
    {
        // A 302 with a Location and no content sends the client on to the Page route below.
        response.Code = 302;
        response.RedirectLocation = "/api/page";
    }

    [Route("/page")]
    public static void Page(Response response)
    {
        html_response page = new html_response("Example page");
        page.HeaderLines.Add("<meta charset='utf-8'>");
        page.InnerHtml = "<h1>Example page</h1>";
        response.FromString(page.ToString());
        response.CacheControl.MaxAge = 60;
    }
}

public static class Program
{
    public static void Main(string[] args)
    {
        // ushort.Parse throws on a first argument that is not a number or lies outside 0 to 65535,
        // such as "70000".
        ushort port = args.Length > 0 ? ushort.Parse(args[0]) : (ushort)8080;
        HttpApiServer server = new HttpApiServer(args.Length > 1 ? args[1] : "example/www", port);
        server.RegisterClass(typeof(ExampleRoutes));
        server.Request += (sender, e) =>
        {
            // The event handler sets content only for /time, as the RFC 1123 ("r") form of the
            // current UTC time.
            if (e.Request.Path == "/time")
                e.Response.FromString(DateTime.UtcNow.ToString("r"), "text/plain");
        };
        server.Start();
        Console.WriteLine("Listening on http://127.0.0.1:" + port + "/ (Enter stops)");
        Console.ReadLine();
        server.Stop();
    }
}
