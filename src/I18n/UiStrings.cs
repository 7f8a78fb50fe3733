namespace Logiciel_Assistant_LOL.I18n;

/// <summary>
/// Textes de l'overlay du conseiller : titre, infobulle de rafraichissement, messages sans partie
/// ou sans conseil, libelle face au champion adverse, et raisons de chaque conseil.
/// </summary>
public sealed record OverlayAdviceDict(
    string Title,
    string RefreshTooltip,
    string NoGame,
    string NoAdvice,
    string VersusChampion,
    OverlayAdviceReasonsDict Reasons);

/// <summary>
/// Une ligne de raison par "type" de conseil (anti-soin, resistance magique, stasis, etc.).
/// Tous les parametres sont obligatoires (pas de valeurs par defaut).
/// </summary>
public sealed record OverlayAdviceReasonsDict(
    string AntiHealArmorCheap,
    string AntiHealAd,
    string AntiHealArmorPenAd,
    string AntiHealAp,
    string TenacityBoots,
    string SlowAttackersArmor,
    string CleanseCcAd,
    string MrSpellShieldAp,
    string MrMagicShieldAd,
    string MrAttackSpeedAd,
    string MrTenacityBoots,
    string MagicDamageReduction,
    string ArmorStasisAp,
    string ArmorThornsCheap,
    string ArmorSlowAttackersTank,
    string ArmorSlowAttackSpeedTank,
    string MagicPenPercentAp,
    string ArmorPenPercentAd,
    string PercentHealthLifestealAd,
    string RevealInvisible,
    string ControlWard);
