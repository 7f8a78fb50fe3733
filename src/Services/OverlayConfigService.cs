using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Logiciel_Assistant_LOL.Models;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Persistance des widgets de l'overlay dans <c>overlayconfig.json</c> : lecture en bloc try/catch → défauts en
/// cas d'erreur. <see cref="Config"/> porte les choix de l'utilisateur ; <see cref="EffectiveConfig"/> ce que
/// l'overlay affiche, où la valeur distante l'emporte toujours (<c>overlay_enabled</c> et le drapeau de chaque widget).
/// </summary>
public static class OverlayConfigService
{
    private static readonly string _defaultFilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "Logiciel-Assistant-LOL", "overlayconfig.json");

    /// <summary>Surcharge du chemin de persistance, réservée aux tests.</summary>
    internal static string? FilePathOverride { get; set; }

    private static string _filePath => FilePathOverride ?? _defaultFilePath;

    private static OverlayConfig _config = new();

    public static OverlayConfig Config => _config;

    /// <summary>Déclenché après chaque enregistrement de la configuration.</summary>
    public static event Action? ConfigChanged;

    /// <summary>Copie de <see cref="Config"/> où chaque widget coupé à distance est éteint.</summary>
    public static OverlayConfig EffectiveConfig
    {
        get
        {
            var effective = _config.Clone();
            bool overlayAllowed = FeatureFlagService.IsEnabled("overlay_enabled");
            foreach (string name in OverlayFlagKeys.Properties)
            {
                if (overlayAllowed && FeatureFlagService.IsEnabled(OverlayFlagKeys.For(name))) continue;
                typeof(OverlayConfig).GetProperty(name)!.SetValue(effective, false);
            }
            return effective;
        }
    }

    /// <summary>Modifie un widget (nom de propriété de <see cref="OverlayConfig"/>), puis enregistre.</summary>
    public static void SetPreference(string propertyName, bool value)
    {
        if (!OverlayFlagKeys.Properties.Contains(propertyName))
            throw new ArgumentException($"« {propertyName} » n'est pas un widget de l'overlay.", nameof(propertyName));
        typeof(OverlayConfig).GetProperty(propertyName)!.SetValue(_config, value);
        Save();
    }

    public static void Load()
    {
        try
        {
            if (!File.Exists(_filePath))
                return;

            string json = File.ReadAllText(_filePath);
            _config = JsonSerializer.Deserialize<OverlayConfig>(json) ?? new OverlayConfig();
        }
        catch
        {
            _config = new OverlayConfig();
        }
    }

    public static void Save()
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
            string json = JsonSerializer.Serialize(_config, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(_filePath, json);
        }
        catch { }
        ConfigChanged?.Invoke();
    }

    /// <summary>Remet la configuration en mémoire à ses défauts, sans écrire sur le disque.</summary>
    internal static void ResetForTests() => _config = new OverlayConfig();
}

/// <summary>
/// Drapeaux distants des widgets : un par propriété <c>Show*</c> de <see cref="OverlayConfig"/> (aussi le nom
/// de la case de l'onglet), clé <c>overlay_</c> + nom en snake_case.
/// </summary>
public static class OverlayFlagKeys
{
    public static IReadOnlyList<string> Properties { get; } = typeof(OverlayConfig).GetProperties()
        .Where(p => p.PropertyType == typeof(bool) && p.Name.StartsWith("Show", StringComparison.Ordinal))
        .Select(p => p.Name)
        .ToArray();

    /// <summary>ShowNexusTurretTimers → overlay_show_nexus_turret_timers.</summary>
    public static string For(string property)
    {
        var key = new StringBuilder("overlay_");
        for (int i = 0; i < property.Length; i++)
        {
            if (char.IsUpper(property[i]) && i > 0) key.Append('_');
            key.Append(char.ToLowerInvariant(property[i]));
        }
        return key.ToString();
    }
}
