using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Réglages HUD lus dans PersistedSettings.json ; null = réglage absent du fichier.
/// </summary>
public readonly record struct PersistedHud(double? MinimapScale, bool? FlipMiniMap, double? GlobalScale);

/// <summary>
/// Résultat d'une lecture de PersistedSettings.json : <c>Hud</c> null avec la cause dans <c>Error</c>.
/// </summary>
public readonly record struct PersistedRead(string Path, PersistedHud? Hud, string? Error);

/// <summary>
/// PersistedSettings.json, que le client LoL tient à côté de game.cfg (dossier Config) : ses réglages
/// HUD peuvent différer de game.cfg pendant une réécriture. Les deux sont comparés avant de servir
/// une géométrie de mini-carte.
/// </summary>
public static class PersistedSettingsService
{
    public const string FileName = "PersistedSettings.json";

    // Écart au-delà duquel deux échelles diffèrent (game.cfg les écrit à 4 décimales).
    private const double ScaleTolerance = 5e-5;

    /// <summary>PersistedSettings.json, dans le dossier de game.cfg.</summary>
    public static string PathFor(string gameCfgPath) => Path.Combine(Path.GetDirectoryName(gameCfgPath) ?? "", FileName);

    /// <summary>Lit la section HUD de PersistedSettings.json, dans le dossier de game.cfg.</summary>
    public static PersistedRead Read(string gameCfgPath)
    {
        string path = PathFor(gameCfgPath);
        try
        {
            if (!File.Exists(path)) return new PersistedRead(path, null, "introuvable");
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            using var doc = JsonDocument.Parse(stream);
            PersistedHud? hud = ParseHud(doc.RootElement);
            return new PersistedRead(path, hud, hud is null ? "section HUD absente" : null);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return new PersistedRead(path, null, $"illisible ({ex.GetType().Name} : {ex.Message})");
        }
    }

    /// <summary>
    /// Section HUD de <c>files[].sections[].settings[] {name, value}</c> ; null sans section HUD.
    /// </summary>
    internal static PersistedHud? ParseHud(JsonElement root)
    {
        if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty("files", out var files)
            || files.ValueKind != JsonValueKind.Array)
            return null;
        foreach (var file in files.EnumerateArray())
        {
            if (!file.TryGetProperty("sections", out var sections) || sections.ValueKind != JsonValueKind.Array) continue;
            foreach (var section in sections.EnumerateArray())
            {
                if (!section.TryGetProperty("name", out var name)
                    || !string.Equals(name.GetString(), "HUD", StringComparison.OrdinalIgnoreCase)
                    || !section.TryGetProperty("settings", out var settings) || settings.ValueKind != JsonValueKind.Array)
                    continue;
                double? minimapScale = null, globalScale = null;
                bool? flip = null;
                foreach (var setting in settings.EnumerateArray())
                {
                    string? cle = setting.TryGetProperty("name", out var n) ? n.GetString() : null;
                    double? valeur = setting.TryGetProperty("value", out var v) ? Number(v) : null;
                    if (valeur is null) continue;
                    if (string.Equals(cle, "MinimapScale", StringComparison.OrdinalIgnoreCase)) minimapScale = valeur;
                    else if (string.Equals(cle, "FlipMiniMap", StringComparison.OrdinalIgnoreCase)) flip = valeur != 0;
                    else if (string.Equals(cle, "GlobalScale", StringComparison.OrdinalIgnoreCase)) globalScale = valeur;
                }
                return new PersistedHud(minimapScale, flip, globalScale);
            }
        }
        return null;
    }

    // Les valeurs sont des chaînes ("1.0000", "0", "true") ; un nombre JSON est accepté aussi.
    private static double? Number(JsonElement v)
    {
        if (v.ValueKind == JsonValueKind.Number) return v.GetDouble();
        if (v.ValueKind == JsonValueKind.True || v.ValueKind == JsonValueKind.False) return v.GetBoolean() ? 1 : 0;
        string? s = v.ValueKind == JsonValueKind.String ? v.GetString()?.Trim() : null;
        if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return d;
        return bool.TryParse(s, out bool b) ? (b ? 1 : 0) : null;
    }

    /// <summary>Réglages HUD où PersistedSettings.json contredit game.cfg, décrits un par un.</summary>
    public static IReadOnlyList<string> Divergences(HudSettings cfg, PersistedHud persisted)
    {
        static string N(double v) => v.ToString("0.0000", CultureInfo.InvariantCulture);
        var ecarts = new List<string>();
        if (persisted.MinimapScale is double ms && Math.Abs(ms - cfg.MinimapScale) > ScaleTolerance)
            ecarts.Add($"MinimapScale {N(cfg.MinimapScale)}≠{N(ms)}");
        if (persisted.FlipMiniMap is bool flip && flip != cfg.FlipMiniMap)
            ecarts.Add($"FlipMiniMap {(cfg.FlipMiniMap ? 1 : 0)}≠{(flip ? 1 : 0)}");
        if (persisted.GlobalScale is double gs && Math.Abs(gs - cfg.GlobalScale) > ScaleTolerance)
            ecarts.Add($"GlobalScale {N(cfg.GlobalScale)}≠{N(gs)}");
        return ecarts;
    }

    /// <summary>Les réglages de game.cfg, remplacés par ceux que PersistedSettings.json donne.</summary>
    public static HudSettings Apply(HudSettings cfg, PersistedHud persisted)
        => new(persisted.MinimapScale ?? cfg.MinimapScale,
               persisted.FlipMiniMap ?? cfg.FlipMiniMap,
               persisted.GlobalScale ?? cfg.GlobalScale);

    /// <summary>Signature du contexte : la clé seule sans divergence, sinon la clé suivie des divergences.</summary>
    public static string Signature(string key, IReadOnlyList<string> divergences)
        => divergences.Count == 0
            ? key
            : key + "|persisted[" + string.Join(";", divergences) + "]";
}
