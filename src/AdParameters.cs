using System.Collections.Generic;

public partial class GameEnviroment
{
    /// <summary>
    /// One ad SDK of the build (an entry of AdsPlatform): its app id and key, whether the ad
    /// server's rules apply, and the ad ids of each kind of ad.
    /// </summary>
    public class AdParameters
    {
        public LandeTroADS.AdPlatform platform;
        public string appId = string.Empty;
        public string appKey = string.Empty;
        public bool openRule;
        public List<string> insertIds = new List<string>();
        public List<string> videoIds = new List<string>();
        public List<string> naviteIds = new List<string>();
        public List<string> bannerIds = new List<string>();
    }
}
