/*
 * Keeps one local position per skin name. In the editor, the first enable fills all three slots
 * with the current position; any later enable, and every enable in play mode, moves the object to
 * the slot whose name matches the current skin.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SkinOffset : MonoBehaviour
{
    /// <summary>
    /// Serialized so that the one-time filling of the slots survives saving and reloading.
    /// </summary>
    [SerializeField] private bool bInited;
    public string[] SkinsName = new string[3];
    public float[] xOffSet = new float[3];
    public float[] yOffSet = new float[3];
    // Use this for initialization
    void Start()
    {
        SkinsName[0] = SkinName.CookieCrush.ToString();
        SkinsName[1] = SkinName.CandyWorld.ToString();
        SkinsName[2] = SkinName.CookieBlast.ToString();
        SkinsName[2] = SkinName.FishCrush.ToString();
    }

    void OnEnable()
    {
        if (!bInited && !Application.isPlaying)
        {
            for (int i = 0; i < 3; ++i)
            {
                xOffSet[i] = transform.localPosition.x;
                yOffSet[i] = transform.localPosition.y;
            }
            bInited = true;
        }
        else
        {
            for (int i = 0; i < 3; ++i)
            {
                if (SkinsName[i] == GameEnviroment.Instance.CurSkin.ToString())
                {
                    // z is reset to 0; if no slot matches, the position stays as it is.
                    transform.localPosition = new Vector3(xOffSet[i], yOffSet[i], 0);
                }
            }
        }
    }

	// Update is called once per frame
	void Update () 
	{
	
	}
}
