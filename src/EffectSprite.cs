/// <summary>
/// Which atlas and layer a flying or tweened sprite is drawn with: a single sprite or a board
/// sprite on the UI, or an element of the game board.
/// </summary>
public enum EffectSprite
{
    UISingleSpriteOnUI,
    UIBoardSpriteOnUI,
    GameElemSprite1,
}
