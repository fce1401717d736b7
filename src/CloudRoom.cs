using Newtonsoft.Json.Linq;

/// <summary>
/// A challenge room: its id, how many places are free, its difficulty (Area 0 to 2), whether it
/// is open (State 0: disabled) and its three best players.
/// </summary>
public class CloudRoom
{
    public CloudRoom()
    {
        Top3 = new CloudChallenge[] { new CloudChallenge(), new CloudChallenge(), new CloudChallenge() };
    }

    public int RoomId { get; set; }

    public int EmptyPosition { get; set; }

    public int Area { get; set; }

    public int State { get; set; }

    /// <summary>Always three entries; a free one has an empty ChallengeName.</summary>
    public CloudChallenge[] Top3 { get; set; }

    public static CloudRoom FromJson(JToken json)
    {
        CloudRoom room = new CloudRoom();
        room.RoomId = json.Value<int?>("RoomId") ?? 0;
        room.EmptyPosition = json.Value<int?>("EmptyPosition") ?? 0;
        room.Area = json.Value<int?>("Area") ?? 0;
        room.State = json.Value<int?>("State") ?? 0;
        JArray top = json["Top3"] as JArray;
        for (int i = 0; top != null && i < top.Count && i < room.Top3.Length; i++)
        {
            room.Top3[i] = CloudChallenge.FromJson(top[i]);
        }
        return room;
    }
}
