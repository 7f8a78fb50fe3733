namespace Logiciel_Assistant_LOL.I18n;

using System.ComponentModel;
using System.Globalization;
using Logiciel_Assistant_LOL.Services;

/// <summary>
/// Runtime language service for the WyrmForge window.
/// The active payload lives in <see cref="T"/>; changes are raised through
/// <see cref="INotifyPropertyChanged"/> as the <c>T</c> property, so
/// consumers bind <c>{Binding Source={x:Static i18n:Loc.I}, Path=T.X}</c>.
/// The language is persisted in <c>settings.json</c> as <c>Language</c>.
/// </summary>
public sealed class Loc : INotifyPropertyChanged
{
    /// <summary>Process-wide singleton.</summary>
    public static Loc I { get; } = new();

    /// <summary>Payload currently applied to every binding in the
    /// WyrmForge window.</summary>
    public Dict T { get; private set; } = Fr.D;

    private Loc() { }

    /// <summary>Currently active language.</summary>
    public Lang Current { get; private set; }

    /// <summary>Culture of the currently active language.</summary>
    public CultureInfo Culture => CultureFor(Current);

    /// <summary>
    /// GetCultureInfo returns a read-only culture, cached here once.
    /// </summary>
    private static readonly CultureInfo FrCulture =
        CultureInfo.GetCultureInfo("fr-FR");
    private static readonly CultureInfo EnCulture =
        CultureInfo.GetCultureInfo("en-GB");

    /// <summary>Culture keyed on language: en-GB for English, fr-FR otherwise.</summary>
    public static CultureInfo CultureFor(Lang lang) =>
        lang == Lang.En ? EnCulture : FrCulture;

    /// <summary>
    /// Raised after <see cref="SetLanguage"/>, but only on a real change.
    /// Fires after <see cref="PropertyChanged"/>.
    /// </summary>
    public event Action<Lang>? LanguageChanged;

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Adopts the persisted <c>settings.json</c> <c>Language</c>.
    /// </summary>
    public void InitFromSettings()
    {
        // No PropertyChanged is raised here, so bindings created earlier keep the old payload.
        Current = Parse(SettingsService.Language);
        T = Current == Lang.En ? En.D : Fr.D;
    }

    /// <summary>
    /// Switches the active language, persists it and notifies listeners.
    /// </summary>
    /// <param name="lang">Target language; no-op when equal to <see cref="Current"/>.</param>
    public void SetLanguage(Lang lang)
    {
        // Re-selecting the current language skips rewriting settings and raising both events.
        if (lang == Current) return;
        Current = lang;
        T = lang == Lang.En ? En.D : Fr.D;
        SettingsService.Language = Serialize(lang);
        // T is assigned before this event so that bindings re-reading Path=T.X get the new
        // payload. LanguageChanged fires after it, as documented.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(T)));
        LanguageChanged?.Invoke(lang);
    }

    /// <summary>
    /// Only "en" in any letter case gives English. Null, empty or any other value falls back to
    /// French, so "EN" → En and "de" → Fr.
    /// </summary>
    public static Lang Parse(string? value)
        => string.Equals(value, "en", StringComparison.OrdinalIgnoreCase)
            ? Lang.En
            : Lang.Fr;

    /// <summary>
    /// The output round-trips through Parse.
    /// </summary>
    public static string Serialize(Lang lang) => lang == Lang.En ? "en" : "fr";

    /// <summary>
    /// Picks the singular or plural form for the current language. Call sites read as
    /// <c>I18n.Loc.I.Plural(n, "one option", "options")</c>.
    /// </summary>
    public string Plural(int count, string one, string other)
        => IsSingular(Current, count) ? one : other;

    /// <summary>
    /// French takes the singular form for -1, 0 and 1; English for -1 and 1.
    /// </summary>
    public static bool IsSingular(Lang lang, int count) =>
        lang == Lang.Fr
            ? count is -1 or 0 or 1
            : count is -1 or 1;
}
