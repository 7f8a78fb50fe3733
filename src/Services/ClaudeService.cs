using System.Globalization;
using System.Net.Http.Json;
using System.Text.Json;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// PRO match-up analysis, provided by the SyvaRex backend (function "matchup-analyze").
/// Same result type as before so the UI is unchanged. The error messages shown to the
/// caller are taken from the Loc, per language.
/// </summary>
public static class ClaudeService
{
    private const string FN = "matchup-analyze";

    /// <summary>
    /// Analyses a match-up through the backend: the body carries the scenario and the
    /// advanced flag, the returned "analysis" text is shown as is. An over-quota 429 still
    /// carries the usage through.
    /// </summary>
    public static async Task<MatchUpAnalysisResult> AnalyzeMatchUpAsync(MatchUp matchUp, bool advanced)
    {
        AnalysisErrorsDict errors = Loc.I.T.Analysis.Errors;
        WyrmBackendService? backend = WyrmBackendService.Instance;
        if (backend is null)
            return Fail(errors.BackendMissing);

        object body = new { advanced, scenario = BuildScenario(matchUp) };
        (int status, JsonElement? json) = await backend.PostFunctionAsync(FN, body, true);

        switch (status)
        {
            case 0:
                return Fail(errors.Network);
            case 401:
                return Fail(errors.Unauthenticated);
            case 429:
            {
                MatchUpAnalysisResult over = ReadQuota(json);
                over.OverQuota = true;
                string reset = over.ResetsAt is { } r
                    ? string.Format(errors.ResetSuffix, r.ToLocalTime().ToString(errors.ResetDateFormat, Loc.I.Culture))
                    : "";
                int cost = advanced ? over.CostDetailed : over.CostQuick;
                over.Text = over.Remaining > 0 && cost > 0
                    ? string.Format(Loc.I.Plural(over.Remaining, errors.QuotaShortOne, errors.QuotaShortOther), over.Remaining, cost, advanced ? errors.DetailedLower : errors.QuickLower) + reset
                    : string.Format(errors.QuotaExhausted, over.Used, over.Limit) + reset;
                return over;
            }
            case 502:
                return Fail(errors.Unavailable);
            default:
            {
                if (status != 200 || json is null)
                    return Fail(errors.Unexpected);
                MatchUpAnalysisResult ok = ReadQuota(json);
                ok.Text = json.Value.TryGetProperty("analysis", out JsonElement a) ? a.GetString() ?? "" : "";
                ok.Truncated = json.Value.TryGetProperty("truncated", out JsonElement t) && t.ValueKind == JsonValueKind.True;
                if (string.IsNullOrWhiteSpace(ok.Text))
                    return Fail(errors.EmptyAnalysis);
                ok.Success = true;
                return ok;
            }
        }
    }

    /// <summary>
    /// Remaining quota of the user, via a GET on the same backend function. Null when the
    /// backend is not configured or the reply is not a 200 with a body — the caller simply
    /// keeps the previous display.
    /// </summary>
    public static async Task<MatchUpAnalysisResult?> GetQuotaAsync()
    {
        WyrmBackendService? backend = WyrmBackendService.Instance;
        if (backend is null)
            return null;
        (int status, JsonElement? json) = await backend.GetFunctionRawAsync(FN,
            new Dictionary<string, string>(), true);
        return status != 200 || json is null ? null : ReadQuota(json);
    }

    private static MatchUpAnalysisResult Fail(string message) => new()
    {
        Success = false,
        Text = message
    };

    /// <summary>Reads the quota block (used/limit/remaining) of a backend body: both success and quota error carry it.</summary>
    internal static MatchUpAnalysisResult ReadQuota(JsonElement? body)
    {
        MatchUpAnalysisResult result = new();
        if (body is null)
            return result;
        JsonElement json = body.Value;
        if (json.TryGetProperty("used", out JsonElement u) && u.TryGetInt32(out int used))
            result.Used = used;
        if (json.TryGetProperty("limit", out JsonElement l) && l.TryGetInt32(out int limit))
            result.Limit = limit;
        if (json.TryGetProperty("remaining", out JsonElement r) && r.TryGetInt32(out int remaining))
            result.Remaining = remaining;
        if (json.TryGetProperty("model", out JsonElement m))
            result.Model = m.GetString() ?? "";
        if (json.TryGetProperty("costs", out JsonElement costs) && costs.ValueKind == JsonValueKind.Object)
        {
            if (costs.TryGetProperty("quick", out JsonElement cq) && cq.TryGetInt32(out int quick))
                result.CostQuick = quick;
            if (costs.TryGetProperty("detailed", out JsonElement cd) && cd.TryGetInt32(out int detailed))
                result.CostDetailed = detailed;
        }
        if (json.TryGetProperty("resets_at", out JsonElement ra) && ra.ValueKind == JsonValueKind.String
            && DateTimeOffset.TryParse(ra.GetString(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTimeOffset resetTime))
            result.ResetsAt = resetTime;
        return result;
    }

    /// <summary>Scenario carrying only what the AI needs — not the UI objects.</summary>
    private static object BuildScenario(MatchUp m) => new
    {
        mode = m.Mode,
        allies = m.Allies.Select(ChampPayload).ToList(),
        enemies = m.Enemies.Select(ChampPayload).ToList()
    };

    private static object ChampPayload(MatchUpChampion c)
    {
        // base stats + per-level gain: what the champion weighs at the chosen level
        List<object> stats = [];
        foreach (KeyValuePair<string, double> kv in c.BaseStats)
        {
            double value = kv.Value + (c.BaseStats.TryGetValue(kv.Key + "perlevel", out double per) ? per * (c.Level - 1) : 0);
            stats.Add(new { stat = kv.Key, value = value.ToString("F1", CultureInfo.InvariantCulture) });
        }
        ItemBuild? build = GetBuildForChamp(c);
        return new
        {
            name = c.Name,
            level = c.Level,
            stats,
            items = build?.Blocks.SelectMany(b => b.Items).Select(i => i.Name).ToList(),
            role = MatchUpRoles.Normalize(c.Role)
        };
    }

    private static ItemBuild? GetBuildForChamp(MatchUpChampion champ)
    {
        if (champ.TempBuild is not null)
            return champ.TempBuild;
        if (champ.BuildId.HasValue)
            return ItemBuildService.Builds.FirstOrDefault(b => b.Id == champ.BuildId.Value);
        return null;
    }
}
