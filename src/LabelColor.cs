/*
 * Restyles the sibling UILabel for the current skin. Each skin has its own settings for each
 * ColorEnum role, written as packed RGBA integers and unpacked by intToColor, and the resulting
 * main color is copied into SkinColor. RefreshColor runs from Start, which with ExecuteInEditMode
 * also happens in the editor, and it is public so it can be run again.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LabelColor : MonoBehaviour
{
    /// <summary>
    /// Holds label.color after RefreshColor, but only for the roles that set it; MainBtn never
    /// writes it, and a skin with no branch leaves it untouched.
    /// </summary>
    public Color SkinColor;
    public ColorEnum MyColor;

    /// <summary>
    /// Unpacks a 0xRRGGBBAA value into channels in 0..1: each shift brings one byte to the bottom
    /// and % 256 drops the higher bytes. Example: 0xFF8000FF gives r = 255/255 = 1, g = 128/255 ≈
    /// 0.502, b = 0, a = 1.
    /// </summary>
    public static Color intToColor(uint val)
    {
        // Red needs no % 256, because shifting a uint right by 24 leaves only the top byte.
        float r = (float)(val >> 24) / 255.0f;
        float g = (float)((val >> 16)%256) / 255.0f;
        float b = (float)((val >> 8)%256) / 255.0f;
        float a = (float)((val)%256) / 255.0f;

        return new Color(r, g, b, a);
    }

    public void RefreshColor()
    {
        UILabel label = GetComponent<UILabel>();
        // The skin chooses the branch and MyColor chooses the case; a skin with no branch, or a
        // role missing from a switch, leaves the label as it was.
        if (GameEnviroment.Instance.CurSkin == SkinName.CandyWorld)
        {
            switch (MyColor)
            {
                // Here MainBtn turns on an outlined gradient style; the other skin branches set no
                // effect and no gradient, so this role can switch either way.
                case ColorEnum.MainBtn:
                    label.effectStyle = UILabel.Effect.Outline;
                    label.applyGradient = true;
                    label.gradientTop = intToColor(0xffffffff);
                    label.gradientBottom = intToColor(0xffcd00ffu);
                    label.effectColor = intToColor(0x520000c7u);
                    break;
                case ColorEnum.BaseColor:
                    label.color = intToColor(0x954330ffu);
                    SkinColor = label.color;
                    break;
                case ColorEnum.BoardText:
                    label.gradientTop = intToColor(0xffffffff);
                    label.gradientBottom = intToColor(0xffb800ffu);
                    label.applyGradient = true;
                    label.effectColor = intToColor(0x340000bcu);
                    label.color = intToColor(0xffffffff);
                    SkinColor = label.color;
                    break;
                // In this skin BoardText2 turns the gradient off and uses a flat color, unlike the
                // other skins.
                case ColorEnum.BoardText2:
                    label.color = intToColor(0xfff2dbffu);
                    label.applyGradient = false;
                    SkinColor = label.color;
                    label.effectColor = intToColor(0x4e1313ffu);
                    break;
            }
        }
        else if (GameEnviroment.Instance.CurSkin == SkinName.Default)
        {
            // The Default, DessertCrush and FishCrush branches set the same values, except that
            // DessertCrush uses a different BaseColor; Default and FishCrush match exactly.
            switch (MyColor)
            {
                case ColorEnum.MainBtn:
                    label.effectStyle = UILabel.Effect.None;
                    label.applyGradient = false;
                    break;
                case ColorEnum.BaseColor:
                    label.color = intToColor(0xfffdcaffu);
                    label.applyGradient = false;
                    SkinColor = label.color;
                    break;
                case ColorEnum.BoardText:
                    label.color = intToColor(0x702a00ffu);
                    label.applyGradient = false;
                    SkinColor = label.color;
                    label.effectColor = intToColor(0xffe98effu);
                    break;
                case ColorEnum.BoardText2:
                    // SkinColor records this white base color, not the gradient colors.
                    label.color = intToColor(0xffffffffu);
                    label.gradientTop = intToColor(0x592100ffu);
                    label.gradientBottom = intToColor(0x722900ffu);
                    label.applyGradient = true;
                    SkinColor = label.color;
                    label.effectColor = intToColor(0xffe8c4ffu);
                    break;
            }
        }
        else if (GameEnviroment.Instance.CurSkin == SkinName.DessertCrush)
        {
            switch (MyColor)
            {
                case ColorEnum.MainBtn:
                    label.effectStyle = UILabel.Effect.None;
                    label.applyGradient = false;
                    break;
                case ColorEnum.BaseColor:
                    label.color = intToColor(0x702a00ffu);
                    label.applyGradient = false;
                    SkinColor = label.color;
                    break;
                case ColorEnum.BoardText:
                    label.color = intToColor(0x702a00ffu);
                    label.applyGradient = false;
                    SkinColor = label.color;
                    label.effectColor = intToColor(0xffe98effu);
                    break;
                case ColorEnum.BoardText2:
                    label.color = intToColor(0xffffffffu);
                    label.gradientTop = intToColor(0x592100ffu);
                    label.gradientBottom = intToColor(0x722900ffu);
                    label.applyGradient = true;
                    SkinColor = label.color;
                    label.effectColor = intToColor(0xffe8c4ffu);
                    break;
            }
        }
        else if (GameEnviroment.Instance.CurSkin == SkinName.FishCrush)
        {
            switch (MyColor)
            {
                case ColorEnum.MainBtn:
                    label.effectStyle = UILabel.Effect.None;
                    label.applyGradient = false;
                    break;
                case ColorEnum.BaseColor:
                    label.color = intToColor(0xfffdcaffu);
                    label.applyGradient = false;
                    SkinColor = label.color;
                    break;
                case ColorEnum.BoardText:
                    label.color = intToColor(0x702a00ffu);
                    label.applyGradient = false;
                    SkinColor = label.color;
                    label.effectColor = intToColor(0xffe98effu);
                    break;
                case ColorEnum.BoardText2:
                    label.color = intToColor(0xffffffffu);
                    label.gradientTop = intToColor(0x592100ffu);
                    label.gradientBottom = intToColor(0x722900ffu);
                    label.applyGradient = true;
                    SkinColor = label.color;
                    label.effectColor = intToColor(0xffe8c4ffu);
                    break;
            }
        }
    }

    void Start()
    {
        RefreshColor();
    }

    // Update is called once per frame
	void Update () 
	{
	
	}
}
