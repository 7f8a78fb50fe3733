/*
 * Builds the cosmetics shop tab: a tab loader runs LoadCoreAsync, which fetches the shop-open
 * flag, the catalogue and the owned cosmetic ids together, then rebuilds the grid of cards. Each
 * card is built in code and captures its own state; its buy button calls the purchase service and
 * updates only that card. The shop flag and the owned set are fields shared between the load and
 * every card's click handler, and a reload replaces them and rebuilds all cards.
 */
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Services;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace Logiciel_Assistant_LOL.Views;

public partial class ShopTab : UserControl
{
    public ShopTab()
    {
        InitializeComponent();
        // Set once here, since the banner text does not depend on the loaded data.
        ClosedText.Text = Loc.I.T.Light.Shop.Closed;
        _loader = new TabLoader(this, LoadCoreAsync,
            (p, ex) => TabLoaderUi.RenderStandard(p, ex, LoadingText, RetryBtn, MainScroll,
                Loc.I.T.Light.Shop.Loading),
            // L'écran "serveur indisponible" du chargeur d'onglet affiche aussi les
            // logs (WyrmForge en diagnostic) — sinon on atterrit sur un écran d'erreur
            // muet, sans rien à partager pour qu'on diagnostique l'origine du blocage.
            showLogsOnUnavailable: true);
    }

    /// <summary>
    /// The retry button runs the same load path as the first display, so the grid is cleared and
    /// rebuilt.
    /// </summary>
    private void RetryBtn_Click(object sender, RoutedEventArgs e) => _loader.Reload();

    private readonly TabLoader _loader;

    /// <summary>
    /// Read by each buy button at click time as well as when the card is built.
    /// </summary>
    private bool _shopEnabled;
    /// <summary>
    /// Replaced as a whole on each load; a successful purchase adds the id so the set matches what
    /// the cards show.
    /// </summary>
    private HashSet<long> _owned = [];

    private async Task LoadCoreAsync(CancellationToken ct)
    {
        var forge = ForgeService.Instance;
        if (forge is null)
        {
            // Shows the message in place of the grid and returns without touching the flag or the
            // owned set.
            ShowMessage(Loc.I.T.Light.Shop.Unavailable);
            return;
        }

        // The three requests are started before any await so they run at the same time rather than
        // one after another.
        var flagTask = forge.GetShopEnabledAsync();
        var catTask = forge.GetCosmeticsAsync();
        var ownedTask = forge.GetOwnedCosmeticIdsAsync();
        // WaitAsync only stops this wait on cancellation; the requests themselves keep running. If
        // any request faults, WhenAll rethrows here and no field or UI element below is updated.
        await Task.WhenAll(flagTask, catTask, ownedTask).WaitAsync(ct);

        // Reading Result is non-blocking here because WhenAll has already completed all three
        // tasks.
        _shopEnabled = flagTask.Result;
        _owned = ownedTask.Result;
        var cosmetics = catTask.Result;

        // A closed shop still shows its cards; only the banner appears, and the buy buttons are
        // disabled in BuildCard.
        ClosedBanner.Visibility  = _shopEnabled ? Visibility.Collapsed : Visibility.Visible;

        BuildGrid(cosmetics);
        LoadingText.Visibility   = Visibility.Collapsed;
        MainScroll.Visibility    = Visibility.Visible;
    }

    private void ShowMessage(string text)
    {
        LoadingText.Text       = text;
        LoadingText.Visibility = Visibility.Visible;
        MainScroll.Visibility  = Visibility.Collapsed;
    }

    private void BuildGrid(List<ForgeService.Cosmetic> cosmetics)
    {
        // Clearing first keeps a reload from adding a second copy of every card.
        ShopGrid.Children.Clear();

        // An empty catalogue gets a single muted message instead of an empty grid, and no cards
        // are built.
        if (cosmetics.Count == 0)
        {
            ShopGrid.Children.Add(new TextBlock
            {
                Text       = Loc.I.T.Light.Shop.Empty,
                Foreground = (Brush)FindResource("TextMutedBrush"),
                FontFamily = new FontFamily("Segoe UI"),
                FontSize   = 14,
                Margin     = new Thickness(0, 30, 0, 0)
            });
            return;
        }

        foreach (var c in cosmetics)
            ShopGrid.Children.Add(BuildCard(c));
    }

    /// <summary>
    /// Returns one self-contained card; its buy handler closes over the local owned flag and the
    /// card's own controls, so a purchase changes that card only.
    /// </summary>
    private Border BuildCard(ForgeService.Cosmetic c)
    {
        var rarityColor = RarityColor(c.Rarity);
        // Copied into a local so the click handler can flip it after a purchase without reading
        // the set again.
        bool owned      = _owned.Contains(c.Id);

        var card = new Border
        {
            Width            = 200,
            Background       = new SolidColorBrush(Color.FromRgb(15, 5, 40)),
            BorderBrush      = owned ? (Brush)FindResource("GreenBrush") : (Brush)FindResource("BorderColor"),
            BorderThickness  = new Thickness(1),
            CornerRadius     = new CornerRadius(10),
            Margin           = new Thickness(0, 0, 12, 12),
            Padding          = new Thickness(14)
        };

        var sp = new StackPanel();

        var previewBorder = new Border
        {
            Height          = 150,
            CornerRadius    = new CornerRadius(8),
            Background      = new SolidColorBrush(Color.FromRgb(26, 5, 53)),
            ClipToBounds    = true,
            Margin          = new Thickness(0, 0, 0, 10)
        };
        var dragon = new TextBlock
        {
            Text                = "🐉",
            FontSize            = 40,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment   = VerticalAlignment.Center,
        };
        // L'Image est en SUPERPOSITION au-dessus du dragon ("🐉" = repli de cosmétique
        // sans image), sa visibilité est pilotée par CosmeticImageLoader.
        var image = new Image
        {
            Stretch    = Stretch.UniformToFill,
            Visibility = Visibility.Collapsed,
        };
        var loaderGrid = new Grid();
        loaderGrid.Children.Add(dragon);
        // Added after the dragon so the image is drawn on top of it in the same grid cell.
        loaderGrid.Children.Add(image);
        previewBorder.Child = loaderGrid;

        // Without a URL the image stays collapsed and only the dragon placeholder is visible.
        if (!string.IsNullOrEmpty(c.ImageUrl))
            CosmeticImageLoader.Load(image, dragon, c.ImageUrl);
        sp.Children.Add(previewBorder);

        var badgesPanel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 4) };

        var rarityBadge = new Border
        {
            Background    = new SolidColorBrush(Color.FromArgb(34, rarityColor.R, rarityColor.G, rarityColor.B)),
            CornerRadius  = new CornerRadius(4),
            Padding       = new Thickness(6, 2, 6, 2),
            Margin        = new Thickness(0, 0, 6, 0),
            Child = new TextBlock
            {
                Text       = RarityLabel(c.Rarity),
                Foreground = new SolidColorBrush(rarityColor),
                FontSize   = 10,
                FontWeight = System.Windows.FontWeights.Bold,
                FontFamily = new FontFamily("Segoe UI")
            }
        };
        badgesPanel.Children.Add(rarityBadge);

        badgesPanel.Children.Add(new TextBlock
        {
            Text       = TypeLabel(c.Type),
            Foreground = (Brush)FindResource("TextDimBrush"),
            FontSize   = 10,
            FontFamily = new FontFamily("Segoe UI"),
            VerticalAlignment = VerticalAlignment.Center
        });
        sp.Children.Add(badgesPanel);

        sp.Children.Add(new TextBlock
        {
            Text         = c.Name,
            Foreground   = (Brush)FindResource("TextBrush"),
            FontSize     = 14,
            FontWeight   = System.Windows.FontWeights.SemiBold,
            FontFamily   = new FontFamily("Segoe UI"),
            TextWrapping = TextWrapping.Wrap
        });

        if (!string.IsNullOrWhiteSpace(c.Description))
        {
            sp.Children.Add(new TextBlock
            {
                Text         = c.Description,
                Foreground   = (Brush)FindResource("TextMutedBrush"),
                FontSize     = 12,
                FontFamily   = new FontFamily("Segoe UI"),
                TextWrapping = TextWrapping.Wrap,
                Margin       = new Thickness(0, 3, 0, 0)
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

        var bottomGrid = new Grid { Margin = new Thickness(0, 10, 0, 0) };
        bottomGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        bottomGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var priceTxt = new TextBlock
        {
            Text       = string.Format(Loc.I.Culture, "{0:N0} 🐉", c.PriceScales),
            Foreground = (Brush)FindResource("AccentGoldBright"),
            FontSize   = 14,
            FontWeight = System.Windows.FontWeights.Bold,
            FontFamily = new FontFamily("Segoe UI"),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(priceTxt, 0);
        bottomGrid.Children.Add(priceTxt);

        var buyBtn = new Button
        {
            Content             = owned ? Loc.I.T.Light.Shop.Owned : Loc.I.T.Light.Shop.Buy,
            Style               = (Style)FindResource(owned ? "GreenBtn" : "PrimaryBtn"),
            IsEnabled           = !owned && _shopEnabled,
            VerticalAlignment   = VerticalAlignment.Center
        };
        Grid.SetColumn(buyBtn, 1);

        buyBtn.Click += async (_, _) =>
        {
            // Repeats the enabled rule in case the handler fires while the card is already owned
            // or the shop flag is off.
            if (owned || !_shopEnabled) return;
            // Disabling before the await keeps a second click from sending a duplicate purchase
            // while the request is pending.
            buyBtn.IsEnabled     = false;
            buyBtn.Content       = Loc.I.T.Light.Shop.Buying;
            errorTxt.Visibility  = Visibility.Collapsed;

            var outcome = await ForgeService.Instance.PurchaseCosmeticAsync(c.Id);
            if (outcome.Success)
            {
                // Updating the captured local and the shared set together keeps this card and the
                // set in agreement until the next reload.
                owned                = true;
                _owned.Add(c.Id);
                buyBtn.Content       = Loc.I.T.Light.Shop.Owned;
                buyBtn.Style         = (Style)FindResource("GreenBtn");
                buyBtn.IsEnabled     = false;
                card.BorderBrush     = (Brush)FindResource("GreenBrush");
                // The balance refresh is not awaited, so the card shows as owned right away.
                _ = ForgeService.Instance.RefreshBalanceAsync();
            }
            else
            {
                // Falls back to the generic message when the outcome carries no error text.
                errorTxt.Text       = outcome.Error ?? Loc.I.T.Light.Shop.GenericError;
                errorTxt.Visibility = Visibility.Visible;
                buyBtn.Content      = Loc.I.T.Light.Shop.Buy;
                // Re-enabled only if the shop is still open, so the user can retry after an error.
                buyBtn.IsEnabled    = _shopEnabled;
            }
        };

        bottomGrid.Children.Add(buyBtn);
        sp.Children.Add(bottomGrid);

        card.Child = sp;
        return card;
    }

    /// <summary>
    /// Any rarity other than legendary or rare, including an unknown string, gets the grey colour.
    /// </summary>
    private static Color RarityColor(string rarity) => rarity switch
    {
        "legendary" => Color.FromRgb(239, 159, 39),
        "rare"      => Color.FromRgb(127, 119, 221),
        _           => Color.FromRgb(161, 161, 170)
    };

    private static string RarityLabel(string rarity) => Loc.I.T.Light.Shop.Rarity.Label(rarity);

    public static string TypeLabel(string type) => Loc.I.T.Light.Shop.Types.Label(type);
}
