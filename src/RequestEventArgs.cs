using System;

namespace System.Net.ApiService
{
    /// <summary>
    /// Provides Data about the complete html-request.
    /// 
    /// The Request-object contains the full request-data.
    /// The Response-object contains all neccessary information to build a resonse to the browser
    /// </summary>
    public class RequestEventArgs : EventArgs{

        /// <summary>
        /// Handlers may replace Response. A null value there makes the server send 500.
        /// </summary>
        public RequestHeader Request {get;set;}
        public Response Response {get;set;}
    }
}
