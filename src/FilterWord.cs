/// <summary>
/// The word filter's step in loading. It keeps no words here, so a new one is ready at once:
/// the constructor sets isInitFinished, which loading waits for.
/// </summary>
public class FilterWord
{
    public static bool isInitFinished;

    public FilterWord()
    {
        isInitFinished = true;
    }
}
