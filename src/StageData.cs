using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// A stage: its board (the flags of every cell and the blocks it starts with), its goals, steps
/// and star scores, and the rules of its obstacles. GlobalVars.CurStageData holds the stage as it
/// was loaded; each board plays on a copy (PlayingStageData) whose flags change as obstacles break,
/// whose StepLimit counts down and whose CollectCount counts what was collected.
///
/// A stage is the text file Resources/Stages/&lt;n&gt;.txt, one setting a line; "#" starts a comment
/// and blank lines are skipped. Names are those of TBlockColor, TSpecialBlock and TDirection.
/// <code>
/// Steps 25                  the step limit
/// Colors 5                  how many block colours (1 to 6, from Red)
/// Goal Red 20               a collect goal: a TBlockColor and the count (at most 4 goals)
/// Stars 800 2000 4000       the score for one, two and three stars
/// Seed 1001                 the seed of the board's random numbers (default: the stage number)
/// TimeBomb 12               the steps a time bomb counts down from
/// Drop TimeBomb 1 4 6       a special the generator cells drop: at most 1 on the board, 4 in
///                           all (0: no limit), at least 6 steps apart
/// RandBox 0 10 3 5          what a random box opens into: (result, weight) pairs
/// RandItem 5                the item (PurchasedItem value) a random item box gives
/// AreaGen Syrup 0 1 1       what a special spreads when destroyed: range, actionType, elementType
/// Portal 2 3 2 5 1          a portal from cell (2,3) to cell (2,5); flag 1 falls, above 1 conveys
/// Rope 3 4 Up               a rope on the Up side of cell (3,4)
/// Flower 2 2 Red Blue Green the colours of the flower on cell (2,2)
/// BigGrid 1 1 1 3 2 2       a big block anchored at (1,1): ID 1, 3 hits, 2 wide, 2 high
/// Bottle 4 4 Red            the colour the jet bottle on (4,4) sprays
/// Grid                      the rows follow, top row first, up to 9 cells a row
/// g g g g g g g g g
/// o j o:Bomb3 c . o o o o
/// </code>
/// A cell is "." (no cell) or letters for its flags: o plain, g generates new blocks, j jelly,
/// J double jelly, c cage, f flower, e fruit exit, s to s6 stone with 1 to 6 layers, h chocolate,
/// m chocolate machine, t jet bottle, b big block (the BigGrid lines set it too). After ":" comes
/// the block the cell starts with: a colour number (":3"), a special with its colour (":Bomb3",
/// ":TimeBomb2"), or a special without one (":Rainbow", ":Virus", ":Nut1", ":Nut2"). Cells that
/// hold blocks and name none get random colours that make no line.
/// </summary>
public class StageData
{
    /// <summary>A rope on one side of a cell; nothing passes through that side.</summary>
    public struct Rope
    {
        public Position pos;
        public TDirection dir;

        public Rope(Position pos, TDirection dir)
        {
            this.pos = pos;
            this.dir = dir;
        }
    }

    /// <summary>How the generator cells drop one kind of special.</summary>
    public class DropRule
    {
        /// <summary>The most of the special on the board at once.</summary>
        public int maxOnBoard = 1;
        /// <summary>The most dropped in the whole stage; 0 for no limit.</summary>
        public int total;
        /// <summary>The fewest steps between two drops.</summary>
        public int interval;
    }

    /// <summary>The stage number that LoadStageData last loaded, or -1.</summary>
    public int LoadedStageNum = -1;

    public int[,] GridData = new int[GameLogic.BlockCountX, GameLogic.BlockCountY];
    /// <summary>The colour each cell's block starts with; Null for a random one.</summary>
    public TBlockColor[,] BlockColors = new TBlockColor[GameLogic.BlockCountX, GameLogic.BlockCountY];
    /// <summary>The special each cell's block starts as.</summary>
    public TSpecialBlock[,] BlockSpecials = new TSpecialBlock[GameLogic.BlockCountX, GameLogic.BlockCountY];

    public TBlockColor[] CollectColors = new TBlockColor[4];
    /// <summary>In the loaded stage, the count each goal needs; in a board's copy, what it collected.</summary>
    public int[] CollectCount = new int[4];
    public int[] StarScore = new int[3];
    public int StepLimit;
    public int ColorCount = 5;
    public int Seed;
    public int TimeBombCountDown;
    public int StoneCount;
    public int SelfGrowBlockCount;
    public int JellyCount;
    public int RandItemID;
    /// <summary>(result, weight) pairs for a random box, or null for an even draw.</summary>
    public int[] RandBoxConfig;

    public List<Rope> Ropes = new List<Rope>();
    /// <summary>The colours (TBlockColor values) of each flower cell, by Position.ToInt.</summary>
    public Dictionary<int, IEnumerable> Flowers = new Dictionary<int, IEnumerable>();
    /// <summary>The big blocks, by their anchor's Position.ToInt.</summary>
    public Dictionary<int, BigGridData> BigGridsMap = new Dictionary<int, BigGridData>();
    /// <summary>The colour each jet bottle sprays, by Position.ToInt.</summary>
    public Dictionary<int, TBlockColor> BottleColors = new Dictionary<int, TBlockColor>();
    /// <summary>The portals, by their "from" cell's Position.ToInt.</summary>
    public Dictionary<int, Portal> TransporterFromMap = new Dictionary<int, Portal>();
    public Dictionary<TSpecialBlock, AreaGenConfig> SpecialAreaGenTypes = new Dictionary<TSpecialBlock, AreaGenConfig>();
    public Dictionary<TSpecialBlock, DropRule> SpecialDrops = new Dictionary<TSpecialBlock, DropRule>();

    public static StageData CreateStageData()
    {
        return new StageData();
    }

    public void LoadCurrentStage()
    {
        LoadStageData(GlobalVars.CurStageNum);
    }

    /// <summary>
    /// A riddle level plays the stage whose number is the riddle's id, counted round the stages
    /// there are.
    /// </summary>
    public void LoadCurrentRiddleStage()
    {
        int id = RiddleManager.Singleton.GetCurrentRiddleId();
        LoadStageData((id - 1) % CapsConfig.TotalStageCount + 1, false);
    }

    /// <summary>
    /// Loads Stages/&lt;stageNum&gt;. A stage loaded for another mode than the normal one
    /// (normalStage false) is not remembered as LoadedStageNum, so the stage window loads the
    /// normal stage afresh.
    /// </summary>
    public void LoadStageData(int stageNum, bool normalStage = true)
    {
        TextAsset text = Resources.Load<TextAsset>("Stages/" + stageNum);
        if (text == null)
        {
            Debug.LogError("No stage file Stages/" + stageNum);
            return;
        }
        Seed = stageNum;
        Parse(text.text);
        LoadedStageNum = normalStage ? stageNum : -1;
    }

    /// <summary>Reads a stage from its text (the form above).</summary>
    public void Parse(string text)
    {
        Clear();
        string[] lines = text.Replace("\r", string.Empty).Split('\n');
        int goalCount = 0;
        int row = -1;
        foreach (string rawLine in lines)
        {
            string line = rawLine;
            int comment = line.IndexOf('#');
            if (comment >= 0)
            {
                line = line.Substring(0, comment);
            }
            string[] t = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (t.Length == 0)
            {
                continue;
            }
            if (row >= 0)
            {
                if (row < GameLogic.BlockCountY)
                {
                    for (int x = 0; x < t.Length && x < GameLogic.BlockCountX; x++)
                    {
                        ParseCell(t[x], x, row);
                    }
                }
                row++;
                continue;
            }
            switch (t[0])
            {
                case "Steps":
                    StepLimit = Int(t[1]);
                    break;
                case "Colors":
                    ColorCount = Int(t[1]);
                    break;
                case "Goal":
                    CollectColors[goalCount] = Enum<TBlockColor>(t[1]);
                    CollectCount[goalCount] = Int(t[2]);
                    goalCount++;
                    break;
                case "Stars":
                    for (int i = 0; i < 3; i++)
                    {
                        StarScore[i] = Int(t[i + 1]);
                    }
                    break;
                case "Seed":
                    Seed = Int(t[1]);
                    break;
                case "TimeBomb":
                    TimeBombCountDown = Int(t[1]);
                    break;
                case "Drop":
                    SpecialDrops[Enum<TSpecialBlock>(t[1])] = new DropRule { maxOnBoard = Int(t[2]), total = Int(t[3]), interval = Int(t[4]) };
                    break;
                case "RandBox":
                    RandBoxConfig = new int[t.Length - 1];
                    for (int i = 1; i < t.Length; i++)
                    {
                        RandBoxConfig[i - 1] = Int(t[i]);
                    }
                    break;
                case "RandItem":
                    RandItemID = Int(t[1]);
                    break;
                case "AreaGen":
                    SpecialAreaGenTypes[Enum<TSpecialBlock>(t[1])] = new AreaGenConfig { range = Int(t[2]), actionType = Int(t[3]), elementType = Int(t[4]) };
                    break;
                case "Portal":
                    {
                        Portal portal = new Portal(new Position(Int(t[1]), Int(t[2])), new Position(Int(t[3]), Int(t[4])), t.Length > 5 ? Int(t[5]) : 1);
                        TransporterFromMap[portal.from.ToInt()] = portal;
                    }
                    break;
                case "Rope":
                    Ropes.Add(new Rope(new Position(Int(t[1]), Int(t[2])), Enum<TDirection>("EDir_" + t[3])));
                    break;
                case "Flower":
                    {
                        List<TBlockColor> colors = new List<TBlockColor>();
                        for (int i = 3; i < t.Length; i++)
                        {
                            colors.Add(Enum<TBlockColor>(t[i]));
                        }
                        Flowers[Position.ToInt(Int(t[1]), Int(t[2]))] = colors;
                    }
                    break;
                case "BigGrid":
                    {
                        BigGridData big = new BigGridData { ID = Int(t[3]), HP = Int(t[4]) };
                        int w = Int(t[5]);
                        int h = Int(t[6]);
                        big.PositionArray = new Position[w * h];
                        for (int i = 0; i < w * h; i++)
                        {
                            big.PositionArray[i] = new Position(i % w, i / w);
                        }
                        BigGridsMap[Position.ToInt(Int(t[1]), Int(t[2]))] = big;
                    }
                    break;
                case "Bottle":
                    BottleColors[Position.ToInt(Int(t[1]), Int(t[2]))] = Enum<TBlockColor>(t[3]);
                    break;
                case "Grid":
                    row = 0;
                    break;
                default:
                    Debug.LogError("Unknown stage setting " + t[0]);
                    break;
            }
        }
        foreach (var pair in BigGridsMap)
        {
            Position anchor = Position.CreatePosition(pair.Key);
            foreach (Position offset in pair.Value.PositionArray)
            {
                AddFlag(anchor.x + offset.x, anchor.y + offset.y, GridFlag.Normal | GridFlag.BigBlock | GridFlag.NotGenerateCap);
            }
        }
        CalcStoneCount();
        CalcChocoCount();
        RefreshJellyCount();
    }

    void Clear()
    {
        Array.Clear(GridData, 0, GridData.Length);
        Array.Clear(BlockColors, 0, BlockColors.Length);
        Array.Clear(BlockSpecials, 0, BlockSpecials.Length);
        Array.Clear(CollectColors, 0, CollectColors.Length);
        Array.Clear(CollectCount, 0, CollectCount.Length);
        Array.Clear(StarScore, 0, StarScore.Length);
        StepLimit = 0;
        ColorCount = 5;
        TimeBombCountDown = 0;
        RandItemID = 0;
        RandBoxConfig = null;
        Ropes.Clear();
        Flowers.Clear();
        BigGridsMap.Clear();
        BottleColors.Clear();
        TransporterFromMap.Clear();
        SpecialAreaGenTypes.Clear();
        SpecialDrops.Clear();
    }

    void ParseCell(string token, int x, int y)
    {
        if (token == ".")
        {
            return;
        }
        string flags = token;
        int colon = token.IndexOf(':');
        if (colon >= 0)
        {
            flags = token.Substring(0, colon);
            ParseBlock(token.Substring(colon + 1), x, y);
        }
        int data = (int)GridFlag.Normal;
        for (int i = 0; i < flags.Length; i++)
        {
            switch (flags[i])
            {
                case 'o':
                    break;
                case 'g':
                    data |= (int)GridFlag.GenerateCap;
                    break;
                case 'j':
                    data |= (int)GridFlag.Jelly;
                    break;
                case 'J':
                    data |= (int)GridFlag.JellyDouble;
                    break;
                case 'c':
                    data |= (int)GridFlag.Cage;
                    break;
                case 'f':
                    data |= (int)GridFlag.Flower;
                    break;
                case 'e':
                    data |= (int)GridFlag.FruitExit;
                    break;
                case 's':
                    {
                        int layers = 1;
                        if (i + 1 < flags.Length && char.IsDigit(flags[i + 1]))
                        {
                            layers = flags[i + 1] - '0';
                            i++;
                        }
                        data |= (int)GridFlag.Stone << (layers - 1);
                        data |= (int)GridFlag.NotGenerateCap;
                    }
                    break;
                case 'h':
                    data |= (int)GridFlag.Chocolate | (int)GridFlag.NotGenerateCap;
                    break;
                case 'm':
                    data |= (int)GridFlag.ChocolateMachine | (int)GridFlag.NotGenerateCap;
                    break;
                case 't':
                    data |= (int)GridFlag.JetBottle | (int)GridFlag.NotGenerateCap;
                    break;
                case 'b':
                    data |= (int)GridFlag.BigBlock | (int)GridFlag.NotGenerateCap;
                    break;
                default:
                    Debug.LogError("Unknown cell flag " + flags[i] + " at " + x + "," + y);
                    break;
            }
        }
        GridData[x, y] |= data;
    }

    void ParseBlock(string block, int x, int y)
    {
        // The longest special name the token starts with; the digits after it are the colour (or
        // the kind of a nut). EatLineDir02 is the EatLineDir0 of colour 2.
        string name = string.Empty;
        int number = 0;
        for (int i = block.Length; i >= 0; i--)
        {
            string rest = block.Substring(i);
            bool digits = true;
            foreach (char c in rest)
            {
                digits &= char.IsDigit(c);
            }
            TSpecialBlock sp;
            if (digits && (i == 0 || (char.IsLetter(block[0]) && System.Enum.TryParse(block.Substring(0, i), out sp))))
            {
                name = block.Substring(0, i);
                number = rest.Length > 0 ? Int(rest) : 0;
                break;
            }
        }
        BlockSpecials[x, y] = name.Length == 0 ? TSpecialBlock.Normal : Enum<TSpecialBlock>(name);
        if (BlockSpecials[x, y] == TSpecialBlock.Nut)
        {
            BlockColors[x, y] = number == 2 ? TBlockColor.Clean : TBlockColor.Cyan;
        }
        else
        {
            BlockColors[x, y] = (TBlockColor)number;
        }
    }

    static int Int(string s)
    {
        return int.Parse(s, CultureInfo.InvariantCulture);
    }

    static T Enum<T>(string s) where T : struct
    {
        return (T)System.Enum.Parse(typeof(T), s);
    }

    /// <summary>True when the cell has any of the bits of the flag.</summary>
    public bool CheckFlag(int x, int y, GridFlag flag)
    {
        return (GridData[x, y] & (int)flag) != 0;
    }

    public void AddFlag(int x, int y, GridFlag flag)
    {
        GridData[x, y] |= (int)flag;
    }

    public void ClearFlag(int x, int y, GridFlag flag)
    {
        GridData[x, y] &= ~(int)flag;
    }

    /// <summary>
    /// True when the cell can hold a block that falls: it is on the board and no stone, chocolate,
    /// chocolate machine, jet bottle or big block fills it.
    /// </summary>
    public bool CheckDropAble(int x, int y)
    {
        if (x < 0 || y < 0 || x >= GameLogic.BlockCountX || y >= GameLogic.BlockCountY)
        {
            return false;
        }
        return GridData[x, y] != 0 && !CheckFlag(x, y, GridFlag.StoneUp | GridFlag.Chocolate | GridFlag.ChocolateMachine | GridFlag.JetBottle | GridFlag.BigBlock);
    }

    /// <summary>
    /// True when a block of the special may be born on the cell: a plain block on any generator
    /// cell, a special only where the stage drops it.
    /// </summary>
    public bool CheckBirth(int x, int y, TSpecialBlock sp)
    {
        if (sp == TSpecialBlock.Normal)
        {
            return true;
        }
        if (sp == TSpecialBlock.Nut)
        {
            return IsNutStage();
        }
        return SpecialDrops.ContainsKey(sp);
    }

    /// <summary>Counts the chocolate cells into SelfGrowBlockCount and returns it.</summary>
    public int CalcChocoCount()
    {
        SelfGrowBlockCount = CountFlag(GridFlag.Chocolate);
        return SelfGrowBlockCount;
    }

    public int CalcChocolateMachineCount()
    {
        return CountFlag(GridFlag.ChocolateMachine);
    }

    /// <summary>Counts the stone layers left on the board into StoneCount.</summary>
    public int CalcStoneCount()
    {
        int count = 0;
        for (int x = 0; x < GameLogic.BlockCountX; x++)
        {
            for (int y = 0; y < GameLogic.BlockCountY; y++)
            {
                for (int layer = 0; layer < 6; layer++)
                {
                    if (CheckFlag(x, y, (GridFlag)((int)GridFlag.Stone << layer)))
                    {
                        count += layer + 1;
                    }
                }
            }
        }
        StoneCount = count;
        return count;
    }

    /// <summary>Counts the jelly layers left on the board into JellyCount.</summary>
    public void RefreshJellyCount()
    {
        JellyCount = CountFlag(GridFlag.Jelly) + CountFlag(GridFlag.JellyDouble) * 2;
    }

    /// <summary>True when the stage collects nuts (the goals Cyan and Clean).</summary>
    public bool IsNutStage()
    {
        for (int i = 0; i < 4; i++)
        {
            if ((CollectColors[i] == TBlockColor.Cyan || CollectColors[i] == TBlockColor.Clean) && CollectCount[i] > 0)
            {
                return true;
            }
        }
        return false;
    }

    int CountFlag(GridFlag flag)
    {
        int count = 0;
        for (int x = 0; x < GameLogic.BlockCountX; x++)
        {
            for (int y = 0; y < GameLogic.BlockCountY; y++)
            {
                if (CheckFlag(x, y, flag))
                {
                    count++;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// Copies another stage into this one. The flags, counts, goals and big blocks are copied;
    /// with copyRules the ropes, flowers, portals and drop rules are copied too, otherwise they are
    /// shared with the other stage.
    /// </summary>
    public void CopyStageData(StageData other, bool copyRules)
    {
        LoadedStageNum = other.LoadedStageNum;
        Array.Copy(other.GridData, GridData, GridData.Length);
        Array.Copy(other.BlockColors, BlockColors, BlockColors.Length);
        Array.Copy(other.BlockSpecials, BlockSpecials, BlockSpecials.Length);
        Array.Copy(other.CollectColors, CollectColors, CollectColors.Length);
        Array.Copy(other.CollectCount, CollectCount, CollectCount.Length);
        Array.Copy(other.StarScore, StarScore, StarScore.Length);
        StepLimit = other.StepLimit;
        ColorCount = other.ColorCount;
        Seed = other.Seed;
        TimeBombCountDown = other.TimeBombCountDown;
        StoneCount = other.StoneCount;
        SelfGrowBlockCount = other.SelfGrowBlockCount;
        JellyCount = other.JellyCount;
        RandItemID = other.RandItemID;
        RandBoxConfig = other.RandBoxConfig;
        BigGridsMap = new Dictionary<int, BigGridData>(other.BigGridsMap);
        BottleColors = other.BottleColors;
        SpecialAreaGenTypes = other.SpecialAreaGenTypes;
        SpecialDrops = other.SpecialDrops;
        if (copyRules)
        {
            Ropes = new List<Rope>(other.Ropes);
            Flowers = new Dictionary<int, IEnumerable>(other.Flowers);
            TransporterFromMap = new Dictionary<int, Portal>();
            foreach (var pair in other.TransporterFromMap)
            {
                TransporterFromMap.Add(pair.Key, pair.Value.GetCopy());
            }
        }
        else
        {
            Ropes = other.Ropes;
            Flowers = other.Flowers;
            TransporterFromMap = other.TransporterFromMap;
        }
    }
}
