namespace Zennetia.GeoBase.GeoStream
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Net;
    using Internal;
    using JSON;
    using Repositories;

    using IO;

    [Unobfuscated]
	internal class JSONCall
	{
        /// <summary>
        /// Invoked in place of the plain multi-call name when sub-call errors should not abort the
        /// batch; only servers at or above the version in MinServerVersionWithIgnoreSubCallSupport
        /// get it.
        /// </summary>
        private const string MultiCallMethodName = "MultiCall";
        private const string MultiCallIgnoreErrorsMethodName = "MultiCallIgnoreErrors";

		private ServerSet m_servers;
		private string    uri;

        /// <summary>
        /// Shared with Abort under ServerSet.Padlock so a cancel from another thread can reach the
        /// request now in flight.
        /// </summary>
        private HttpWebRequest m_pendingRequest;
        private bool           m_abort;

        public bool CanReauthenticate { get { return _canReauthenticate; } set { _canReauthenticate = value; } }
        private bool _canReauthenticate = true;

		public JSONCall(string uri)
		{
			this.uri = uri;
		}

		public JSONCall(string uri, ServerSet servers)
		{
			this.uri       = uri;
			this.m_servers = servers;
		}

		/// <summary>
		/// Falls back to the repository's server set when none was given. Throws
		/// GeoStreamRequestAbortedException once Abort has been called, even before any request is
		/// sent.
		/// </summary>
		public Object Invoke(GeoStreamRepository repos, string method, GeoStreamMode gsMode, Object[] args)
		{
			GeoBaseLicense.CheckIsGeoStreamClient();

			if(m_servers == null)
			{
				m_servers = repos.Servers;
			}

			JSONRequest o = CreateMethodInvocation(method, args);
            o.datasets    = repos.CurrentDataSetNames;

			return m_servers.GetWebResponse(uri, o, gsMode, ref m_pendingRequest, ref m_abort, CanReauthenticate);
		}

        private static readonly Version MinServerVersionWithIgnoreSubCallSupport = new Version("4.84");
        /// <summary>
        /// The reply must be an object array whose elements are all JSONResponse, or the cast or
        /// the copy throws.
        /// </summary>
        public JSONResponse[] MultiCall(GeoStreamRepository repos, GeoStreamMode gsMode, bool abortOnSubCallErrors, Object[] calls)
		{
            // The legacy method is used whenever aborting is wanted, since the newer one exists
            // only to carry on past failed sub-calls.
            bool useLegacyMethod = abortOnSubCallErrors || !DoesServerSupportIgnoringSubCallErrors(repos);
            Object result = Invoke(repos, useLegacyMethod ? MultiCallMethodName : MultiCallIgnoreErrorsMethodName, gsMode, calls);

            // doing this using an implicit cast was too messy, writing the conversion loop here instead
            JSONResponse[] resultsArray = new JSONResponse[((Object[])result).Length];
            ((Object[])result).CopyTo(resultsArray, 0);

            return resultsArray;
		}

        private static bool DoesServerSupportIgnoringSubCallErrors(GeoStreamRepository repos)
        {
            // Throws if ServerVersion is null or not a dotted number; "4.9" parses as 4.9, which
            // is above 4.84, because each part compares as an integer.
            Version currentServerVersion = new Version(repos.ServerVersion);
            return currentServerVersion >= MinServerVersionWithIgnoreSubCallSupport;
        }

		public static JSONRequest CreateMethodInvocation(string method, Object[] args)
		{
			return new JSONRequest(method, args, 0);
		}

        /// <summary>
        /// Sets the flag before aborting so that a request prepared after this point sees it under
        /// the same lock and throws instead of sending. Clearing pendingRequest tells the waiting
        /// thread that its request was aborted.
        /// </summary>
        public void Abort()
        {
            lock (m_servers.Padlock)
            {
                m_abort = true;
                if (m_pendingRequest != null)
                {
                    m_pendingRequest.Abort();
                    m_pendingRequest = null;
                }
            }
        }
	}

	/// <summary>The ServerSet class contains servers to allow the JSONCall class to cycle through GeoStream servers as it repeats
	/// unsuccessful method calls with different servers, and authentication info</summary>
	public class ServerSet
	{
        /// <summary>
        /// Guards pendingRequest and the abort flag between a caller thread and Abort.
        /// </summary>
        internal object Padlock = new object();

        /// <summary>
        /// One attempt plus one retry after an auth or Expect-100 failure; a second failure of the
        /// same kind is not retried.
        /// </summary>
        private const int     MaxRetries = 2;
        private string[]      _servers;
        private int           _currentServer;
        private string        _authToken = string.Empty;
        private string        _username = string.Empty;
        private string        _password = string.Empty;
        private AuthenticationSource _authenticationSource;
        private System.Action _invalidTokenCallback;
        private Repositories.GeoStreamRepository.AuthenticationMode _authenticationMode = GeoStreamRepository.AuthenticationMode.Cookie;
        private int           _requestedDurationMins;
        private bool          _expect100Continue = true;
        private int           _requestTimeoutMs = 100000;
        private int           _tileRequestTimeoutMs = 30000;
        private GeoStreamRepository _repository;
        private WebProxy      _proxy;
        private bool          _keepAlive;
        private bool          _authenticated;
        private object        _authenticating = new object();

        public WebProxy Proxy { get { return _proxy; } set { _proxy = value; } }
        public Repositories.GeoStreamRepository.AuthenticationMode AuthenticationMode { get { return _authenticationMode; } }
        public int RequestTimeoutMs { get { return _requestTimeoutMs; } set { _requestTimeoutMs = value; } }
        public int TileRequestTimeoutMs { get { return _tileRequestTimeoutMs; } set { _tileRequestTimeoutMs = value; } }
        public bool Expect100Continue { get { return _expect100Continue; } set { _expect100Continue = value; } }
        public bool UseKeepAlive { get { return _keepAlive; } set { _keepAlive = value; } }

        ///<summary>Gets or sets the token string</summary>
        ///<value>The auth token.</value>
        ///<exception cref="Authentication.ImmutableTokenException">If the authentication source
        /// is anything but Supplied. This is because setting the Authentication Token is only supported in Supplied Mode
        /// If you require a different authentication source, you should create a new ServerSet object with it set</exception>
        public string AuthToken
        {
            get { return _authToken; }
            set
            {
                if (_authenticationSource == AuthenticationSource.Supplied)
                {
                    _authToken = value;
                    return;
                }

                throw new Authentication.ImmutableTokenException();
            }
        }

        /// <summary>
        /// Reads under the authenticating lock so a token being replaced by Authenticate is never
        /// seen half-way. Whitespace-only tokens count as absent and are not sent.
        /// </summary>
        private bool TryGetAuthToken(out string authToken)
        {
            lock (_authenticating)
            {
                authToken = AuthToken;
                return !string.IsNullOrWhiteSpace(AuthToken);
            }
        }

        /// <summary>
        /// Every entry must be an absolute URI or the Uri constructor throws; an empty array leaves
        /// CurrentServer unusable.
        /// </summary>
        public ServerSet(GeoStreamRepository owner, string[] servers, bool keepAlive)
		{
            _authenticationSource = AuthenticationSource.None;

            this._servers = servers;
            this._repository = owner;
            this._keepAlive = keepAlive;

            // In Valencia our Http connection limit was 2, so JSON requests were queueing behind tile requests.
            // In this solution we set the limit to a minimum of 16 if the user hasn't set it themselves
            foreach (var server in _servers)
            {
                var sp = ServicePointManager.FindServicePoint(new Uri(server));
                // Raises the per-host limit to at least 16 but never lowers a larger one.
                sp.ConnectionLimit = Math.Max(16, sp.ConnectionLimit);
                // Expect 100 knocks our performance down to half ie. 2 trips rather than 1. So it's false by default
                sp.Expect100Continue = false;
            }
        }

        /// <summary>
        /// Creates a server class to allow communication with GeoStream servers. MUST be supplied with a list of servers.
        /// Expects username and password to be authenticated - ie. no other code does authentication with the GeoStream server
        /// </summary>
        /// <param name="owner">the geostreamRepository this server belongs to</param>
        public ServerSet(GeoStreamRepository owner, string[] servers, string username, string password, bool keepAlive)
            : this(owner, servers, keepAlive)
		{
			_username = username;
			_password = password;

            // Both name and password must be non-empty; otherwise the source stays None and a 401
            // throws AuthenticationRequiredException.
            var canExplicityAuthenticate = (!string.IsNullOrEmpty(_username) && !string.IsNullOrEmpty(_password));
			if (canExplicityAuthenticate)
			{
				_authenticationSource = ServerSet.AuthenticationSource.Credentials;
			}
        }

        public ServerSet(GeoStreamRepository owner, string[] servers, string username, string password, int duration, bool keepAlive)
            : this(owner, servers, username, password, keepAlive)
        {
            _requestedDurationMins = duration;
        }

        public ServerSet(GeoStreamRepository owner, string[] servers, string username, string password, int duration, GeoStreamRepository.AuthenticationMode authMode, bool keepAlive)
            : this(owner, servers, username, password, duration, keepAlive)
        {
            _authenticationMode = authMode;
        }

        /// <summary>
        /// Creates a server class to allow communication with GeoStream servers. MUST be supplied with a list of servers.
        /// Auth token is supplied from previous authentication with a different client or the AuthenticationManager.
        /// This class does not control authentication - it trusts the supplied token, and provides no options for reauthentication
        /// in case it has actually expired or become invalid
        /// </summary>
        internal ServerSet(GeoStreamRepository owner, string[] servers, string authToken, System.Action invalidTokenCallback, bool keepAlive)
            : this(owner, servers, keepAlive)
		{
            _authToken = authToken;
            _invalidTokenCallback = invalidTokenCallback;

            // An empty or null token leaves the source as None, so AuthToken cannot be set later
            // and 401s are not reported through the callback.
            var isValidToken = !string.IsNullOrEmpty(authToken);
			if (isValidToken)
			{
				_authenticationSource = ServerSet.AuthenticationSource.Supplied;
			}
		}

        /// <summary>
        /// Creates a server class to allow communication with GeoStream servers. MUST be supplied with a list of servers.
        /// Auth token is supplied from previous authentication with a different client or the AuthenticationManager.
        /// This class does not control authentication - it trusts the supplied token, and provides no options for reauthentication
        /// in case it has actually expired or become invalid
        /// </summary>
        internal ServerSet(GeoStreamRepository owner, string[] servers, string authToken, GeoStreamRepository.AuthenticationMode authMode, System.Action invalidTokenCallback, bool keepAlive)
            : this(owner, servers, authToken, invalidTokenCallback, keepAlive)
		{
            _authenticationMode = authMode;
        }

        #region Server selection

        public string[] Servers
        {
            get { return _servers; }
            set
            {
                _servers = value;
                // Resets to the first server so the index never points past the end of the new
                // array.
                _currentServer = 0;
            }
        }

        /// <summary>Returns a reference to the current server</summary>
        public string CurrentServer
        {
            get { return _servers[_currentServer]; }
        }

        /// <summary>Go to the next server in the list. Wraps back to the first one after the last has been hit</summary>
        public void NextServer()
        {
            // Example: with 3 servers, index 2 moves to 0.
            _currentServer = (_currentServer + 1) % _servers.Length;
        }
        #endregion

		public void TestServers()
        {
            var call = new JSONCall("Settings.ashx", this);
            call.Invoke(_repository, "Test", GeoStreamMode.NotSpecified, new object[0]);
        }

        /// <summary>
        /// CanReauthenticate is false so a 401 here throws instead of calling Authenticate again,
        /// which would recurse.
        /// </summary>
        private void TestAuthenticated()
        {
            var call = new JSONCall("Settings.ashx", this);
            call.CanReauthenticate = false;
            call.Invoke(_repository, "GetCopyrightString", GeoStreamMode.NotSpecified, new object[0]); //ANY method which requires authentication will work - just using this one because it's cheap
        }

        public String GeoBaseVersion()
        {
            try
            {
                var call = new JSONCall("Settings.ashx", this);
                Object response = call.Invoke(_repository, "Version", GeoStreamMode.NotSpecified, new object[0]);
                if (response is string)
                    return (string)response;
            }
            catch (GeoStreamRPCException)
            {}

            return "Unknown Version";
        }

		/// <summary>
		/// The header is matched case-insensitively; gzip is preferred when both names appear, and
		/// any other encoding is passed through undecoded.
		/// </summary>
		private Stream ExtractResponseStream(Stream responseStream, string encoding)
		{
			if (!string.IsNullOrEmpty(encoding))
			{
				string loweredEncoding = encoding.ToLowerInvariant();

				if (loweredEncoding.Contains("gzip"))
				{
					responseStream = new System.IO.Compression.GZipStream(responseStream, System.IO.Compression.CompressionMode.Decompress);
				}
				else if (loweredEncoding.Contains("deflate"))
				{
					responseStream = new System.IO.Compression.DeflateStream(responseStream, System.IO.Compression.CompressionMode.Decompress);
				}
			}

			return (responseStream);
		}

		/// <summary>Executes a complete GeoStream method call (input JSONRequest: output is JSON, returned as a JSONResponse)</summary>
		internal Object GetWebResponse(String path, JSONRequest o, GeoStreamMode gsMode, ref HttpWebRequest pendingRequest, ref bool abort, bool canReauthenticate)
		{
			Object           response   = null;

            // call GetServerResponse once for each server thats available until eventually a response is set
            for (int i = 0; i < _servers.Length && !abort; i++)
            {
                if (i > 0)
                    NextServer();

                string theServer = CurrentServer;

                if (theServer.EndsWith("/") == false)
                    theServer += "/";

                try
                {
                    response = this.PerformCancelableRequestToServer(path, theServer, o, gsMode, ref pendingRequest, ref abort, canReauthenticate);
                }
                catch (GeoStreamRequestAbortedException)
                {
                    // Don't retry under these external conditions
                    throw;
                }
                catch(GeoStreamRPCException) // Don't retry JSON Error Codes
                {
                    throw;
                }
                catch (Authentication.AuthenticationException) // Don't retry authentication issues
                {
                    throw;
                }
                catch (Exception e)
                {
                    // Only transport-level failures move on to the next server; on the last server
                    // every inner message is flattened into one RPC exception.
                    if (i < _servers.Length - 1)
                    {
                        continue; // try the next server
                    }
                    else
                    {
                        List<string> nestedMessages = new List<string>();
                        nestedMessages.Add(e.Message);
                        while (e.InnerException != null)
                        {
                            e = e.InnerException;
                            nestedMessages.Add(e.Message);
                        }
                        throw new GeoStreamRPCException(string.Format("An internal error occurred in GeoStream:{1}{0}", Environment.NewLine, string.Join(Environment.NewLine, nestedMessages.ToArray())), e); // Wrapped in RPCExceptions because the "real" exception is caught within a closure and we don't want non-RPC exceptions leaking out of GeoStream
                    }
                }

                // A response has been recieved, and won't have to retry
                if (response != null)
                    break;
            }

            // A null result is returned as-is when not aborted, for example after both retries on
            // one server ended in a handled 401 or 417.
            if (response == null && abort)
                throw new GeoStreamRequestAbortedException();

			return (response);
		}

        private void FinishRequest(IAsyncResult result)
        {
            var request = result.AsyncState as HttpWebRequest;
            request.EndGetResponse(result);
        }

        private Object PerformCancelableRequestToServer(String path, string server, JSONRequest jsonRequest, GeoStreamMode gsMode, ref HttpWebRequest pendingRequest, ref bool abort, bool canReauthenticate)
        {
            Object result = null;

            using (var jsonFormatter = new InternalJSONFormatter())
            {
                jsonFormatter.GeoStreamMode = gsMode;

                // Retry max once if different authentication is required, ie. proxy connection breaks cookie
                for (int i = 0; i < MaxRetries; ++i)
                {
                    // The request is rebuilt on every pass so that a refreshed token or a changed
                    // Expect-100 setting is applied.
                    var geoStreamRequest = PrepareRequest(path, jsonRequest, jsonFormatter, server);

                    lock (Padlock)
                    {
                        // Publishing the request and checking the flag under one lock means Abort
                        // either sees this request or has already set the flag.
                        pendingRequest = geoStreamRequest;
                        if (abort) throw new GeoStreamRequestAbortedException();
                    }

                    HttpWebResponse response = null;
                    try
                    {
                        using (var waitHandle = new System.Threading.ManualResetEvent(false))
                        {
                            WebException exception = null;

                            // The callback runs on another thread; the wait handle makes response
                            // and exception visible before they are read.
                            AsyncCallback handler = (result2) =>
                                {
                                    try
                                    {
                                        response = (result2.AsyncState as HttpWebRequest).EndGetResponse(result2) as HttpWebResponse;
                                    }
                                    catch (WebException e)
                                    {
                                        exception = e;
                                    }
                                    finally
                                    {
                                        try
                                        {
                                            waitHandle.Set();
                                        }
                                        catch (ObjectDisposedException)
                                        {
                                            // The waiting thread has already left; nothing to signal.
                                        }
                                    }
                                };

                            var requestAsyncResult = geoStreamRequest.BeginGetResponse(handler, geoStreamRequest);
                            // Abort may have run between publishing and BeginGetResponse; a null
                            // here means this request was cancelled.
                            lock (Padlock)
                            {
                                // If geoStreamRequest has been aborted, pendingRequest will be null.
                                if (pendingRequest == null)
                                {
                                    throw new GeoStreamRequestAbortedException();
                                }
                            }

                            if (!waitHandle.WaitOne(geoStreamRequest.Timeout))
                            {
                                geoStreamRequest.Abort();
                                throw new WebException("The request timed out.", WebExceptionStatus.Timeout);
                            }

                            if (exception != null)
                                throw exception;
                        }
                    }
                    catch (WebException e)
                    {
                        // Returns only for 417 or a handled 401, in which case the loop retries;
                        // anything else is thrown on to the server loop.
                        GenericWebExceptionHandler(e, canReauthenticate);
                        continue;
                    }

                    // Clearing it stops a later Abort from aborting a request that has already
                    // completed.
                    lock (Padlock)
                    {
                        pendingRequest = null;
                    }

                    using (Stream responseStream = ExtractResponseStream(response.GetResponseStream(), response.ContentEncoding))
                    {
                        var jsonResponse = (JSONResponse)jsonFormatter.Deserialize(responseStream);

                        // A server-side error is not retried on other servers, because the server
                        // loop rethrows RPC exceptions.
                        if (jsonResponse.errorInfo != null)
                        {
                            throw new GeoStreamRPCException("An exception was thrown by the RPC method", jsonResponse.errorInfo.GetRPCException());
                        }
                        else
                        {
                            result = jsonResponse.result;
                        }
                    }

                    break;
                }
            }

            return result;
        }

        private HttpWebRequest PrepareRequest(string path, JSONRequest o, InternalJSONFormatter f, string serv)
        {
            // The format parameter comes first, so AddAuthTokenToUrl appends the token with '&'.
            var r = GetAuthenticatedRequest(serv + path + "?rspformat=json", isTileRequest: false);

            // it's true by default but pointless and sometimes annoys servers
            r.ServicePoint.Expect100Continue = _expect100Continue;

            // this might actually speed up trip display significantly, particularly if the server is on the other side of the planet
            if (_repository.CompressJsonResponses)
                r.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip,deflate");

            r.Method = "POST";
            r.KeepAlive = _keepAlive;

            if (_proxy != null)
                r.Proxy = _proxy;

            using (MemoryStream sr = new MemoryStream())
            {
                f.Serialize(sr, o, InternalJSONFormatter.JSONFormat.StandardJSON);

                // The body is written in full before return, so the request can be sent only once;
                // retries need a new request.
                r.AllowWriteStreamBuffering = true;
                using (Stream w = r.GetRequestStream())
                {
                    // GetBuffer may be longer than the data, so only Length bytes are written.
                    w.Write(sr.GetBuffer(), 0, (int)sr.Length);
                    return r;
                }
            }
        }

        private HttpWebRequest GetAuthenticatedRequest(string url, bool isTileRequest)
        {
            // Tile requests skip the token only when UnauthenticatedTileRequests is set; the mode
            // is a flag set, so a token may go both in the URL and in a cookie.
            var authenticateRequest = !isTileRequest || ((_authenticationMode & GeoStreamRepository.AuthenticationMode.UnauthenticatedTileRequests) == 0);

            if (authenticateRequest && (_authenticationMode & GeoStreamRepository.AuthenticationMode.Url) > 0)
            {
                url = AddAuthTokenToUrl(url);
            }

            var request = (HttpWebRequest)HttpWebRequest.Create(url);
            
            var timeoutToUse = isTileRequest ? TileRequestTimeoutMs : RequestTimeoutMs;
            request.Timeout = timeoutToUse;
            request.ReadWriteTimeout = timeoutToUse;

            if (authenticateRequest && (_authenticationMode & GeoStreamRepository.AuthenticationMode.Cookie) > 0)
            {
                AddAuthCookie(request);
            }

            return request;
        }

        private string AddAuthTokenToUrl(string url)
        {
            string authToken;

            if (TryGetAuthToken(out authToken))
            {
                bool containsQueryStringChar = url.IndexOf('?') >= 0;
                url = string.Format("{0}{1}a={2}", url, containsQueryStringChar ? '&' : '?', authToken);
            }

            return url;
        }

        private void AddAuthCookie(HttpWebRequest request)
        {
            string authToken;

            if (TryGetAuthToken(out authToken))
            {
                request.Headers.Add("Cookie", "a=" + authToken);
            }
        }
        #region Periphery

        /// <summary>Executes a Web Request, but not used by the Common.Serialize for RPC calls</summary>
        internal HttpWebResponse GetWebResponse(String path, bool isTileRequest)
        {
            HttpWebResponse response = null;
            // Uses only the current server with no failover, unlike the JSON path.
            string theServer = _servers[_currentServer];
            HttpWebRequest request;

            if (theServer.EndsWith("/") == false)
                theServer += "/";

            for (int i = 0; i < MaxRetries; i++)
            {
                request = GetAuthenticatedRequest(theServer + path, isTileRequest);

                try
                {
                    response = (HttpWebResponse)request.GetResponse();
                }
                catch (WebException e)
                {
                    GenericWebExceptionHandler(e, true);
                    continue;
                }

                // A redirect to the login page counts as a failure; after the last try the
                // redirected response is still returned.
                if (response.ResponseUri.ToString().IndexOf("notloggedin.aspx") == -1)
                    break; // success

                // Try again
                System.Threading.Thread.Sleep(500);
            }

            return (response);
        }
        #endregion

        #region Authentication
		public void Authenticate()
		{
            if(_authenticationSource == AuthenticationSource.Credentials)
            {
			    lock (_authenticating)
			    {
				    // Under the lock, so concurrent 401s lead to only one sign-in; later callers
				    // see _authenticated set.
				    if (_authenticated == false)
				    {
					    // Should throw an exception if authentication fails
                        _authToken = global::Zennetia.GeoBase.Authentication.Authenticator.GetAuthToken(_servers[_currentServer], _username.Trim(), _password.Trim(), System.Net.IPAddress.Any, 0, TimeSpan.FromMinutes(_requestedDurationMins)).ToString();

					    // Checks the new token straight away so a bad token fails here rather than
					    // on the next call.
					    TestAuthenticated();
					    _authenticated = true;
				    }
			    }
            }
            else if(_authenticationSource == AuthenticationSource.Supplied)
            {
                // A supplied token is only checked, never replaced; the source None does nothing.
                TestAuthenticated();
            }
		}
        #endregion

        #region Error handling

        private enum AuthenticationSource
        { None, Credentials, Supplied }

		private void GenericWebExceptionHandler(WebException e, bool canReauthenticate)
		{
            if(e.Status == WebExceptionStatus.RequestCanceled)
            {
                throw new GeoStreamRequestAbortedException();
            }

			if (e.Response != null)
			{
			    switch ((int)((HttpWebResponse)e.Response).StatusCode)
			    {
			        // Turning off Expect-100 for later requests lets the retry succeed.
			        case 417: // Expectation Failed... the server rejected the expect 100 header
			            _expect100Continue = false;
			            return;
                    // Returning lets the caller retry once with whatever token is now held.
                    case 401: // 401 Unauthorized: The authentication credentials associated with the request are either missing or invalid.
			            HandleInvalidAuthenthication(canReauthenticate);
			            return;
			    }
			}

		    throw e;
		}

	    private void HandleInvalidAuthenthication(bool canReauthenticate)
	    {
	        var canAutenticate = _authenticationSource != AuthenticationSource.None;
            if (!canAutenticate)
            {
                throw new Authentication.AuthenticationRequiredException();
            }

            if (_authenticationSource == AuthenticationSource.Supplied)
            {
                HandleInvalidSuppliedToken();
                return;
            }

            if (_authenticationSource == AuthenticationSource.Credentials)
            {
                HandleInvalidGeneratedToken(canReauthenticate);
            }
	    }

        /// <summary>
        /// No exception is thrown; the retry resends the same token unless the callback has
        /// replaced it.
        /// </summary>
        private void HandleInvalidSuppliedToken()
        {
            _authenticated = false;
            if (_invalidTokenCallback != null)
                _invalidTokenCallback();
        }

	    private void HandleInvalidGeneratedToken(bool canReauthenticate)
	    {
	        if (!canReauthenticate)
	        {
	            throw new Authentication.UnauthorizedException();
	        }

	        // Clearing the flag makes Authenticate fetch a new token rather than skip.
	        _authenticated = false;
	        Authenticate();
	        System.Threading.Thread.Sleep(500);
	    }
        #endregion
	}
}
