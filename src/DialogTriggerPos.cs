/// <summary>When in a level a stage's dialog is shown: StageStart is before its first move.</summary>
public enum DialogTriggerPos
{
    StageStart,
}
