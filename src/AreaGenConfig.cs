/// <summary>
/// What a special spreads when it is destroyed (the syrup): the cells (actionType 1 its row, 2 its
/// column, 3 both, 4 the rings around it), how far (range 0 the whole line, otherwise the number of
/// rings), and what each cell gets (elementType 1, 13, 14 jelly, 2 double jelly, 3 stone, 4 two
/// stone layers, 5 chocolate, 6 bomb, 7 and 8 line bombs, 9 WenXiang, 10 bee, 11 virus, 12 fission
/// virus).
/// </summary>
public class AreaGenConfig
{
    public int range;
    public int actionType;
    public int elementType;
}
