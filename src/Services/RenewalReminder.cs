using System.Globalization;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Règle du rappel de renouvellement (RenewalReminderWindow) : la veille de la fin de l'abonnement (phase
/// "j1") puis le jour même (phase "j0"), une seule fois par jour et par phase
/// (SettingsService.LastReminderDate / LastReminderPhase).
/// </summary>
public static class RenewalReminder
{
    /// <summary>Phase à montrer aujourd'hui, ou null (pas d'échéance demain ni aujourd'hui, ou déjà montrée).</summary>
    public static string? PhaseToShow(DateTime? endsOn, DateTime today, string lastDate, string lastPhase)
    {
        if (endsOn == null) return null;
        string? phase = (endsOn.Value.Date - today.Date).Days switch { 1 => "j1", 0 => "j0", _ => null };
        return phase == null || (lastDate == DayKey(today) && lastPhase == phase) ? null : phase;
    }

    /// <summary>Jour tel qu'il est noté dans SettingsService.LastReminderDate.</summary>
    public static string DayKey(DateTime day) => day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
}
