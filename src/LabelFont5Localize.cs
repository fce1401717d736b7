/*
 * For Thai only, sets the sibling UILabel's line spacing to 12 at Start.
 */
using UnityEngine;

public class LabelFont5Localize : MonoBehaviour
{
    void Start()
    {
        if (GameEnviroment.Instance.CurLanguage == Language.Thailand)
        {
            UILabel label = GetComponent<UILabel>();
            label.spacingY = 12;
        }
    }
}
