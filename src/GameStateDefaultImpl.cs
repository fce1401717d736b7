/// <summary>The Game state that Match3Application creates for StateEnum.Game.</summary>
public class GameStateDefaultImpl : GameState
{
}
