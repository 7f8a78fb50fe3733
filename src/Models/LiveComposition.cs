/*
 * Models the players of a game in progress for display. Each row holds a player's side, champion,
 * lane, icons and rank, and LiveComposition groups the rows into the two sides plus an unsided
 * list. LiveRank uses LolTiers to turn tier, division, LP and record into a label, a detail line
 * and a color, with localized text for unranked and bot players. Rows start with the shared
 * Pending rank and raise a change notification when Rank is replaced, so a view can show them
 * before ranks arrive.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Logiciel_Assistant_LOL.I18n;

namespace Logiciel_Assistant_LOL.Models;

public class LiveRank
{
    public string Tier { get; init; } = string.Empty;
    public string Division { get; init; } = string.Empty;
    public int Lp { get; init; }
    public int Wins { get; init; }
    public int Losses { get; init; }
    public LiveRankStatus Status { get; init; }

    public int Games => Wins + Losses;
    /// <summary>
    /// Rounded half away from zero, and 0 with no games: 7 wins and 3 losses give 70, while 1 win
    /// and 7 losses give 12.5, shown as 13.
    /// </summary>
    public int WinratePct => Games > 0
        ? (int)System.Math.Round(Wins * 100.0 / Games, System.MidpointRounding.AwayFromZero)
        : 0;

    /// <summary>
    /// Pending shows an ellipsis, and Unavailable, like any other unlisted status, falls to a dash.
    /// </summary>
    public string Label => Status switch
    {
        LiveRankStatus.Ranked   => LolTiers.Format(Tier, Division),
        LiveRankStatus.Unranked => Loc.I.T.Light.LiveGame.Ranks.Unranked,
        LiveRankStatus.Bot      => Loc.I.T.Light.LiveGame.Ranks.Bot,
        LiveRankStatus.Pending  => "…",
        _                       => "—"
    };

    public string Detail => Status == LiveRankStatus.Ranked
        ? $"{Lp} LP · {WinratePct} % WR"
        : string.Empty;

    /// <summary>
    /// Unranked and bot players share the fallback color; pending and unavailable ranks get the
    /// dimmer one.
    /// </summary>
    public string ColorHex => Status switch
    {
        LiveRankStatus.Ranked   => LolTiers.Color(Tier),
        LiveRankStatus.Unranked => LolTiers.FallbackColor,
        LiveRankStatus.Bot      => LolTiers.FallbackColor,
        _                       => LolTiers.DimColor
    };

    /// <summary>
    /// Shared instances whose properties are init-only, so one object can serve every row in that
    /// state.
    /// </summary>
    public static readonly LiveRank Pending = new() { Status = LiveRankStatus.Pending };
    public static readonly LiveRank Unavailable = new() { Status = LiveRankStatus.Unavailable };
    public static readonly LiveRank Unranked = new() { Status = LiveRankStatus.Unranked };
    public static readonly LiveRank BotPlayer = new() { Status = LiveRankStatus.Bot };
}

/// <summary>
/// Fiche joueur d'une partie en cours.
/// </summary>
public class LivePlayerRow : System.ComponentModel.INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    public TeamSide Side { get; set; }
    public bool IsLocal { get; set; }

    public string ChampionKey { get; set; } = string.Empty;
    public string ChampionName { get; set; } = string.Empty;

    public string SummonerName { get; set; } = string.Empty;
    public string Position { get; set; } = string.Empty;

    /// <summary>
    /// Maps the position codes to short lane tags; any other value, including empty, gives an empty
    /// tag.
    /// </summary>
    public string PositionLabel => Position switch
    {
        "TOP" => "TOP", "JUNGLE" => "JGL", "MIDDLE" => "MID",
        "BOTTOM" => "ADC", "UTILITY" => "SUP", _ => string.Empty
    };

    public string ChampionIconUri { get; set; } = string.Empty;
    public string Spell1IconUri { get; set; } = string.Empty;
    public string Spell2IconUri { get; set; } = string.Empty;

    public string ServerRiotId { get; set; } = string.Empty;

    public string DisplayChampion =>
        string.IsNullOrWhiteSpace(ChampionName) ? ChampionKey : ChampionName;

    /// <summary>
    /// Only Rank raises PropertyChanged, so it is the one property whose later changes a bound view
    /// picks up.
    /// </summary>
    private LiveRank _rank = LiveRank.Pending;
    public LiveRank Rank
    {
        get => _rank;
        set { _rank = value; OnPropertyChanged(); }
    }
}

/// <summary>
/// Composition d'une partie en cours, répartie par équipe.
/// </summary>
public class LiveComposition
{
    public List<LivePlayerRow> Order { get; set; } = new();
    public List<LivePlayerRow> Chaos { get; set; } = new();
    public List<LivePlayerRow> Unknown { get; set; } = new();

    public TeamSide LocalSide { get; set; } = TeamSide.Unknown;
    public string GameMode { get; set; } = string.Empty;

    public int Count => Order.Count + Chaos.Count + Unknown.Count;

    /// <summary>Tous les joueurs : bleus, rouges, puis ceux sans côté.</summary>
    public IEnumerable<LivePlayerRow> All => Order.Concat(Chaos).Concat(Unknown);
}

/// <summary>
/// Conversion cosmétique tier anglais → français + couleur hex.
/// </summary>
public static class LolTiers
{
    private static readonly Dictionary<string, string> Fr = new()
    {
        ["IRON"] = "Fer",
        ["BRONZE"] = "Bronze",
        ["SILVER"] = "Argent",
        ["GOLD"] = "Or",
        ["PLATINUM"] = "Platine",
        ["EMERALD"] = "Émeraude",
        ["DIAMOND"] = "Diamant",
        ["MASTER"] = "Maître",
        ["GRANDMASTER"] = "Grand Maître",
        ["CHALLENGER"] = "Challenger",
    };

    private static readonly Dictionary<string, string> Colors = new()
    {
        ["IRON"]        = "#5A5A5A",
        ["BRONZE"]      = "#B87333",
        ["SILVER"]      = "#A8A8A8",
        ["GOLD"]        = "#E4A800",
        ["PLATINUM"]    = "#4FCEAC",
        ["EMERALD"]     = "#00BA57",
        ["DIAMOND"]     = "#4A90D9",
        ["MASTER"]      = "#9B4DCA",
        ["GRANDMASTER"] = "#E84057",
        ["CHALLENGER"]  = "#F4E342",
    };

    /// <summary>
    /// Lookup is case-insensitive; an unknown tier is returned unchanged and a blank one gives an
    /// empty string.
    /// </summary>
    public static string Label(string tier) =>
        string.IsNullOrWhiteSpace(tier) ? "" :
        Fr.TryGetValue(tier.ToUpperInvariant(), out var v) ? v : tier;

    public static string Color(string tier) =>
        string.IsNullOrWhiteSpace(tier) ? FallbackColor :
        Colors.TryGetValue(tier.ToUpperInvariant(), out var v) ? v : FallbackColor;

    public static bool HasDivision(string tier)
    {
        // A null tier yields null here, which matches none of the three names and so counts as
        // having a division.
        var t = tier?.ToUpperInvariant();
        return t != "MASTER" && t != "GRANDMASTER" && t != "CHALLENGER";
    }

    public static string Format(string tier, string division)
    {
        var label = Label(tier);
        // Example: "gold" and "II" give "Or II", while "MASTER" and "I" give "Maître" because
        // those top tiers have no division.
        if (string.IsNullOrWhiteSpace(division) || !HasDivision(tier)) return label;
        return $"{label} {division}";
    }

    public const string FallbackColor = "#A1A1AA";
    public const string DimColor = "#52525B";
}
