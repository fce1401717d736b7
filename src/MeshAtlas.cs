using UnityEngine;

/// <summary>
/// A sprite of the map's atlas drawn on a 3D mesh (a stage point, a blocker, a marker). Only its
/// sprite name is kept: nothing is drawn.
/// </summary>
public class MeshAtlas : MonoBehaviour
{
    [SerializeField] string m_spriteName = "";

    public string spriteName
    {
        get { return m_spriteName; }
        set { m_spriteName = value ?? ""; }
    }
}
