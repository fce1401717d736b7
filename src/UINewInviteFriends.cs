/*
 * Window type with only a base-calling constructor.
 */
using UnityEngine;


public class UINewInviteFriends : UIWindow
{
    public UINewInviteFriends():base()
    {
    }
}
