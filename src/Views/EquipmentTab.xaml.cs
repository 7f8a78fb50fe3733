using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Services;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace Logiciel_Assistant_LOL.Views;

/// <summary>Mon Équipement : l'inventaire de cosmétiques par type, équiper / retirer.</summary>
public partial class EquipmentTab : UserControl
{
    public EquipmentTab()
    {
        InitializeComponent();
        _loader = new TabLoader(this, LoadCoreAsync,
            (p, ex) => TabLoaderUi.RenderStandard(p, ex, LoadingText, RetryBtn, MainScroll,
                Loc.I.T.Light.Equipment.Loading));
    }

    private void RetryBtn_Click(object sender, RoutedEventArgs e) => _loader.Reload();

    private readonly TabLoader _loader;

    private async Task LoadCoreAsync(CancellationToken ct)
    {
        var forge = ForgeService.Instance;
        if (forge is null)
        {
            ShowMessage(Loc.I.T.Light.Shop.Unavailable);
            return;
        }
        if (App.Auth?.IsLoggedIn != true)
        {
            ShowMessage(Loc.I.T.Light.ForgeErrors.NotSignedIn);
            return;
        }

        // Solde affiché ailleurs (BalanceChanged) : rafraîchi à chaque ouverture.
        _ = forge.RefreshBalanceAsync();
        var inventory = await forge.GetInventoryAsync().WaitAsync(ct);
        if (inventory.Count == 0)
        {
            ShowMessage(Loc.I.T.Light.Equipment.Empty);
            return;
        }

        BuildList(inventory);
        LoadingText.Visibility = Visibility.Collapsed;
        MainScroll.Visibility  = Visibility.Visible;
    }

    private void ShowMessage(string text)
    {
        LoadingText.Text       = text;
        LoadingText.Visibility = Visibility.Visible;
        MainScroll.Visibility  = Visibility.Collapsed;
    }

    private void BuildList(List<ForgeService.OwnedCosmetic> inventory)
    {
        InventoryList.Children.Clear();
        foreach (var group in inventory.GroupBy(i => i.CosmeticType))
        {
            InventoryList.Children.Add(new TextBlock
            {
                Text       = Loc.I.T.Light.Shop.Types.LabelPlural(group.Key),
                Foreground = (Brush)FindResource("TextBrush"),
                FontSize   = 16,
                FontWeight = FontWeights.SemiBold,
                FontFamily = new FontFamily("Segoe UI"),
                Margin     = new Thickness(0, 0, 0, 8)
            });
            var wrap = new WrapPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 12) };
            foreach (var item in group)
                wrap.Children.Add(BuildCard(item));
            InventoryList.Children.Add(wrap);
        }
    }

    private Border BuildCard(ForgeService.OwnedCosmetic item)
    {
        var card = new Border
        {
            Width           = 170,
            Background      = new SolidColorBrush(Color.FromRgb(15, 5, 40)),
            BorderBrush     = item.IsEquipped ? (Brush)FindResource("GreenBrush") : (Brush)FindResource("BorderColor"),
            BorderThickness = new Thickness(1),
            CornerRadius    = new CornerRadius(10),
            Margin          = new Thickness(0, 0, 12, 12),
            Padding         = new Thickness(12)
        };
        var sp = new StackPanel();

        var dragon = new TextBlock
        {
            Text                = "🐉",
            FontSize            = 32,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment   = VerticalAlignment.Center,
        };
        var image = new Image { Stretch = Stretch.UniformToFill, Visibility = Visibility.Collapsed };
        var preview = new Grid { Height = 110, ClipToBounds = true, Margin = new Thickness(0, 0, 0, 8) };
        preview.Children.Add(dragon);
        preview.Children.Add(image);
        if (!string.IsNullOrEmpty(item.Cosmetic?.ImageUrl))
            CosmeticImageLoader.Load(image, dragon, item.Cosmetic.ImageUrl);
        sp.Children.Add(preview);

        sp.Children.Add(new TextBlock
        {
            Text         = item.Cosmetic?.Name ?? "",
            Foreground   = (Brush)FindResource("TextBrush"),
            FontSize     = 13,
            FontWeight   = FontWeights.SemiBold,
            FontFamily   = new FontFamily("Segoe UI"),
            TextWrapping = TextWrapping.Wrap
        });
        if (item.IsEquipped)
        {
            sp.Children.Add(new TextBlock
            {
                Text       = Loc.I.T.Light.Equipment.EquippedBadge,
                Foreground = (Brush)FindResource("GreenBrush"),
                FontSize   = 10,
                FontWeight = FontWeights.Bold,
                FontFamily = new FontFamily("Segoe UI"),
                Margin     = new Thickness(0, 3, 0, 0)
            });
        }

        var errorTxt = new TextBlock
        {
            Foreground   = (Brush)FindResource("RedBrush"),
            FontSize     = 11,
            FontFamily   = new FontFamily("Segoe UI"),
            TextWrapping = TextWrapping.Wrap,
            Margin       = new Thickness(0, 4, 0, 0),
            Visibility   = Visibility.Collapsed
        };
        sp.Children.Add(errorTxt);

        var btn = new Button
        {
            Content = item.IsEquipped ? Loc.I.T.Light.Equipment.Unequip : Loc.I.T.Light.Equipment.Equip,
            Style   = (Style)FindResource(item.IsEquipped ? "NeutralBtn" : "PrimaryBtn"),
            Margin  = new Thickness(0, 8, 0, 0)
        };
        btn.Click += async (_, _) =>
        {
            btn.IsEnabled       = false;
            errorTxt.Visibility = Visibility.Collapsed;
            var outcome = await ForgeService.Instance!.SetEquipAsync(item.CosmeticId, !item.IsEquipped);
            if (outcome.Success)
            {
                // L'état équipé vient du serveur (un seul avatar / cadre par type) : on relit l'inventaire.
                _loader.Reload();
                return;
            }
            errorTxt.Text       = outcome.Error ?? Loc.I.T.Light.Shop.GenericError;
            errorTxt.Visibility = Visibility.Visible;
            btn.IsEnabled       = true;
        };
        sp.Children.Add(btn);

        card.Child = sp;
        return card;
    }
}
