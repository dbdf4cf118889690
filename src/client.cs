using System.Fire.Serialize;
using System.IO;
using System.Net;
using System.Text.Json;
using System.Xml;
using System.Collections.Generic;

namespace System.Net.ApiService
{
    /// <summary>
    /// Static helpers for blocking HTTP calls. Each call builds a fresh request through
    /// CreateRequest, so every request carries the same User-Agent, Accept-Encoding and Connection:
    /// close headers.
    /// </summary>
    public class client
    {
        /// <summary>
        /// standard UserAgent Header
        /// </summary>
        protected const string DEFAULT_USER_AGENT = "JalriRo/1.0";
        
        /// <summary>
        /// Request JSON-Object from the given Url and return it as the given type T
        /// Raw Data from request will be parsed and interpeted as type T
        /// 
        /// Exceptions will be THROWN!
        /// </summary>
        /// <typeparam name="t">type to interpret the JSON as</typeparam>
        /// <param name="Url">Urk to make the JSON GET call to</param>
        /// <returns>a object of typ T</returns>
        public static T Get_Json<T>(string Url)
        {
            // A null query goes on to CreateRequest, which then appends no query string and uses
            // Url unchanged.
            return Get_Json<T>(Url, null);
        }
        /// <summary>
        /// Request JSON-Object from the given Url and return it as the given type T
        /// Raw Data from request will be parsed and interpeted as type T
        /// 
        /// Exceptions will be THROWN!
        /// </summary>
        /// <typeparam name="t">type to interpret the JSON as</typeparam>
        /// <param name="Url">Urk to make the JSON GET call to</param>
        /// <param name="query">a dictionary of strings that will be injected into the get call as GET-Parameter</param>
        /// <returns>a object of typ T</returns>
        public static T Get_Json<T>(string Url, Dictionary<string,string> query)
        {

            // The query string is appended to Url as built, so Url itself should not already hold
            // a '?' or the result will contain two of them.
            WebRequest request = CreateRequest(Url, query);
            request.Method = "GET";
            // GetResponse throws a WebException on non-success status codes and on network
            // failures, so a 404 or 500 reaches the caller as an exception and not as JSON.
            WebResponse response = request.GetResponse();

            // The response and its stream are never disposed here, so the connection is only freed
            // when they are garbage collected.
            return Read_Json<T>(response);
        }
        /// <summary>
        /// Request JSON-Object from the given Url and return it as a JsonDocument
        /// Exceptions will be THROWN!
        /// </summary>
        /// <param name="Url">Url the request GET from</param>
        /// <returns>The parsed JsonDocument</returns>
        public static JsonDocument Get_Json(string Url)
        {
            return Get_Json(Url, null);
        }
        /// <summary>
        /// Request JSON-Object from the given Url and return it as a JsonDocument
        /// Exceptions will be THROWN!
        /// </summary>
        /// <param name="Url">Url the request GET from</param>
        /// <param name="query">a dictionary of strings that will be injected into the get call as GET-Parameter</param>
        /// <returns>The parsed JsonDocument</returns>
        public static JsonDocument Get_Json(string Url, Dictionary<string,string> query)
        {
           WebRequest request = CreateRequest(Url, query);
            request.Method = "GET";
            WebResponse response = request.GetResponse();

            // The reader picks its encoding from a byte order mark and defaults to UTF-8, whatever
            // charset the server names in its headers.
            Stream webStream = response.GetResponseStream();
            StreamReader responseReader = new StreamReader(webStream);
            string responseData = responseReader.ReadToEnd();

            // The JsonDocument is IDisposable and rents pooled memory, so the caller owns it and
            // should dispose it.
            return JsonDocument.Parse(responseData);
        }

        /// <summary>
        ///  Request JSON-Object from the given Url with POST and return it as the given type T
        ///  Post is a Dictionary of Strings
        ///  Raw Data from request will be parsed and interpeted as type T
        /// 
        /// Exceptions will be THROWN!
        /// </summary>
        /// <typeparam name="t">type to interpret the JSON as</typeparam>
        /// <param name="Url">Url to make the JSON POST call to</param>
        /// <param name="post">Dictionary of strings that will be injected as POST-Data</param>
        /// <returns>a object of typ T</returns>
        public static T Post_Json<T>(string Url, Dictionary<string,string> post)
        {
            // The null query gives a plain Url, so the only data sent is the POST body.
            return Post_Json<T>(Url, null, post);
        }
        /// <summary>
        ///  Request JSON-Object from the given Url with POST and return it as a JsonDocument
        ///  Post is a Dictionary of Strings
        ///  
        /// Exceptions will be THROWN!
        /// </summary>
        /// <param name="Url">url to make the JSON POST call to</param>
        /// <param name="post">Dictionary of strings that will be injected as POST-Data</param>
        /// <returns>a JsonDocument to interpret the JSON-DATA from server</returns>
        public static JsonDocument Post_Json(string Url, Dictionary<string,string> post)
        {
            return Post_Json(Url, null, post);
        }
        /// <summary>
        ///  Request JSON-Object from the given Url with GET-Parameters and POST and return it as the given type T
        ///  Post is a Dictionary of Strings
        ///  QueryDic is a Dictionary of Strings
        ///  Raw Data from request will be parsed and interpeted as type T
        /// 
        /// Exceptions will be THROWN!
        /// </summary>
        /// <typeparam name="t">type to interpret the JSON as</typeparam>
        /// <param name="Url">url to make the JSON POST call to</param>
        /// <param name="query">Dictionary of strings that will be injected as GET-Query</param>
        /// <param name="post">Dictionary of strings that will be injected as POST-Data</param>
        /// <returns>a object of typ T</returns>
        public static T Post_Json<T>(string Url, Dictionary<string,string> query, Dictionary<string,string> post)
        {
            // The query goes into the URL and the post dictionary into the body, so the same key
            // may appear in both.
            WebRequest request = CreateRequest(Url, query);

            string postData = "";
            if (post != null && post.Count > 0)
            {
                foreach (KeyValuePair<string,string> kpp in post)
                {
                    // The pairs are joined with '&', so {a=1,b=2} becomes "a=1&b=2".
                    postData += (postData == "" ? "" : "&") + UrlEncode(kpp.Key) + "=" +  UrlEncode(kpp.Value);
                }
            }
            // ASCII encoding is enough here because UrlEncode leaves only ASCII characters. Keys
            // and values are encoded as UTF-8 escapes first, so "ä" becomes "%C3%A4".
            byte[] byteArray = System.Text.Encoding.ASCII.GetBytes(postData);
            // Method and ContentLength must be set before GetRequestStream. Once the stream has
            // been opened, these properties can no longer be changed.
            request.Method = "POST";
            // When post is null or empty, the request is still sent as a POST with a zero-length
            // body.
            request.ContentLength = byteArray.Length;
            request.ContentType = "application/x-www-form-urlencoded";

            Stream dataStream = request.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            // The body stream must be closed before GetResponse, or the request is not complete.
            dataStream.Close();
            WebResponse response = request.GetResponse();

            return Read_Json<T>(response);
        }
        /// <summary>
        /// Request JSON-Object from the given Url with GET-Parameters and POST and return it as a JsonDocument
        /// QueryDic is a Dictionary of Strings
        ///  
        /// Exceptions will be THROWN!
        /// </summary>
        /// <param name="Url">url to make the JSON POST call to</param>
        /// <param name="query">Dictionary of strings that will be injected as GET-Query</param>
        /// <param name="post">Dictionary of strings that will be injected as POST-Data</param>
        /// <returns>a JsonDocument to interpret the JSON-DATA from server</returns>
        public static JsonDocument Post_Json(string Url, Dictionary<string,string> query, Dictionary<string,string> post)
        {
            WebRequest request = CreateRequest(Url, query);

            string postData = "";
            if (post != null && post.Count > 0)
            {
                foreach (KeyValuePair<string,string> kpp in post)
                {
                    postData += (postData == "" ? "" : "&") + UrlEncode(kpp.Key) + "=" + UrlEncode(kpp.Value);
                }
            }
            byte[] byteArray = System.Text.Encoding.ASCII.GetBytes(postData);
            request.Method = "POST";
            request.ContentLength = byteArray.Length;
            request.ContentType = "application/x-www-form-urlencoded";

            Stream dataStream = request.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse response = request.GetResponse();

            Stream webStream = response.GetResponseStream();
            StreamReader responseReader = new StreamReader(webStream);
            string responseData = responseReader.ReadToEnd();

            // The caller must dispose the returned document.
            return JsonDocument.Parse(responseData);
        }


        /// <summary>
        /// Helper Method for reading JSON-Data from Webresponse and return the JSON-Object as type T
        /// </summary>
        /// <typeparam name="T">reulting Object type</typeparam>
        /// <param name="response">WebResponse Object</param>
        /// <returns>object of type T</returns>
        protected static T Read_Json<T>(WebResponse response)
        {
            Stream webStream = response.GetResponseStream();
            StreamReader responseReader = new StreamReader(webStream);
            string responseData = responseReader.ReadToEnd();

            // JsonSerializer is case-sensitive by default, so property names must match the JSON
            // exactly. An empty body throws a JsonException.
            return JsonSerializer.Deserialize<T>(responseData);

        }

        /// <summary>
        ///  Request XML-Object from the given Url and return it as XMLDocument
        /// 
        /// Exceptions will be THROWN!
        /// </summary>
        /// <param name="Url">url to make the GET call to</param>
        /// <returns>XMLDocument</returns>
        public static XmlDocument Get_Xml(string Url)
        {

            // This overload uses the single-argument CreateRequest and sends Url without any query
            // string.
            WebRequest request = CreateRequest(Url);
            request.Method = "GET";
            WebResponse response = request.GetResponse();
            return Read_Xml(response);
        }
        /// <summary>
        ///  Request XML-Object from the given Url and return it as XMLDocument
        /// 
        /// Exceptions will be THROWN!
        /// </summary>
        /// <param name="Url">url to make the GET call to</param>
        /// <param name="query">GET-Query as dictionary collection of strings</param>
        /// <returns>XMLDocument</returns>
        public static XmlDocument Get_Xml(string Url, Dictionary<string,string> query)
        {
            WebRequest request = CreateRequest(Url, query);
            request.Method = "GET";
            WebResponse response = request.GetResponse();
            return Read_Xml(response);
        }
        /// <summary>
        ///  Request XML-Object from the given Url with POST and return it as XMLDocument
        ///  Post is a Dictionary of Strings
        ///  
        /// Exceptions will be THROWN!
        /// </summary>
        /// <param name="Url">url to make the XML POST call to</param>
        /// <param name="post">Dictionary of strings that will be injected as POST-Data</param>
        /// <returns>XMLDocument</returns>
        public static XmlDocument Post_Xml(string Url, Dictionary<string,string> post)
        {
            // The null query sends Url unchanged, with the form data in the body only.
            return Post_Xml(Url, null, post);
        }
        /// <summary>
        ///  Request XML-Object from the given Url with GET-Parameters and POST and return it as XMLDocument
        ///  QueryDic is a Dictionary of Strings
        ///  
        /// Exceptions will be THROWN!
        /// </summary>
        /// <param name="Url">url to make the XML POST call to</param>
        /// <param name="query">Dictionary of strings that will be injected as GET-Query</param>
        /// <param name="post">Dictionary of strings that will be injected as POST-Data</param>
        /// <returns>XMLDocument</returns>
        public static XmlDocument Post_Xml(string Url, Dictionary<string,string> query, Dictionary<string,string> post)
        {
            WebRequest request = CreateRequest(Url, query);

            string postData = "";
            if (post != null && post.Count > 0)
            {
                foreach (KeyValuePair<string,string> kpp in post)
                {
                    postData += (postData == "" ? "" : "&") + UrlEncode(kpp.Key) + "=" +  UrlEncode(kpp.Value);
                }
            }
            byte[] byteArray = System.Text.Encoding.ASCII.GetBytes(postData);
            request.Method = "POST";
            request.ContentLength = byteArray.Length;
            request.ContentType = "application/x-www-form-urlencoded";

            Stream dataStream = request.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse response = request.GetResponse();

            return Read_Xml(response);
        }

        /// <summary>
        /// Read XML-DATA form responsestream
        /// </summary>
        /// <param name="response"></param>
        /// <returns>XMLDocument</returns>
        protected static XmlDocument Read_Xml(WebResponse response)
        {
            Stream webStream = response.GetResponseStream();
            StreamReader responseReader = new StreamReader(webStream);
            string responseData = responseReader.ReadToEnd();

            XmlDocument doc =  new XmlDocument();
            // LoadXml throws an XmlException on an empty or malformed body.
            doc.LoadXml(responseData);

            return doc;

        }

        /// <summary>
        /// Get Data from URL using GET and return the content as string
        /// 
        /// Are returned as string exactly  what we get from server. No parsing will be used
        /// 
        /// Exceptions will be THROWN!
        /// </summary>
        /// <param name="Url">Url to make GET call to</param>
        /// <returns></returns>
        public static string Get_String(string Url)
        {

            // The text is returned exactly as it was decoded, with no parsing or trimming.
            WebRequest request = CreateRequest(Url);
            request.Method = "GET";
            WebResponse response = request.GetResponse();
            return Read_String(response);
        }
        /// <summary>
        /// Get Data from URL using GET and return the content as string
        /// 
        /// Are returned as string exactly  what we get from server. No parsing will be used
        /// 
        /// Exceptions will be THROWN!
        /// </summary>
        /// <param name="Url">Url to make GET call to</param>
        /// <param name="query">Dictionary of strings that will be injected as GET-Query</param>
        /// <returns></returns>
        public static string Get_String(string Url, Dictionary<string,string> query)
        {
            WebRequest request = CreateRequest(Url, query);
            request.Method = "GET";
            WebResponse response = request.GetResponse();
            return Read_String(response);
        }
        /// <summary>
        /// Get Data from URL using POST and return the content as string
        /// 
        /// Are returned as string exactly  what we get from server. No parsing will be used
        /// 
        /// Exceptions will be THROWN!
        /// </summary>
        /// <param name="Url">Url to make POST call to</param>
        /// <param name="post">Dictionary of strings that will be injected as POST-Data</param>
        /// <returns></returns>
        public static string Post_String(string Url, Dictionary<string,string> post)
        {
            return Post_String(Url, null, post);
        }
        /// <summary>
        /// Get Data from URL using POST and return the content as string
        /// 
        /// Are returned as string exactly  what we get from server. No parsing will be used
        /// 
        /// Exceptions will be THROWN!
        /// </summary>
        /// <param name="Url">Url to make POST call to</param>
        /// <param name="query">Dictionary of strings that will be injected as GET-Query</param>
        /// <param name="post">Dictionary of strings that will be injected as POST-Data</param>
        /// <returns></returns>
        public static string Post_String(string Url, Dictionary<string,string> query, Dictionary<string,string> post)
        {
            WebRequest request = CreateRequest(Url, query);

            string postData = "";
            if (post != null && post.Count > 0)
            {
                foreach (KeyValuePair<string,string> kpp in post)
                {
                    postData += (postData == "" ? "" : "&") + UrlEncode(kpp.Key) + "=" +  UrlEncode(kpp.Value);
                }
            }
            byte[] byteArray = System.Text.Encoding.ASCII.GetBytes(postData);
            request.Method = "POST";
            request.ContentLength = byteArray.Length;
            request.ContentType = "application/x-www-form-urlencoded";

            Stream dataStream = request.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse response = request.GetResponse();

            return Read_String(response);
        }

        /// <summary>
        /// Read Webresponse-Stream as string
        /// 
        /// Webreponse will NOT be parsed or interpreted
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        protected static string Read_String(WebResponse response)
        {
            Stream webStream = response.GetResponseStream();
            StreamReader responseReader = new StreamReader(webStream);
            string responseData = responseReader.ReadToEnd();
            // The text is decoded as UTF-8 unless the body starts with a byte order mark.
            return responseData;

        }

        /// <summary>
        ///  Request Serialize-Object from the given Url with GET and return as the given object T
        ///  BASE64 Encoded String from request will be parsed and deserialized into Type T.
        ///
        /// Exceptions will be THROWN! 
        /// </summary>
        /// <typeparam name="T">type of resulting Object</typeparam>
        /// <param name="Url">url to make the request to</param>
        /// <returns></returns>
        public static T Get_Object<T>(string Url)
        {
            string response =  Get_String(Url);
            // The body is not trimmed here, so a trailing newline from the server makes
            // FromBase64String throw a FormatException. Only the last Post_Object overload trims
            // it.
            byte[] data = Convert.FromBase64String(response);
            MemoryStream stream = new MemoryStream(data);
            // The bytes go straight to Serializer.DeserializeObject with no check on what type the
            // payload describes.
            return Serializer.DeserializeObject<T>(stream);
        }
        /// <summary>
        ///  Request Serialize-Object from the given Url with GET and return as the given object T
        ///  BASE64 Encoded String from request will be parsed and deserialized into Type T.
        ///
        /// Exceptions will be THROWN! 
        /// </summary>
        /// <typeparam name="T">type of resulting Object</typeparam>
        /// <param name="Url">url to make the request to</param>
        /// <param name="query">a dictionary of strings that will be injected into the get call as GET-Parameter</param>
        /// <returns></returns>
        public static T Get_Object<T>(string Url, Dictionary<string,string> query)
        {
            string response =  Get_String(Url, query);
            byte[] data = Convert.FromBase64String(response);
            MemoryStream stream = new MemoryStream(data);
            return Serializer.DeserializeObject<T>(stream);
        }
        /// <summary>
        /// Request Serialize-Object from the given Url with POST and return as the given object T
        /// BASE64 Encoded String from request will be parsed and deserialized into Type T.
        ///
        /// Exceptions will be THROWN! 
        /// </summary>
        /// <typeparam name="T">Return Typer</typeparam>
        /// <param name="Url">url to make the request to</param>
        /// <param name="post">POST-data as dictionary of strings</param>
        /// <returns></returns>
        public static T Post_Object<T>(string Url, Dictionary<string,string> post)
        {
            // The body is decoded without trimming, as in Get_Object.
            string response =  Post_String(Url, post);
            byte[] data = Convert.FromBase64String(response);
            MemoryStream stream = new MemoryStream(data);
            return Serializer.DeserializeObject<T>(stream);
        }
        /// <summary>
        /// Request Serialize-Object from the given Url with POST and return as the given object T
        ///
        /// Exceptions will be THROWN! 
        /// </summary>
        /// <typeparam name="T">Return Typer</typeparam>
        /// <param name="Url">URL to make the request to</param>
        /// <param name="post">POST-Data as dictionary of strings</param>
        /// <param name="query">GET-Parameter as dictionary of strings</param>
        /// <returns></returns>
        public static T Post_Object<T>(string Url, Dictionary<string,string> post, Dictionary<string,string> query)
        {
            // In this overload post comes before query, but Post_String takes (query, post), so
            // the order is swapped when passing them on.
            string response =  Post_String(Url, query, post);
            // Trim removes surrounding whitespace or a trailing newline, which base64 decoding
            // would reject.
            byte[] data = Convert.FromBase64String(response.Trim());
            MemoryStream stream = new MemoryStream(data);
            return Serializer.DeserializeObject<T>(stream);
        }


        /// <summary>
        /// Encodes a string for use in GET-Query or POST-Data
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        protected static string UrlEncode(string s)
        {
            // WebUtility.UrlEncode turns spaces into '+' and other reserved characters into %XX
            // escapes. A null input gives back null, which concatenation then turns into an empty
            // part.
            return WebUtility.UrlEncode(s);
        }

        /// <summary>
        /// Creates a HTTP request objetc and adds some headers
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        protected static WebRequest CreateRequest(string url)
        {
            // CreateHttp throws UriFormatException on an invalid URL and NotSupportedException on
            // a non-http(s) scheme.
            HttpWebRequest request = WebRequest.CreateHttp(url);

            // HttpWebRequest guards restricted headers such as User-Agent and Connection. Setting
            // them through Headers.Add may throw an ArgumentException instead of setting the
            // value.
            request.Headers.Add(HttpRequestHeader.UserAgent,DEFAULT_USER_AGENT);
            // Brotli and gzip are advertised, and a reply in either is decompressed on reading.
            request.Headers.Add(HttpRequestHeader.AcceptEncoding,"br, gzip");
            request.AutomaticDecompression = DecompressionMethods.Brotli | DecompressionMethods.GZip;
            request.Headers.Add(HttpRequestHeader.Connection,"close");
            
            return request;
        }
        /// <summary>
        ///  Creates a RRTP Request object with GET-data
        /// </summary>
        /// <param name="url"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        protected static WebRequest CreateRequest(string url, Dictionary<string,string> query)
        {
            // Query pairs are appended in the dictionary's enumeration order. For {q="a b", n="1"}
            // this gives "?q=a+b&n=1".
            string queryString = "";
            if (query != null && query.Count > 0)
            {
                foreach (KeyValuePair<string,string> kpp in query)
                {
                    queryString += (queryString == "" ? "?" : "&") + UrlEncode(kpp.Key) + "=" +  UrlEncode(kpp.Value);
                }
            }
            // Url and the query are joined directly, so a Url that already has parameters would
            // end up with a second '?'.
            HttpWebRequest request = WebRequest.CreateHttp(url+queryString);

            request.Headers.Add(HttpRequestHeader.UserAgent,DEFAULT_USER_AGENT);
            request.Headers.Add(HttpRequestHeader.AcceptEncoding,"br, gzip");
            request.AutomaticDecompression = DecompressionMethods.Brotli | DecompressionMethods.GZip;
            request.Headers.Add(HttpRequestHeader.Connection,"close");
            
            return request;
            
        }


    }
}
