/// <summary>
/// A portal of the stage: a block leaving the cell "from" enters the cell "to". With flag 1 blocks
/// fall through it; with a flag above 1 it is a conveyor that moves the block once every step, and
/// such portals chain (each one's "to" is the next one's "from"). bStoped and bProcessed are the
/// board's working marks while it moves the chains.
/// </summary>
public class Portal
{
    public int flag = 1;
    public Position from;
    public Position to;
    public bool bStoped;
    public bool bProcessed;

    public Portal()
    {
    }

    public Portal(Position from, Position to, int flag)
    {
        this.from = from;
        this.to = to;
        this.flag = flag;
    }

    public Portal GetCopy()
    {
        return new Portal(from, to, flag);
    }
}
