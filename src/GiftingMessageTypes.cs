/// <summary>
/// Message type ids of the gifting messages, as the messaging server carries them in "msg_type"
/// (they match MessagingManager's ids: 1 currency, 10 item, 14 giftbox).
/// GiftingNetworkLayer reads a received message by its type: GiftTypeGiftboxes carries a
/// "gift_box" id and a "count"; GiftTypeGiftItem carries a currency "type" (0 cash, 1 gems,
/// 2 energy_max, 3 promoEvent, 4 xp) and a "val", and is what the ad and offer-wall services send;
/// every other registered type carries a list of item "gifts" from a friend.
/// </summary>
public static class GiftingMessageTypes
{
	public enum SendGiftMessageType : uint
	{
		GiftTypeGiftItem = 1,
		GiftTypeGenericGiftCurrency = 10,
		GiftTypeGiftboxes = 14
	}

	/// <summary>
	/// Types the client sends. A friend's item gifts go out as MsgTypeSimple, which arrives as the
	/// item-list type above.
	/// </summary>
	public enum ClientMessageType : uint
	{
		MsgTypeSimple = 10
	}
}
