/*
 * Presents a locally created post's timing and reward figures by reading them from the
 * FameManager.PostFameInfo it wraps, and stores that object under "post_fame_info" alongside the
 * base post data when serialised. Setters for post time, lifetime and awarded likes and followers
 * ignore their value; only FriendLikes writes through. The parameterless constructor leaves
 * PostFameInfo null, so the properties can be read only after Deserialize or when built with the
 * other constructor.
 */
using System.Collections.Generic;
using pellaNo;
using UnityEngine;

public class LocalPostData : SocialPostData
{
    public LocalPostData()
    {
    }

    public LocalPostData(FameManager.PostFameInfo postFameInfo)
    {
        this.PostFameInfo = postFameInfo;
    }

    public override uint PostTime
    {
        get
        {
            return PostFameInfo.lifespanStart;
        }

        set {   }
    }

    public override int LifeTime
    {
        get
        {
            return (int)PostFameInfo.Lifespan;
        }

        set {   }
    }

    public override bool Archived
    {
        get
        {
            // True only once the current seconds since 1970 are strictly past lifespanEnd; at
            // lifespanEnd itself the post is still live.
            return (gtTime.SecondsSince1970(false) > PostFameInfo.lifespanEnd);
        }
    }

    public override int FriendLikes
    {
        get
        {
            return this.PostFameInfo.numFriendsLiked;
        }

        set
        {
            this.PostFameInfo.numFriendsLiked = value;
        }
    }

    public override double LikesAwarded
    {
        get
        {
            return this.PostFameInfo.likesAwarded;
        }

        set
        {
        }
    }

    public override double FollowersAwarded
    {
        get
        {
            return this.PostFameInfo.followersAwarded;
        }

        set { }
    }

    public FameManager.PostFameInfo PostFameInfo { get; private set; }

    public override void Deserialize(Dictionary<string, object> data)
    {
        base.Deserialize(data);

        // The "post_fame_info" key must be present, and PostFameInfo is always replaced by a
        // freshly deserialised object.
        Dictionary<string, object> postFameInfoData = data["post_fame_info"] as Dictionary<string, object>;

        this.PostFameInfo = new FameManager.PostFameInfo();
        this.PostFameInfo.Deserialize(postFameInfoData);
    }

    public override Dictionary<string, object> Serialize()
    {
        Dictionary<string, object> data = base.Serialize();

        data["post_fame_info"] = this.PostFameInfo.Serialize();

        return data;
    }
}
