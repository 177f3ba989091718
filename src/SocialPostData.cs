/*
 * Holds one social feed post as plain data and converts it to and from a string-keyed dictionary.
 * Deserialize reads only the keys it finds and leaves other fields at their current values, while
 * Serialize writes a fixed key set plus video_id when a video is attached, so the two mirror each
 * other. A video is not stored inline: only its id travels in the dictionary, and Deserialize
 * resolves it through the SocialNetwork component. Archived and TotalLikes are computed on each
 * read rather than stored.
 */
using pellaNo;
using System;
using System.Collections.Generic;

public class SocialPostData
{
    /// <summary>
    /// Public default values for the four tracking properties; the backing fields below start empty
    /// and are not set from these constants in this class.
    /// </summary>
    public const string DefaultSeenSt2 = "BRAND";
    public const string DefaultSeenNVal = "featurenews_viewed";
    public const string DefaultClickSt2 = "BRAND";
    public const string DefaultClickNVal = "";

    /// <summary>
    /// Stored as its integer value, since Serialize casts to int and Deserialize casts back, so
    /// reordering or inserting members changes how saved posts are read.
    /// </summary>
    public enum PostTypes
    {
        PlayerPost,
        FriendPost,
        GamePost,
        NewsMessage,
        GigPost
    }

    private string id = string.Empty;
    private string authorId = string.Empty;
    private string messageTitle = string.Empty;
    private PostTypes postType;
    private string postText = string.Empty;
    private string postImageURL;
    /// <summary>
    /// Compared in Archived against gtTime.SecondsSince1970, so it holds a count in the same
    /// seconds; lifeTime is the number of seconds added to it.
    /// </summary>
    private uint postTime;
    private int lifeTime;
    /// <summary>
    /// Starts at 1 and is not touched by Deserialize or Serialize, so it keeps this value unless
    /// set through LevelRequirement.
    /// </summary>
    private int levelRequirement = 1;
    private string gigId = string.Empty;

    private int friendLikes;
    private bool isLiked;

    // UI Newsfeed
    private int newsItemHeight;
    private bool defaultToNews = true;

    // video
    private VideoPostData videoData;

    private string externalLink = string.Empty;
    private string displayLink = string.Empty;

    /// <summary>
    /// secondaryText, isFeaturedNewsItem, showToGender, newsItemHeight, defaultToNews, the four
    /// tracking strings and wasShownInFeed are never read by Deserialize or written by Serialize,
    /// so a post rebuilt from a dictionary keeps their initial values.
    /// </summary>
    private string secondaryText = string.Empty;

    private bool isFeaturedNewsItem;
    private bool isProjectItem;
    private int projectStars;
    private int showToGender;

    // 4Insight Tracking
    private string seenSt2 = string.Empty;
    private string seenNVal = string.Empty;
    private string clickedSt2 = string.Empty;
    private string clickedNVal = string.Empty;

    private bool wasShownInFeed = true;



    public string Id
    {
        get
        {
            return id;
        }
        set
        {
            id = value;
        }
    }

    public string AuthorId
    {
        get
        {
            return authorId;
        }
        set
        {
            authorId = value;
        }
    }

    public string MessageTitle
    {
        get
        {
            return messageTitle;
        }
        set
        {
            messageTitle = value;
        }
    }

    public PostTypes PostType
    {
        get
        {
            return postType;
        }
        set
        {
            postType = value;
        }
    }

    public string PostText
    {
        get
        {
            return postText;
        }
        set
        {
            postText = value;
        }
    }

    public string PostImageURL
    {
        get
        {
            return postImageURL;
        }
        set
        {
            postImageURL = value;
        }
    }

    public VideoPostData VideoData
    {
        get
        {
            return videoData;
        }
        set 
        { 
            videoData = value;
        }
    }

    /// <summary>
    /// Virtual, but Archived and ToString read the postTime and lifeTime fields directly, so an
    /// override of PostTime or LifeTime does not change whether the post counts as archived.
    /// </summary>
    public virtual uint PostTime
    {
        get
        {
            return postTime;
        }
        set
        {
            postTime = value;
        }
    }

    public virtual int LifeTime
    {
        get
        {
            return lifeTime;
        }
        set
        {
            lifeTime = value;
        }
    }

    public string GigId
    {
        get
        {
            return gigId;
        }
        set
        {
            gigId = value;
        }
    }

    /// <summary>
    /// True once the current seconds-since-1970 value passes postTime + lifeTime; uint plus int is
    /// evaluated as long, so a negative lifeTime shortens the span instead of wrapping. Example:
    /// postTime 1000 and lifeTime 3600 are archived from 4601 onward, and at exactly 4600 still
    /// false.
    /// </summary>
    public virtual bool Archived
    {
        get
        {
            return gtTime.SecondsSince1970(false) > (postTime + lifeTime);
        }
    }

    public virtual int FriendLikes
    {
        get
        {
            return friendLikes;
        }
        set
        {
            friendLikes = value;
        }
    }

    public bool IsLiked
    {
        get
        {
            return isLiked;
        }
        set
        {
            isLiked = value;
        }
    }

    public virtual double LikesAwarded { get; set; }
    public virtual double FollowersAwarded { get; set; }

    /// <summary>
    /// Adds the double LikesAwarded to the integer FriendLikes, going through the virtual
    /// properties so overrides count; 12.0 awarded and 3 friend likes give 15.0.
    /// </summary>
    public double TotalLikes
    {
        get
        {
            return LikesAwarded + FriendLikes;
        }
    }

    public int NewsItemHeight
    {
        get
        {
            return newsItemHeight;
        }
        set
        {
            newsItemHeight = value;
        }
    }

    public string ExternalLink
    {
        get
        {
            return externalLink;
        }
        set
        {
            externalLink = value;
        }
    }

    public string DisplayLink
    {
        get
        {
            return displayLink;
        }
        set
        {
            displayLink = value;
        }
    }

    public string SecondaryText
    {
        get
        {
            return secondaryText;
        }
        set
        {
            secondaryText = value;
        }
    }

    public bool IsFeaturedNewsItem
    {
        get
        {
            return isFeaturedNewsItem;
        }
        set
        {
            isFeaturedNewsItem = value;
        }
    }

    public bool IsProjectItem
    {
        get
        {
            return isProjectItem;
        }
        set
        {
            isProjectItem = value;
        }
    }

    public int ProjectStars
    {
        get
        {
            return projectStars;
        }
        set
        {
            projectStars = value;
        }
    }

    public int ShowToGender
    {
        get
        {
            return showToGender;
        }
        set
        {
            showToGender = value;
        }
    }

    public int LevelRequirement
    {
        get 
        {
            return levelRequirement; 
        }
        set 
        { 
            levelRequirement = value; 
        }
    }

    // UI Newsfeed
    public bool DefaultToNews
    {
        get 
        {
            return defaultToNews;
        }
        set
        {
            defaultToNews = value;
        }
    }

    public string SeenSt2
    {
        get
        {
            return seenSt2;
        }
        set
        {
            seenSt2 = value;
        }
    }

    public string SeenNVal
    {
        get
        {
            return seenNVal;
        }
        set
        {
            seenNVal = value;
        }
    }

    public string ClickedSt2
    {
        get
        {
            return clickedSt2;
        }
        set
        {
            clickedSt2 = value;
        }
    }

    public string ClickedNVal
    {
        get
        {
            return clickedNVal;
        }
        set
        {
            clickedNVal = value;
        }
    }

    public bool WasShownInFeed
    {
        get { return wasShownInFeed; }
        set { wasShownInFeed = value; }
    }

    /// <summary>
    /// Builds a multi-line debug dump; Archived is evaluated at call time, so two calls can differ,
    /// and Likes shows only friendLikes rather than TotalLikes.
    /// </summary>
    public override string ToString()
    {
        string postString = string.Empty;
        postString += "Post: " + id + "\n";
        postString += "Author Id: " + authorId + "\n";
        postString += "Type: " + PostType + "\n";
        postString += "Text: " + postText + "\n";
        postString += "Image URL: " + postImageURL + "\n";
        postString += "Time: " + postTime + "\n";
        postString += "Life: " + lifeTime + "\n";
        postString += "Archived: " + Archived + "\n";
        postString += "Likes: " + friendLikes + "\n";
        postString += "Project Stars: " + projectStars;
        return postString;
    }

    /// <summary>
    /// Overwrites only fields whose key is present, so a partial dictionary updates a post in
    /// place. String fields use 'as string', which yields null for a value of another type; numeric
    /// and bool fields go through Convert, which turns null into 0 or false and throws for values
    /// it cannot convert.
    /// </summary>
    public virtual void Deserialize(Dictionary<string, object> data)
    {
        object values;

        if (data.TryGetValue("post_id", out values))
            id = values as string;

        if (data.TryGetValue("author_id", out values))
            authorId = values as string;

        if (data.TryGetValue("message_title", out values))
            messageTitle = values as string;

        // The integer is cast without a range check, so an unknown number becomes a PostTypes
        // value with no named member.
        if (data.TryGetValue("post_type", out values))
            postType = (PostTypes)Convert.ToInt32(values);

        if (data.TryGetValue("post_text", out values))
            postText = values as string;

        if (data.TryGetValue("post_image_url", out values))
            postImageURL = values as string;

        if (data.TryGetValue("post_time", out values))
            postTime = Convert.ToUInt32(values);

        if (data.TryGetValue("life_time", out values))
            lifeTime = Convert.ToInt32(values);

        if (data.TryGetValue("gig_id", out values))
            gigId = values as string;

        // Fame Posts
        if (data.TryGetValue("friend_likes", out values))
            friendLikes = Convert.ToInt32(values);

        if (data.TryGetValue("is_liked", out values))
            isLiked = Convert.ToBoolean(values);

        // Video
        if (data.TryGetValue("video_id", out values))
        {
            // An empty or null id leaves any existing videoData in place, as does a missing
            // SocialNetwork component; otherwise videoData becomes whatever GetVideoPost returns
            // for the id.
            string videoId = values as string;
            if (!string.IsNullOrEmpty(videoId))
            {
                SocialNetwork _socNet = GameManager.Instance.GetGtComponent<SocialNetwork>();
                if (_socNet)
                    videoData = _socNet.GetVideoPost(videoId);
            }
        }

        // Project Posts
        if (data.TryGetValue("is_project", out values))
            isProjectItem = Convert.ToBoolean(values);

        if (data.TryGetValue("project_stars", out values))
            projectStars = Convert.ToInt32(values);

        // Links
        if (data.TryGetValue("external_link", out values))
            externalLink = values as string;

        if (data.TryGetValue("display_link", out values))
            displayLink = values as string;
    }

    /// <summary>
    /// Writes the same keys Deserialize reads, with post_type as its integer and post_time as a
    /// uint; null string fields are written as null, which Deserialize reads back as null.
    /// </summary>
    public virtual Dictionary<string, object> Serialize()
    {
        var data = new Dictionary<string, object>
		{
			{ "post_id", id },
			{ "author_id", authorId },
			{ "message_title", messageTitle },
			{ "post_type", (int)postType },
			{ "post_text", postText },
			{ "post_image_url", postImageURL },
			{ "post_time", postTime },
			{ "life_time", lifeTime },
			{ "gig_id", gigId },
			{ "friend_likes", friendLikes },
			{ "is_liked", isLiked },
			{ "is_project", isProjectItem },
			{ "project_stars", projectStars },
			{ "external_link", externalLink},
			{ "display_link", displayLink}
		};

        // video_id is added only when a video is attached, so Deserialize on this output leaves
        // videoData unchanged for posts without one.
        if (videoData != null)
        {
            data.Add("video_id", videoData.VideoId);
        }

        return data;
    }
}
