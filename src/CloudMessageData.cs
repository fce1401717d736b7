using System;

/// <summary>
/// A message another player sent to this one (a friend request, a heart, a help to unlock...):
/// an object of the "GameMessage" bucket. Read removes it from the server and from the user's
/// unread messages.
/// </summary>
public class CloudMessageData
{
    public const string BucketName = "GameMessage";

    private CloudObject m_object;

    public CloudMessageData()
    {
        FromUserId = string.Empty;
        ToUserId = string.Empty;
        MsgData = string.Empty;
    }

    public string FromUserId { get; set; }

    public string ToUserId { get; set; }

    public KiiMsgType MsgType { get; set; }

    /// <summary>What the message is about, e.g. the stage number of a help to unlock.</summary>
    public string MsgData { get; set; }

    public static CloudMessageData FromObject(CloudObject obj)
    {
        CloudMessageData message = new CloudMessageData();
        message.m_object = obj;
        message.FromUserId = obj.GetString("FromUserId");
        message.ToUserId = obj.GetString("ToUserId");
        message.MsgType = (KiiMsgType)obj.GetString("MsgType").ToInt();
        message.MsgData = obj.GetString("MsgData");
        return message;
    }

    /// <summary>Marks the message as read: it is deleted on the server.</summary>
    public void Read(Action onSuccess, Action onError)
    {
        if (m_object == null)
        {
            if (onError != null)
            {
                onError();
            }
            return;
        }
        m_object.Delete(state =>
        {
            if (state.ResponseSuccess)
            {
                CloudLoginManager.Instance.CurrentUser.Messages.Remove(this);
                if (onSuccess != null)
                {
                    onSuccess();
                }
            }
            else if (onError != null)
            {
                onError();
            }
        });
    }
}
