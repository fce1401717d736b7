/// <summary>
/// What the headers of a cloud request are made from (HeadLoader): the application's id and key,
/// the user's token, the server type and address.
/// </summary>
public class HeadParameters
{
    public string AppId { get; set; }

    public string Appkey { get; set; }

    public string Token { get; set; }

    public CloudServerType ServerType { get; set; }

    public string Url { get; set; }
}
