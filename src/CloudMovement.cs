using UnityEngine;
using System;


/// <summary>
/// Scrolls a cloud rightward across local x, wrapping from +35 back to -35 so it loops forever.
/// </summary>
public class CloudMovement : MonoBehaviour
{
    static readonly int FromX = -35;
    static readonly int ToX = 35;
    private float speedX;
    // Use this for initialization
    public void Start()
    {
        // Speed is 1.4 to 1.6 units per second, so clouds drift at slightly different rates.
        speedX = 1 + UnityEngine.Random.Range(0.4f, 0.6f);
    }

    // Update is called once per frame
    public void Update()
    {
		Vector3 pos = transform.localPosition;
		pos.x += Time.deltaTime*speedX;
		// The wrap sets x straight to FromX and drops any overshoot past ToX.
		if(pos.x > ToX)
		{
			pos.x = FromX;
		}
		transform.localPosition = pos;
    }
}
