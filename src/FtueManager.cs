using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The first-time guidance of the stages, read from Config/Ftue ("stage,type,text key[,text key...]"
/// a line). The guidance of the stage being played is CurrentFtue; it is pending until the player
/// has finished it once (LocalUser.StageFTUEFinished reaches the stage). The guidance read is the
/// one of the saved progress, so it is read again when that progress changes (a restored save).
/// </summary>
public class FtueManager
{
    /// <summary>The guidance of one stage; ftueType None for a stage without guidance.</summary>
    public class FtueData
    {
        public int Stage;
        public FTUEFlow ftueType = FTUEFlow.FTUEFlow_None;
        public List<string> Steps = new List<string>();
    }

    public static FtueManager Instance { get; private set; }

    readonly Dictionary<int, FtueData> m_datas = new Dictionary<int, FtueData>();
    bool m_loaded;
    int m_loadedProgress;

    public FtueManager()
    {
        Instance = this;
    }

    /// <summary>True when the guidance has not been read yet or the saved progress has changed since.</summary>
    public static bool IsNeedReload()
    {
        return Instance != null && (!Instance.m_loaded || Instance.m_loadedProgress != LocalUser.Current.StageFTUEFinished);
    }

    public void InitFtue()
    {
        m_datas.Clear();
        TextAsset table = Resources.Load<TextAsset>("Config/Ftue");
        if (table != null)
        {
            foreach (string raw in table.text.Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                string[] cells = line.Split(',');
                var data = new FtueData();
                data.Stage = cells[0].ToInt();
                data.ftueType = (FTUEFlow)Enum.Parse(typeof(FTUEFlow), cells[1].Trim());
                for (int i = 2; i < cells.Length; i++)
                {
                    data.Steps.Add(cells[i].Trim());
                }
                m_datas[data.Stage] = data;
            }
        }
        m_loaded = true;
        m_loadedProgress = LocalUser.Current.StageFTUEFinished;
    }

    /// <summary>The guidance of the stage being played.</summary>
    public FtueData CurrentFtue
    {
        get
        {
            if (!m_loaded)
            {
                InitFtue();
            }
            FtueData data;
            if (m_datas.TryGetValue(GlobalVars.CurStageNum, out data))
            {
                return data;
            }
            return new FtueData { Stage = GlobalVars.CurStageNum };
        }
    }

    /// <summary>True while the stage being played has guidance the player has not finished.</summary>
    public bool HasFtue()
    {
        FtueData data = CurrentFtue;
        return data.ftueType != FTUEFlow.FTUEFlow_None && LocalUser.Current.StageFTUEFinished < data.Stage;
    }

    /// <summary>Marks the guidance of the stage being played as finished, for good.</summary>
    public void FinishFtue()
    {
        int stage = CurrentFtue.Stage;
        if (LocalUser.Current.StageFTUEFinished < stage)
        {
            LocalUser.Current.StageFTUEFinished = stage;
            DB.SetInt("StageFTUEFinished", stage);
        }
        m_loadedProgress = LocalUser.Current.StageFTUEFinished;
        GlobalVars.InMapFTUE = false;
    }
}
