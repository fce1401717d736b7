using Newtonsoft.Json.Linq;

/// <summary>
/// One player's line in a stage's world ranking. Score holds the stars times 10,000,000 on top of
/// the points.
/// </summary>
public class CloudLevelData
{
    public CloudLevelData()
    {
        UserId = string.Empty;
        DisplayName = string.Empty;
        Head = string.Empty;
    }

    public string UserId { get; set; }

    public string DisplayName { get; set; }

    /// <summary>A head picture's address, or the number of one of the game's heads.</summary>
    public string Head { get; set; }

    public int Score { get; set; }

    public int Star { get; set; }

    public static CloudLevelData FromJson(JToken json)
    {
        CloudLevelData data = new CloudLevelData();
        data.UserId = json.Value<string>("UserId") ?? string.Empty;
        data.DisplayName = json.Value<string>("DisplayName") ?? string.Empty;
        data.Head = json.Value<string>("HeadUrl") ?? string.Empty;
        data.Score = json.Value<int?>("Score") ?? 0;
        data.Star = json.Value<int?>("Star") ?? 0;
        return data;
    }
}
