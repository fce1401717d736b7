/// <summary>
/// Where a cloud bucket lives: shared by the whole application, or owned by the logged-in user.
/// </summary>
public enum BucketScope
{
    Application,
    User,
}
