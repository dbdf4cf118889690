/*
 * Unit tests that run without a server. They check how RequestHeader reads the request line and
 * Accept-Encoding, the anchored and prefixed pattern RouteElements builds, and the content type
 * Response.FromFile picks. They also check page building by html_response, first inline and then
 * from a template with a cache file.
 */
using System.IO;
using System.Net.ApiService;
using System.Text.RegularExpressions;
using Xunit;

public class RuleTests
{
    /// <summary>
    /// Each input fails a different check. "" and "\0\0\0\0" give one token, since Trim keeps '\0'.
    /// "garbage" has no path, and BREW is not an HttpMethod.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("\0\0\0\0")]
    [InlineData("garbage\r\n\r\n")]
    [InlineData("BREW /pot HTTP/1.1\r\n\r\n")]
    public void UnreadableRequestLeavesPathNull(string raw)
    {
        Assert.Null(new RequestHeader(raw).Path);
    }

    [Fact]
    public void RequestLineAndAcceptEncodingAreRead()
    {
        // The header name matches in any case. ";q=0.5" is cut off and "zstd" is no eEncoder, so
        // only gzip and br are set. The trailing "\0\0" line has no colon and is skipped.
        RequestHeader h = new RequestHeader("PUT /a/b?x=1 HTTP/1.1\r\nHost: x\r\naccept-ENCODING: gzip;q=0.5, zstd,br\r\n\r\n\0\0");
        Assert.Equal(HttpMethod.PUT, h.Method);
        Assert.Equal("/a/b", h.Path);
        Assert.Equal(RequestHeader.eEncoder.gzip | RequestHeader.eEncoder.br, h.AcceptEncoding);
        Assert.Equal((RequestHeader.eEncoder)0, new RequestHeader("GET / HTTP/1.1\r\n\r\n").AcceptEncoding);
    }

    [Fact]
    public void RoutePatternIsPrefixedAndAnchored()
    {
        // The pattern is built as ^/api/hello/(\w+)$, so the prefix is required and nothing may
        // come before or after it.
        Regex pattern = new RouteElements(typeof(Api), typeof(Api).GetMethod("HM"), new Route("/hello/(\\w+)", HttpMethod.GET), "/api").Pattern;
        Assert.Matches(pattern, "/api/hello/bob");
        Assert.DoesNotMatch(pattern, "/hello/bob");
        Assert.DoesNotMatch(pattern, "/x/api/hello/bob");
        Assert.DoesNotMatch(pattern, "/api/hello/bob/x");
    }

    [Theory]
    [InlineData("/x/page.HTM", "text/html")]
    [InlineData("/x/app.js", "application/javascript")]
    [InlineData("/x/logo.svg", "image/svg+xml")]
    [InlineData("/x/data.bin", "application/octet-stream")]
    public void FromFileTakesTheContentTypeOfTheExtension(string path, string contentType)
    {
        Response r = new Response();
        r.FromFile(path);
        Assert.Equal(contentType, r.ContentType);
        Assert.True(r.IsSet);
    }

    [Fact]
    public void HtmlResponseBuildsThePageAndServesItFromCache()
    {
        string old = Directory.GetCurrentDirectory();
        // The page reads and writes the relative folders template and cache, so the test runs in a
        // new temp folder and goes back to the old one in finally.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        try
        {
            html_response page = new html_response("T", "p.html");
            page.CSS_Files.Add("a.css");
            page.HeaderLines.Add("<meta x>");
            page.InnerHtml = "<b>body</b>";
            // With no template file, the page is expected to be built inline, with each CSS file
            // linked below css/.
            Assert.Equal("<!DOCTYPE html>\n<head><title>T</title>    <link rel='stylesheet' href='css/a.css' type='text/css'>\n    <meta x>\n</head><body><b>body</b></body></html>", page.ToString());
            Directory.CreateDirectory("template");
            File.WriteAllText("template/main.html", "[{title}|{message}]");
            Directory.CreateDirectory("cache");
            // Once template/main.html and cache exist, the template's {title} and {message} are
            // filled in. The changed Title is then ignored because the text in cache/p.html is
            // served.
            Assert.Equal("[T|<b>body</b>]", page.ToString());
            page.Title = "changed";
            Assert.Equal("[T|<b>body</b>]", page.ToString());
            Assert.Equal("[T|<b>body</b>]", File.ReadAllText("cache/p.html"));
        }
        finally
        {
            Directory.SetCurrentDirectory(old);
        }
    }
}
