using System.Windows.Input;

namespace Logiciel_Assistant_LOL.Services;

/// <summary>Touches proposées pour rouvrir la boutique en jeu (masque de l'overlay) ; Insert par défaut.</summary>
public static class ShopHotkey
{
    public static readonly Key[] Choices = { Key.Insert, Key.P, Key.Home, Key.End, Key.Delete, Key.PageUp, Key.PageDown };
}

/// <summary>Touches proposées pour le détail des diffs d'or du tableau des scores ; Tab par défaut.</summary>
public static class GoldDiffHotkey
{
    public static readonly Key[] Choices = { Key.Tab, Key.CapsLock, Key.OemTilde };
}
