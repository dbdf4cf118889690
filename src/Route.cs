using System;

namespace System.Net.ApiService
{
    /// <summary>
    /// Marks a handler method with the path (a regex) it answers.
    /// On a class it gives the path prefix of all routes of that class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class Route : Attribute
    {
        protected string _path;
        protected HttpMethod _method;

        /// <summary>
        /// Route answering every method
        /// </summary>
        /// <param name="path">regex of the path</param>
        public Route(string path) : this(path, HttpMethod.GET | HttpMethod.POST | HttpMethod.HEAD | HttpMethod.PUT | HttpMethod.DELETE | HttpMethod.OPTIONS | HttpMethod.PATCH)
        {
        }
        /// <summary>
        /// Route answering only the given methods
        /// </summary>
        /// <param name="path">regex of the path</param>
        /// <param name="method">methods the route answers</param>
        public Route(string path, HttpMethod method)
        {
            _path = path;
            _method = method;
        }

        public string Path
        {
            get { return _path; }
        }
        public HttpMethod Method
        {
            get { return _method; }
        }
    }
}
