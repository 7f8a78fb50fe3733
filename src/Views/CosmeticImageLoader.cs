using System.Windows;
using System.Windows.Controls;

namespace Logiciel_Assistant_LOL.Views;

/// <summary>
/// Charge l'image d'un cosmétique depuis son URL : l'Image s'affiche par-dessus le repli,
/// qui reprend sa place si le téléchargement ou le décodage échoue (même chargement que les
/// portraits de l'onglet Champions).
/// </summary>
public static class CosmeticImageLoader
{
    public static void Load(Image target, UIElement fallback, string url)
        => ChampionsTab.LoadImageAsync(target, fallback, url);
}
