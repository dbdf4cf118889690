using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.IO.Compression;
using System.Text.Json;
using System.Fire.Serialize;

namespace System.Net.ApiService{
    /// <summary>
    /// Server which handles HTTP-Requests in a background thread
    /// </summary>
    public class HttpApiServer
    {	

        /// <summary>
        /// The listener is replaced whenever Port is set, and is set to null by Stop.
        /// </summary>
        protected TcpListener myListener ;
        protected ushort         _port;	
		protected Thread th;
		protected bool bRunning = false;

        /// <summary>
        /// route-data received at registration
        /// </summary>
        private List<RouteElements> _routes = new List<RouteElements>();

        /// <summary>
        /// Allowed http-methods
        /// </summary>
        protected HttpMethod        _allowedMethods = HttpMethod.GET | HttpMethod.POST;

        /// <summary>
        /// name of the server used in case of sending errors or missing routes
        /// </summary>
        protected string _serverName = "CalriRia_SimpleApi";

        /// <summary>
        /// directory the server uses for reading files in unknown requests (using Files as fallback)
        /// </summary>
        protected string            _wwwDirectory  = "/www";
        /// <summary>
        /// This is recomputed whenever WebDirectory is set. When it is false, the static file
        /// fallback is skipped.
        /// </summary>
        protected bool            bUseWebDirectory   = true;

        /// <summary>
        /// Compress Files ans string-responses when no compasser was given
        /// </summary>
        protected bool bUseCompression = true;

        /*
        Filetypes allowed to be compressed
        */
        private string[] _allowedEncodingTypes = new string[]{
                "text/html",
                "application/javascript", "text/javascript",
                "application/json", "text/json",
                "text/css", "text/stylesheet",
                "text/xml", "application/xml"
        };

        public HttpApiServer(ushort port)
        {
            Port = port;
            // The default "/www" is an absolute path, so the fallback is only on when that folder
            // exists at the root of the file system.
            bUseWebDirectory = Directory.Exists(_wwwDirectory);
        }
        public HttpApiServer(string www_directory,ushort port)
        {
            Port = port;
            WebDirectory = www_directory;
        }
        /// <summary>
        /// allowedMethods
        /// </summary>
        public HttpMethod AllowedMethods
        {
            get { return _allowedMethods;}
            set { _allowedMethods = value;}
        }
        public bool Compression
        {
            get { return bUseCompression; }
            set { bUseCompression = value; }
        }

        /// <summary>
        /// Server name
        /// </summary>
        public string ServerName
        {
            get{ return _serverName; }
            set{ _serverName = value;}
        }

        /// <summary>
        /// is a www directory defined
        /// </summary>
        public bool UseWebDirectory
        {
            get{ return bUseWebDirectory;}
        }

        /// <summary>
        /// directory used for www files
        /// </summary>
        public string WebDirectory
        {
            get { return _wwwDirectory; }
            // A null, empty or missing directory turns the file fallback off, but the value is
            // still stored.
            set{_wwwDirectory = value; bUseWebDirectory = _wwwDirectory != null && Directory.Exists(_wwwDirectory) && _wwwDirectory != "";}
        }

        /// <summary>
        /// Port the server runs on
        /// </summary>
        public ushort Port
        {
            get
            {
               return _port;
            }
            set
            {
                // Setting Port from a constructor always starts listening right away, because it
                // ends with myListener.Start() even when the server is not running.
                _port = value;
                if(bRunning)
                {
                    // Stop sets myListener to null, so a new listener has to be created before
                    // Start can call Start on it.
                    Stop();
                    myListener = new TcpListener(_port);
                    Start();
                }
                else
                {
                    myListener = new TcpListener(_port);
                }
                // Calling Start again on a listener that is already started does nothing, so the
                // extra call after the restart branch is harmless.
                myListener.Start();
            }
        }

        /// <summary>
        /// Starts the server
        /// </summary>
        public void Start()
        {
            // The listener is started before the thread, so AcceptSocket never runs on a listener
            // that has not been started.
            myListener.Start();
            th = new Thread (new ThreadStart(StartListen));
            th.Start();
            // bRunning is only set after the thread has started, so the accept loop does not read
            // it.
            bRunning = true;
        }

        /// <summary>
        /// Stops the server
        /// 
        /// The server will still run until the last response is processed!
        /// </summary>
        public void Stop()
        {
            // Stopping the listener makes the blocked AcceptSocket throw, which ends StartListen
            // through its catch.
            bRunning = false;
            try
            {
                myListener.Stop();
                myListener = null;
            }
            catch{}
            try
            {
                // Thread.Abort is not supported on .NET Core and throws
                // PlatformNotSupportedException. The empty catch swallows that, so the thread only
                // ends when AcceptSocket fails.
                th.Abort();
            }
            catch{}
        }

        /// <summary>
        /// Extends the socket to give the ability of sending Data directly to the socket
        /// </summary>
        /// <param name="sData"></param>
        /// <param name="mySocket"></param>
        /// <returns></returns>
        public bool SendToBrowser(string sData,ref Socket mySocket)
		{
			// The text is encoded as ASCII, so any non-ASCII character is sent as '?'.
			return SendToBrowser(Encoding.ASCII.GetBytes(sData), ref mySocket);
		}

        /// <summary>
        /// Extends the socket to give the ability of sending Data directly to the socket
        /// </summary>
        /// <param name="bSendData"></param>
        /// <param name="mySocket"></param>
        /// <returns></returns>
		public bool SendToBrowser(byte[] bSendData,ref Socket mySocket)
		{
			try
			{
				if(mySocket.Connected)
				{
					// A single Send call is made. It returns true if at least one byte was
					// accepted and false on any exception or when the socket is not connected.
					if(mySocket.Send(bSendData,bSendData.Length,SocketFlags.None)>0)
						return true;

				}
			}
			catch(Exception){}
			return false;

		}

        /// <summary>
        /// Start a thread that listens for new socket connections
        /// 
        /// For each accepted connection it will call a blocking request(thread) receiver to
        /// handle the request
        /// </summary>
		protected void StartListen()
		{
			

			// One request is handled at a time on this thread, so a slow handler blocks every
			// other client.
			while (true)
			{
                /*
                Wait until a connection is accepted
                */
				Socket mySocket;
                try
                {
                    mySocket = myListener.AcceptSocket();
                }catch{
                    // This is the only way out of the loop, reached once the listener has been
                    // stopped.
                    return;
                }

				if(mySocket.Connected)
				try
				{
                    /*
                    Receive the request and prepare the event data
                    */
					byte[] rxBuffer = new byte[1024];
					// Receive is called until the header block and the Content-Length bytes of
					// body after it have arrived, or until the client closes its side.
					MemoryStream rxData = new MemoryStream();
					int    rxBytes;
					do
					{
						rxBytes = mySocket.Receive(rxBuffer,rxBuffer.Length,SocketFlags.None);
						rxData.Write(rxBuffer, 0, rxBytes);
					}
					while(rxBytes > 0 && !IsRequestComplete(rxData.GetBuffer().AsSpan(0, (int)rxData.Length)));
                    string rxRawData = Encoding.ASCII.GetString(rxData.GetBuffer(), 0, (int)rxData.Length);
                    RequestHeader request = new RequestHeader(rxRawData);
                    Response response = new Response();

                    RequestEventArgs rqea = new RequestEventArgs();
                    rqea.Response = response;
                    rqea.Request = request;

                    /*
                    if the method used is not allowed return 405 (Method not allowed)
                    else call all routes
                    */
                    if((request.Method | _allowedMethods) != _allowedMethods)
                    {
                        // A method counts as allowed only when all of its flag bits are already
                        // contained in _allowedMethods.
                        response.Error(Response.eErrorCode.MethodNotAllowed);
                    }
                    else
                    {
                        // Routes run first and the Request event second, so event handlers see and
                        // may overwrite what the routes produced.
                        try
                        {
                            RequestAttr(rqea);

                            /*
                            Call all event-based responses
                            */
                            OnRequest(rqea);
                        }
                        catch(Exception)
                        {
                            // A handler that throws gets the 500 reply below.
                            rqea.Response = null;
                        }
                    }

                    /*
                    if no route was defined by now, the browser knows that there is an error
                    send 500 Internal-Server-Error
                    */
                    if(rqea.Response == null)
                    {
                        // This is reached when a route or event handler set Response to null or
                        // threw.
                        rqea.Response = new Response();
                        rqea.Response.Error(Response.eErrorCode.InternalServerError);
                    }

                    /*
                    If no error is set, then try to load a file from system
                    */
                    if(rqea.Response.Code < 400)
                    {
                        Debug.WriteLine("Request: "+request.Path);
                        // The file fallback only runs when no route has written content, so a
                        // matched route always wins over a file of the same path.
                        if(!rqea.Response.IsSet)
                        {
                            /* 
                            Nothing was writen do the reponse
                            Try to get the file from our www home 
                            if permitted */
                            Debug.WriteLine("No response was set");
                            if(bUseWebDirectory)
                            {
                                Debug.WriteLine("Use www-Directory");
                                Debug.WriteLine("Dir: "+ _wwwDirectory);
                                Debug.WriteLine("File: "+ rqea.Request.Path );


                                // Request.Path is appended directly to the www folder, and the
                                // IsInsideWebDirectory check below then rejects any result outside
                                // that folder, for example one reached through "..".
                                FileInfo f = new FileInfo(_wwwDirectory + rqea.Request.Path);
                                Debug.WriteLine("Full: "+ f.FullName);
                                if(f.Exists && IsInsideWebDirectory(f.FullName))
                                {
                                    /* 
                                    let the test find the mime-type automatically
                                    We trust the content has real-web quality. otherwise we would destroy binary streams
                                    */
                                    rqea.Response.FromFile(f.FullName);
                                }
                            }
                        }
                        Debug.WriteLine("Done");
                    }

                    /* 
                        OK here we go. Now we build the Response-Header for the browser
                    */
                    List<string> header_lines = new List<string>();

                    
                    // The status line uses the numeric code and its name, such as "HTTP/1.1 200
                    // OK".
                    header_lines.Add("HTTP/1.1 "+rqea.Response.Code.ToString()+" "+rqea.Response.CodeName);
                    header_lines.Add("Server: "+_serverName);
                    header_lines.Add("Date: "+DateTime.UtcNow.ToString("r"));

                    /*
                    check compress allowed
                    */
                    bool bUseBrotli = false;
                    bool bUseGzip = false;
                    bool bUseDeflate = false;
                    // The compressed bytes, when one of the encoders below is used.
                    Span<byte> data = new Span<byte>();
                    // Compression is only tried for 2xx replies built in memory, not for files,
                    // when it is turned on and the content type is in the list.
                    if (!(rqea.Response.Code < 200 || rqea.Response.Code >= 300||rqea.Response.FilePath!=""||!bUseCompression) && _allowedEncodingTypes.Contains(rqea.Response.ContentType))
                    {
                        /* 
                        Compress is Allowed.
                        Check request for compression
                        */
                        if((request.AcceptEncoding & RequestHeader.eEncoder.br)==RequestHeader.eEncoder.br)
                        {
                            /*
                            Client Accepted Brotli Compression
                            Use Brotli
                            */
                            byte[] brotli = new byte[BrotliEncoder.GetMaxCompressedLength(rqea.Response.Content.Length)];
                            if(BrotliEncoder.TryCompress(rqea.Response.Content, brotli, out int written))
                            {
                                data = brotli.AsSpan(0, written);
                                bUseBrotli = true;   
                            }
                        }
                        else if((request.AcceptEncoding & RequestHeader.eEncoder.gzip)==RequestHeader.eEncoder.gzip )
                        {
                            /*
                            Client Accepted Gzip Compression
                            Use Gzip
                            */
                            using (var msi = new MemoryStream())
                            {
                                using (var gs = new GZipStream(msi, CompressionLevel.Optimal))
                                {
                                    // The GZipStream must be disposed before ToArray, so the gzip
                                    // trailer is written into msi.
                                    gs.Write(rqea.Response.Content, 0, rqea.Response.Content.Length);
                                }

                                data = msi.ToArray();
                            }
                            bUseGzip = true;
                        }
                        else if((request.AcceptEncoding & RequestHeader.eEncoder.deflate)==RequestHeader.eEncoder.deflate )
                        {
                            /*
                            Client Accepted Deflate Compression
                            Use Deflate
                            */
                            using (var msi = new MemoryStream())
                            {
                                using (var gs = new DeflateStream(msi, CompressionLevel.Optimal))
                                {
                                    gs.Write(rqea.Response.Content, 0, rqea.Response.Content.Length);
                                }
                                data = msi.ToArray();
                            }

                            bUseDeflate = true;
                        }



                    }
                    // A redirect gets only the Location header, with no Content-Length or
                    // Content-Type.
                    if(rqea.Response.Code >= 300 && rqea.Response.Code < 400 && rqea.Response.RedirectLocation != "")
                    {
                        header_lines.Add("Location: "+rqea.Response.RedirectLocation);
                    }
                    else if(rqea.Response.Code < 500 )
                    {
                        // When compressed, the length is the size of the compressed bytes, not the
                        // original content.
                        if(bUseBrotli || bUseGzip || bUseDeflate)
                            header_lines.Add("Content-Length: "+data.Length);
                        else
                            header_lines.Add("Content-Length: "+rqea.Response.Length);
                        header_lines.Add("Content-Type: "+rqea.Response.ContentType);
                        header_lines.Add("Accept-Ranges: bytes");
                        header_lines.Add("Connection: "+(rqea.Response.Connection == Response.eConnectionType.KeepAlive?"keep-alive":"Close"));

                        header_lines.Add("Age: 0");
                        header_lines.Add("Accept-Ranges: bytes");
                        if(rqea.Response.CacheControl != null && rqea.Response.CacheControl.IsSet)
                        {
                            header_lines.Add("Cache-Control: "+ rqea.Response.CacheControl?.ToString());
                        }

                        if(bUseBrotli) header_lines.Add("Content-Encoding: br");
                        else if(bUseGzip) header_lines.Add("Content-Encoding: gzip");
                        else if(bUseDeflate) header_lines.Add("Content-Encoding: deflate");
                    }

                    string header = "";
                    foreach(string line in header_lines)
                        header += line + "\r\n";
                    // The blank line ends the header block. Body bytes follow directly on the same
                    // socket.
                    header +="\r\n";

                   
                    SendToBrowser(Encoding.ASCII.GetBytes(header), ref mySocket);

                    if(rqea.Response.FilePath != "" && rqea.Response.Code == 200)
                    {
                        // Files are streamed in 1000-byte chunks. The BinaryReader is not
                        // disposed, only the underlying stream is closed.
                        FileStream fileStream = new FileStream(rqea.Response.FilePath, FileMode.Open, FileAccess.Read);
                        BinaryReader binaryReader = new BinaryReader(fileStream);

                        while(fileStream.Position < fileStream.Length)
                        {
                            /* read file (without compress because this is not supported for files) */
                            byte[] buffer = binaryReader.ReadBytes(1000);
                            this.SendToBrowser(buffer,ref mySocket);

                        }
                        fileStream.Close();
                    }
                    else
                    {
                        if(bUseBrotli || bUseGzip || bUseDeflate)
                        {
                            SendToBrowser(data.ToArray(), ref mySocket);
                        }
                        else
                        {
                            SendToBrowser(rqea.Response.Content, ref mySocket);
                        }
                    }
				}
				catch(Exception)
				{
					// A reset connection or a failed file read ends this request only.
				}
				// The reply ends with the connection, also when it carries no Content-Length.
				mySocket.Close();
			}
		}

        /// <summary>
        /// Checks that the header block has ended and the body its Content-Length names follows
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private static bool IsRequestComplete(ReadOnlySpan<byte> data)
        {
            int end = data.IndexOf("\r\n\r\n"u8);
            if (end < 0)
                return false;
            Match length = Regex.Match(Encoding.ASCII.GetString(data.Slice(0, end)), @"^Content-Length:\s*(\d+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            return data.Length >= end + 4 + (length.Success ? int.Parse(length.Groups[1].Value) : 0);
        }

        /// <summary>
        /// Checks that a resolved file path lies within the www directory
        /// </summary>
        /// <param name="fullName"></param>
        /// <returns></returns>
        private bool IsInsideWebDirectory(string fullName)
        {
            // The root gets a trailing separator, so a sibling folder like "/wwwx" cannot pass as
            // being inside "/www". The ordinal comparison is case-sensitive.
            string root = Path.GetFullPath(_wwwDirectory);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            return fullName.StartsWith(root, StringComparison.Ordinal);
        }

        /// <summary>
        /// Each object is registered by its instance, so the routes of all of them are collected in
        /// this order.
        /// </summary>
        public void RegisterClass(object[] instances)
        {
            foreach(object obj in instances)
                RegisterClass(obj);
        }

        public void RegisterClass(Type[] t)
        {
            foreach(Type ty in t)
                RegisterClass(ty);
        }

        /// <summary>
        /// Registers the class with route-handlers for processing
        /// </summary>
        /// <param name="instance"></param>
        public void RegisterClass(object instance){
            Type t = instance.GetType();
            // Public static and instance methods are scanned; the instance is the Invoke target of
            // the instance methods and is ignored for static calls.
            MethodInfo[] methods = t.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);

            // The class-level Route supplies a path prefix that is passed to every method route of
            // that class.
            Route route_class = t.GetCustomAttribute<Route>();
            string path = "";

            if(route_class != null)
            {
                path = route_class.Path;
            }

            foreach(MethodInfo m in methods)
            {
                foreach(Route r in m.GetCustomAttributes<Route>())
                {
                    // A method with several Route attributes is registered once for each
                    // attribute.
                    _routes.Add(new RouteElements(instance, m, r, path));

                }

            }
        }
        /// <summary>
        /// Registers the class with route-handlers for processing
        /// </summary>
        /// <param name="t"></param>
        public void RegisterClass(Type t){

            Route route_class = t.GetCustomAttribute<Route>();
            string path = "";

            if(route_class != null)
            {
                path = route_class.Path;
            }

            MethodInfo[] methods = t.GetMethods(BindingFlags.Public | BindingFlags.Static);
            foreach(MethodInfo m in methods)
            {
                foreach(Route r in m.GetCustomAttributes<Route>())
                {
                    _routes.Add(new RouteElements(t, m, r, path));

                }

            }

        }

        /// <summary>
        /// Handling the requestes with routes
        /// 
        /// 
        /// 
        /// </summary>
        /// <param name="e"></param>
        protected void RequestAttr(RequestEventArgs e)
        {

            /* 
            iterate over all routes
            */
            foreach(RouteElements r in _routes)
            {
                var req = e.Request;

                /* 
                Route exists
                */
                bool match_method = (req.Method | r.Method) == r.Method;

                /* 
                Match route exactly because the route-filter handlers will be called.
                Then header- and other vars will be set as Error when after the methods some checks failes.
                
                When we scan using the routes without the clever filter we know what to execute on each path
                The real serverfilesystem will be engaged when we have now match for request
                */
                if(req.Path != null && r.Pattern.IsMatch(req.Path) && match_method){

                    /* 
                    Method parameter check
                    */
                    var ps = r.Function.GetParameters();

                    /*
                    (RequestHeader, Response)
                    */
                    if( ps.Length == 2 && ps[0].ParameterType == typeof(RequestHeader) && ps[1].ParameterType == typeof(Response)){
                        r.Function.Invoke(r.Instance, new object[]{e.Request, e.Response});
                    }
                    /* 
                    (RequestHeader){
                    returns:
                    Response | bool | string
                    }
                    */
                    else if( ps.Length == 1 && ps[0].ParameterType == typeof(RequestHeader)){
                        if (r.Function.ReturnType == typeof(Response))
                        {
                            Response resp = (Response)r.Function.Invoke(r.Instance, new object[]{req});
                            // A null return keeps the current Response, so output from an earlier
                            // route stays in place.
                            if (resp != null)
                            {
                                e.Response = resp;
                            }
                        }
                        else if (r.Function.ReturnType == typeof(string))
                        {
                            string resp = (string)r.Function.Invoke(r.Instance, new object[]{req});
                            e.Response.FromString(resp);
                        }
                        else if (r.Function.ReturnType == typeof(bool))
                        {
                            bool resp = (bool)r.Function.Invoke(r.Instance, new object[]{req});
                            if(resp)
                                e.Response.FromString("{\"status\":\"ok\",\"code\":200,\"value\":1}", "application/json");
                            else
                                e.Response.FromString("{\"status\":\"failed\",\"code\":200,\"value\":0}", "application/json");
                        }
                        else if (r.Function.ReturnType == typeof(object))
                        {
                            object resp = r.Function.Invoke(r.Instance, new object[]{req});
                            e.Response.FromObject(resp);
                        }
                    }
                    /* 
                    (Response) */
                    else if( ps.Length == 1 && ps[0].ParameterType == typeof(Response)){
                        r.Function.Invoke(r.Instance, new object[]{e.Response});
                    }
                    /* 
                    (RequestHeader, Response, Match) */
                    else if( ps.Length == 3 && ps[0].ParameterType == typeof(RequestHeader) && ps[1].ParameterType == typeof(Response) && ps[2].ParameterType == typeof(Match)){
                        // The pattern is matched again here to hand the Match to the handler,
                        // because IsMatch above returned only a bool.
                        r.Function.Invoke(r.Instance, new object[]{e.Request, e.Response, r.Pattern.Match(req.Path)});
                    }
                    /*(RequestHeader, Match){
                    return:
                    Response | bool | string
                    }
                    */
                    else if( ps.Length == 2 && ps[0].ParameterType == typeof(RequestHeader) && ps[1].ParameterType == typeof(Match)){
                        if (r.Function.ReturnType == typeof(Response))
                        {
                            Response resp = (Response)r.Function.Invoke(r.Instance, new object[]{req, r.Pattern.Match(req.Path)});
                            
                            if (resp != null)
                            {
                                e.Response = resp;
                            }
                        }
                        else if (r.Function.ReturnType == typeof(string))
                        {
                            string resp = (string)r.Function.Invoke(r.Instance, new object[]{req, r.Pattern.Match(req.Path)});
                            e.Response.FromString(resp);
                        }
                        else if (r.Function.ReturnType == typeof(bool))
                        {
                            bool resp = (bool)r.Function.Invoke(r.Instance, new object[]{req, r.Pattern.Match(req.Path)});
                            if(resp)
                                e.Response.FromString("{\"status\":\"ok\",\"code\":200,\"value\":1}", "application/json");
                            else
                                e.Response.FromString("{\"status\":\"failed\",\"code\":200,\"value\":0}", "application/json");
                        }
                        else if (r.Function.ReturnType == typeof(object))
                        {
                            object resp = r.Function.Invoke(r.Instance, new object[]{req, r.Pattern.Match(req.Path)});
                            e.Response.FromObject(resp);
                        }
                    }
                    /*
                    (Response, Match)
                    */
                    else if( ps.Length == 2 && ps[0].ParameterType == typeof(Response) && ps[1].ParameterType == typeof(Match)){
                        r.Function.Invoke(r.Instance, new object[]{e.Response, r.Pattern.Match(req.Path)});
                    }
                    /*
                    (RequestHeader, Response, GroupCollection)
                    */
                    else if( ps.Length == 3 && ps[0].ParameterType == typeof(RequestHeader) && ps[1].ParameterType == typeof(Response) && ps[2].ParameterType == typeof(GroupCollection)){
                        r.Function.Invoke(r.Instance, new object[]{e.Request, e.Response, r.Pattern.Match(req.Path).Groups});
                    }
                    /*
                    (RequestHeader, GroupCollection)
                    */
                    else if( ps.Length == 2 && ps[0].ParameterType == typeof(RequestHeader) && ps[1].ParameterType == typeof(GroupCollection)){
                        if (r.Function.ReturnType == typeof(Response))
                        {
                            Response resp = (Response)r.Function.Invoke(r.Instance, new object[]{req, r.Pattern.Match(req.Path).Groups});
                            
                            if (resp != null)
                            {
                                e.Response = resp;
                            }
                        }
                        else if (r.Function.ReturnType == typeof(string))
                        {
                            string resp = (string)r.Function.Invoke(r.Instance, new object[]{req, r.Pattern.Match(req.Path).Groups});
                            e.Response.FromString(resp);
                        }
                        else if (r.Function.ReturnType == typeof(bool))
                        {
                            bool resp = (bool)r.Function.Invoke(r.Instance, new object[]{req, r.Pattern.Match(req.Path).Groups});
                            if(resp)
                                e.Response.FromString("{\"status\":\"ok\",\"code\":200,\"value\":1}", "application/json");
                            else
                                e.Response.FromString("{\"status\":\"failed\",\"code\":200,\"value\":0}", "application/json");
                        }
                        else if (r.Function.ReturnType == typeof(object))
                        {
                            object resp = r.Function.Invoke(r.Instance, new object[]{req, r.Pattern.Match(req.Path).Groups});
                            e.Response.FromObject(resp);
                        }
                    }
                    /*
                    (Response, GroupCollection)
                    */
                    else if( ps.Length == 2 && ps[0].ParameterType == typeof(Response) && ps[1].ParameterType == typeof(GroupCollection)){
                        r.Function.Invoke(r.Instance, new object[]{e.Response, r.Pattern.Match(req.Path).Groups});
                    }

                }
            }
        }

        /// <summary>
        /// Is executed when a new Request was complete (all header read)
        /// </summary>
        public event EventHandler<RequestEventArgs>? Request;

        /* 
        event-base responses for request
        */
        protected virtual void OnRequest(RequestEventArgs e)
        {
            // The delegate is copied first, so unsubscribing during the call cannot make it null
            // between the check and the invoke.
            EventHandler<RequestEventArgs>? handler = Request;
            handler?.Invoke(this, e);
        }

    }
}
