/*
 * Holds one friend's profile (identity, level, fame, sex, group, currency balances and avatar
 * customisations) behind virtual accessors, and converts it to and from a string-keyed dictionary
 * for saving. GetDataAsDictionary writes a fixed set of keys and LoadDataFromDictionary reads the
 * same keys back, so the two must be changed together. Avatar, relationship, unlocked items and
 * LastHeadshotUpdateTime are not part of that dictionary. Only the full constructor adds a leading
 * '@' to the username; the property setters and the loader store values unchanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Friend
{
    private string id = string.Empty;
    private string name = string.Empty;
    private string username = string.Empty;
    private int level;
    private double fame;
    private AvatarData avatar;
    private int relationship;
    /// <summary>
    /// A friend whose sex is never set, or whose saved "Sex" value is anything but "boy", counts as
    /// girl.
    /// </summary>
    private Player.SexType sex = Player.SexType.girl;
    private string groupName = string.Empty;
    private string groupID = string.Empty;

    private int hardCurrency;
    private int softCurrency;

    /// <summary>
    /// Null until assigned or loaded; the loader only creates these maps when the saved data holds
    /// a dictionary for them.
    /// </summary>
    private Dictionary<string, string> customizations;
    private Dictionary<string, string> customizationColours;
    private string facebookName = string.Empty;
    private List<string> unlockedItems = new List<string>();

    public Friend()
    {
    }

    public Friend(string id, string name, string username, double fame, int level, AvatarData avatar, int relationship, Player.SexType sex, int hardCurrency, int softCurrency)
    {
        this.id = id;
        this.name = name;
        // Prepends '@' when missing: "amy" becomes "@amy" and "@amy" is kept. Reading the first
        // character requires a non-null, non-empty username; an empty string throws
        // IndexOutOfRangeException.
        if (username[0] != '@')
        {
            username = username.Insert(0, "@");
        }
        this.username = username;
        this.fame = fame;
        this.level = level;
        this.avatar = avatar;
        this.relationship = relationship;
        this.sex = sex;
        this.hardCurrency = hardCurrency;
        this.softCurrency = softCurrency;
    }

    public uint LastHeadshotUpdateTime { get; set; }

    public virtual string Id
    {
        get { return id; }
        set { id = value; }
    }

    public virtual string Name
    {
        get { return name; }
        set { name = value; }
    }

    public virtual string Username
    {
        get { return username; }
        set { username = value; }
    }

    public virtual int Level
    {
        get { return level; }
        set { level = value; }
    }

    public virtual double Fame
    {
        get { return fame; }
        set { fame = value; }
    }

    public virtual AvatarData Avatar
    {
        get { return avatar; }
    }

    public virtual int Relationship
    {
        get { return relationship; }
        set { relationship = value; }
    }

    public virtual Player.SexType Sex
    {
        get { return sex; }
        set { sex = value; }
    }

    public virtual string GroupName
    {
        get { return groupName; }
        set { groupName = value; }
    }

    public virtual string GroupID
    {
        get { return groupID; }
        set { groupID = value; }
    }

    public virtual int HardCurrency
    {
        get { return hardCurrency; }
        set { hardCurrency = value; }
    }

    public virtual int SoftCurrency
    {
        get { return softCurrency; }
        set { softCurrency = value; }
    }

    public virtual string FacebookName
    {
        get
        {
            // The stored name is returned only while the "display_fb_names" kill switch reports
            // killed; otherwise callers see an empty string. The setter and GetDataAsDictionary
            // use the field directly, so the saved name is kept either way.
            if (KillSwitchManager.IsKilled("display_fb_names"))
            {
                return facebookName;
            }
            return string.Empty;
        }

        set { facebookName = value; }
    }

    public virtual Dictionary<string, string> Customizations
    {
        get { return customizations; }
        set { customizations = value; }
    }

    public virtual Dictionary<string, string> CustomizationColours
    {
        get { return customizationColours; }
        set { customizationColours = value; }
    }

    public virtual List<string> UnlockedItems
    {
        get { return unlockedItems; }
        set { unlockedItems = value; }
    }

    public Dictionary<string, object> GetDataAsDictionary()
    {
        Dictionary<string, object> saveData = new Dictionary<string, object>();
        saveData.Add("Id", id);
        saveData.Add("Name", name);
        saveData.Add("UserName", username);
        saveData.Add("Fame", fame);
        saveData.Add("level", level);
        // Sex is stored as text; LoadDataFromDictionary maps "boy" back and treats every other
        // string as girl.
        saveData.Add("Sex", sex == Player.SexType.boy ? "boy" : "girl");
        saveData.Add("GroupName", groupName);
        saveData.Add("GroupId", groupID);
        saveData.Add("hard_currency", hardCurrency);
        saveData.Add("soft_currency", softCurrency);
        saveData.Add("Customizations", customizations);
        saveData.Add("CustomizationColours", customizationColours);
        saveData.Add("facebook_name", facebookName);

        return saveData;
    }

    public void LoadDataFromDictionary(Dictionary<string, object> loadData)
    {
        // Every key read with the indexer must be present or KeyNotFoundException is thrown, and
        // the string casts throw if a value is not a string. Only "facebook_name" is optional and
        // keeps the current value when absent.
        id = (string)loadData["Id"];
        name = (string)loadData["Name"];
        username = (string)loadData["UserName"];
        // Convert accepts whatever numeric type the data holds, such as long or double; a double
        // like 3.7 rounds to 4, and values outside int range throw OverflowException.
        level = Convert.ToInt32(loadData["level"]);
        fame = Convert.ToDouble(loadData["Fame"]);
        sex = ((string)loadData["Sex"]) == "boy" ? Player.SexType.boy : Player.SexType.girl;
        groupName = (string)loadData["GroupName"];
        groupID = (string)loadData["GroupId"];
        hardCurrency = Convert.ToInt32(loadData["hard_currency"]);
        softCurrency = Convert.ToInt32(loadData["soft_currency"]);

        if (loadData.ContainsKey("facebook_name"))
        {
            facebookName = Convert.ToString(loadData["facebook_name"]);
        }

        // The "Customizations" key must exist, but only a Dictionary<string, object> value is
        // copied; null or any other type leaves the current map unchanged. Each entry value is
        // cast to string.
        Dictionary<string, object> customizationData = loadData["Customizations"] as Dictionary<string, object>;

        if (customizationData != null)
        {
            customizations = new Dictionary<string, string>();

            foreach (KeyValuePair<string, object> entry in customizationData)
            {
                customizations.Add(entry.Key, (string)entry.Value);
            }
        }

        Dictionary<string, object> customizationColourData = loadData["CustomizationColours"] as Dictionary<string, object>;

        if (customizationColourData != null)
        {
            customizationColours = new Dictionary<string, string>();

            foreach (KeyValuePair<string, object> entry in customizationColourData)
            {
                customizationColours.Add(entry.Key, (string)entry.Value);
            }
        }
    }
}
