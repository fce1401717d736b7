using Newtonsoft.Json.Linq;

/// <summary>
/// A player suggested as a new friend: one entry of the day's nomination bucket, which each
/// player fills with their own data (CloudLoginManager.RefreshFriendsNomination).
/// </summary>
public class CloudFriendNomination
{
    public CloudFriendNomination()
    {
        UserId = string.Empty;
        DisplayName = string.Empty;
        HeadUrl = string.Empty;
    }

    public string UserId { get; set; }

    public string DisplayName { get; set; }

    public string HeadUrl { get; set; }

    public int AvailabeStage { get; set; }

    public int TotalStar { get; set; }

    public int FriendCount { get; set; }

    public int Reputation { get; set; }

    /// <summary>True once the player sent this one a friend request.</summary>
    public bool HasSendRequest { get; set; }

    public static CloudFriendNomination FromObject(CloudObject obj)
    {
        CloudFriendNomination nomination = new CloudFriendNomination();
        nomination.UserId = obj.GetString("UserId");
        nomination.DisplayName = obj.GetString("DisplayName");
        nomination.HeadUrl = obj.GetString("HeadUrl");
        nomination.AvailabeStage = obj.GetString("AvailabeStage").ToInt();
        nomination.TotalStar = obj.GetString("TotalStar").ToInt();
        nomination.FriendCount = obj.GetString("FriendCount").ToInt();
        nomination.Reputation = obj.GetString("Reputation").ToInt();
        return nomination;
    }
}
