/*
 * A UIWindow subclass whose OnCreate only calls the base implementation.
 */
using UnityEngine;


public class UIPayType :UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();
    }

 

  
}
