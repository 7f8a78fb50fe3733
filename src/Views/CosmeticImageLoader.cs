using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Logiciel_Assistant_LOL.Views;

/// <summary>
/// Charge l'image d'un cosmétique depuis son URL : l'Image s'affiche par-dessus le repli,
/// qui reprend sa place si le téléchargement ou le décodage échoue.
/// </summary>
public static class CosmeticImageLoader
{
    public static void Load(Image target, UIElement fallback, string url)
    {
        try
        {
            var bmp = new BitmapImage();
            bmp.BeginInit();
            bmp.UriSource = new Uri(url);
            bmp.CreateOptions = BitmapCreateOptions.None;
            bmp.EndInit();
            bmp.DownloadFailed += (_, _) => ShowFallback(target, fallback);
            target.ImageFailed += (_, _) => ShowFallback(target, fallback);
            target.Source = bmp;
            target.Visibility = Visibility.Visible;
            fallback.Visibility = Visibility.Collapsed;
        }
        catch
        {
            ShowFallback(target, fallback);
        }
    }

    private static void ShowFallback(Image target, UIElement fallback)
    {
        target.Visibility = Visibility.Collapsed;
        fallback.Visibility = Visibility.Visible;
    }
}
