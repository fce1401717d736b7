/// <summary>
/// The real board that GameLogic plays: a GameArea whose blocks are GameBlocks, each with its node
/// in the board's view.
/// </summary>
public class GameBlockArea : GameArea
{
    public GameBlockArea() : base(BlockAreaType.GameBlock)
    {
    }

    public override LogicBlock CreateBlock()
    {
        return new GameBlock
        {
            m_myArea = this
        };
    }
}
