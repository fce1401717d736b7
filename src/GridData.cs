using System.Collections.Generic;

/// <summary>
/// The board's working data for one cell, beside the stage's flags: what hit the cell in this move
/// and whether it was already processed, how many drop ends passed with nothing happening on it
/// (noActionStep), whether a neighbour's eat hits it (IndirectionEatCount -1 or above 0), the hit
/// points of a jet bottle or of the big block anchored here, the colour a jet bottle sprays
/// (gridColor), a flower's colours, and the big block that covers the cell with its anchor.
/// </summary>
public struct GridData
{
    public bool hasChangedByEat;
    public bool hasProcessThingsAround;
    public bool IsCollectTarget;
    public HitType hitBy;
    public int noActionStep;
    public int IndirectionEatCount;
    public int hp;
    public int hitID;
    public TBlockColor gridColor;
    public List<TBlockColor> flowerColor;
    public BigGridData bigGridData;
    public Position bigGridAttachTo;
}
