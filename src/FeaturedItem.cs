/// <summary>
/// Holds one featured entry: its id, a background customization, start and end times, and separate
/// show links for iOS and Android, all set once in the constructor.
/// </summary>
public class FeaturedItem
{
    public string featuredId = string.Empty;
    public string custBackground = string.Empty;
    public uint startTime;
    public uint endTime;
    public string iosShowLink = string.Empty;
    public string androidShowLink = string.Empty;

    public FeaturedItem(string i, string c, uint s, uint e, string iosLink, string androidLink)
    {
        this.featuredId = i;
        this.custBackground = c;
        this.startTime = s;
        this.endTime = e;
        this.iosShowLink = iosLink;
        this.androidShowLink = androidLink;
    }
}
