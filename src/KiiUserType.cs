/// <summary>
/// The kind of cloud account, kept in the user's "UserType" field as a number.
/// </summary>
public enum KiiUserType
{
    NewAnonymousUser,
    NameChangedUser,
    SocialUser,
}
