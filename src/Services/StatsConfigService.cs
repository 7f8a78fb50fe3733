using System;
using System.IO;
using System.Text.Json;
using Logiciel_Assistant_LOL.Models;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Persistance de la sélection d'affichage du bloc stats dans <c>statsconfig.json</c> : lecture en bloc
/// try/catch → défauts en cas d'erreur. Options :
/// <list type="bullet">
///   <item><description><c>ShowCS</c> - Creeps</description></item>
///   <item><description><c>ShowCSPerMin</c> - Creeps (/ min)</description></item>
///   <item><description><c>ShowGoldPerMin</c> - Gold (/ min)</description></item>
///   <item><description><c>ShowKDA</c> - K / D / A</description></item>
///   <item><description><c>ShowLevel</c> - Niveau</description></item>
///   <item><description><c>ShowVisionScore</c> - Vision score</description></item>
///   <item><description><c>CompareWithEnemy</c> - Comparaison</description></item>
/// </list>
/// </summary>
public static class StatsConfigService
{
    /// <summary>
    /// The default location is a per-user file under ApplicationData\Logiciel-Assistant-LOL.
    /// </summary>
    private static readonly string _defaultFilePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "Logiciel-Assistant-LOL", "statsconfig.json");

    /// <summary>Surcharge du chemin de persistance, réservée aux tests, qui redirigent l'écriture vers un
    /// fichier jetable.</summary>
    internal static string? FilePathOverride { get; set; }

    private static string _filePath => FilePathOverride ?? _defaultFilePath;

    private static StatsConfig _config = new();

    /// <summary>Clés des colonnes à cocher ou non dans le bloc stats.</summary>
    public static readonly string[] Options = { "ShowCS", "ShowCSPerMin", "ShowGoldPerMin", "ShowKDA", "ShowLevel", "ShowVisionScore", "CompareWithEnemy" };

    public static StatsConfig Config => _config;

    /// <summary>Déclenché par <see cref="SetOption"/> après l'enregistrement de la configuration.</summary>
    public static event Action? ConfigChanged;

    /// <summary>Lit par réflexion la valeur booléenne de la propriété nommée par <paramref name="option"/> dans
    /// <see cref="Config"/> (en mémoire, sans lecture disque).</summary>
    public static bool GetOption(string option)
    {
        EnsureOption(option);
        // EnsureOption only checks the name, so every listed option must be a public bool property
        // of StatsConfig.
        return (bool)typeof(StatsConfig).GetProperty(option)!.GetValue(_config)!;
    }

    /// <summary>Modifie une seule option, enregistre la configuration puis déclenche
    /// <see cref="ConfigChanged"/>.</summary>
    public static void SetOption(string option, bool value)
    {
        EnsureOption(option);
        typeof(StatsConfig).GetProperty(option)!.SetValue(_config, value);
        // Saving comes before the event, so listeners that reread the file see the new value.
        // Write errors are swallowed, so the event still fires.
        Save();
        ConfigChanged?.Invoke();
    }

    /// <summary>Refuse une clé hors de <see cref="Options"/> avec un message explicite, plutôt que l'exception
    /// opaque d'une réflexion qui ne trouverait pas de propriété du nom demandé.</summary>
    private static void EnsureOption(string option)
    {
        if (Array.IndexOf(Options, option) < 0)
        {
            throw new ArgumentException($"« {option} » n'est pas une option du bloc stats.", nameof(option));
        }
    }

    public static void Load()
    {
        try
        {
            // A missing file leaves the in-memory configuration as it is instead of resetting it.
            if (!File.Exists(_filePath))
                return;

            string json = File.ReadAllText(_filePath);
            // A file holding JSON null gives defaults, and unreadable or malformed content falls
            // to the catch, which also gives defaults.
            _config = JsonSerializer.Deserialize<StatsConfig>(json) ?? new StatsConfig();
        }
        catch
        {
            _config = new StatsConfig();
        }
    }

    public static void Save()
    {
        try
        {
            // The directory is created first because WriteAllText does not create missing folders.
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
            string json = JsonSerializer.Serialize(_config, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(_filePath, json);
        }
        catch { }
    }

    /// <summary>Remet la configuration en mémoire à ses défauts, sans écrire sur le disque, pour isoler les
    /// tests entre eux.</summary>
    internal static void ResetForTests() => _config = new StatsConfig();
}
