/// <summary>
/// One tip of a story dialog: the text shown, the portrait beside it, and the map area (counted
/// from 1) whose tips it belongs to.
/// </summary>
public class StoryData
{
    public int BlockStage;
    public string Content;
    public string Img;
}
