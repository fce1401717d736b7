using System;
using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>
/// A friend of the player as the cloud lists them: their id, name, head, the stage they reached
/// and their score on each stage.
/// </summary>
public class CloudFriendData
{
    public CloudFriendData()
    {
        FriendUserId = string.Empty;
        DisplayName = string.Empty;
        HeadUrl = string.Empty;
        SocialPlateformId = string.Empty;
        Scores = new int[0];
    }

    public string FriendUserId { get; set; }

    public string DisplayName { get; set; }

    public string HeadUrl { get; set; }

    /// <summary>The friend's id on a social platform; empty for a friend added in the game.</summary>
    public string SocialPlateformId { get; set; }

    public int FinishedStage { get; set; }

    /// <summary>The score of each stage, stage N at N - 1.</summary>
    public int[] Scores { get; set; }

    public static CloudFriendData FromJson(JToken json)
    {
        CloudFriendData data = new CloudFriendData();
        data.FriendUserId = json.Value<string>("UserId") ?? string.Empty;
        data.DisplayName = json.Value<string>("DisplayName") ?? string.Empty;
        data.HeadUrl = json.Value<string>("HeadUrl") ?? string.Empty;
        data.SocialPlateformId = json.Value<string>("SocialPlateformId") ?? string.Empty;
        data.FinishedStage = json.Value<int?>("FinishedStageCount") ?? 0;
        string scores = json.Value<string>("Scores") ?? string.Empty;
        data.Scores = scores.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim().ToInt()).ToArray();
        return data;
    }
}
