using UnityEngine;

/// <summary>
/// The conveyor belts of the board's view: their sprite runs while a conveyor portal moves blocks.
/// </summary>
public class GameTransporter : MonoBehaviour
{
    public void SetFramedLoop(bool loop)
    {
        UISprite sprite = GetComponent<UISprite>();
        if (sprite != null)
        {
            sprite.spriteName = loop ? "TransporterRun" : "Transporter";
        }
    }
}
