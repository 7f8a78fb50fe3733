/*
 * Defines a saved item build: named blocks of items, an optional rune page, and flags for
 * activation, workshop origin, priority and syncing. Each item carries its gold cost and the ids
 * of the items it builds from and into. RunePage checks that a page is fully filled before
 * ToSelectedPerkIds flattens it into a single list of perk ids.
 */
using System.Text.Json.Serialization;

namespace Logiciel_Assistant_LOL.Models;

// ---------------------------------------------------------
// SOUS-CLASSES
// ---------------------------------------------------------

public class BuildItem
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string IconUrl { get; set; } = "";
    public int Count { get; set; } = 1;
    
    public List<string> Tags { get; set; } = new();
    public Dictionary<string, double> Stats { get; set; } = new();
    public string Description { get; set; } = "";
    
    // NOUVEAUX CHAMPS POUR L'ARBRE RÉCURSIF
    public int Gold { get; set; }
    /// <summary>
    /// Ids of other items: the components this one is built from and, in Into, the items it builds
    /// into.
    /// </summary>
    public List<int> From { get; set; } = new();
    public List<int> Into { get; set; } = new(); // Facultatif, mais utile pour le Pruning inversé
}

public class BuildBlock
{
    /// <summary>
    /// Each new block gets its own random Guid, so blocks can be told apart even when their titles
    /// repeat.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Title { get; set; } = "Nouveau bloc";
    public List<BuildItem> Items { get; set; } = new();
}

public class RunePage
{
    // On utilise des DTO aplatis et exportables directement vers l'API Client LoL
    [JsonPropertyName("primary")]   public RunePrimary?   Primary   { get; set; }
    /// <summary>
    /// Zero counts as unset everywhere: a tree, keystone, perk or shard id of 0 keeps IsComplete
    /// false, as does a secondary tree equal to the primary one.
    /// </summary>
    [JsonPropertyName("secondary")] public RuneSecondary? Secondary { get; set; }
    [JsonPropertyName("shards")]    public List<int>?     Shards    { get; set; }

    /// <summary>
    /// Page exportable : arbre principal (keystone + 3 runes), arbre secondaire
    /// différent (2 runes) et 3 fragments, tous renseignés.
    /// </summary>
    [JsonIgnore]
    public bool IsComplete
        => Primary   is { Tree: > 0, Keystone: > 0, Perks.Count: 3 }
        && Primary.Perks.TrueForAll(p => p > 0)
        && Secondary is { Tree: > 0, Perks.Count: 2 }
        && Secondary.Perks.TrueForAll(p => p > 0)
        && Shards    is { Count: 3 }
        && Shards.TrueForAll(s => s > 0)
        && Primary.Tree != Secondary.Tree;

    /// <summary>
    /// Ordre des perks :
    /// keystone, 3 runes primaires, 2 runes secondaires, 3 fragments.
    /// </summary>
    public List<int> ToSelectedPerkIds()
    {
        // Checking completeness first guarantees Primary, Secondary and Shards are non-null with
        // 3, 2 and 3 entries, so the list built below always holds nine ids; an incomplete page
        // throws with a localized message instead.
        if (!IsComplete)
            throw new InvalidOperationException(
                Logiciel_Assistant_LOL.I18n.Loc.I.T.Builder.Runes.IncompleteExport);

        var perks = new List<int>(9) { Primary.Keystone };
        perks.AddRange(Primary.Perks);
        perks.AddRange(Secondary.Perks);
        perks.AddRange(Shards);
        return perks;
    }
}

public class RunePrimary
{
    [JsonPropertyName("tree")]     public int       Tree     { get; set; }
    [JsonPropertyName("keystone")] public int       Keystone { get; set; }
    [JsonPropertyName("perks")]    public List<int> Perks    { get; set; } = new();
}

public class RuneSecondary
{
    [JsonPropertyName("tree")]  public int       Tree  { get; set; }
    [JsonPropertyName("perks")] public List<int> Perks { get; set; } = new();
}

// ---------------------------------------------------------
// CLASSE PRINCIPALE : ItemBuild
// ---------------------------------------------------------

public class ItemBuild
{
    public Guid   Id        { get; set; } = Guid.NewGuid();
    public string Name      { get; set; } = "";
    public string Champion  { get; set; } = "";
    public string Creator   { get; set; } = "";
    
    public List<BuildBlock> Blocks { get; set; } = new();
    public DateTime CreatedAt { get; set; } = DateTime.Now;
    public bool IsActive { get; set; } = false;
    public bool IsFromWorkshop { get; set; } = false;
    public int Priority { get; set; } = 0;

    // null = aucune page incluse (champ absent du JSON)
    [JsonPropertyName("runes")]
    public RunePage? Runes { get; set; }

    public bool IsSynced { get; set; } = false;
    public DateTimeOffset? RemoteUpdatedAt { get; set; } = null;
}
