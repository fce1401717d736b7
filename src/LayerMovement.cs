/*
 * Scrolls the object along local x each frame by speed times the shared scene move speed, wrapping
 * from EndX back to StartX.
 */
using UnityEngine;

public class LayerMovement : MonoBehaviour {

    public float speed;

    public float StartX = 510;
    public float EndX = -510;

	// Use this for initialization
	void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
        float posX;

        posX = transform.localPosition.x + speed * UIPassOthers.SceneMoveSpeed * Time.deltaTime;
        
        if (posX < EndX)
        {
            // The overshoot carries over: EndX -510 and posX -515 give overOffset 5, so posX
            // becomes 505.
            float overOffset = EndX-posX;
            posX = StartX - overOffset;
        }
        transform.localPosition = new Vector3(posX, transform.localPosition.y, transform.localPosition.z);
    }
}
