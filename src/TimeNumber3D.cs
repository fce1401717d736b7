/// <summary>
/// The count-down drawn on the 3D map, for example the time left until a riddle level opens. The map
/// keeps it and sets the seconds again every second.
/// </summary>
public class TimeNumber3D : TimeNumber
{
}
