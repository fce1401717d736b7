/// <summary>
/// The word filter's step in loading. It keeps no words here; it is ready once the reads queued
/// before it on the In thread (the statistics) are done.
/// </summary>
public class FilterWord
{
    public static bool isInitFinished;

    public FilterWord()
    {
        BaseApplication.BaseSingleton.RunAsync(() => { }, () =>
        {
            isInitFinished = true;
        }, IOThreadPool.ThreadDirection.In);
    }
}
