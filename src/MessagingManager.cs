using pellaNo;
using pellaNo.Web;
using pellaNo.Objects;
using pellaNo.Manager;


public partial class MessagingManager : gtMessagingManager
{
    /// <summary>
    /// Message type ids must match the server's values.
    /// </summary>
    public const uint CurrencyGiftMsgType = 1;
    public const uint ItemGiftMsgType = 10;
    public const uint VarTableVarMsgType = 12;
    public const uint GiftboxGiftMsgType = 14;

    public const uint GiftReceivedMsgType = 200;
    public const uint FriendLikeMsgType = 301;

    /// <summary>
    /// Check for messages on a regular cadence
    /// </summary>
    const float AutoCheckCooldownSeconds = 30f;
    float autoCheckRemainingSeconds = AutoCheckCooldownSeconds;

    /// <summary>
    /// The server can override the interval through msg_check_frequency; it falls back to 30
    /// seconds when the network or its remote constants are missing.
    /// </summary>
    float AutoCheckFrequency
    {
        get
        {
            NetworkManager network = GameManager.Instance.GetGtComponent<NetworkManager>();
            if (network != null)
            {
                var remoteConstants = network.RemoteConstantManager;
                if (remoteConstants != null)
                {
                    return remoteConstants.Get<float>("msg_check_frequency", AutoCheckCooldownSeconds);
                }
            }
            return AutoCheckCooldownSeconds;
        }
    }

    public override void Awake()
    {
        base.Awake();

        SendSalt = "SEND_SALT_PLACEHOLDER";
        GetSalt = "GET_SALT_PLACEHOLDER";
        DeleteSalt = "DELETE_SALT_PLACEHOLDER";
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // don't check kill switch here since it's handled in the base class
        if (isChecking)
        {
            // Reset auto timer since we're already checking
            autoCheckRemainingSeconds = AutoCheckFrequency;
        }
        else
        {
            // Count down until we should automatically check for messages
            autoCheckRemainingSeconds -= UnityEngine.Time.deltaTime;
            if (autoCheckRemainingSeconds <= 0)
            {
                // The timer is not reset here; the isChecking branch reloads it once Check starts.
                // If Check does not set isChecking, it is called on every frame.
                Check();
            }
        }
    }
}
