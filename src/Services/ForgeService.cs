/*
 * Wraps a Supabase backend for the coin balance, subscription info, feature flags, daily quests
 * and a cosmetics shop. Each network method builds its request through AuthRequestAsync, which
 * needs a token, or PublicRequestAsync, which falls back to the anon key, then sends it through
 * one shared HttpClient. Failures come back as null, false, an empty collection or an outcome
 * record with a localized message, and are not thrown. The static MapClaim, MapPurchaseError,
 * MapEquipError, Catalogue and TierRank hold the status-code and filtering rules apart from the
 * HTTP calls. The instance keeps the last fetched balance and raises BalanceChanged when it stores
 * one.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

using Logiciel_Assistant_LOL.I18n;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Client for quests, balance and the cosmetics shop, backed by Supabase under the app's
/// signed-in identity; the server is the source of truth. The balance is mirrored locally
/// for display only.
/// </summary>
public class ForgeService
{
    private static readonly HttpClient _http = new();
    /// <summary>
    /// Case-insensitive matching also lets properties bind when the server's casing differs from
    /// the JsonPropertyName names.
    /// </summary>
    private static readonly JsonSerializerOptions _json = new() { PropertyNameCaseInsensitive = true };

    private readonly string _supabaseUrl;
    private readonly string _anonKey;
    private readonly SupabaseAuthService _auth;

    /// <summary>The most recently constructed instance.</summary>
    public static ForgeService? Instance { get; private set; }

    /// <summary>
    /// Process-wide refresh hook: raised after a sign-in/out so open pages can refresh
    /// their identity UI without polling.
    /// </summary>
    public event Action? SessionChanged;

    /// <summary>
    /// Handlers run synchronously on the caller's thread, and an exception from a handler reaches
    /// the caller.
    /// </summary>
    public void RaiseSessionChanged() => SessionChanged?.Invoke();

    public ForgeService(string supabaseUrl, string anonKey, SupabaseAuthService auth)
    {
        // Removing the trailing slash keeps the "/rest/v1/..." and "/functions/v1/..."
        // concatenations below from producing a double slash.
        _supabaseUrl = supabaseUrl.TrimEnd('/');
        _anonKey = anonKey;
        _auth = auth;
        // Each construction replaces Instance, and handlers subscribed to an earlier instance stay
        // attached to that object.
        Instance = this;
    }

    /// <summary>
    /// Null until the first successful RefreshBalanceAsync; a failed refresh leaves the previous
    /// value in place.
    /// </summary>
    public int? Balance { get; private set; }
    /// <summary>
    /// Raised only by a successful RefreshBalanceAsync, with the stored value, even when it equals
    /// the old one.
    /// </summary>
    public event Action<int>? BalanceChanged;

    /// <summary>
    /// A null result means no usable token; callers treat it as signed out and send nothing.
    /// </summary>
    private async Task<HttpRequestMessage?> AuthRequestAsync(HttpMethod method, string url)
    {
        var token = await _auth.GetValidAccessTokenAsync();
        // Both a null token and an empty token count as signed out.
        if (string.IsNullOrEmpty(token)) return null;
        var req = new HttpRequestMessage(method, url);
        req.Headers.Add("apikey", _anonKey);
        req.Headers.Add("Authorization", $"Bearer {token}");
        return req;
    }

    /// <summary>POST get_balance(). Null when signed out or on failure.</summary>
    public async Task<int?> RefreshBalanceAsync()
    {
        try
        {
            using var req = await AuthRequestAsync(HttpMethod.Post, $"{_supabaseUrl}/rest/v1/rpc/get_balance");
            if (req is null) return null;
            // get_balance takes no arguments, so the RPC call carries an empty JSON object as its
            // body.
            req.Content = new StringContent("{}", Encoding.UTF8, "application/json");
            var res = await _http.SendAsync(req);
            var body = await res.Content.ReadAsStringAsync();
            if (!res.IsSuccessStatusCode) return null;
            using var doc = JsonDocument.Parse(body);
            // A numeric root is stored as it is, so 42 gives 42. Any other root, such as JSON
            // null, gives 0, which is still stored and announced.
            var balance = doc.RootElement.ValueKind == JsonValueKind.Number ? (int)doc.RootElement.GetInt64() : 0;
            Balance = balance;
            BalanceChanged?.Invoke(balance);
            return balance;
        }
        catch (Exception)
        {
            // Any exception, including a parse error, returns null and leaves Balance and its
            // subscribers untouched.
            return null;
        }
    }

    /// <summary>
    /// Membership tier and subscription end of the signed-in user, from their profile row
    /// (profiles, read under RLS). Null when signed out or on failure.
    /// </summary>
    public async Task<(string? Tier, DateTime? EndsOn)?> GetSubscriptionAsync()
    {
        try
        {
            // The user id is escaped so it stays a single query value, and limit=1 caps the result
            // at one profile row.
            using var req = await AuthRequestAsync(HttpMethod.Get, $"{_supabaseUrl}/rest/v1/profiles?select=tier,subscription_ends_at&id=eq.{Uri.EscapeDataString(_auth.CurrentUser?.Id ?? "")}&limit=1");
            if (req is null) return null;
            var res = await _http.SendAsync(req);
            if (!res.IsSuccessStatusCode) return null;
            using var doc = JsonDocument.Parse(await res.Content.ReadAsStringAsync());
            // A non-array root or an empty array returns null, the same as being signed out.
            if (doc.RootElement.ValueKind != JsonValueKind.Array || doc.RootElement.GetArrayLength() == 0) return null;
            var row = doc.RootElement[0];
            // A missing or non-string tier becomes null without discarding the row.
            string? tier = row.TryGetProperty("tier", out var t) && t.ValueKind == JsonValueKind.String ? t.GetString() : null;
            // The timestamp is parsed with invariant culture, normalized to UTC, then shown in
            // local time. If it is missing or unparsable, EndsOn is null but the tier is still
            // returned.
            DateTime? endsOn = row.TryGetProperty("subscription_ends_at", out var e) && e.ValueKind == JsonValueKind.String
                && DateTime.TryParse(e.GetString(), System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.AdjustToUniversal, out var end) ? end.ToLocalTime() : null;
            return (tier, endsOn);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Today's quest board with progress. Null when signed out or on failure.</summary>
    public async Task<QuestStatus?> GetQuestStatusAsync()
    {
        try
        {
            using var req = await AuthRequestAsync(HttpMethod.Get, $"{_supabaseUrl}/functions/v1/quest-status");
            if (req is null) return null;
            var res = await _http.SendAsync(req);
            var body = await res.Content.ReadAsStringAsync();
            // A malformed body throws and is caught below; a literal JSON null deserializes to
            // null.
            return res.IsSuccessStatusCode ? JsonSerializer.Deserialize<QuestStatus>(body, _json) : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>quest-claim. Maps server status/message to a friendly outcome.</summary>
    public async Task<ClaimOutcome> ClaimQuestAsync(string questSlug)
    {
        try
        {
            using var req = await AuthRequestAsync(HttpMethod.Post, $"{_supabaseUrl}/functions/v1/quest-claim");
            // Field order is Success, Capped, Reward, Error, NoRiotLink.
            if (req is null) return new ClaimOutcome(false, false, 0, E.NotSignedIn, false);
            req.Content = new StringContent(JsonSerializer.Serialize(new { quest_slug = questSlug }), Encoding.UTF8, "application/json");
            var res = await _http.SendAsync(req);
            var body = await res.Content.ReadAsStringAsync();
            // The status and body go to the static MapClaim, so the mapping rules can be exercised
            // without a network call.
            return MapClaim(res.IsSuccessStatusCode, (int)res.StatusCode, body);
        }
        catch (Exception)
        {
            // This also catches a malformed success body, because MapClaim's success branch
            // deserializes without its own try.
            return new ClaimOutcome(false, false, 0, E.Network, false);
        }
    }

    /// <summary>quest-claim response → outcome (daily cap, or the status/error of a refusal).</summary>
    internal static ClaimOutcome MapClaim(bool success, int code, string body)
    {
        if (success)
        {
            var ok = JsonSerializer.Deserialize<ClaimResponse>(body, _json);
            // A capped claim succeeded over HTTP, but it is reported as not successful, with
            // Capped set and no reward.
            if (ok?.Capped == true) return new ClaimOutcome(false, true, 0, E.ClaimCapped, false);
            // A missing reward field, or a body of JSON null, yields a successful claim worth 0.
            return new ClaimOutcome(true, false, ok?.Reward ?? 0, null, false);
        }

        var serverError = "";
        // The error text is read leniently; a non-JSON body leaves it empty, so only the status
        // code decides.
        try { serverError = JsonSerializer.Deserialize<ErrorResponse>(body, _json)?.Error ?? ""; }
        catch { /* non-JSON error body */ }
        // True when the server's error text mentions "riot" in any letter case.
        var riot = serverError.Contains("Riot", StringComparison.OrdinalIgnoreCase) || serverError.Contains("riot", StringComparison.Ordinal);
        // For example, 403 with {"error":"Link your Riot account"} maps to ClaimNeedRiot, 403 with
        // other text maps to ClaimQuestsDisabled, and 500 maps to ClaimFailed.
        var err = code switch
        {
            409 => E.ClaimAlreadyToday,
            404 => E.ClaimUnknownQuest,
            429 => E.ClaimTooManyRequests,
            400 => E.ClaimConditionUnmet,
            403 => riot ? E.ClaimNeedRiot : E.ClaimQuestsDisabled,
            _ => E.ClaimFailed
        };
        // NoRiotLink is set only for a 403 whose text mentions Riot; a mention under any other
        // code does not change the message.
        return new ClaimOutcome(false, false, 0, err, code == 403 && riot);
    }

    /// <summary>app_settings flag read with the signed-in identity. Fails closed by returning false.</summary>
    public Task<bool> GetQuestsEnabledAsync() => GetAppFlagAsync("quests_enabled");

    public Task<bool> GetShopEnabledAsync() => GetAppFlagAsync("shop_enabled");

    /// <summary>
    /// The first array element that has a "value" property decides the flag. It must be the JSON
    /// string "true": a JSON boolean makes GetString throw, and the catch turns that into false, as
    /// does a non-array root.
    /// </summary>
    private async Task<bool> GetAppFlagAsync(string key)
    {
        try
        {
            using var req = await AuthRequestAsync(HttpMethod.Get, $"{_supabaseUrl}/rest/v1/app_settings?key=eq.{key}&select=value");
            if (req is null) return false;
            var res = await _http.SendAsync(req);
            if (!res.IsSuccessStatusCode) return false;
            using var doc = JsonDocument.Parse(await res.Content.ReadAsStringAsync());
            foreach (var el in doc.RootElement.EnumerateArray())
                if (el.TryGetProperty("value", out var v)) return v.GetString() == "true";
            // No matching row means the feature is off.
            return false;
        }
        catch { return false; }
    }

    /// <summary>
    /// Unlike AuthRequestAsync, this never returns null: signed-out callers send the anon key as
    /// the bearer, so public tables stay readable.
    /// </summary>
    private async Task<HttpRequestMessage> PublicRequestAsync(HttpMethod method, string url)
    {
        var token = await _auth.GetValidAccessTokenAsync();
        var req = new HttpRequestMessage(method, url);
        req.Headers.Add("apikey", _anonKey);
        req.Headers.Add("Authorization", $"Bearer {token ?? _anonKey}");
        return req;
    }

    /// <summary>
    /// Matching is case-sensitive, and every other value ranks 0, including "common" and null.
    /// Legendary therefore sorts before rare, and rare before everything else.
    /// </summary>
    internal static int TierRank(string r) => r switch { "legendary" => 2, "rare" => 1, _ => 0 };

    /// <summary>Active catalogue from the cosmetics table, filtered to its availability window and sorted by tier then price.</summary>
    public async Task<List<Cosmetic>> GetCosmeticsAsync()
    {
        try
        {
            // The server filters only on is_active; the availability window is checked locally in
            // Catalogue.
            using var req = await PublicRequestAsync(HttpMethod.Get, $"{_supabaseUrl}/rest/v1/cosmetics?select=id,slug,type,name,description,rarity,price_scales,image_url,available_from,available_until,is_active&is_active=eq.true");
            var res = await _http.SendAsync(req);
            // A failed request returns an empty list, which callers cannot tell apart from an
            // empty shop.
            if (!res.IsSuccessStatusCode) return [];
            var list = JsonSerializer.Deserialize<List<Cosmetic>>(await res.Content.ReadAsStringAsync(), _json) ?? [];
            return Catalogue(list, DateTime.UtcNow);
        }
        catch (Exception) { return []; }
    }

    /// <summary>
    /// Each bound is converted to UTC before comparing, so now must be UTC. Bounds are inclusive
    /// and a null bound is open. With now at 12:00 UTC, an item ending at 12:00 is kept and one
    /// starting at 12:01 is dropped. Sorting gives, for example, legendary 500, rare 100, rare 300,
    /// then common 50.
    /// </summary>
    internal static List<Cosmetic> Catalogue(List<Cosmetic> list, DateTime now) =>
        list.Where(c => (!c.AvailableFrom.HasValue || c.AvailableFrom.Value.ToUniversalTime() <= now) && (!c.AvailableUntil.HasValue || c.AvailableUntil.Value.ToUniversalTime() >= now))
            .OrderByDescending(c => TierRank(c.Rarity)).ThenBy(c => c.PriceScales).ToList();

    /// <summary>Owned cosmetic ids for the signed-in user (empty when signed out).</summary>
    public async Task<HashSet<long>> GetOwnedCosmeticIdsAsync()
    {
        // Created before the try, so a failure partway through the loop returns the ids already
        // collected.
        var owned = new HashSet<long>();
        try
        {
            // The query has no user filter; the set holds whatever rows the server returns for
            // this token.
            using var req = await AuthRequestAsync(HttpMethod.Get, $"{_supabaseUrl}/rest/v1/user_cosmetics?select=cosmetic_id");
            if (req is null) return owned;
            var res = await _http.SendAsync(req);
            if (!res.IsSuccessStatusCode) return owned;
            using var doc = JsonDocument.Parse(await res.Content.ReadAsStringAsync());
            // Rows without cosmetic_id are skipped, and repeated ids collapse into one entry.
            foreach (var el in doc.RootElement.EnumerateArray())
                if (el.TryGetProperty("cosmetic_id", out var v)) owned.Add(v.GetInt64());
        }
        catch { }
        return owned;
    }

    /// <summary>Buy via the shop-purchase edge function. Maps the status code to a friendly outcome.</summary>
    public async Task<PurchaseOutcome> PurchaseCosmeticAsync(long cosmeticId)
    {
        try
        {
            using var req = await AuthRequestAsync(HttpMethod.Post, $"{_supabaseUrl}/functions/v1/shop-purchase");
            if (req is null) return new PurchaseOutcome(false, E.NotSignedIn);
            req.Content = new StringContent(JsonSerializer.Serialize(new { cosmetic_id = cosmeticId }), Encoding.UTF8, "application/json");
            var res = await _http.SendAsync(req);
            // A purchase does not refresh Balance; it keeps the old value until
            // RefreshBalanceAsync runs again.
            if (res.IsSuccessStatusCode) return new PurchaseOutcome(true, null);
            // Only the status code is used; the error body is never read.
            return MapPurchaseError((int)res.StatusCode);
        }
        catch (Exception)
        {
            return new PurchaseOutcome(false, E.Network);
        }
    }

    internal static PurchaseOutcome MapPurchaseError(int code)
    {
        // For example, 402 maps to BuyInsufficient and 500 maps to BuyFailed.
        var err = code switch
        {
            402 => E.BuyInsufficient,
            409 => E.BuyAlreadyOwned,
            404 => E.BuyUnavailable,
            403 => E.BuyShopClosed,
            _ => E.BuyFailed
        };
        return new PurchaseOutcome(false, err);
    }

    /// <summary>Owned inventory with equipped state (empty when signed out or on failure).</summary>
    public async Task<List<OwnedCosmetic>> GetInventoryAsync()
    {
        try
        {
            // The embedded cosmetics(...) select returns the joined catalogue fields as a nested
            // object, which binds to OwnedCosmetic.Cosmetic; rows come back grouped by cosmetic
            // type.
            using var req = await AuthRequestAsync(HttpMethod.Get, $"{_supabaseUrl}/rest/v1/user_cosmetics?select=id,cosmetic_id,cosmetic_type,is_equipped,cosmetics(slug,name,type,rarity,image_url)&order=cosmetic_type.asc");
            if (req is null) return [];
            var res = await _http.SendAsync(req);
            if (!res.IsSuccessStatusCode) return [];
            return JsonSerializer.Deserialize<List<OwnedCosmetic>>(await res.Content.ReadAsStringAsync(), _json) ?? [];
        }
        catch (Exception) { return []; }
    }

    /// <summary>Equip/unequip via the dedicated RPCs. Badge-limit refusals map to a dedicated outcome.</summary>
    public async Task<EquipOutcome> SetEquipAsync(long cosmeticId, bool equip)
    {
        try
        {
            // Both RPCs take the same p_cosmetic_id argument, so only the endpoint name changes
            // with the equip flag.
            var rpc = equip ? "equip_cosmetic" : "unequip_cosmetic";
            using var req = await AuthRequestAsync(HttpMethod.Post, $"{_supabaseUrl}/rest/v1/rpc/{rpc}");
            if (req is null) return new EquipOutcome(false, false, E.NotSignedIn);
            req.Content = new StringContent(System.Text.Json.JsonSerializer.Serialize(new { p_cosmetic_id = cosmeticId }), Encoding.UTF8, "application/json");
            var res = await _http.SendAsync(req);
            if (res.IsSuccessStatusCode) return new EquipOutcome(true, false, null);
            // Failures are told apart by the response body alone, not by the status code.
            return MapEquipError(await res.Content.ReadAsStringAsync());
        }
        catch (Exception)
        {
            return new EquipOutcome(false, false, E.Network);
        }
    }

    internal static EquipOutcome MapEquipError(string body)
    {
        // An exact, case-sensitive substring match: a body containing badge_limit_reached sets
        // LimitReached and uses the BadgeLimit text, and any other body gives EquipFailed.
        var limit = body.Contains("badge_limit_reached", StringComparison.Ordinal);
        var msg = limit ? Loc.I.T.Light.Equipment.BadgeLimit : E.EquipFailed;
        return new EquipOutcome(false, limit, msg);
    }

    /// <summary>
    /// EarnedToday and Cap default to 0 when absent, while a missing streak stays null.
    /// </summary>
    public class QuestStatus
    {
        [JsonPropertyName("day")] public string? Day { get; set; }
        [JsonPropertyName("streak")] public int? Streak { get; set; }
        [JsonPropertyName("earned_today")] public int EarnedToday { get; set; }
        [JsonPropertyName("cap")] public int Cap { get; set; }
        [JsonPropertyName("quests")] public List<Quest> Quests { get; set; } = [];
    }

    public class Quest
    {
        [JsonPropertyName("slug")] public string Slug { get; set; } = "";
        [JsonPropertyName("name")] public string Name { get; set; } = "";
        [JsonPropertyName("category")] public string Category { get; set; } = "";
        [JsonPropertyName("reward")] public int Reward { get; set; }
        [JsonPropertyName("completed_today")] public bool CompletedToday { get; set; }
        /// <summary>
        /// Null when the server sends no progress for the quest.
        /// </summary>
        [JsonPropertyName("progress")] public Progress? Progress { get; set; }
    }

    public class Progress
    {
        [JsonPropertyName("current")] public int Current { get; set; }
        [JsonPropertyName("target")] public int Target { get; set; }
    }

    public class Cosmetic
    {
        [JsonPropertyName("id")] public long Id { get; set; }
        [JsonPropertyName("slug")] public string Slug { get; set; } = "";
        [JsonPropertyName("type")] public string Type { get; set; } = "";
        [JsonPropertyName("name")] public string Name { get; set; } = "";
        [JsonPropertyName("description")] public string? Description { get; set; }
        /// <summary>
        /// Defaults to "common" when the field is missing, which TierRank places last.
        /// </summary>
        [JsonPropertyName("rarity")] public string Rarity { get; set; } = "common";
        [JsonPropertyName("price_scales")] public int PriceScales { get; set; }
        [JsonPropertyName("image_url")] public string? ImageUrl { get; set; }
        /// <summary>
        /// A null AvailableFrom or AvailableUntil leaves that side of the availability window open.
        /// </summary>
        [JsonPropertyName("available_from")] public DateTime? AvailableFrom { get; set; }
        [JsonPropertyName("available_until")] public DateTime? AvailableUntil { get; set; }
        [JsonPropertyName("is_active")] public bool IsActive { get; set; }
    }

    public class OwnedCosmetic
    {
        [JsonPropertyName("id")] public long Id { get; set; }
        [JsonPropertyName("cosmetic_id")] public long CosmeticId { get; set; }
        [JsonPropertyName("cosmetic_type")] public string CosmeticType { get; set; } = "";
        [JsonPropertyName("is_equipped")] public bool IsEquipped { get; set; }
        /// <summary>
        /// Filled from the embedded cosmetics object that the inventory query selects.
        /// </summary>
        [JsonPropertyName("cosmetics")] public CosmeticRef? Cosmetic { get; set; }
    }

    public class CosmeticRef
    {
        [JsonPropertyName("slug")] public string Slug { get; set; } = "";
        [JsonPropertyName("name")] public string Name { get; set; } = "";
        [JsonPropertyName("type")] public string Type { get; set; } = "";
        [JsonPropertyName("rarity")] public string Rarity { get; set; } = "common";
        [JsonPropertyName("image_url")] public string? ImageUrl { get; set; }
    }

    /// <summary>
    /// Resolved through Loc.I on every access, so messages use the language active when the outcome
    /// is built.
    /// </summary>
    private static ForgeErrorsDict E => Loc.I.T.Light.ForgeErrors;

    /// <summary>
    /// MapClaim reads only Capped and Reward from this response.
    /// </summary>
    private class ClaimResponse
    {
        [JsonPropertyName("success")] public bool Success { get; set; }
        [JsonPropertyName("capped")] public bool Capped { get; set; }
        [JsonPropertyName("reward")] public int Reward { get; set; }
        [JsonPropertyName("quest_name")] public string? QuestName { get; set; }
    }

    private class ErrorResponse
    {
        [JsonPropertyName("error")] public string? Error { get; set; }
    }
}

/// <summary>
/// Outcome records returned by the quest-claim, purchase and equip calls; Error carries a localized
/// message or null on success.
/// </summary>
public record ClaimOutcome(bool Success, bool Capped, int Reward, string? Error, bool NoRiotLink);
public record PurchaseOutcome(bool Success, string? Error);
public record EquipOutcome(bool Success, bool LimitReached, string? Error);
