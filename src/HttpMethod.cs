using System;

namespace System.Net.ApiService
{
    /// <summary>
    /// HTTP request methods, one bit each, so that several can be combined with |
    /// </summary>
    [Flags]
    public enum HttpMethod
    {
        GET     = 1,
        POST    = 2,
        HEAD    = 4,
        PUT     = 8,
        DELETE  = 16,
        OPTIONS = 32,
        PATCH   = 64
    }
}
