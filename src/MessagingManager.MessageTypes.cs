/// <summary>
/// The server's message type ids, by name, for handlers registered with RegisterHandler.
/// </summary>
public partial class MessagingManager
{
    public enum MESSAGE : uint
    {
        VAR_TABLE = VarTableVarMsgType
    }

    public static class MESSAGING_MESSAGE_TYPE
    {
        /// <summary>
        /// A friend liked one of the player's posts.
        /// </summary>
        public const uint POST_LIKED = FriendLikeMsgType;
    }
}
