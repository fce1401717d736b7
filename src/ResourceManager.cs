using UnityEngine;

/// <summary>
/// Loads the game's text files. A config file that the server sent (kept by CloudLoginManager
/// after LoadDownloadConfig) replaces the one built into Resources/Config.
/// </summary>
public class ResourceManager
{
    private static ResourceManager s_singleton;

    public static ResourceManager Singleton
    {
        get
        {
            if (s_singleton == null)
            {
                s_singleton = new ResourceManager();
            }
            return s_singleton;
        }
    }

    /// <summary>The text of the config file with that name, or an empty string when there is none.</summary>
    public string LoadTextFile(string fileName)
    {
        string content;
        if (CloudLoginManager.Instance != null && CloudLoginManager.Instance.GetConfigString(fileName, out content))
        {
            return content;
        }
        var asset = Resources.Load<TextAsset>("Config/" + fileName);
        if (asset == null)
        {
            Debug.LogError("No config file " + fileName);
            return string.Empty;
        }
        return asset.text;
    }
}
