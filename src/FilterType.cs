/// <summary>
/// The room filters of UIChallengeRoomList: all rooms, or the rooms of one difficulty (room area
/// 0, 1 or 2 for one, two or three stars).
/// </summary>
public enum FilterType
{
    Recomanded,
    Star1,
    Star2,
    Star3,
}
