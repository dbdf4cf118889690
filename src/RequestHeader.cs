using System;

namespace System.Net.ApiService
{
    /// <summary>
    /// The parts of a received request that the server and its handlers read
    /// </summary>
    public class RequestHeader
    {
        /// <summary>
        /// Encodings a client accepts
        /// </summary>
        [Flags]
        public enum eEncoder
        {
            br      = 1,
            gzip    = 2,
            deflate = 4
        }

        protected HttpMethod _method;
        protected string _path;
        protected eEncoder _acceptEncoding;

        /// <summary>
        /// Reads the request line and the Accept-Encoding header.
        /// An empty or unreadable request leaves Path null.
        /// </summary>
        /// <param name="rawData">the request as received</param>
        public RequestHeader(string rawData)
        {
            string[] lines = rawData.Split('\n');
            string[] requestLine = lines[0].Trim().Split(' ');
            if (requestLine.Length < 2 || !Enum.TryParse(requestLine[0], out _method) || !Enum.IsDefined(_method))
            {
                _method = 0;
                return;
            }
            _path = requestLine[1].Split('?')[0];

            foreach (string line in lines)
            {
                int colon = line.IndexOf(':');
                if (colon < 0 || !line.Substring(0, colon).Trim().Equals("Accept-Encoding", StringComparison.OrdinalIgnoreCase))
                    continue;
                // Tokens are comma-separated; ";q=" parts and unknown tokens are ignored.
                foreach (string token in line.Substring(colon + 1).Split(','))
                {
                    if (Enum.TryParse(token.Split(';')[0].Trim(), true, out eEncoder encoder) && Enum.IsDefined(encoder))
                        _acceptEncoding |= encoder;
                }
            }
        }

        public HttpMethod Method
        {
            get { return _method; }
        }
        /// <summary>
        /// The request target up to any '?'
        /// </summary>
        public string Path
        {
            get { return _path; }
        }
        public eEncoder AcceptEncoding
        {
            get { return _acceptEncoding; }
        }
    }
}
