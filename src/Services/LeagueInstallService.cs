using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Localisation robuste du dossier <c>Config</c> de l'installation de League of
/// Legends. Deux sources (par ordre de fiabilité) :
///   1. le client en cours via LCU — la voie normale ;
///   2. les métadonnées de l'installeur Riot
///      (<c>C:\ProgramData\Riot Games\Metadata\league_of_legends.live</c>,
///      <c>product_settings.yaml</c>) — repli quand le client n'est pas lancé.
/// </summary>
public static class LeagueInstallService
{
    /// <summary>Un dossier Config candidat, avec son origine (pour le diagnostic).</summary>
    public readonly record struct ConfigDirectory(string Path, string Source);

    /// <summary>
    /// Candidats dans l'ordre de priorité (existence non vérifiée).
    /// </summary>
    public static IEnumerable<ConfigDirectory> EnumerateConfigDirectories()
        => Candidates(LcuService.CurrentInstallDirectory, FromRiotMetadata);

    /// <summary>
    /// Logique d'énumération pure (ordre garanti, déduplication) — extraite pour
    /// être testable sans LCU réel ni métadonnées réelles.
    /// </summary>
    internal static IEnumerable<ConfigDirectory> Candidates(
        Func<string> clientInstall, Func<IEnumerable<string>> metadataInstalls)
    {
        // 1) client en cours = vérité terrain.
        string? live = clientInstall();
        if (!string.IsNullOrEmpty(live))
        {
            yield return new ConfigDirectory(Path.Combine(live, "Config"), "client LoL en cours (LCU)");
            // No fallback here, even if this Config folder does not exist. In that case
            // LocateConfigDirectory returns null rather than trying the metadata.
            yield break; // pas de repli si le client donne une réponse
        }
        // 2) métadonnées installeur.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // The metadata is only read when the client gives no path, because the enumeration is
        // lazy.
        foreach (string install in metadataInstalls())
        {
            if (string.IsNullOrEmpty(install)) continue;
            string cfg = Path.Combine(install, "Config");
            // Comparison ignores case, so paths repeated in the file with different casing are
            // yielded once.
            if (!seen.Add(cfg)) continue;
            yield return new ConfigDirectory(cfg, "métadonnées Riot (client non lancé)");
        }
    }

    /// <summary>Un dossier Config qui existe, ou null.</summary>
    public static string? LocateConfigDirectory()
        => EnumerateConfigDirectories().Select(c => c.Path).FirstOrDefault(Directory.Exists);

    // ─────────────────────── métadonnées Riot ───────────────────────

    private static IEnumerable<string> FromRiotMetadata()
    {
        var installs = new List<string>();
        try
        {
            string programData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string meta = Path.Combine(programData, "Riot Games", "Metadata",
                "league_of_legends.live", "league_of_legends.live.product_settings.yaml");
            if (File.Exists(meta))
            {
                // ReadLines reads lazily, so a read failure happens inside the try. Paths found
                // before the failure are still returned.
                foreach (string raw in File.ReadLines(meta))
                {
                    string line = raw.Trim();
                    if (!line.StartsWith("product_install_full_path:", StringComparison.OrdinalIgnoreCase)) continue;
                    // Everything after the first colon is kept, so a drive letter survives. For
                    // example, product_install_full_path: "C:/Riot Games/League of Legends"
                    // becomes C:\Riot Games\League of Legends.
                    string value = line[(line.IndexOf(':') + 1)..].Trim().Trim('"').Replace('/', '\\');
                    if (value.Length > 0) installs.Add(value);
                }
            }
        }
        catch { /* métadonnées illisibles → pas de chemin déduit */ }
        return installs;
    }
}
