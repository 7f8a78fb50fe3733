using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Windows;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Configuration centralisée de l'app (Supabase + canal de mise à jour).
/// Les valeurs par défaut sont embarquées. Le canal preview bascule sur le projet
/// Supabase de TEST, puis un appsettings.json posé à côté de l'exe peut remplacer
/// l'URL et la clé.
///
/// Les DEUX valeurs doivent venir du MÊME projet : une paire incohérente interrompt
/// le démarrage. La résolution est tracée dans %APPDATA%\WyrmForge\config.log.
/// </summary>
public static class AppConfig
{
    /// <summary>
    /// Production pair. IsTestDatabase and DetectIncoherentPair compare against these two values,
    /// so the URL and the key must always be changed together.
    /// </summary>
    private const string DEFAULT_SUPABASE_URL  = "https://YOUR_PROD_PROJECT_REF.supabase.co";
    private const string DEFAULT_SUPABASE_ANON_KEY = "YOUR_PROD_SUPABASE_ANON_KEY";

    // Projet Supabase de TEST + sa clé, utilisés par le canal preview.
    private const string TEST_SUPABASE_URL = "https://YOUR_TEST_PROJECT_REF.supabase.co";
    private const string TEST_SUPABASE_ANON_KEY = "YOUR_TEST_SUPABASE_ANON_KEY";

    // Canal Velopack qui fait basculer l'app sur le projet Supabase de TEST.
    public const string PreviewChannel = "preview";

    // Seuil au-delà duquel une installation preview est signalée dans le log.
    // Le dépassement n'est pas une erreur — un test peut durer.
    public const int PreviewWarningAfterDays = 7;

    /// <summary>
    /// This marker lives under StateDirectory, not next to the exe, so each user has their own.
    /// </summary>
    private const string PreviewMarkerFile = "preview-since.json";

    /// <summary>
    /// Canal actif, lu au chargement. Null hors installation Velopack.
    /// </summary>
    public static string? Channel { get; private set; }

    /// <summary>Installation sans Velopack : aucun canal détecté.</summary>
    public static bool IsDeveloperInstall => Channel == null;

    /// <summary>Vrai quand l'app est installée sur le canal preview.</summary>
    public static bool IsPreviewChannel => string.Equals(Channel, PreviewChannel, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Date du premier démarrage en canal preview, persistée. Null hors preview, ou
    /// si elle n'a pu être déterminée.
    /// </summary>
    public static System.DateTimeOffset? PreviewSince { get; private set; }

    /// <summary>
    /// Nombre de jours écoulés depuis le premier démarrage en canal preview (0 =
    /// aujourd'hui). 0 aussi hors preview ou si la date n'a pu être déterminée.
    /// </summary>
    public static int PreviewDays { get; private set; }

    /// <summary>Vrai quand le seuil est franchi et qu'il faut le signaler.</summary>
    public static bool ShouldWarnAboutPreview => PreviewSince != null && PreviewDays >= PreviewWarningAfterDays;

    /// <summary>Vrai dès que l'URL effective n'est pas celle de la production.</summary>
    public static bool IsTestDatabase => !string.Equals(SupabaseUrl, DEFAULT_SUPABASE_URL, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Sets the effective Supabase pair for the process, so read SupabaseUrl and SupabaseAnonKey
    /// only after this returns. On an incoherent pair it never returns: the process exits with code
    /// 1.
    /// </summary>
    public static void Load()
    {
        // This must run first, because TrackPreviewChannelAge reads IsPreviewChannel, which
        // depends on Channel.
        ResolveChannel();
        TrackPreviewChannelAge();

        // appsettings.json est appliqué après le canal : il prime donc sur le projet
        // de TEST du canal preview. Si ses clés manquent ou sont vides, les valeurs
        // précédentes restent et la paire est ensuite vérifiée.
        ApplyLocalOverride();

        // The check runs on the final pair, after every source has been applied. A mixed
        // appsettings.json is therefore caught even on the preview channel.
        string? incoherence = DetectIncoherentPair();
        // The log is written before FailLoudly because Environment.Exit ends the process. Written
        // afterwards, the trace explaining the failure would be lost.
        WriteStartupLog(incoherence);

        if (incoherence != null)
        {
            FailLoudly(incoherence);
        }
    }

    private static void ResolveChannel()
    {
        try
        {
            // If this throws, Channel stays null and the app runs as a developer install on
            // production.
            Channel = UpdateService.GetChannel();
            _trace.Add($"Canal Velopack     : {Channel ?? "(aucun - hors installation Velopack)"}");

            // The comparison ignores case, like IsPreviewChannel, so "Preview" also switches to
            // the TEST project.
            if (string.Equals(Channel, PreviewChannel, StringComparison.OrdinalIgnoreCase))
            {
                SupabaseUrl    = TEST_SUPABASE_URL;
                SupabaseAnonKey = TEST_SUPABASE_ANON_KEY;
                _trace.Add("  -> canal preview : bascule sur le projet Supabase de TEST");
            }
        }
        catch
        {
            // Ne doit jamais empêcher le démarrage : en cas d'échec on reste sur
            // la production.
            _trace.Add("Canal Velopack     : detection en echec -> production");
        }
    }

    private static string StateDirectory =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WyrmForge");

    /// <summary>
    /// Mesure depuis combien de jours l'app tourne sur le canal preview.
    ///
    /// La date du premier démarrage est persistée dans un marqueur du dossier
    /// per-user, posé une seule fois. Quitter le canal efface le marqueur, pour
    /// qu'une future réinstallation en preview reparte de zéro.
    /// </summary>
    private static void TrackPreviewChannelAge()
    {
        try
        {
            string markerFile = Path.Combine(StateDirectory, PreviewMarkerFile);

            // Every non-preview start deletes the marker. That includes a developer install and a
            // failed channel detection.
            if (!IsPreviewChannel)
            {
                if (File.Exists(markerFile))
                {
                    File.Delete(markerFile);
                    _trace.Add("Canal preview      : quitte -> marqueur d'anciennete efface");
                }
                return;
            }

            DateTimeOffset? since = null;

            // Unparsable JSON throws here and reaches the catch: PreviewSince stays null and no
            // warning is raised for this start. A missing property or an unparsable date falls
            // through instead, and the marker is rewritten with the current time, which restarts
            // the count.
            if (File.Exists(markerFile))
            {
                using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(markerFile));
                // RoundtripKind keeps the offset written by the "O" format below, so the stored
                // instant reads back unchanged.
                if (doc.RootElement.TryGetProperty("PreviewSince", out JsonElement el)
                    && DateTimeOffset.TryParse(el.GetString(), CultureInfo.InvariantCulture,
                           DateTimeStyles.RoundtripKind, out DateTimeOffset parsed))
                {
                    since = parsed;
                }
            }

            if (since == null)
            {
                since = DateTimeOffset.Now;
                Directory.CreateDirectory(StateDirectory);
                File.WriteAllText(markerFile, "{\"PreviewSince\":\"" + since.Value.ToString("O") + "\"}");
                _trace.Add($"Canal preview      : marqueur cree ({since.Value:yyyy-MM-dd})");
            }

            PreviewSince = since;
            // The cast truncates, so 6 days 23 hours counts as 6, below the 7-day threshold. A
            // clock set back before the marker gives a negative value, which is clamped to 0.
            int days = (int)(DateTimeOffset.Now - since.Value).TotalDays;
            PreviewDays = days < 0 ? 0 : days;
            _trace.Add($"Canal preview      : depuis {PreviewDays} j (seuil {PreviewWarningAfterDays} j)");
        }
        catch (Exception ex)
        {
            // Ne JAMAIS empêcher le démarrage : en cas d'échec l'avertissement
            // d'ancienneté est simplement désactivé.
            _trace.Add($"Canal preview      : suivi impossible ({ex.GetType().Name}) -> avertissement desactive");
        }
    }

    private static void ApplyLocalOverride()
    {
        try
        {
            // This is the folder of the executable, not the working directory.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "appsettings.json");
            if (!File.Exists(path))
            {
                _trace.Add($"appsettings.json   : ABSENT de {AppDomain.CurrentDomain.BaseDirectory}");
                return;
            }
            _trace.Add($"appsettings.json   : lu depuis {path}");

            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path));
            JsonElement root = doc.RootElement;
            // TryGetProperty matches names exactly, so "supabase_url" is ignored. A JSON null
            // reads back as null and is skipped like an empty string.
            if (root.TryGetProperty("Supabase_URL", out JsonElement url))
            {
                string? u = url.GetString();
                if (!string.IsNullOrWhiteSpace(u)) SupabaseUrl = u;
                else _trace.Add("  Supabase_URL     : presente mais VIDE -> ignoree");
            }
            else
            {
                _trace.Add("  Supabase_URL     : CLE ABSENTE (casse exacte attendue) -> ignoree");
            }
            if (root.TryGetProperty("Supabase_ANON_KEY", out JsonElement key))
            {
                // A non-string value makes GetString throw. Since the URL was already replaced
                // just above, it stays replaced while the key keeps its previous value.
                string? k = key.GetString();
                if (!string.IsNullOrWhiteSpace(k)) SupabaseAnonKey = k;
                else _trace.Add("  Supabase_ANON_KEY: presente mais VIDE -> ignoree");
            }
            else
            {
                _trace.Add("  Supabase_ANON_KEY: CLE ABSENTE (casse exacte attendue) -> ignoree");
            }
        }
        catch (Exception ex)
        {
            _trace.Add($"appsettings.json   : ILLISIBLE ({ex.GetType().Name}: {ex.Message}) -> valeurs precedentes conservees");
        }
    }

    private static string? DetectIncoherentPair()
    {
        // URLs are compared ignoring case, while keys must match exactly, character for character.
        bool prodUrl = string.Equals(SupabaseUrl, DEFAULT_SUPABASE_URL, StringComparison.OrdinalIgnoreCase);
        bool testUrl = string.Equals(SupabaseUrl, TEST_SUPABASE_URL, StringComparison.OrdinalIgnoreCase);
        bool prodKey = string.Equals(SupabaseAnonKey, DEFAULT_SUPABASE_ANON_KEY, StringComparison.Ordinal);
        bool testKey = string.Equals(SupabaseAnonKey, TEST_SUPABASE_ANON_KEY, StringComparison.Ordinal);

        // Only a known URL with the wrong key blocks startup. An unknown URL is accepted with any
        // key, because its matching project cannot be determined.
        if (prodUrl && !prodKey)
        {
            return "URL du projet de PRODUCTION avec une cle qui n'est pas celle de la production"
                 + (testKey ? " (c'est la cle du projet de TEST)." : ".");
        }
        if (testUrl && !testKey)
        {
            return "URL du projet de TEST avec une cle qui n'est pas celle du projet de test"
                 + (prodKey ? " (c'est la cle de PRODUCTION)." : ".");
        }
        // URL inconnue (ni prod ni test) : on ne peut pas trancher, on signale
        // seulement (non bloquant) si la cle est celle de l'un des deux projets.
        if (!prodUrl && !testUrl && (prodKey || testKey))
        {
            _trace.Add($"Coherence          : URL inconnue avec la cle {(prodKey ? "de PROD" : "de TEST")} - a verifier (non bloquant)");
        }
        return null;
    }

    private static void FailLoudly(string incoherence)
    {
        // Only the first 20 characters of the key are shown, the same prefix as in config.log.
        string message =
            "Configuration Supabase locale incoherente — demarrage interrompu.\n\n" +
            incoherence + "\n\n" +
            $"URL   : {SupabaseUrl}\n" +
            $"Cle   : {(SupabaseAnonKey.Length > 20 ? SupabaseAnonKey.Substring(0, 20) + "..." : SupabaseAnonKey)}\n\n" +
            "Corrige appsettings.json A LA RACINE DU PROJET (jamais celui de bin\\, que\n" +
            "MSBuild ecrase a chaque build), puis relance. Les deux valeurs doivent venir\n" +
            "du MEME projet Supabase.\n\n" +
            "Detail : %APPDATA%\\WyrmForge\\config.log";

        try
        {
            System.Windows.MessageBox.Show(message, "Wyrm Forge — Configuration invalide",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
        catch { /* Le MessageBox peut échouer si l'application n'est pas prête : le Exit suffit */ }

        // This runs whether or not the box could be shown, so the app never continues with a
        // mismatched pair.
        System.Environment.Exit(1);
    }

    private static void WriteStartupLog(string? incoherence)
    {
        try
        {
            string dir = StateDirectory;
            Directory.CreateDirectory(dir);

            string anonKeyPreview = SupabaseAnonKey.Length > 20
                ? SupabaseAnonKey.Substring(0, 20) + "..."
                : SupabaseAnonKey;

            var lines = new List<string>
            {
                $"==== Wyrm Forge - resolution de la config Supabase - {DateTime.Now:O} ====",
                "",
            };
            lines.AddRange(_trace);
            lines.AddRange(new[]
            {
                "",
                "---- RESULTAT EFFECTIF ----",
                "URL              : " + SupabaseUrl,
                "Cle (prefixe)    : " + anonKeyPreview,
                "Base interrogee  : " + (IsTestDatabase ? "TEST (bandeau AFFICHE)" : "PRODUCTION (bandeau MASQUE)"),
                "",
            });

            // This requires PreviewSince, so a failed age tracking never triggers the warning.
            if (ShouldWarnAboutPreview)
            {
                lines.AddRange(new[]
                {
                    $"---- !! INSTALLATION SUR LE CANAL PREVIEW DEPUIS {PreviewDays} JOURS !! ----",
                    $"Premier demarrage sur ce canal : {PreviewSince:yyyy-MM-dd HH:mm} (seuil d'alerte : {PreviewWarningAfterDays} j)",
                    "",
                    "Une installation preview ne lit QUE releases.preview.json : elle ne",
                    "migrera JAMAIS d'elle-meme vers le canal stable, quelle que soit la",
                    "version publiee. Tant qu'elle est en place, l'app parle a la base de TEST.",
                    "",
                    "Pour repasser en production : desinstaller Wyrm Forge, puis reinstaller",
                    "depuis le Setup.exe du canal stable (tag sans tiret, ex. v1.0.7).",
                    "",
                });
            }

            if (incoherence != null)
            {
                lines.AddRange(new[]
                {
                    "---- !! CONFIGURATION INCOHERENTE - DEMARRAGE INTERROMPU !! ----",
                    incoherence,
                    "",
                    "Corrige appsettings.json A LA RACINE DU PROJET (celui de bin\\ est ecrase",
                    "a chaque build par celui de la racine), puis relance.",
                    "",
                });
            }

            lines.AddRange(new[]
            {
                "Rappel : le bandeau derive de l'URL seule. Une URL de prod avec une cle de",
                "test = bandeau masque ET connexion rejetee. Les deux valeurs doivent venir",
                "du MEME projet Supabase.",
                "",
            });

            // The file is overwritten on every start and describes only the last resolution.
            File.WriteAllLines(Path.Combine(dir, "config.log"), lines);
        }
        catch { /* log best-effort, l'app demarre quand meme */ }
    }

    /// <summary>
    /// Production is the default. These values remain if channel detection fails and
    /// appsettings.json is absent or unusable.
    /// </summary>
    public static string SupabaseUrl { get; private set; } = DEFAULT_SUPABASE_URL;
    public static string SupabaseAnonKey { get; private set; } = DEFAULT_SUPABASE_ANON_KEY;

    /// <summary>
    /// Each Load step appends here in order. WriteStartupLog copies these lines between the header
    /// and the result.
    /// </summary>
    private static readonly List<string> _trace = new();
}
