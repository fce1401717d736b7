/*
 * Restyles the sibling UILabel's effect, spacing and gradient for the current skin and picks a
 * font size for the current language. It runs on every enable and again at Start, and also in the
 * editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LabelFont2Localize : MonoBehaviour
{
    public int englishFontSize;
    public int chineseFontSize;
    public void RefreshColor()
    {
        UILabel label = GetComponent<UILabel>();
        // CookieBlast gets a shadow and a flat color; CandyWorld and every other skin get the same
        // outlined gradient, with an effect distance of 1 for CandyWorld and 2 for the rest.
        if (GameEnviroment.Instance.CurSkin == SkinName.CookieBlast)
        {
            label.effectStyle = UILabel.Effect.Shadow;
            label.effectColor = LabelColor.intToColor(0x08171e32u);
            label.effectDistance = new Vector2(2, 2);
            label.spacingX = 2;
            label.applyGradient = false;
            label.color = LabelColor.intToColor(0x484848FFU);
        }
        else if (GameEnviroment.Instance.CurSkin == SkinName.CandyWorld)
        {
            label.effectStyle = UILabel.Effect.Outline8;
            label.effectColor = new Color(0.3647059f, 0.02745098f, 0.05490196f);
            label.effectDistance = new Vector2(1, 1);
            label.spacingX = 2;
            label.applyGradient = true;
            label.gradientTop = new Color(1.0f, 0.9764706f, 0.28235295f);
            label.gradientBottom = new Color(0.99607843f, 0.7058824f, 0.11372549f);
        }
        else
        {
            label.effectStyle = UILabel.Effect.Outline8;
            label.effectColor = new Color(0.3647059f, 0.02745098f, 0.05490196f);
            label.effectDistance = new Vector2(2, 2);
            label.spacingX = 2;
            label.applyGradient = true;
            label.gradientTop = new Color(1.0f, 0.9764706f, 0.28235295f);
            label.gradientBottom = new Color(0.99607843f, 0.7058824f, 0.11372549f);
        }
        // English uses englishFontSize and every other language uses chineseFontSize; a value of 0
        // or less keeps the label's current size.
        if (GameEnviroment.Instance.CurLanguage == Language.English)
        {
            if (englishFontSize > 0)
                label.fontSize = englishFontSize;
        }
        else
        {
            if (chineseFontSize > 0)
                label.fontSize = chineseFontSize;
        }
    }
    void OnEnable()
    {
        RefreshColor();
    }

    /// <summary>
    /// Start follows the first OnEnable, so on first activation the styling is applied twice, with
    /// the same result.
    /// </summary>
    void Start()
    {
        RefreshColor();
    }
}
