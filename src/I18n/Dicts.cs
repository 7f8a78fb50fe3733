namespace Logiciel_Assistant_LOL.I18n;

// ═══════════════════════════════════════════════════════════════════════════════
// DictChampSelectVerdict — mots du verdict de la bannière de sélection :
// « Pick non fait » → NoPick, « Manque » → Missing, « À vérifier » → Uncertain,
// « Cohérent » → Balanced.
// ═══════════════════════════════════════════════════════════════════════════════
public sealed record ChampSelectVerdictDict(
    string NoPick,                     // « Pick non fait »
    string Missing,                    // « Manque »
    string Uncertain,                  // « À vérifier »
    string Balanced);                  // « Cohérent »

// ═══════════════════════════════════════════════════════════════════════════════
// DictCommon — libellés communs. Les 8 clés des modales et du chargement :
// ConfirmTitle/Free/SuccessTitle/TestDbBanner, Retry/LoadTimeout/LoadTooLong/LoadError.
//
// **LanguageLabel + LanguageTooltip** = le sélecteur de langue.
// **LanguageSwitch** = l'avertissement de changement de langue non sauvegardé.
// ═══════════════════════════════════════════════════════════════════════════════

public sealed record CommonDict(
    string LanguageLabel, string LanguageTooltip,   // sélecteur langue
    string ConfirmTitle, string Free, string SuccessTitle,
    string TestDbBanner, string Retry, string LoadTimeout, string LoadTooLong, string LoadError,
    LanguageSwitchDict LanguageSwitch);

/// <summary>Titre et corps de l'avertissement affiché lors d'un changement de langue
/// avec des modifications non sauvegardées.</summary>
public sealed record LanguageSwitchDict(
    string UnsavedTitle, string UnsavedBody);

// ═══════════════════════════════════════════════════════════════════════════════
// NavDict — libellés chrome / onglets / groupes / connexion / compte / splash /
// crash / mise à jour / renouvellement / paliers (10 entrées).
// ═══════════════════════════════════════════════════════════════════════════════

public sealed record NavDict(
    NavChromeDict     Chrome,
    NavTabsDict       Tabs,
    NavGroupsDict     Groups,
    NavLoginDict      Login,
    NavAccountDict    Account,
    NavSplashDict     Splash,
    NavCrashDict      Crash,
    NavUpdateDict     Update,
    NavRenewalDict    Renewal,
    NavTiersDict      Tiers);
