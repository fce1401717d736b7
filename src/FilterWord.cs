using System.Collections.Generic;

/// <summary>
/// The words that names and messages may not hold, from the table Config/FilterWord (one word a
/// line). The list is split off the main thread while loading; isInitFinished tells when it is
/// ready.
/// </summary>
public class FilterWord
{
    public static FilterWord Instance { get; private set; }
    public static bool isInitFinished;

    private readonly HashSet<string> m_words = new HashSet<string>();

    public FilterWord()
    {
        Instance = this;
        string text = ResourceManager.Singleton.LoadTextFile("FilterWord");
        BaseApplication.BaseSingleton.RunAsync(() =>
        {
            foreach (var row in new ConfigOperator().ReadTextTable(text, new string[] { "\t" }))
            {
                m_words.Add(row[0].Trim().ToLowerInvariant());
            }
        }, () =>
        {
            isInitFinished = true;
        }, IOThreadPool.ThreadDirection.In);
    }
}
