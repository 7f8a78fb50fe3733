using System.Text.Json;
using Logiciel_Assistant_LOL.Models;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>
/// Patch notes de l'onglet Patch Notes : les patchs publiés viennent du backend Wyrm
/// (fonction "patch-notes", lecture publique), la version Data Dragon sert aux icônes.
/// </summary>
public static class PatchNotesService
{
    private const string FN = "patch-notes";

    /// <summary>Dernière version Data Dragon (premier élément de versions.json).</summary>
    public static Task<string> GetDDragonVersionAsync() => LiveGameService.GetVersion();

    /// <summary>
    /// Patchs publiés, du plus récent au plus ancien (ordre du backend). Liste vide si le
    /// backend n'est pas configuré ou ne répond pas.
    /// </summary>
    public static async Task<List<PatchNote>> LoadPatchesAsync()
    {
        var backend = WyrmBackendService.Instance;
        if (backend is null) return new List<PatchNote>();

        var (status, body) = await backend.GetFunctionRawAsync(FN, new Dictionary<string, string>(), requiresAuth: false);
        return status == 200 ? ParsePatches(body) : new List<PatchNote>();
    }

    /// <summary>Corps du backend (tableau de patchs) → modèles ; tout autre corps donne une liste vide.</summary>
    internal static List<PatchNote> ParsePatches(JsonElement? body)
    {
        if (body is not { ValueKind: JsonValueKind.Array } array) return new List<PatchNote>();
        return array.Deserialize<List<PatchNote>>() ?? new List<PatchNote>();
    }

    /// <summary>Type d'un changement ramené à buff / nerf / ajustement / refonte.</summary>
    public static string NormalizeType(string? type) => (type ?? "").Trim().ToLowerInvariant() switch
    {
        "buff" => "buff",
        "nerf" => "nerf",
        "refonte" or "rework" => "refonte",
        _ => "ajustement"
    };
}
