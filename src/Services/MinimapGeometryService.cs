using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Converts the HUD.MinimapScale read from game.cfg into a minimap rectangle
/// in screen units, following the game's size law.
/// </summary>
public static partial class MinimapGeometryService
{
    /// <summary>Side of the minimap frame as a share of the screen height, used by <see cref="Fallback"/>.</summary>
    internal const double LegacySizeRatio = 0.241;

    /// <summary>Physically plausible band used to reject non-minimap OCR boxes.</summary>
    internal const double MinPlausibleSizeRatio = 0.05;
    internal const double MaxPlausibleSizeRatio = 0.4;

    /// <summary>Largest HUD.MinimapScale accepted by <see cref="ParseHudSettings"/>.</summary>
    internal const double MaxMinimapScale = 3.0;

    /// <summary>MinimapScale used when game.cfg cannot be read.</summary>
    public const double UnreadableConfigMinimapScale = 1.0;

    // Marque une clé bâtie sur la seule résolution, game.cfg étant illisible.
    private const string UnreadableConfigSuffix = "|cfg?";

    /// <summary>
    /// Side of the mini square and its corner insets, as shares of the frame side.
    /// </summary>
    internal const double MapSideRatio = 0.9059;
    internal const double MapCornerInsetRatio = 0.0429;
    internal const double MapBottomInsetRatio = 0.0456;

    private static string? _lastFailureLogged;
    private static string? _lastConflictLogged;

    internal const int GameConfigReadAttempts = 4;
    internal const int GameConfigRetryDelayMs = 100;
    private static readonly HashSet<string> _configReadsLogged = new();

    /// <summary>
    /// Reads the <c>[HUD]</c> section of game.cfg. Returns null when <c>MinimapScale</c> is missing
    /// or outside [0, <see cref="MaxMinimapScale"/>].
    /// </summary>
    public static HudSettings? ParseHudSettings(IEnumerable<string> lines)
    {
        if (lines == null) return null;

        bool _inHud = false;
        double? scale = null;
        bool flip = false;
        double globalScale = 0;

        foreach (string raw in lines)
        {
            string ligne = raw.Trim();
            if (ligne.Length == 0 || ligne.StartsWith(';') || ligne.StartsWith('#'))
                continue;

            if (ligne.StartsWith('['))
            {
                _inHud = ligne.Equals("[HUD]", StringComparison.OrdinalIgnoreCase);
                continue;
            }
            if (!_inHud) continue;

            int separateur = ligne.IndexOf('=');
            if (separateur <= 0) continue;
            string cle = ligne[..separateur].Trim();
            string valeur = ligne[(separateur + 1)..].Trim();

            if (cle.Equals("MinimapScale", StringComparison.OrdinalIgnoreCase))
            {
                if (double.TryParse(valeur, NumberStyles.Float, CultureInfo.InvariantCulture, out double minimapScale))
                    scale = minimapScale;
            }
            else if (cle.Equals("FlipMiniMap", StringComparison.OrdinalIgnoreCase))
            {
                if (double.TryParse(valeur, NumberStyles.Float, CultureInfo.InvariantCulture, out double drapeau))
                    flip = drapeau != 0;
            }
            else if (cle.Equals("GlobalScale", StringComparison.OrdinalIgnoreCase)
                     && double.TryParse(valeur, NumberStyles.Float, CultureInfo.InvariantCulture, out double globalScaleValeur))
            {
                globalScale = globalScaleValeur;
            }
        }

        if (scale is null) return null;
        return scale < 0 || scale > MaxMinimapScale
            ? null
            : new HudSettings(scale.Value, flip, globalScale);
    }

    /// <summary>
    /// Reads the <c>WindowMode=</c> key of the <c>[General]</c> section; null when it is absent.
    /// </summary>
    public static int? ParseWindowMode(IEnumerable<string> lines)
    {
        if (lines is null)
            return null;
        bool inGeneral = false;
        foreach (var raw in lines)
        {
            var line = raw.Trim();
            if (line.Length == 0 || line.StartsWith(';') || line.StartsWith('#'))
                continue;
            if (line.StartsWith('['))
            {
                inGeneral = line.Equals("[General]", StringComparison.OrdinalIgnoreCase);
                continue;
            }
            if (!inGeneral)
                continue;
            int eq = line.IndexOf('=');
            if (eq <= 0 || !line[..eq].Trim().Equals("WindowMode", StringComparison.OrdinalIgnoreCase))
                continue;
            if (double.TryParse(line[(eq + 1)..].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                return (int)value;
        }
        return null;
    }

    /// <summary>
    /// Cache key of a calibration: resolution, window mode, minimap scale, global scale and flip side.
    /// </summary>
    public static string CalibrationKey(int screenWidth, int screenHeight, int? windowMode, HudSettings hud)
    {
        static string N(double v) => v.ToString("0.0000", CultureInfo.InvariantCulture);
        string wm = windowMode?.ToString(CultureInfo.InvariantCulture) ?? "?";
        string flip = hud.FlipMiniMap ? "1" : "0";
        return $"{screenWidth}x{screenHeight}|wm{wm}|ms{N(hud.MinimapScale)}|gs{N(hud.GlobalScale)}|flip{flip}";
    }

    /// <summary>
    /// Key used when game.cfg exists but cannot be read: derived from the resolution alone.
    /// </summary>
    public static string UnreadableConfigKey(int screenWidth, int screenHeight)
        => $"{screenWidth}x{screenHeight}{UnreadableConfigSuffix}";

    /// <summary>True for a key built by <see cref="UnreadableConfigKey"/>.</summary>
    public static bool IsUnreadableConfigKey(string key) => key.EndsWith(UnreadableConfigSuffix, StringComparison.Ordinal);

    public static string? CalibrationKeyFromConfig(IEnumerable<string> lines, int screenWidth, int screenHeight)
    {
        var list = lines as IReadOnlyCollection<string> ?? lines.ToList();
        HudSettings? hud = ParseHudSettings(list);
        if (hud is not null)
        {
            return CalibrationKey(screenWidth, screenHeight, ParseWindowMode(list), hud.Value);
        }
        return null;
    }

    public static string? CurrentCalibrationKey(double screenWidth, double screenHeight)
        => CurrentCalibrationKey(screenWidth, screenHeight, out _);

    /// <summary>
    /// Calibration key of the current context; <paramref name="lecture"/> carries the game.cfg read it used.
    /// </summary>
    public static string? CurrentCalibrationKey(double screenWidth, double screenHeight, out GameConfigRead lecture)
    {
        lecture = ReadGameConfig();
        return lecture.Lines is null
            ? null
            : CalibrationKeyFromConfig(lecture.Lines, (int)screenWidth, (int)screenHeight);
    }

    /// <summary>
    /// Minimap geometry given by the size law for a client area of the given size, in area coordinates.
    /// </summary>
    public static MinimapGeometry? Compute(double screenWidth, double screenHeight, HudSettings hud, double dpiScale = 1.0)
    {
        if (screenWidth <= 0 || screenHeight <= 0) return null;
        if (dpiScale <= 0) dpiScale = 1;

        int? side = MinimapSizeLaw.FrameSide(
            (int)Math.Round(screenWidth * dpiScale),
            (int)Math.Round(screenHeight * dpiScale),
            hud.MinimapScale);
        if (side is not int sidePx) return null;
        return Anchored(sidePx / dpiScale, screenWidth, screenHeight, hud.FlipMiniMap, true);
    }

    internal static SizeLawVerdict CompareConfirmed(MinimapGeometry? loi, double frameSideDip, double dpiScale)
        => MinimapSizeLaw.Compare(loi is MinimapGeometry geometry
                                      ? (int)Math.Round(geometry.FrameZone.Size * dpiScale)
                                      : null,
                                  frameSideDip * dpiScale);

    /// <summary>
    /// Geometry anchored in the bottom corner of the client area: left when <paramref name="flipMiniMap"/>, right otherwise.
    /// </summary>
    public static MinimapGeometry Anchored(double side, double areaWidth, double areaHeight, bool flipMiniMap, bool isCalibrated)
        => FromFrame(side, areaWidth, areaHeight, flipMiniMap, isCalibrated);

    /// <summary>
    /// Geometry computed from the frame side: the frame sits in the bottom corner and the mini square
    /// is placed inside it with the corner insets.
    /// </summary>
    public static MinimapGeometry FromFrame(double frameSide, double areaWidth, double areaHeight, bool flipMiniMap, bool isCalibrated)
    {
        double z = frameSide * MapSideRatio;
        double insetLeft = frameSide * MapCornerInsetRatio;
        double insetBottom = frameSide * MapBottomInsetRatio;
        return new MinimapGeometry(z,
            flipMiniMap ? insetLeft : areaWidth - insetLeft - z,
            areaHeight - insetBottom - z,
            isCalibrated)
        {
            FrameSize = frameSide,
            FrameLeft = flipMiniMap ? 0 : areaWidth - frameSide,
            FrameTop = areaHeight - frameSide,
        };
    }

    /// <summary>
    /// Straight line through two measurements of the minimap side at two HUD.MinimapScale values,
    /// both divided by the screen height.
    /// </summary>
    public static (double Intercept, double slope)? Calibrate(double scale0, double side0,
                                                    double scale1, double side1, double screenHeight)
    {
        if (screenHeight <= 0) return null;
        if (side0 <= 0 || side1 <= 0) return null;
        if (Math.Abs(scale1 - scale0) < 1e-9) return null;

        double side0Ratio = side0 / screenHeight;
        double side1Ratio = side1 / screenHeight;
        double slope = (side1Ratio - side0Ratio) / (scale1 - scale0);
        double intercept = side0Ratio - slope * scale0;
        return (intercept, slope);
    }

    /// <summary>
    /// Places a panel just above the minimap, aligned on the edge of the square nearest the screen side,
    /// and kept inside the screen.
    /// </summary>
    public static (double Left, double Top) AnchorPanelAbove(MinimapGeometry geo,
                                                 double panelWidth, double panelHeight, double gap,
                                                 double screenWidth, double screenHeight)
    {
        double left = (screenWidth > 0 ? geo.Left + geo.Size / 2 > screenWidth / 2 : geo.Left > 0)
                      ? geo.Left + geo.Size - panelWidth
                      : geo.Left;
        double top = geo.Top - gap - panelHeight;
        if (screenWidth > 0) left = Math.Clamp(left, 0, Math.Max(0, screenWidth - panelWidth));
        if (screenHeight > 0) top = Math.Clamp(top, 0, Math.Max(0, screenHeight - panelHeight));
        return (left, top);
    }

    /// <summary>
    /// Candidate grown by <paramref name="delta"/> px (negative = smaller), anchored in the bottom corner
    /// (left when flipped). Null if the side falls under 20 px or no longer fits the client area.
    /// </summary>
    public static MinimapCandidate? ResizeAnchoredToCorner(MinimapCandidate candidate, int delta,
                                                 double areaWidth, double areaHeight, bool flipMiniMap)
    {
        int width = (int)Math.Round(areaWidth), height = (int)Math.Round(areaHeight);
        int side = candidate.Side + delta;
        return side < 20 || side > width || side > height
            ? null
            : new MinimapCandidate(flipMiniMap ? 0 : width - side, height - side, side);
    }

    /// <summary>Fallback minimap geometry from the legacy size ratio.</summary>
    public static MinimapGeometry Fallback(double screenWidth, double screenHeight)
    {
        return FromFrame(screenHeight * LegacySizeRatio, screenWidth, screenHeight, false, isCalibrated: false);
    }

    /// <summary>
    /// Finds game.cfg in the known configuration directories.
    /// </summary>
    public static string? LocateGameConfig() => LocateGameConfigWithSource()?.Path;

    private static (string Path, string Source)? LocateGameConfigWithSource()
    {
        foreach (var configDirectory in LeagueInstallService.EnumerateConfigDirectories())
        {
            string candidate = Path.Combine(configDirectory.Path, "game.cfg");
            if (File.Exists(candidate)) return (candidate, configDirectory.Source);
        }
        return null;
    }

    /// <summary>
    /// Reads game.cfg while the game may be writing it: the read is retried until the <c>[HUD]</c>
    /// section parses.
    /// </summary>
    public static GameConfigRead ReadGameConfig()
    {
        if (LocateGameConfigWithSource() is not { } located)
        {
            var missing = new GameConfigRead(null, null, null, "introuvable", 0);
            LogConfigRead(missing);
            return missing;
        }
        (string path, string source) = located;
        var result = ReadWithRetry(() => ReadShared(path), lignes => ParseHudSettings(lignes) is not null, GameConfigReadAttempts,
                                   () => Thread.Sleep(GameConfigRetryDelayMs));
        GameConfigRead read = new GameConfigRead(path, source, result.Lines, result.Error, result.Attempts);
        LogConfigRead(read);
        return read;
    }

    /// <summary>Retry loop; <paramref name="complete"/> tells a usable read,
    /// <paramref name="wait"/> runs between attempts.</summary>
    internal static (IReadOnlyList<string>? Lines, int Attempts, string? Error) ReadWithRetry(
        Func<string[]> read, Func<string[], bool> complete, int attempts, Action wait)
    {
        string? error = null;
        for (int essai = 1; essai <= attempts; essai++)
        {
            if (essai > 1) wait();
            try
            {
                string[] lignes = read();
                if (complete(lignes)) return (lignes, essai, null);
                error = BuildIncompleteConfigError(lignes.Length);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                error = $"fichier verrouillé ou illisible ({ex.GetType().Name} : {ex.Message})";
            }

            catch (Exception ex)
            {
                error = ex.GetType().Name + " : " + ex.Message;
            }
        }
        return (null, attempts, error);
    }

    private static string BuildIncompleteConfigError(int lineCount)
        => $"[HUD]/MinimapScale absent ou hors [0,{MaxMinimapScale.ToString(CultureInfo.InvariantCulture)}] " +
           $"({lineCount} lignes lues ; écriture en cours, ou valeur aberrante)";

    /// <summary>
    /// Reads a file while sharing read, write and delete access with its writer.
    /// </summary>
    private static string[] ReadShared(string path)
    {
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read,
                                          FileShare.ReadWrite | FileShare.Delete);
        using var reader = new StreamReader(stream);
        var lines = new List<string>();
        for (string? line; (line = reader.ReadLine()) != null;) lines.Add(line);
        return lines.ToArray();
    }

    /// <summary>
    /// Single read of game.cfg; null when the file cannot be read or its <c>[HUD]</c> section does not parse.
    /// </summary>
    internal static IReadOnlyList<string>? ReadGameConfigOnce(string path)
    {
        try
        {
            var lignes = ReadShared(path);
            return ParseHudSettings(lignes) is not null ? lignes : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return null; }
    }

    /// <summary>
    /// Last write time of the file, null when it is missing or cannot be queried.
    /// </summary>
    internal static DateTime? GameConfigStamp(string path)
    {
        try
        {
            return File.Exists(path) ? File.GetLastWriteTimeUtc(path) : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return null; }
    }

    private static void LogConfigRead(GameConfigRead lecture)
    {
        string description = lecture.Describe();
        lock (_configReadsLogged)
        {
            if (!_configReadsLogged.Add(description)) return;
        }
        App.LogError(nameof(MinimapGeometryService) + " (lecture de game.cfg)",
                     new InvalidOperationException(description));
    }

    public static bool NeedsResolve(double resolvedWidth, double resolvedHeight, double width, double height)
        => resolvedWidth <= 0 || resolvedHeight <= 0
           || Math.Abs(width - resolvedWidth) >= 1 || Math.Abs(height - resolvedHeight) >= 1;

    public static MinimapGeometry Resolve(double screenWidth, double screenHeight)
        => Resolve(0, 0, screenWidth, screenHeight, 1.0);

    internal static ContextGeometry ForContext(IReadOnlyList<string> lignes, double screenWidth, double screenHeight, double dpiScale,
                                               Func<string, MinimapCalibration?> stored, PersistedHud? persisted = null)
    {
        if (ParseHudSettings(lignes) is not HudSettings hud)
            throw new ArgumentException("[HUD]/MinimapScale illisible", nameof(lignes));
        string key = CalibrationKey((int)screenWidth, (int)screenHeight, ParseWindowMode(lignes), hud);
        MinimapGeometry? loi = Compute(screenWidth, screenHeight, hud, dpiScale);

        if (persisted is PersistedHud observed)
        {
            IReadOnlyList<string> divergences = PersistedSettingsService.Divergences(hud, observed);
            if (divergences != null && divergences.Count > 0)
            {
                MinimapGeometry? persistedLaw = Compute(screenWidth, screenHeight, PersistedSettingsService.Apply(hud, observed), dpiScale);
                bool same = loi is MinimapGeometry cfgGeometry && persistedLaw is MinimapGeometry persistedGeometry
                            && cfgGeometry == persistedGeometry;
                return new ContextGeometry(key, same ? loi : null, null, divergences);
            }
        }

        MinimapCalibration? calibration = stored(key);
        string? disagreement = null;
        if (calibration != null && calibration.Side > 0 && calibration.Status == "Confirmed")
        {
            if (CompareConfirmed(loi, calibration.Side, dpiScale) != SizeLawVerdict.Desaccord)
                return new ContextGeometry(key, Anchored(calibration.Side, screenWidth, screenHeight, hud.FlipMiniMap, true), null, null);
            disagreement = $"mesure confirmée de {key} ({calibration.Side} DIP) en DÉSACCORD avec la loi de taille " +
                           $"({loi!.Value.FrameZone.Size.ToString("0.#", CultureInfo.InvariantCulture)} DIP, tolérance {MinimapSizeLaw.TolerancePx} px) : la loi l'emporte";
        }
        return new ContextGeometry(key, loi, disagreement, null);
    }

    public static double? CurrentGlobalScale()
    {
        try
        {
            GameConfigRead lecture = ReadGameConfig();
            HudSettings? hud = lecture.Lines is not null ? ParseHudSettings(lecture.Lines) : null;
            PersistedHud? persisted = hud is not null ? ReadPersisted(lecture.Path!).Hud : null;
            return AgreedGlobalScale(hud, persisted);
        }
        catch (Exception ex)
        {
            LogOnce("exception (interface de la barre de sorts)", ex);
            return null;
        }
    }

    internal static double? AgreedGlobalScale(HudSettings? cfg, PersistedHud? persisted)
    {
        if (cfg is not HudSettings hud) return null;
        if (persisted?.GlobalScale is double persistedScale && Math.Abs(persistedScale - hud.GlobalScale) > 5e-5)
            return null;
        return SpellBarLaw.ClampScale(hud.GlobalScale);
    }

    internal static PersistedRead ReadPersisted(string gameCfgPath)
    {
        PersistedRead read = PersistedSettingsService.Read(gameCfgPath);
        if (read.Hud is null)
        {
            string message = $"PersistedSettings.json « {read.Path} » : {read.Error} — game.cfg seul fait foi";
            lock (_configReadsLogged)
            {
                if (!_configReadsLogged.Add(message)) return read;
            }
            App.LogError(nameof(MinimapGeometryService) + " (lecture de PersistedSettings.json)",
                         new InvalidOperationException(message));
        }
        return read;
    }

    /// <summary>
    /// Signature of the current context: calibration key plus the divergences between game.cfg and
    /// the persisted settings.
    /// </summary>
    public static string? CurrentContextSignature(double screenWidth, double screenHeight)
    {
        GameConfigRead lecture = ReadGameConfig();
        if (lecture.Lines is null
            || CalibrationKeyFromConfig(lecture.Lines, (int)screenWidth, (int)screenHeight) is not string key)
            return null;
        HudSettings hud = ParseHudSettings(lecture.Lines)!.Value;
        return Signature(key, hud, ReadPersisted(lecture.Path!).Hud);
    }

    internal static string Signature(string key, HudSettings hud, PersistedHud? persisted)
        => PersistedSettingsService.Signature(
            key,
            persisted is { } observed
                ? PersistedSettingsService.Divergences(hud, observed)
                : Array.Empty<string>());

    private static void LogConflictOnce(string message)
    {
        if (_lastConflictLogged == message) return;
        _lastConflictLogged = message;
        App.LogError(
            $"{nameof(MinimapGeometryService)} (game.cfg / PersistedSettings.json)",
            new InvalidOperationException(message));
    }

    private static void LogOnce(string reason, Exception? ex)
    {
        if (_lastFailureLogged == reason) return;
        _lastFailureLogged = reason;
        App.LogError(nameof(MinimapGeometryService) + " (résolution de la géométrie)", ex ?? new InvalidOperationException(reason));
    }

    public readonly record struct GameConfigRead(string? Path, string? Source, IReadOnlyList<string>? Lines, string? Error, int Attempts)
    {
        public string Describe()
            => Path is not null
                ? $"game.cfg « {Path} » (source : {Source}) — " +
                  (Lines is not null ? $"lu en {Attempts} essai(s)" : $"ÉCHEC après {Attempts} essai(s) : {Error}")
                : "game.cfg introuvable — aucun dossier d'installation ne le porte (client LoL non lancé et métadonnées Riot sans install)";
    }

    internal readonly record struct ContextGeometry(string Key, MinimapGeometry? Geometry, string? Disagreement,
                                                    IReadOnlyList<string>? Divergences = null);
}
