namespace Logiciel_Assistant_LOL.I18n;

/// <summary>
/// Labels des types de cosmétiques en-jeu (badge, avatar, cadre d'avatar, avatar animé), au singulier et au pluriel.
/// </summary>
public sealed record CosmeticTypeDict(
    string Badge,
    string Avatar,
    string AvatarFrame,
    string AvatarAnim,
    string BadgePlural,
    string AvatarPlural,
    string AvatarFramePlural,
    string AvatarAnimPlural)
{
    /// <summary>
    /// Unknown type keys fall back to the raw key itself, and null to an empty string, so the
    /// result is never null.
    /// </summary>
    public string Label(string type) => type switch
    {
        "badge" => Badge,
        "avatar" => Avatar,
        "avatar_frame" => AvatarFrame,
        "avatar_anim" => AvatarAnim,
        _ => type ?? ""
    };

    /// <summary>
    /// Same fallback as Label, but for the plural labels.
    /// </summary>
    public string LabelPlural(string type) => type switch
    {
        "badge" => BadgePlural,
        "avatar" => AvatarPlural,
        "avatar_frame" => AvatarFramePlural,
        "avatar_anim" => AvatarAnimPlural,
        _ => type ?? ""
    };
}
