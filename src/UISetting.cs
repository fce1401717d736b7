/*
 * Lets the player switch five options. Each button flips its value in GlobalVars or
 * GameEnviroment, saves it through DB as 1 or 0, and applies it to audio where needed.
 * RefreshStates then redraws every switch. OnShow fills in the version label and draws the current
 * states.
 */
using UnityEngine;

/// <summary>
/// The settings: music, sound effects, push notices, richer effects and level comments, each a
/// button that switches it and is saved at once (Music, SFX, UsePush, MoreEffect, UseLevelCommmet),
/// and the game's version.
/// </summary>
public class UISetting : UIWindow
{
    public override void OnCreate()
    {
        base.OnCreate();

        AddChildComponentMouseClick("MusicBtn", delegate()
        {
            GlobalVars.UseMusic = !GlobalVars.UseMusic;
            // Saved as 1 for on and 0 for off; the other switches below use the same form.
            DB.SetInt("Music", GlobalVars.UseMusic ? 1 : 0);
            AudioController.EnableMusic(GlobalVars.UseMusic);
            if (GlobalVars.UseMusic)
            {
                // Switching music on always starts "MapMusic", whatever screen is open.
                AudioController.PlayMusic("MapMusic");
            }
            RefreshStates();
        });
        AddChildComponentMouseClick("SoundBtn", delegate()
        {
            GlobalVars.UseSFX = !GlobalVars.UseSFX;
            DB.SetInt("SFX", GlobalVars.UseSFX ? 1 : 0);
            // DisableAudio holds the inverse of UseSFX.
            SingletonMonoBehaviour<AudioController>.Instance.DisableAudio = !GlobalVars.UseSFX;
            RefreshStates();
        });
        AddChildComponentMouseClick("PushBtn", delegate()
        {
            // UsePush is an int. Any value other than 1 reads as off, and a press sets it to 1.
            GlobalVars.UsePush = GlobalVars.UsePush == 1 ? 0 : 1;
            DB.SetInt("UsePush", GlobalVars.UsePush);
            RefreshStates();
        });
        AddChildComponentMouseClick("EffectBtn", delegate()
        {
            GameEnviroment.Instance.UseShaderEffects = !GameEnviroment.Instance.UseShaderEffects;
            DB.SetInt("MoreEffect", GameEnviroment.Instance.UseShaderEffects ? 1 : 0);
            RefreshStates();
        });
        AddChildComponentMouseClick("CommentBtn", delegate()
        {
            GlobalVars.UseLevelCommmet = !GlobalVars.UseLevelCommmet;
            DB.SetInt("UseLevelCommmet", GlobalVars.UseLevelCommmet ? 1 : 0);
            RefreshStates();
        });
        AddChildComponentMouseClick("CloseBtn", delegate()
        {
            BaseApplication.BaseSingleton.mCurGameState.ClosePopUpWindow();
        });
    }

    public override void OnShow()
    {
        base.OnShow();
        GetChildComponent<UILabel>("VersionLabel").text = string.Format(Localization.Get("UISettingVersion"), GameEnviroment.Instance.VersionString);
        // Drawn on every show because the values may have changed outside this window.
        RefreshStates();
    }

    private void RefreshStates()
    {
        SetState("MusicBtn", GlobalVars.UseMusic);
        SetState("SoundBtn", GlobalVars.UseSFX);
        SetState("PushBtn", GlobalVars.UsePush == 1);
        SetState("EffectBtn", GameEnviroment.Instance.UseShaderEffects);
        SetState("CommentBtn", GlobalVars.UseLevelCommmet);
    }

    /// <summary>A switch's "State" sprite and label show whether it is on.</summary>
    private void SetState(string buttonName, bool on)
    {
        Transform button = GetChildComponent<Transform>(buttonName);
        // The sprite and the localized label are chosen from the same flag, so they always agree.
        button.FindComponent<UISprite>("State").spriteName = on ? "SettingOn" : "SettingOff";
        button.FindComponent<UILabel>("StateLabel").text = Localization.Get(on ? "UISettingOn" : "UISettingOff");
    }
}
