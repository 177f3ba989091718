using System;

namespace pellaNo.Social
{
	/// <summary>
	/// This class should represent a message that can be passed between
	/// players using Gluon.
	/// </summary>
	public class gtGluonMessage
	{
		public gtGluonMessage(string senderId, gtGluonChat.MessageTypes messageType, string message, DateTime timestamp)
		{
			SenderId = senderId;
			MessageType = messageType;
			Message = message;
			Timestamp = timestamp;
		}
		
		public string SenderId { get; private set; }
		public gtGluonChat.MessageTypes MessageType { get; private set; }
		public string Message { get; private set; }
		public DateTime Timestamp { get; private set; }
	}
}
