/// <summary>
/// Fixed record of one video post: the constructor copies each of its nine arguments into a
/// property with a private setter, so values cannot change after construction. SocialPostData holds
/// one and writes only its VideoId when serializing.
/// </summary>
public class VideoPostData
{ 
    public VideoPostData(string VideoId, bool Skippable, string Trigger, int PostLife, bool ForceTop, string NpcId, string BodyText, string NotificationText, bool CheckPlatform)
    {
        this.VideoId = VideoId;
        this.Skippable = Skippable;
        this.Trigger = Trigger;
        this.PostLife = PostLife;
        this.ForceTop = ForceTop;
        this.NpcId = NpcId;
        this.BodyText = BodyText;
        this.NotificationText = NotificationText;
        this.CheckPlatform = CheckPlatform;
    }

    public string VideoId { get; private set; }

    public bool Skippable { get; private set; }

    public string Trigger { get; private set; }

    public int PostLife { get; private set; }

    public bool ForceTop { get; private set; }

    public string NpcId { get; private set; }

    public string BodyText { get; private set; }

    public string NotificationText { get; private set; }

    public bool CheckPlatform { get; private set; }
}
