/*
 * Polls a per-player server message queue, passes received messages to handlers registered per
 * message type, and posts messages to another player's queue. Check issues a GET for the player's
 * queue. OnCheckComplete parses the reply into gtMessage objects grouped by type in
 * pendingMessages. AcceptMessages then posts their ids back as acknowledged, and only if that
 * succeeds does OnAcceptMessagesComplete give each group to its handler or to
 * DefaultMessageHandler. isChecking and pendingMessages are shared by these steps, so one check
 * runs at a time, and CompleteMessagesCheck ends every check that reaches the acknowledgement.
 * Send works on its own, wrapping the caller's data in an envelope and posting it.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;


namespace pellaNo.Web
{
    /*
    gtMessage
    ---------
    Message object containing info relevant to a queue'd message
    */
    #region gtMessage
    public class gtMessage
    {
        public string FromUuid { get; private set; }
        public string RecipUuid { get; private set; }
        public uint MsgType { get; private set; }
        public Dictionary<string, object> MsgData { get; private set; }
        public string Hash { get; private set; }
        public double TS { get; private set; }
        public string SenderVer { get; private set; }
        /// <summary>
        /// Id is the value sent back in accepted_ids when the message is acknowledged.
        /// </summary>
        public uint Id { get; private set; }

        /// <summary>
        /// CreateFromDict returns null if any of these keys is absent; recip_uuid is not among
        /// them.
        /// </summary>
        private static readonly List<string> requiredKeys = new List<string>() { "from_uuid", "msg_type", "hash", "ts", "sender_ver", "id" };
        public static gtMessage CreateFromDict( Dictionary<string, object> msgObj )
        {
            foreach ( string key in requiredKeys )
            {
                if ( !msgObj.ContainsKey( key ) )
                {
                    return null;
                }
            }
            // System.Convert throws on values it cannot convert, e.g. a non-numeric msg_type,
            // instead of giving null. MsgData keeps the whole received dictionary, envelope keys
            // included.
            return new gtMessage()
            {
                FromUuid = System.Convert.ToString( msgObj["from_uuid"] ),
                MsgType = System.Convert.ToUInt32( msgObj["msg_type"] ),
                Hash = System.Convert.ToString( msgObj["hash"] ),
                TS = System.Convert.ToDouble( msgObj["ts"] ),
                SenderVer = System.Convert.ToString( msgObj["sender_ver"] ),
                Id = System.Convert.ToUInt32( msgObj["id"] ),
                MsgData = msgObj
            };
        }
    }
    #endregion
    /*
    gtMessagingManager
    ------------------
    Manages the recall of backend queue'd messages by auto checking the controlling queue and informing the game should new messages arrive
    */
    #region gtMessagingManager
    public class gtMessagingManager : Objects.gtStaticComponent< gtMessagingManager >
    {
        #region Messages
        /// <summary>
        /// Message type numbers used as keys in handlers and pendingMessages; types not listed here
        /// still pass through Check and reach DefaultMessageHandler.
        /// </summary>
        public const uint GroupUpdatedMsgType = 100;
        public const uint PlayerActivityMsgType = 101;
        public const uint InviteRequestMsgType = 103;
        public const uint InviteRequestDeniedMsgType = 105;
        public const uint JoinGroupFullMsgType = 106;
        public const uint InviteMsgType = 107;
        public const uint InviteAcceptedMsgType = 108;
        public const uint InviteDeclinedMsgType = 109;
        public const uint InviteCanceledMsgType = 110;
        public const uint GroupXpSent = 111;
        public const uint GroupXpRecieved = 112;
        #endregion

        /// <summary>
        /// These salts go to gtRequest.Send for the send, check and acknowledgement requests, where
        /// they enter the request hash. Only this class or a subclass can set them, and they are
        /// null until set.
        /// </summary>
        public string SendSalt { get; protected set; }
        public string GetSalt { get; protected set; }
        public string DeleteSalt { get; protected set; }

        /// <summary>
        /// True from the moment Check issues its request until the check ends; while it is true,
        /// Check issues nothing and returns false.
        /// </summary>
        protected bool isChecking = false;

        protected string playerId = string.Empty;
        public override void OnPostLoadInit()
        {
            base.OnPostLoadInit();
            playerId = PlayerPrefs.GetString( "player_id" );
        }
        /// <summary>
        /// Reads player_id from PlayerPrefs again only while the cached value is empty, so an id
        /// saved after load is picked up by the next Check.
        /// </summary>
        private bool CheckPlayerId()
        {
            if ( string.IsNullOrEmpty( playerId ) )
            {
                playerId = PlayerPrefs.GetString( "player_id" );
                return ( !string.IsNullOrEmpty( playerId ) );
            }
            return true;
        }

        /*
        Send
        ----
        Sends an object to the destination queue
        @param messageType - MsgType to be assigned
        @param recipId - recipient of the message
        @param msgData - the message itself formatted as a <string, object> dictionary
        @param minRecipVersion - optional param setting minimum app version of recipient
        @return true if gtRequest was issued, false if no gtRequest was issued
        */
        public bool Send( uint messageType, string recipId, Dictionary<string, object> msgData, string minRecipVersion = null, gtRequest.CompletionCallback sendCb = null )
        {
            if ( pellaNo.Manager.gtGameManager.Instance.disableNetwork )
            {
                gtLogger.LogWarningOnce( "web", "Message not sent because network is disabled" );
                return false;
            }

            // Send uses the cached id and does not read PlayerPrefs again, unlike Check.
            if ( string.IsNullOrEmpty( playerId ) )
            {
                gtLogger.LogWarningOnce( "web", "Message not sent because player id is empty. Likely because you're in the player select screen, and no save data exists yet." );
                return false;
            }

            // inner data
            msgData["msg_type"] = messageType;
            // The caller's dictionary is changed in place: these keys are written into it, and it
            // is then nested as msg_data, so the same fields appear both inside and outside the
            // envelope.
            msgData["sender_ver"] = gtApplication.GetAppVersion();
            msgData["recip_uuid"] = recipId;
            msgData["from_uuid"] = playerId;

            // outer message
            Dictionary<string, object> outerMessage = new Dictionary<string, object>();
            outerMessage["msg_data"] = msgData;
            outerMessage["msg_type"] = messageType;
            outerMessage["sender_ver"] = gtApplication.GetAppVersion();
            outerMessage["recip_uuid"] = recipId;
            outerMessage["from_uuid"] = playerId;
            if (!string.IsNullOrEmpty(minRecipVersion)) 
            {
                // min_recip_ver is added only when a non-empty minimum version is given.
                outerMessage["min_recip_ver"] = minRecipVersion;
            }
            
            string json = Json.Serialize( outerMessage );
            if ( json == null )
            {
                return false;
            }

            // Posts to /msg/ plus the recipient id. The return value reports only whether the
            // request was issued; the server's answer arrives later in sendCb.
            gtRequest request = gtRequest.GetRequestGameObject( "MessageSend" );
            request.Init();
            request.SetEndpoint( "/msg/" + recipId, false );
            // The lambda carries sendCb into OnSendComplete, because CallOnComplete takes only the
            // response.
            request.CallOnComplete += ( gtResponse response ) => { this.OnSendComplete( response, sendCb ); };
            request.Method = gtRequest.RequestMethod.Post;
            request.BodyData = json;
            gtErrorCode e = request.Send( this.SendSalt );

            return( e == gtErrorCode.Success );
        }
        /// <summary>
        /// Virtual, so a subclass can react to every send result before the caller's callback runs.
        /// </summary>
        protected virtual void OnSendComplete( gtResponse response, gtRequest.CompletionCallback userCallback )
        {
            if ( userCallback != null )
            {
                userCallback( response );
            }
        }

        /// <summary>
        /// Messages of the current check, grouped by MsgType; filled by OnCheckComplete and emptied
        /// when Check starts and in CompleteMessagesCheck.
        /// </summary>
        protected Dictionary< uint, List< gtMessage > > pendingMessages = new Dictionary< uint, List< gtMessage > >();

        /*
        Check
        -----
        Queries backend queue for messages appropriate to registered MsgType handlers
        @return true if gtRequest was issued, false if no gtRequest was issued
        */
        public bool Check()
        {
            if ( pellaNo.Manager.gtGameManager.Instance.disableNetwork )
            {
                gtLogger.LogWarningOnce( "web", "Message check not sent because network is disabled" );
                return false;
            }

            if ( !this.CheckPlayerId() )
            {
                gtLogger.LogWarningOnce( "web", "Message check not sent because player ID is not set" );
                return false;
            }

            if ( string.IsNullOrEmpty( playerId ) )
            {
                gtLogger.LogWarningOnce( "web", "Message check not sent because player id is empty. Likely because you're in the player select screen, and no save data exists yet." );
                return false;
            }

            if ( !this.isChecking )
            {
                // Clearing here drops anything left over, so handlers only ever see messages from
                // this check.
                this.pendingMessages.Clear();

                this.isChecking = true;

                gtRequest request = gtRequest.GetRequestGameObject( "MessageCheck" );
                request.Init();
                request.SetEndpoint( "/msg/" + playerId, false );
                // OnCheckComplete carries the chain on: parse, acknowledge, then dispatch.
                request.CallOnComplete += this.OnCheckComplete;
                request.Method = gtRequest.RequestMethod.Get;

                gtErrorCode e = request.Send( this.GetSalt );

                return( e == gtErrorCode.Success );
            }

            return false;
        }

        protected void OnCheckComplete( gtResponse response )
        {
            // A failed query ends the check at once, so the next Check can run.
            if ( response.StatusCode != 200 )
            {
                this.isChecking = false;
                return;
            }

            Dictionary<string, object> responseDict = Json.Deserialize( response.ResponseString ) as Dictionary<string, object>;
            if ( responseDict == null )
            {
                this.isChecking = false;
                return;
            }
            
            // Expects a top-level msgs list whose items are dictionaries, one per message.
            List<object> msgObjs = (List<object>)responseDict["msgs"];
            if ( msgObjs == null )
            {
                this.isChecking = false;
                return;
            }

            List<uint> idsToDelete = new List<uint>();

            // An item missing a required key is skipped and is not acknowledged; e.g. a message
            // without hash is neither delivered nor listed in accepted_ids.
            foreach ( Dictionary<string, object> msgObj in msgObjs )
            {
                gtMessage newMsg = gtMessage.CreateFromDict( msgObj );
                if ( newMsg == null )
                {
                    continue;
                }

                if ( !this.pendingMessages.ContainsKey( newMsg.MsgType ) )
                {
                    this.pendingMessages.Add( newMsg.MsgType, new List<gtMessage>() );
                }

                this.pendingMessages[ newMsg.MsgType ].Add( newMsg );
                idsToDelete.Add( newMsg.Id );
            }

            // When nothing was parsed, no acknowledgement is sent and the check ends here.
            if ( this.pendingMessages.Count > 0 )
            {
                this.AcceptMessages( idsToDelete );
            }
            else
            {
                this.isChecking = false;
            }
        }
        /// <summary>
        /// Posts the collected ids to /ack_messages/ plus the player id; e.g. ids 4 and 7 give the
        /// body {"accepted_ids":[4,7]}.
        /// </summary>
        protected void AcceptMessages( List<uint> idsToDelete )
        {
            if ( pellaNo.Manager.gtGameManager.Instance.disableNetwork )
            {
                gtLogger.LogWarningOnce( "web", "Message accept not sent because network is disabled" );
                return;
            }

            Dictionary<string, object> requestDataObj = new Dictionary<string, object>();
            requestDataObj[ "accepted_ids" ] = idsToDelete;
            string requestDataString = Json.Serialize( requestDataObj );

            bool deleteMsgSent = false;
            if ( requestDataString != null )
            {
                gtRequest request = gtRequest.GetRequestGameObject( "AcceptMessages" );
                request.Init();
                request.SetEndpoint( "/ack_messages/" + this.playerId, false );
                request.CallOnComplete += this.OnAcceptMessagesComplete;
                request.Method = gtRequest.RequestMethod.Post;
                request.BodyData = requestDataString;
                deleteMsgSent = ( request.Send( this.DeleteSalt ) == gtErrorCode.Success );
            }

            // If the acknowledgement could not be issued, OnAcceptMessagesComplete will never run,
            // so the check is closed here instead.
            if ( !deleteMsgSent )
            {
                this.CompleteMessagesCheck();
            }
        }
        protected void OnAcceptMessagesComplete( gtResponse response )
        {
            // Handlers run only after the server confirmed the acknowledgement; on any other
            // status the pending messages are cleared without reaching a handler.
            if ( response.StatusCode == 200 )
            {
                foreach ( KeyValuePair< uint, List< gtMessage > > pendingMsgList in this.pendingMessages )
                {
                    // A key whose delegate became null after every handler was deregistered falls
                    // back to the default handler.
                    if ( this.handlers.ContainsKey( pendingMsgList.Key ) && this.handlers[ pendingMsgList.Key ] != null )
                    {
                        this.handlers[ pendingMsgList.Key ]( pendingMsgList.Value );
                    }
                    else
                    {
                        this.DefaultMessageHandler( pendingMsgList.Value );
                    }
                }
            }

            this.CompleteMessagesCheck();
        }
        /// <summary>
        /// A type enters pendingMessages only together with a message, so the list is never empty
        /// and messages[0] exists.
        /// </summary>
        protected virtual void DefaultMessageHandler( List<gtMessage> messages )
        {
            gtLogger.LogWarning( "web", "Received {0} messages of type {1} for which no handler was registered", messages.Count, messages[ 0 ].MsgType );
        }
        /// <summary>
        /// Virtual; an override must still clear pendingMessages and reset isChecking, or no later
        /// Check will issue a request.
        /// </summary>
        protected virtual void CompleteMessagesCheck()
        {
            this.pendingMessages.Clear();
            this.isChecking = false;
        }

        /// <summary>
        /// One multicast delegate per message type; every handler registered for a type gets the
        /// whole list for that type.
        /// </summary>
        protected Dictionary<uint, MessageHandler> handlers = new Dictionary<uint, MessageHandler>();
        public delegate void MessageHandler( List<gtMessage> messages );

        public void RegisterHandler( uint messageType, MessageHandler handler )
        {
            if ( !this.handlers.ContainsKey( messageType ) )
            {
                this.handlers[ messageType ] = null;
            }
            // null += handler gives the handler alone; registering the same handler twice makes it
            // run twice per batch.
            this.handlers[ messageType ] += handler;
        }

        public void DeregisterHandler( uint messageType, MessageHandler handler )
        {
            if ( !this.handlers.ContainsKey( messageType ) )
            {
                gtLogger.LogWarning( "web", "Tried to deregister message handler that wasn't registered" );
                return;
            }
            // Removing the last handler leaves the key mapped to null rather than deleting it.
            this.handlers[ messageType ] -= handler;
            return;
        }
    }
    #endregion
}
