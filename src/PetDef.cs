/// <summary>
/// One pets CSV row: id, feed variable name, cooldown seconds, dog flag.
/// </summary>
public class PetDef 
{
    public string Id;
    public string FeedVarName;
    public int FeedCooldown;
    public bool IsDog;
}
