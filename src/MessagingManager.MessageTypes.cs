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
        public const uint CURRENCY_GIFT = CurrencyGiftMsgType;
        public const uint ITEM_GIFT = ItemGiftMsgType;
        public const uint VAR_TABLE_VAR = VarTableVarMsgType;
        public const uint GIFTBOX_GIFT = GiftboxGiftMsgType;
        public const uint GIFT_RECEIVED = GiftReceivedMsgType;
        /// <summary>
        /// A friend liked one of the player's posts.
        /// </summary>
        public const uint POST_LIKED = FriendLikeMsgType;
    }
}
