/// <summary>
/// A friend of the player on the social platform: their platform id, name and picture address.
/// </summary>
public class SocialUser
{
    public SocialUser()
    {
        Id = string.Empty;
        Name = string.Empty;
        ImgUrl = string.Empty;
    }

    public string Id { get; set; }

    public string Name { get; set; }

    public string ImgUrl { get; set; }
}
