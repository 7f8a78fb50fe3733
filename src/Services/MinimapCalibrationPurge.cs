using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Logiciel_Assistant_LOL.Services;

public static class MinimapCalibrationPurge
{
    public const int CurrentSchema = 2;

    private static readonly Regex Cle = new(
        @"^(?<w>\d+)x(?<h>\d+)\|wm(?<wm>[^|]*)\|ms(?<ms>[0-9.]+)\|gs(?<gs>[0-9.]+)\|flip(?<flip>[01])$",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// Tolérance, en pixels physiques, entre la taille calibrée et la loi, et entre
    /// le cadre et le coin de la zone.
    /// </summary>
    private const double TolerancePhysique = 3;

    public sealed record Decision(string Key, string Status, bool Purge, string Reason);

    /// <summary>
    /// Planifie le sort de chaque entrée. Un statut <c>Rejected</c> périmé est lui
    /// aussi purgé : il bloquerait la nouvelle détection pour le contexte courant.
    /// </summary>
    public static IReadOnlyList<Decision> Plan(
        IReadOnlyDictionary<string, MinimapCalibration> calibrations, double dpiScale)
    {
        // A scale of zero or less is treated as 1.
        if (dpiScale <= 0) dpiScale = 1;
        var plan = new List<Decision>();
        // Ordinal key order makes the plan order independent of the dictionary's enumeration
        // order.
        foreach (var (key, c) in calibrations.OrderBy(kv => kv.Key, StringComparer.Ordinal))
            plan.Add(Decide(key, c, dpiScale));
        return plan;
    }

    private static Decision Decide(string key, MinimapCalibration c, double dpiScale)
    {
        Decision Purger(string raison) => new(key, c.Status, true, raison);
        Decision Garder(string raison) => new(key, c.Status, false, raison);

        var m = Cle.Match(key);
        if (!m.Success)
            return Purger("clé illisible (format antérieur ou corrompu)");
        var wm = m.Groups["wm"].Value;
        // This check runs before the status checks, so any mode other than wm2 is purged even when
        // confirmed.
        if (wm != "2")
            return Purger($"mode d'affichage wm{wm} (fenêtré ou inconnu) : mesure prise sur le " +
                          "BUREAU entier, fausse par construction même confirmée");

        if (c.Status == "Rejected")
            return Purger("refus antérieur au correctif : il bloquerait la nouvelle détection " +
                          "pour ce contexte");
        if (c.Status != "Confirmed")
            return Purger($"statut « {c.Status} » : mesure de l'ancienne détection jamais validée");

        // The pattern accepts any number of digits, so an oversized width or height throws
        // OverflowException here.
        var w = int.Parse(m.Groups["w"].Value, CultureInfo.InvariantCulture);
        var h = int.Parse(m.Groups["h"].Value, CultureInfo.InvariantCulture);
        var ms = double.Parse(m.Groups["ms"].Value, CultureInfo.InvariantCulture);
        var flip = m.Groups["flip"].Value == "1";

        // Le cadre doit être COLLÉ à un coin de la zone de détection : une mesure
        // centrale n'est pas le cadre.
        var ecart = Math.Max(
            Math.Abs(c.Top + c.Side - h),
            flip ? Math.Abs(c.Left) : Math.Abs(c.Left + c.Side - w));
        // The gap is measured in DIP and the tolerance in physical pixels, so the gap is scaled
        // first. At scale 1.5, a 2 DIP gap gives 3 px and is kept, while 2.5 DIP gives 3.75 px and
        // is purged.
        if (ecart * dpiScale > TolerancePhysique)
            return Purger($"pas collée au coin de la zone ({c.Side} px en ({c.Left},{c.Top}), " +
                          $"écart {ecart.ToString("0.#", CultureInfo.InvariantCulture)} DIP) : " +
                          "ce n'est pas le cadre");

        // La taille doit être égale à la loi, mesurée en physique, à la tolérance près.
        var phys = MinimapSizeLaw.FrameSide(
            (int)Math.Round(w * dpiScale), (int)Math.Round(h * dpiScale), ms);
        // When the law gives no size, a confirmed entry is kept because it cannot be rechecked.
        if (phys is null)
            return Garder("confirmée, contexte non prouvé par le corpus : revalidation " +
                          "impossible, conservée");
        var taillePhysique = c.Side * dpiScale;
        if (Math.Abs(taillePhysique - phys.Value) > TolerancePhysique)
            return Purger($"confirmée mais s'écarte du corpus : cadre " +
                          $"{taillePhysique.ToString("0.#", CultureInfo.InvariantCulture)} px " +
                          $"contre {phys.Value} px relevés (tolérance {TolerancePhysique} px)");

        return Garder($"confirmée et conforme au corpus ({taillePhysique.ToString("0.#", CultureInfo.InvariantCulture)} px " +
                      $"contre {phys.Value} px)");
    }
}
