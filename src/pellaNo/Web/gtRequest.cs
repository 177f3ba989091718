/*
 * Wraps one HTTP exchange on Unity's WWW class in a GameObject that is used once and then thrown
 * away. A caller gets a request from GetRequestGameObject and calls Init. It then sets the URL
 * with SetEndpoint or SetUrl, attaches CallOnComplete, sets the method and body, and calls Send or
 * SendBinaryFile with a salt. Init resets the callbacks, so they must be attached after it. Send
 * checks the setup, adds the default headers and a hash over resource, verb, salt, body and sorted
 * headers, and starts WaitForRequest. WaitForRequest polls each frame, enforces the timeout,
 * reports progress and finally calls CallOnComplete with a gtResponse; the component then destroys
 * itself, and OnDestroy destroys its GameObject.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using System.Linq;
using MiniJSON;


namespace pellaNo.Web
{
    /// <summary>
    /// Error details read from the JSON body of a failed response, or a made-up Time Out error with
    /// code 0 built by WaitForRequest.
    /// </summary>
    public class gtWebError
    {
        public gtWebError( int errorCode, string codeMessage, string reason, string reasonVerbose )
        {
            this.ErrorCode = errorCode;
            this.CodeMessage = codeMessage;
            this.Reason = reason;
            this.ReasonVerbose = reasonVerbose;
        }

        public int ErrorCode { get; private set; }
        public string CodeMessage { get; private set; }
        public string Reason { get; private set; }
        public string ReasonVerbose { get; private set; }
    }

    public class gtRequest : MonoBehaviour
    {
        public enum RequestMethod
        {
            Get,
            Post
        }

        /// <summary>
        /// Whether a request could be sent, as Send reports it (made from its error code).
        /// </summary>
        public struct ErrorType
        {
            /// <summary>
            /// NoError wraps Success; equality and the hash code look only at the wrapped code.
            /// </summary>
            public static readonly ErrorType NoError = new ErrorType( gtErrorCode.Success );

            private readonly gtErrorCode code;

            public ErrorType( gtErrorCode code ) { this.code = code; }

            public gtErrorCode Code { get { return this.code; } }

            /// <summary>
            /// Lets a gtErrorCode be used wherever an ErrorType is expected.
            /// </summary>
            public static implicit operator ErrorType( gtErrorCode code ) { return new ErrorType( code ); }
            public static bool operator ==( ErrorType a, ErrorType b ) { return a.code == b.code; }
            public static bool operator !=( ErrorType a, ErrorType b ) { return a.code != b.code; }
            public override bool Equals( object obj ) { return obj is ErrorType && ( (ErrorType)obj ).code == this.code; }
            public override int GetHashCode() { return (int)this.code; }
            public override string ToString() { return this.code.ToString(); }
        }

        // delegates
        public delegate void CompletionCallback( gtResponse response );
        public delegate void ProgressCallback( gtRequest requestInProgress );


        // http constants
        const string VersionString = " HTTP/1.0";


		// request members
		protected WWW request = null;
		/// <summary>
		/// Created on the first Init and kept afterwards. SendHeader adds entries with
		/// Dictionary.Add, so each header name can be added only once per request.
		/// </summary>
		protected Dictionary< string, string > headers = null;
		protected bool useDefaultHeaders = true;
        
        /// <summary>
        /// Seconds, compared against Time.unscaledTime elapsed since launchTime.
        /// </summary>
        protected float timeOut;
        public CompletionCallback CallOnComplete;
		public ProgressCallback CallOnProgress;
        protected string md5;
        protected string bodyData;
        protected byte[] byteData;
        protected string host;
        protected string resource;
        protected bool useDefaultUrl;
        protected RequestMethod reqMethod;
        protected float launchTime;
		protected float lastBytesDownloaded;

        object userData;

        public string BodyData
        {
            get { return this.bodyData; }
            // A null value is stored as an empty string, so BodyData is never null once it has
            // been assigned.
            set { this.bodyData = SetBodyData( value ); }
        }
        public byte[] ByteData
        {
            get { return this.byteData; }
            set { this.byteData = value; }
        }
        public float Timeout
        {
            get { return this.timeOut; }
            set { this.timeOut = value; }
        }
        public string MD5
        {
            get { return this.md5; }
            set { this.md5 = value; }
        }
        public bool UseDefaultHeaders
        {
            get { return this.useDefaultHeaders; }
            set { this.useDefaultHeaders = value; }
        }
        public bool UseDefaultUrl
        {
            get { return this.useDefaultUrl; }
            set { this.useDefaultUrl = value; }
        }
        public RequestMethod Method
        {
            get { return this.reqMethod; }
            set { this.reqMethod = value; }
        }
        public WWW WWWRequest
        {
            get { return this.request; }
        }
        public object UserData
        {
            get { return this.userData; }
            set { this.userData = value; }
        }

        /// <summary>
        /// DontDestroyOnLoad keeps the request alive across scene loads until it destroys itself
        /// after completing.
        /// </summary>
        public static gtRequest GetRequestGameObject( string objectName )
        {
            GameObject go = new GameObject( objectName, typeof( gtRequest ) );
            GameObject.DontDestroyOnLoad( go );
            return go.GetComponent<gtRequest>();
        }

        public void Init( float timeOut = -1, bool useDefaultUrl = true, bool useDefaultHeaders = true )
        {
            pellaNo.Manager.gtNetworkManager networkManager = pellaNo.Manager.gtGameManager.Instance.GetGtComponent<pellaNo.Manager.gtNetworkManager>();
            if ( networkManager == null )
            {
                gtLogger.LogError( "gtNetworkManager was null! Abort gtRequest!" );
                return;
            }
            
            if ( headers == null )
            {
                headers = new Dictionary<string, string>();
            }

            // -1 selects the network manager's normal timeout; e.g. Init() uses
            // normalRequestTimeout, while Init(30) waits 30 seconds.
            this.timeOut = ( timeOut == -1 ) ? networkManager.normalRequestTimeout : timeOut;

			this.lastBytesDownloaded = 0;
			this.useDefaultHeaders = useDefaultHeaders;
            this.useDefaultUrl = useDefaultUrl;
			// Build types outside both lists leave host and resource as they were, which on a
			// fresh request means empty, so Send fails with MalformedUrl unless SetEndpoint or
			// SetUrl sets them.
			if( gtApplication.GetApplicationBuildType() == gtApplication.BuildType.Debug || gtApplication.GetApplicationBuildType() == gtApplication.BuildType.QADebug )
            {
                this.host = networkManager.debugServer.hostServer;
                this.resource = networkManager.debugServer.gamePath;
            }
			else if( gtApplication.GetApplicationBuildType() == gtApplication.BuildType.Release || gtApplication.GetApplicationBuildType() == gtApplication.BuildType.QARelease || gtApplication.GetApplicationBuildType() == gtApplication.BuildType.Distribution )
            {
                this.host = networkManager.liveServer.hostServer;
                this.resource = networkManager.liveServer.gamePath;
            }

            // Any callback attached before Init is dropped here.
            this.CallOnComplete = null;
            this.CallOnProgress = null;
        }

        /// <summary>
        /// Runs when WaitForRequest or DoChecks destroys the component, and takes the GameObject
        /// with it; the Dispose call is skipped when CompleteRequest has already cleared request.
        /// </summary>
        public void OnDestroy()
        {
            this.StopAllCoroutines();

            if ( request != null )
            {
                request.Dispose();
            }

            GameObject.Destroy( this.gameObject );
        }

        public void AddHeader( string name, string val )
        {
            SendHeader( name, val );
        }

        public string GetUrl()
        {
            // A non-empty resource starts with a slash, so the two parts join directly.
            return this.host + this.resource;
        }

        public gtErrorCode SetEndpoint( string endpoint, bool timeStamp=false )
        {
            pellaNo.Manager.gtNetworkManager networkManager = pellaNo.Manager.gtGameManager.Instance.GetGtComponent<pellaNo.Manager.gtNetworkManager>();
            if ( networkManager == null )
            {
                return gtErrorCode.BadData;
            }

            // Replaces the host and resource chosen in Init with those parsed from HostPath plus
            // endpoint.
            return this.SetUrl( networkManager.HostPath + endpoint, timeStamp );
        }

        public gtErrorCode SetUrl( string url, bool timeStamp=false )
        {
            url = url.Trim();

            string proto;
            if( url.Contains( "http://" ) )
            {
                url = url.Substring( "http://".Length );
                proto = "http://";
            }
            else if( url.Contains( "https://" ) )
            {
                url = url.Substring( "https://".Length );
                proto = "https://";
            }
            else
            {
                gtLogger.LogError( "web", "Url {0} is malformed.", url );
                return gtErrorCode.MalformedUrl;
            }

            int firstSlash = url.IndexOf( '/' );

            if( firstSlash < 0 )
            {
                this.host = proto + url;
                this.resource = string.Empty;
            }
            else
            {
                this.host = proto + url.Substring( 0, firstSlash );
                this.resource = url.Substring( firstSlash );
            }

            // Add a time stamp so WWW does not cache this request - urls with different parameters are not cached, these time stamps act as an "empty" parameter
            if ( timeStamp && !KillSwitchManager.IsKilled( "url_request" ) )
            { 
				string timeStampString = Convert.ToString( gtTime.SecondsSince1970( false ) );
				if ( !string.IsNullOrEmpty( timeStampString ) )
				{
					// The stamp goes before any query; e.g. resource "/a?b" with stamp 42 becomes
					// "/a/42?b", and "/a" becomes "/a/42".
					int qmarkIndex = this.resource.IndexOf( '?' );

					// Append after the url, but before any parameters
					if ( qmarkIndex < 0 )
					{
						this.resource += "/" + timeStampString;
					}
					else
					{
						string resourceSubstr = this.resource.Substring( 0, qmarkIndex );
						this.resource = resourceSubstr + "/" + timeStampString + this.resource.Substring( qmarkIndex );
					}
				}
            }

            return gtErrorCode.Success;
        }

        public gtErrorCode AppendUrl( string url )
        {
            if( !this.useDefaultUrl )
            {
                gtLogger.LogError( "web", "Cannot append to a non-deafult Url.\n{0}", url );
                return gtErrorCode.MalformedUrl;
            }

            url = url.Trim();

            // Replaces the whole resource with "/" plus the trimmed value and keeps the host; e.g.
            // "x/y" gives resource "/x/y".
            this.resource = "/" + url;

            return gtErrorCode.Success;
        }

        /// <summary>Sends the encapsulated gtRequest.</summary>
        public gtErrorCode Send( string salt = "" )
        {
            gtErrorCode error = this.DoChecks();
            if ( error != gtErrorCode.Success )
            {
                return error;
            }

            //a hack to force WWW to send a POST request
            if( this.reqMethod == RequestMethod.Post && string.IsNullOrEmpty( bodyData ) )
            {
                this.BodyData = "post";
            }
            
            // Headers and the hash are built only now, once URL, method and body are final,
            // because the hash covers them; this is why Send can run only once per request.
            this.AttachHeaders( salt );

            if ( this.reqMethod == RequestMethod.Get )
            {
               // GET passes null data, which WWW sends as a GET.
               this.request = new WWW( this.GetUrl(), null, this.headers );
            }
            else if( this.reqMethod == RequestMethod.Post )
            {
               // The body is sent as UTF-8 bytes.
               this.request = new WWW( this.GetUrl(), Encoding.UTF8.GetBytes( this.bodyData ), this.headers );
            }
            else
            {
                gtLogger.LogError( "web", "Incorrect or no network method set\n{0}", GetUrl() );
                return gtErrorCode.BadOperation;
            }

            // Unscaled time keeps the timeout running even when the game's time scale is zero.
            this.launchTime = Time.unscaledTime;
            this.StartCoroutine( this.WaitForRequest() );

            return gtErrorCode.Success;
        }

        /// <summary>Sends the encapsulated gtRequest.</summary>
        public gtErrorCode SendBinaryFile( string salt = "" )
        {
            gtErrorCode error = this.DoChecks();
            if ( error != gtErrorCode.Success )
            {
                return error;
            }

            // An empty file is rejected, as is GET, since WWW posts whenever data is given.
            if ( this.byteData == null || this.byteData.Length == 0 )
            {
                return gtErrorCode.BadData;
            }

            if ( this.reqMethod == RequestMethod.Get )
            {
                return gtErrorCode.BadOperation;
            }

            this.AttachHeaders( salt );
            // Content-Type is added after AttachHeaders, so it is not part of the hash; the hash
            // sees the string BodyData, which is empty when only ByteData was set.
            this.SendHeader( "Content-Type", "image/jpeg" );
            this.request = new WWW( this.GetUrl(), this.byteData, this.headers );
            
            this.launchTime = Time.unscaledTime;
            this.StartCoroutine( this.WaitForRequest() );

            return gtErrorCode.Success;
        }

        private void CompleteRequest(Dictionary<string, string> headers, gtWebError error, string statusString)
        {
			// The elapsed time is in unscaled seconds since launchTime; clearing request
			// afterwards means OnDestroy will not dispose it.
			this.CallOnComplete( new gtResponse( this.request, headers, error, statusString, Time.unscaledTime - launchTime, this.UserData ) );
			this.request = null;
        }

        private IEnumerator WaitForRequest()
        {
            // Checked once per frame, through yield return null below.
            while ( !this.request.isDone )
            {
                // E.g. with a 10 second timeout, the first frame after 10 seconds completes the
                // request with a made-up 408 status and a Time Out error, whatever WWW is still
                // doing.
                if ( Time.unscaledTime - this.launchTime > this.timeOut )
                {
                    string errorMessage = "HTTP/1.1 408 BAD"; 
                    gtLogger.LogWarning( "web", "Warning: gtRequest timed out" );
                    Dictionary<string, string> fakeHeaders = new Dictionary<string, string>();
                    fakeHeaders.Add( "STATUS", errorMessage );

                    this.CompleteRequest( fakeHeaders, new gtWebError( 0, "Time Out", "Time out", "Time out" ), errorMessage );
                    // Destroying the component triggers OnDestroy, which stops this coroutine and
                    // destroys the GameObject.
                    GameObject.Destroy(this);
                    yield break;
                }

				// The callback fires only on frames where the progress fraction grew, not on every
				// frame.
				if( request.progress > this.lastBytesDownloaded )
				{
                    this.lastBytesDownloaded = request.progress;
					if( this.CallOnProgress != null )
					{
						this.CallOnProgress( this );
					}
				}
                
                yield return null;
            }

            if ( this.request != null && this.request.isDone )
            {
                // decipher the web request a little bit
                gtWebError error = null;

				// Only a non-empty WWW error leads to reading the body; on success, or when the
				// body carries no error object, the callback gets a null gtWebError.
				if( !String.IsNullOrEmpty( request.error ) )
				{
                    string responseText = this.request.text;

                    // check for empty response
                    Dictionary<string, object> requestData = string.IsNullOrEmpty( responseText ) ? null : Json.Deserialize( responseText ) as Dictionary<string, object>;

                    // get error data
                    if ( requestData != null && requestData.ContainsKey( "error" ) )
                    {
                        // The error object must carry error_code; the three message fields are
                        // optional and come back null when absent.
                        Dictionary<string, object> errorData = requestData[ "error" ] as Dictionary<string, object>;

                        string codeMessage      = getErrorDataString( "http_code_msg", errorData );                        
                        string reason           = getErrorDataString( "reason",        errorData );
                        string vReason          = getErrorDataString( "reason_verbose",errorData );

                        int errorCode = Convert.ToInt32( errorData[ "error_code" ] );

                        // create message for log
                        string message = string.Format( "Message URL: {0}\nFailure Code: {1}\nFailure Reason: {2}\n", request.url, codeMessage, reason );
                        if ( !string.IsNullOrEmpty( vReason ) )
                        {
                            message += "Additional details: " + vReason + "\n";
                        }
                        message += "Error Code: " + errorCode;

                        gtLogger.LogError( "web", "ERROR: gtResponse failure\n{0}", message );

                        error = new gtWebError( errorCode, codeMessage, reason, vReason );
                    }
				}

                //Fire completion function from list
                CompleteRequest( request.responseHeaders, error, request.error );
            }
            else
            {
                gtLogger.LogError( "web", "ERROR: gtRequest ERROR. Something really bad happened.\n{0}", GetUrl() );
            }

            // Reached after both branches; destroying the component starts the clean-up in
            // OnDestroy.
            GameObject.Destroy( this );
        }

        string getErrorDataString( string key, Dictionary <string, object> dict)
        {
            // Gives null for a missing key, so optional error fields do not throw.
            return dict.ContainsKey( key ) ? System.Convert.ToString( dict[ key ] ) : null;
        }

        gtErrorCode DoChecks()
        {
            // the network manager should disable all network requests if the network layer is disabled
            if ( pellaNo.Manager.gtGameManager.Instance.disableNetwork )
            {
                gtLogger.LogWarning( "web", "Network layer is disabled." );
                // With the network disabled, the request destroys itself at once, so the caller
                // must not reuse it.
                GameObject.Destroy( this );
                return gtErrorCode.BadOperation;
            }

            if ( String.IsNullOrEmpty( this.host ) ) { gtLogger.LogError( "web", "No or bad URL" ); return gtErrorCode.MalformedUrl; }
            // CompleteRequest calls CallOnComplete without a null check, so a callback has to be
            // set before sending.
            if ( this.CallOnComplete == null ) { gtLogger.LogError( "web", "No callback function set for this request! Set a callback before calling Execute\n{0}", GetUrl() ); return gtErrorCode.BadOperation; }

            return gtErrorCode.Success;
        }

        void AttachHeaders( string salt )
        {
            if ( this.UseDefaultHeaders )
            {
                this.SendHeader( "x-blammoapp-name", gtApplication.GetAppName() );
                this.SendHeader( "x-blammoapp-version", gtApplication.GetAppVersion() );
                this.SendHeader( "x-blammoapp-deviceid", pellaNo.Utilities.gtDevice.DeviceGUID );
                this.SendHeader( "x-blammoapp-buildtype", gtHelpers.GetBuildType() );
                this.SendHeader( "x-blammoapp-os", gtHelpers.GetPlatform() );
                this.SendHeader( "x-blammoapp-region", pellaNo.Utilities.gtDevice.GetDeviceLanguageCode() );
                this.SendHeader( "x-blammoapp-language", pellaNo.Utilities.gtDevice.GetDeviceLanguageCode() );
                this.SendHeader( "x-blammoapp-bundle", gtApplication.GetBundleId() );
                // PlayerPrefs.GetInt gives 0 when ab_group is missing, so this header is always
                // sent.
                this.SendHeader( "x-blammoapp-grp", Convert.ToString( PlayerPrefs.GetInt( "ab_group" ) ) );
                this.SendHeader( "x-blammoapp-screentype", ( gtScreen.Use2xAssets() ? "2x" : "1x" ) );

                string playerId = string.Empty;
                if ( PlayerPrefs.HasKey( "player_id" ) )
                {
                    playerId = PlayerPrefs.GetString( "player_id" );
                }
                // SendHeader rejects empty values, so an empty player id or group id means the
                // header is left out.
                this.SendHeader( "x-blammoapp-playerid", playerId );

                gtGroupManager groupManager = GameManager.Instance.GetGtComponent<gtGroupManager>();
                string groupId = string.Empty;
                if ( groupManager != null && groupManager.JoinedGroup != null )
                {
                    groupId = groupManager.JoinedGroup.Id;
                }
                this.SendHeader( "x-blammoapp-groupid", groupId );

                this.SendHeader( "x-blammoapp-model", SystemInfo.deviceModel );

                // get and add first install version
                VariableTable varTable = GameManager.Instance.GetGtComponent<VariableTable>();
                if ( varTable != null )
                {
                    string installVersion = varTable.GetString( "install_version" );

                    // Falls back to PlayerPrefs when the variable table has no install version;
                    // with neither, the header is left out.
                    if ( string.IsNullOrEmpty( installVersion ) )
                    {
                        installVersion = PlayerPrefs.GetString( "install_version" );
                    }

                    if ( !string.IsNullOrEmpty( installVersion ) )
                    {
                        this.SendHeader( "x-blammoapp-firstinstall", installVersion );
                    }
                }

                // The hash is computed here, after the app headers and before md5, Host,
                // Connection, Content-Length and User-Agent, so only the headers added so far are
                // hashed; moving this line changes the hash.
                this.calcRequestHash( this.GetUrl(), salt );
                this.SendHeader( "x-blammoapp-md5", this.md5 );
                this.SendHeader( "Host", this.GetHostHeader() );
                this.SendHeader( "Connection", "close" );
                // The byte length is used only when no string body was ever set; otherwise the
                // string's length in characters is sent.
                if( this.bodyData == null && this.byteData != null )
                {
                    this.SendHeader( "Content-Length", this.byteData.Length );
                }
                else
                {
                    this.SendHeader( "Content-Length", ( this.bodyData != null ) ? this.bodyData.Length : 0 );
                }
                this.SendHeader( "User-Agent", "SolbetixHttp - " + gtApplication.GetAppName()+ " - " + gtApplication.GetAppVersion() );
            }
        }

        void calcRequestHash( string url, string salt )
        {            
            List<string> sortedHeaderKeys = new List<string>();
            foreach ( KeyValuePair<string, string> entry in this.headers )
            {
                sortedHeaderKeys.Add( entry.Key );
            }
            // Sorting the keys with the default string comparer makes the hash independent of the
            // order in which headers were added.
            sortedHeaderKeys.Sort();

            string headerString = "";
            for ( int x = 0; x < sortedHeaderKeys.Count; ++x )
            {
                string headerKey = sortedHeaderKeys[ x ];
                string headerVal = this.headers[ headerKey ];
                headerString += headerKey + headerVal;
            }

            string body = BodyData != null ? BodyData : string.Empty;
            string requestVerb = ( this.reqMethod == RequestMethod.Get ) ? "GET" : "POST";
            // E.g. resource "/m", GET, salt "s", an empty body and headers b=2 and a=1 give
            // "/mGETsa1b2", which is then hashed.
            string unsignedMessage = this.resource + requestVerb + salt + body + headerString;

            this.md5 = pellaNo.Utilities.gtMd5.GetHash( unsignedMessage );
        }

        gtErrorCode SendHeader( string name, double value )
        {
            return this.SendHeader( name, Convert.ToString( value ) );
        }
        gtErrorCode SendHeader( string name, int value )
        {
            return this.SendHeader( name, Convert.ToString( value ) );
        }
        gtErrorCode SendHeader( string name, string value )
        {
            gtErrorCode error = gtErrorCode.Success;

            // A null name or value is logged and ignored with Success; an empty one returns
            // BadOperation without adding anything.
            if ( name != null && value != null )
            {
                if ( name.Length == 0 )
                {
                    return gtErrorCode.BadOperation;
                }

                if ( value.Length == 0 )
                {
                    return gtErrorCode.BadOperation;
                }

                this.headers.Add( name, value );
            }
            else
            {
                gtLogger.Log( "web", "Ignoring bad header." );
            }

            return error;
        }

        string SetBodyData( string data )
        {
            // Writes the field itself as well, so the BodyData setter stores the same value twice.
            this.bodyData = ( data == null ? string.Empty : data );
            return this.bodyData;
        }

        string GetHostHeader()
        {
            if( this.host.Contains( "http://" ) )
            {
                return this.host.Substring( "http://".Length );
            }
            else if( this.host.Contains( "https://" ) )
            {
                return this.host.Substring( "https://".Length );
            }

            return this.host;
        }
    }
}
