using System.Text.Json.Serialization;
using System.Windows;

namespace Logiciel_Assistant_LOL.Models;

public class PathStroke
{
    public List<Point> Points { get; set; } = new();
    /// <summary>
    /// Hex colour string; new strokes default to red with a thickness of 3.
    /// </summary>
    public string Color { get; set; } = "#FF0000"; // Rouge par défaut
    public double Thickness { get; set; } = 3.0;
}

public class PathElement
{
    public PathElementType Type { get; set; }
    public double X { get; set; }
    public double Y { get; set; }
    public bool HasSmite { get; set; }
    public string Label { get; set; } = "";
    /// <summary>
    /// -1 means the element has no step number yet.
    /// </summary>
    public int Order { get; set; } = -1; // Numéro d'étape pour le séquençage visuel
}

public class JunglePath
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = "";
    public string Champion { get; set; } = "";
    public string Side { get; set; } = "Blue"; // Blue, Red ou Center
    public string Creator { get; set; } = "";
    public List<PathElement> Elements { get; set; } = new();
    
    // Dessins à main levée sauvegardés
    public List<PathStroke> Strokes { get; set; } = new();

    public DateTime CreatedAt { get; set; } = DateTime.Now;
    
    // Sérialisé sous le nom JSON "IsFavorite"
    [JsonPropertyName("IsFavorite")] 
    public bool IsActive { get; set; } = false;
    
    public bool IsFromWorkshop { get; set; } = false;
    
    // Les champs de synchronisation multi-PC
    public bool IsSynced { get; set; } = false;
    public string? SyncedUserId { get; set; } = null;
    public DateTimeOffset? RemoteUpdatedAt { get; set; } = null;
}
