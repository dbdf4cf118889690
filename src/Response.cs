using System;
using System.IO;
using System.Text;
using System.Fire.Serialize;

namespace System.Net.ApiService
{
    /// <summary>
    /// What the server sends back: status, content or file, and the headers a handler sets
    /// </summary>
    public class Response
    {
        /// <summary>
        /// Error codes a response can be set to
        /// </summary>
        public enum eErrorCode
        {
            MethodNotAllowed    = 405,
            InternalServerError = 500
        }

        /// <summary>
        /// Value of the Connection header
        /// </summary>
        public enum eConnectionType
        {
            Close,
            KeepAlive
        }

        protected int _code = 200;
        protected byte[] _content = new byte[0];
        protected string _contentType = "text/html";
        protected string _filePath = "";
        protected string _redirectLocation = "";
        protected bool _isSet = false;
        protected eConnectionType _connection = eConnectionType.Close;
        protected CacheControl _cacheControl = new CacheControl();

        /// <summary>
        /// HTTP status code
        /// </summary>
        public int Code
        {
            get { return _code; }
            set { _code = value; }
        }
        /// <summary>
        /// Reason phrase of Code, such as "OK"
        /// </summary>
        public string CodeName
        {
            get { return new System.Net.Http.HttpResponseMessage((HttpStatusCode)_code).ReasonPhrase; }
        }
        public byte[] Content
        {
            get { return _content; }
        }
        public string ContentType
        {
            get { return _contentType; }
        }
        /// <summary>
        /// Size of the file when one is set, else of the content
        /// </summary>
        public long Length
        {
            get { return _filePath != "" ? new FileInfo(_filePath).Length : _content.Length; }
        }
        /// <summary>
        /// true once content or a file was set
        /// </summary>
        public bool IsSet
        {
            get { return _isSet; }
        }
        public string FilePath
        {
            get { return _filePath; }
        }
        public string RedirectLocation
        {
            get { return _redirectLocation; }
            set { _redirectLocation = value; }
        }
        public eConnectionType Connection
        {
            get { return _connection; }
            set { _connection = value; }
        }
        public CacheControl CacheControl
        {
            get { return _cacheControl; }
        }

        /// <summary>
        /// Sets the error code
        /// </summary>
        public void Error(eErrorCode code)
        {
            _code = (int)code;
        }

        /// <summary>
        /// Sets the content as UTF-8 html
        /// </summary>
        public void FromString(string content)
        {
            FromString(content, "text/html");
        }
        /// <summary>
        /// Sets the content as UTF-8 text of the given content type
        /// </summary>
        public void FromString(string content, string contentType)
        {
            _content = Encoding.UTF8.GetBytes(content);
            _contentType = contentType;
            _isSet = true;
        }
        /// <summary>
        /// Sets the content as the Base64 text of the serialized object, as client.Get_Object reads it
        /// </summary>
        public void FromObject(object obj)
        {
            FromString(Convert.ToBase64String(Serializer.SerializeObject(obj)), "text/plain");
        }
        /// <summary>
        /// Sends the file, with the content type of its extension
        /// </summary>
        public void FromFile(string path)
        {
            _filePath = path;
            _isSet = true;
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".html": case ".htm": _contentType = "text/html"; break;
                case ".css":  _contentType = "text/css"; break;
                case ".js":   _contentType = "application/javascript"; break;
                case ".json": _contentType = "application/json"; break;
                case ".xml":  _contentType = "application/xml"; break;
                case ".txt":  _contentType = "text/plain"; break;
                case ".png":  _contentType = "image/png"; break;
                case ".jpg": case ".jpeg": _contentType = "image/jpeg"; break;
                case ".gif":  _contentType = "image/gif"; break;
                case ".svg":  _contentType = "image/svg+xml"; break;
                case ".ico":  _contentType = "image/x-icon"; break;
                default:      _contentType = "application/octet-stream"; break;
            }
        }
    }
}
