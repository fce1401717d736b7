/// <summary>
/// The fraction drawn on the 3D map, for example a riddle's star need "45/60" with its numerator in
/// red until it is reached.
/// </summary>
public class FractionNumber3D : FractionNumber
{
}
