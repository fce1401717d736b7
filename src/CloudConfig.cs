using System.Collections.Generic;

/// <summary>
/// The configuration files downloaded from the server, by file name (CloudLoginManager
/// LoadDownloadConfig and GetConfigString).
/// </summary>
public class CloudConfig
{
    public CloudConfig()
    {
        LocalMap = new Dictionary<string, string>();
    }

    /// <summary>The text of each downloaded file, by its name.</summary>
    public Dictionary<string, string> LocalMap { get; private set; }
}
