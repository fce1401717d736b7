/*
 * Plain data record pairing a name and transform with a speed and an active flag.
 */
using UnityEngine;

public class RunningRoles {

    public string name;
	public Transform trans;
	public float speed;
	public bool bActive;
}
