using System.Collections.Generic;

/// <summary>
/// What the social platform told about the signed-in player's friends. Empty while nobody is
/// signed in.
/// </summary>
public class SocialDatas
{
    private static readonly SocialDatas s_instance = new SocialDatas();

    private SocialDatas()
    {
        FriendsOutsideGameList = new List<SocialUser>();
    }

    public static SocialDatas Instance
    {
        get { return s_instance; }
    }

    /// <summary>The platform friends who do not play it yet: the ones the player can invite.</summary>
    public List<SocialUser> FriendsOutsideGameList { get; private set; }
}
