/// <summary>
/// Names four settings, each pinned to an explicit integer from zero to three.
/// </summary>
public enum Setting
{
    Ship = 0,
    Beach = 1,
    Cave = 2,
    Normal = 3,
}
