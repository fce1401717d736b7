using Newtonsoft.Json.Linq;

/// <summary>
/// One player's line in a challenge ranking. ChallengeScore holds the stages passed times
/// 10,000,000 on top of the points, so more stages always rank higher.
/// </summary>
public class CloudChallenge
{
    public CloudChallenge()
    {
        UserId = string.Empty;
        ChallengeName = string.Empty;
        HeadUrl = string.Empty;
    }

    public string UserId { get; set; }

    public string ChallengeName { get; set; }

    public int ChallengeLevel { get; set; }

    public int ChallengeScore { get; set; }

    public string HeadUrl { get; set; }

    public static CloudChallenge FromJson(JToken json)
    {
        CloudChallenge challenge = new CloudChallenge();
        challenge.UserId = json.Value<string>("UserId") ?? string.Empty;
        challenge.ChallengeName = json.Value<string>("ChallengeName") ?? string.Empty;
        challenge.ChallengeLevel = json.Value<int?>("ChallengeLevel") ?? 0;
        challenge.ChallengeScore = json.Value<int?>("ChallengeScore") ?? 0;
        challenge.HeadUrl = json.Value<string>("HeadUrl") ?? string.Empty;
        return challenge;
    }
}
