using System;
using System.Reflection;
using System.Text.RegularExpressions;

namespace System.Net.ApiService
{
    /// <summary>
    /// A registered route: the handler, the object it is invoked on and the full path pattern
    /// </summary>
    public class RouteElements
    {
        protected object _instance;
        protected MethodInfo _function;
        protected HttpMethod _method;
        protected Regex _pattern;

        /// <summary>
        /// </summary>
        /// <param name="instance">Invoke target of the handler</param>
        /// <param name="function">the handler</param>
        /// <param name="route">the handler's route</param>
        /// <param name="path">path prefix of the handler's class</param>
        public RouteElements(object instance, MethodInfo function, Route route, string path)
        {
            _instance = instance;
            _function = function;
            _method = route.Method;
            // Anchored at both ends, so a route only answers its whole path.
            _pattern = new Regex("^" + path + route.Path + "$");
        }

        public object Instance
        {
            get { return _instance; }
        }
        public MethodInfo Function
        {
            get { return _function; }
        }
        public HttpMethod Method
        {
            get { return _method; }
        }
        public Regex Pattern
        {
            get { return _pattern; }
        }
    }
}
