/// <summary>
/// The kinds of message one player sends another through the cloud (CloudStore.UploadGameMessage):
/// the asks and their answers.
/// </summary>
public enum KiiMsgType
{
    SendFriendRequest,
    AskHeart,
    AskUnLockHelp,
    AgreeUnLockHelp,
    SendReduceRiddleTime,
}
