/// <summary>
/// The board-wide effect of a special combination that GameLogic is playing: a rainbow clearing a
/// colour (EEatAColor), a rainbow turning a colour into line bombs, bombs, cross bombs or fly bombs
/// (EEatAColorND...), or a bomb and a line bomb clearing three rows and three columns (EAllDirBig).
/// ENone when no effect plays.
/// </summary>
public enum TSpecialEffect
{
    ENone = 0,
    EEatAColor,
    EEatAColorNDDir,
    EEatAColorNDBomb,
    EEatAColorNDXBomb,
    EEatAColorNDFlyBomb,
    EAllDirBig,
}
