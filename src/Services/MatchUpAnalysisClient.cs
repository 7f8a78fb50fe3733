using System.Net.Http.Json;
using System.Text.Json;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Result of one match-up analysis call, including the quota snapshot
/// (used + limit + remaining, plus the request costs).
/// </summary>
public class MatchUpAnalysisResult
{
    public bool Success { get; set; }
    public string Text { get; set; } = "";
    public string Model { get; set; } = "";

    public bool Truncated { get; set; }

    public bool OverQuota { get; set; }

    public int Used { get; set; }
    public int Limit { get; set; }
    public int Remaining { get; set; }

    /// <summary>Cost of a quick and of a detailed request.</summary>
    public int CostQuick { get; set; }
    public int CostDetailed { get; set; }

    public DateTimeOffset? ResetsAt { get; set; }

    /// <summary>True if the request of the given type can be afforded with the current snapshot.</summary>
    public bool CanAfford(bool advanced)
    {
        int cost = advanced ? CostDetailed : CostQuick;
        // A cost of zero or below always counts as affordable; otherwise Remaining must cover the
        // cost, so Remaining 3 against a cost of 5 gives false.
        return cost <= 0 || Remaining >= cost;
    }
}
