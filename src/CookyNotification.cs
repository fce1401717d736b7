/*
 * Hands each popped notification to the notice alert window and queues that window, which
 * CookyMapUI.CheckPopUpWindow later dequeues and shows.
 */
using UnityEngine;

public class CookyNotification : NotificationManager {
    protected override void DoPopNotification(NotificationItem item) {
        base.DoPopNotification(item);
        UIWindowManager.Singleton.GetUIWindow<UINoticeAlert>().SetPushItem(item);
        GlobalVars.InMapNeedPopWindowQueue.Enqueue(UIWindowManager.Singleton.GetUIWindow<UINoticeAlert>());
    }
}
