/// <summary>
/// Skin choices; BUNNY makes the broom swap its sprites for bunny ones.
/// </summary>
public enum Skin
{
    NORMAL,
    BUNNY
}
