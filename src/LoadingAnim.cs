using UnityEngine;

/// <summary>
/// The spinning mark shown while a window waits for the cloud: turns its node while it is active.
/// </summary>
public class LoadingAnim : MonoBehaviour
{
    /// <summary>Degrees per second; negative turns clockwise.</summary>
    public float speed = -360f;

    void Update()
    {
        transform.Rotate(0f, 0f, speed * Time.deltaTime);
    }
}
