/*
 * Builds a scrollable patch-notes view entirely in code. A TabLoader runs LoadCoreAsync, which
 * gets the Data Dragon version and the patch list from PatchNotesService, fills the version combo
 * box and shows the first patch. ShowPatch rebuilds MainPanel from scratch for one PatchNote:
 * header, banner and counters, then highlights, champions, items, runes and system changes. Each
 * section is split into buff, nerf, ajustement and refonte groups of entry cards. Entry icons load
 * through WPF bitmaps with an initials fallback. Champion spell icons are fetched afterwards, per
 * champion, from Data Dragon JSON and assigned to Image controls that BuildEntryCard registered in
 * _spellImages, the state shared between the synchronous build and the asynchronous fetch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;
using Logiciel_Assistant_LOL.I18n;

namespace Logiciel_Assistant_LOL.Views
{
    public partial class PatchNotesTab : UserControl
    {
        /// <summary>
        /// One HttpClient shared by every instance of the tab; only FetchOneChampionSpellsAsync
        /// uses it, for the per-champion JSON requests.
        /// </summary>
        private static readonly HttpClient _ddragonHttp = new();

        // Couleurs des types de changements
        private static readonly System.Windows.Media.Color ColorBuff      = System.Windows.Media.Color.FromRgb(0x74, 0xd5, 0x8f);
        private static readonly System.Windows.Media.Color ColorNerf      = System.Windows.Media.Color.FromRgb(0xee, 0x7c, 0x6f);
        private static readonly System.Windows.Media.Color ColorRefonte   = System.Windows.Media.Color.FromRgb(0x9d, 0x8b, 0xf5);
        private static readonly System.Windows.Media.Color ColorAjustement= System.Windows.Media.Color.FromRgb(0x8f, 0xa6, 0xc4);

        // Ordre des groupes
        private static readonly string[] GroupOrder = { "buff", "nerf", "ajustement", "refonte" };

        /// <summary>
        /// Owns the load lifecycle: it runs LoadCoreAsync and passes each phase and error to
        /// TabLoaderUi.RenderStandard, which drives LoadingText, RetryBtn and MainScroll with the
        /// localized loading text.
        /// </summary>
        private readonly TabLoader _loader;
        /// <summary>
        /// Set to true only while LoadCoreAsync refills VersionCombo, so the SelectionChanged
        /// events raised by Items.Clear and SelectedIndex = 0 don't render a patch; LoadCoreAsync
        /// renders the first patch itself right after.
        /// </summary>
        private bool _suppressSelection;
        /// <summary>
        /// Kept in the same order as the combo items: item i of VersionCombo shows _patches[i],
        /// which VersionCombo_SelectionChanged relies on when it turns the selected index back into
        /// a patch.
        /// </summary>
        private List<PatchNote> _patches = new();
        /// <summary>
        /// Used in every Data Dragon URL this tab builds; LoadCoreAsync overwrites it with the
        /// version from the service before any card is built.
        /// </summary>
        private string _ddragonVersion = "14.11.1";
        /// <summary>
        /// Spell icon Image controls keyed by DdragonKey + "_" + lowercased spell name, for example
        /// "Zed_r". BuildEntryCard fills it and FetchOneChampionSpellsAsync reads it on the UI
        /// thread. Lookups are case-sensitive, so both sides build the suffix in lower case.
        /// </summary>
        private readonly Dictionary<string, Image> _spellImages = new();

        public PatchNotesTab()
        {
            InitializeComponent();
            // Created after InitializeComponent because the render callback reads the XAML-named
            // elements LoadingText, RetryBtn and MainScroll, which exist only once the component
            // is initialized.
            _loader = new TabLoader(this, LoadCoreAsync,
                (phase, ex) => TabLoaderUi.RenderStandard(phase, ex, LoadingText, RetryBtn, MainScroll, Loc.I.T.Light.PatchNotes.Loading));
        }

        /// <summary>
        /// A retry simply asks the loader to run LoadCoreAsync again with a fresh cancellation
        /// token path through TabLoader.
        /// </summary>
        private void RetryBtn_Click(object sender, RoutedEventArgs e) => _loader.Reload();

        private async Task LoadCoreAsync(System.Threading.CancellationToken ct)
        {
            // WaitAsync(ct) stops waiting when the token is cancelled but does not cancel the
            // service call itself. The version is awaited before the patches so that every URL
            // built during the first ShowPatch already uses it.
            _ddragonVersion = await PatchNotesService.GetDDragonVersionAsync().WaitAsync(ct);
            _patches = await PatchNotesService.LoadPatchesAsync().WaitAsync(ct);

            // An empty list shows the localized empty message instead of content and returns
            // before the combo is filled, so VersionBar keeps its previous visibility and no patch
            // is rendered.
            if (_patches.Count == 0)
            {
                LoadingText.Text = Loc.I.T.Light.PatchNotes.Empty;
                LoadingText.Visibility = Visibility.Visible;
                MainScroll.Visibility = Visibility.Collapsed;
                return;
            }

            // Rebuilds the combo under the suppression flag; each item shows the localized
            // PatchTitle format with the patch version inserted as its first argument.
            _suppressSelection = true;
            VersionCombo.Items.Clear();
            foreach (var patch in _patches)
                VersionCombo.Items.Add(new ComboBoxItem { Content = string.Format(Loc.I.T.Light.PatchNotes.PatchTitle, patch.Version) });
            VersionCombo.SelectedIndex = 0;
            _suppressSelection = false;

            // The first patch must be rendered explicitly here because the suppressed selection
            // change at index 0 did not render it.
            ShowPatch(_patches[0]);

            // The version bar and the scroll area are revealed only after MainPanel holds content,
            // so the user never sees an empty page.
            VersionBar.Visibility = Visibility.Visible;
            LoadingText.Visibility = Visibility.Collapsed;
            MainScroll.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Rebuilds the page, scrolls to the top, then starts the spell icon fetch. The fetch comes
        /// last because it can only fill Image controls that BuildPatchUI has just registered in
        /// _spellImages. Its task is discarded; per-champion failures are caught and logged inside
        /// FetchOneChampionSpellsAsync.
        /// </summary>
        private void ShowPatch(PatchNote patch)
        {
            BuildPatchUI(patch);
            MainScroll.ScrollToTop();
            _ = FetchSpellIconsAsync(patch);
        }

        /// <summary>
        /// Ignores changes made during the combo rebuild or before the loader reports loaded, and
        /// rejects out-of-range indexes such as -1 when the selection is cleared.
        /// </summary>
        private void VersionCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_suppressSelection || !_loader.IsLoaded) return;
            int idx = VersionCombo.SelectedIndex;
            if (idx < 0 || idx >= _patches.Count) return;
            ShowPatch(_patches[idx]);
        }
        /// <summary>
        /// The call order sets the vertical layout. Header, banner and counters are always built,
        /// and every other section only when its list has entries. Clearing _spellImages first
        /// means the dictionary only holds icon controls of the patch being built.
        /// </summary>
        private void BuildPatchUI(PatchNote patch)
        {
            MainPanel.Children.Clear();
            _spellImages.Clear();
            BuildHeader(patch);
            BuildBanner(patch);
            BuildCounters(patch.Summary.Counts);

            if (patch.Summary.Highlights.Count > 0)
                BuildHighlights(patch.Summary.Highlights);

            if (patch.Summary.Champions.Count > 0)
                BuildChampionSection(patch.Summary.Champions);

            if (patch.Summary.Items.Count > 0)
                BuildSection(Loc.I.T.Light.PatchNotes.SectionItems, patch.Summary.Items);

            if (patch.Summary.Runes.Count > 0)
                BuildSection(Loc.I.T.Light.PatchNotes.SectionRunes, patch.Summary.Runes);

            if (patch.Summary.Systeme.Count > 0)
                BuildSection(Loc.I.T.Light.PatchNotes.SectionSystem, patch.Summary.Systeme);
        }

        /// <summary>
        /// Stacks three text lines (eyebrow, title, subtitle) and a horizontal row of chips
        /// directly into MainPanel; title and subtitle wrap so long patch names stay inside the
        /// scroll width.
        /// </summary>
        private void BuildHeader(PatchNote patch)
        {
            // Eyebrow
            MainPanel.Children.Add(new TextBlock
            {
                Text = Loc.I.T.Light.PatchNotes.Eyebrow,
                Foreground = (Brush)FindResource("AccentPurple"),
                FontSize = 10,
                FontFamily = new FontFamily("Segoe UI"),
                Margin = new Thickness(0, 0, 0, 8)
            });

            // Titre
            MainPanel.Children.Add(new TextBlock
            {
                Text = patch.Title,
                Foreground = (Brush)FindResource("TextBrush"),
                FontSize = 28,
                FontWeight = FontWeights.Bold,
                FontFamily = new FontFamily("Segoe UI"),
                TextWrapping = TextWrapping.Wrap
            });

            // Sous-titre
            MainPanel.Children.Add(new TextBlock
            {
                Text = patch.Summary.Subtitle,
                Foreground = (Brush)FindResource("TextMutedBrush"),
                FontSize = 15,
                FontFamily = new FontFamily("Segoe UI"),
                Margin = new Thickness(0, 4, 0, 12),
                TextWrapping = TextWrapping.Wrap
            });

            // Chips version + date
            var chipsRow = new StackPanel { Orientation = Orientation.Horizontal };

            // The version chip is always shown; its "Patch" prefix is a literal string, unlike the
            // combo entries, which use the localized PatchTitle format.
            var versionChip = MakeChip(
                $"Patch {patch.Version}",
                Color.FromRgb(0x1a, 0x0d, 0x35),
                Color.FromRgb(0x7f, 0x77, 0xdd),
                Color.FromRgb(0xef, 0x9f, 0x27),
                rightMargin: 8);
            chipsRow.Children.Add(versionChip);

            // The date chip appears only when PublishedAt has a value. It is formatted with the
            // current localization culture: day without a leading zero, the full month name in
            // that culture, and a four-digit year.
            if (patch.PublishedAt.HasValue)
            {
                string dateStr = patch.PublishedAt.Value.ToString("d MMMM yyyy", Loc.I.Culture);
                var dateChip = MakeChip(
                    dateStr,
                    Color.FromRgb(0x10, 0x14, 0x1e),
                    Color.FromRgb(0x4a, 0x5e, 0x78),
                    Color.FromRgb(0x8f, 0xa6, 0xc4),
                    rightMargin: 0);
                chipsRow.Children.Add(dateChip);
            }

            MainPanel.Children.Add(chipsRow);
        }

        /// <summary>
        /// With an ImageUrl, the banner image is capped at 200 px high and cropped by
        /// UniformToFill. The border has ClipToBounds, so the crop stays inside its area.
        /// </summary>
        private void BuildBanner(PatchNote patch)
        {
            if (!string.IsNullOrEmpty(patch.ImageUrl))
            {
                var bannerBorder = new Border
                {
                    CornerRadius     = new CornerRadius(12),
                    Margin           = new Thickness(0, 16, 0, 16),
                    ClipToBounds     = true
                };
                var bannerImg = new Image
                {
                    Stretch   = Stretch.UniformToFill,
                    MaxHeight = 200
                };
                // new Uri throws UriFormatException for a malformed string. That is swallowed, so
                // the banner border is still added with its margins but shows no picture.
                try
                {
                    bannerImg.Source = new BitmapImage(new Uri(patch.ImageUrl));
                }
                catch { }
                bannerBorder.Child = bannerImg;
                MainPanel.Children.Add(bannerBorder);
            }
            else
            {
                // Without an image, a 1-px divider takes the banner's place so the header stays
                // visually separated from the counters.
                MainPanel.Children.Add(new Border
                {
                    Height    = 1,
                    Background= new SolidColorBrush(Color.FromRgb(0x2a, 0x12, 0x45)),
                    Margin    = new Thickness(0, 20, 0, 20)
                });
            }
        }

        /// <summary>
        /// Four equal columns in a UniformGrid. The numbers are taken as given from Summary.Counts
        /// and are not recounted from the lists rendered below.
        /// </summary>
        private void BuildCounters(PatchCounts counts)
        {
            var grid = new System.Windows.Controls.Primitives.UniformGrid { Columns = 4, Margin = new Thickness(0, 0, 0, 20) };
            grid.Children.Add(MakeCounterCell(counts.Champions,  Loc.I.T.Light.PatchNotes.SectionChampions));
            grid.Children.Add(MakeCounterCell(counts.Items,      Loc.I.T.Light.PatchNotes.SectionItems));
            grid.Children.Add(MakeCounterCell(counts.Runes,      Loc.I.T.Light.PatchNotes.SectionRunes));
            grid.Children.Add(MakeCounterCell(counts.Systeme,    Loc.I.T.Light.PatchNotes.SectionSystem));
            MainPanel.Children.Add(grid);
        }

        /// <summary>
        /// Builds a rounded card: a two-column grid with a 3-px accent bar on the left and a
        /// star-sized content column. The content holds the localized title and one row per
        /// highlight, each a 5-px dot followed by wrapping text.
        /// </summary>
        private void BuildHighlights(List<string> highlights)
        {
            // Carte avec barre accent gauche + titre + liste avec puces
            var outerBorder = new Border
            {
                Margin          = new Thickness(0, 0, 0, 20),
                CornerRadius    = new CornerRadius(10),
                ClipToBounds    = true,
                Background      = new SolidColorBrush(Color.FromRgb(0x12, 0x00, 0x2a)),
            };

            // Grille : barre accent à gauche (3px)
            var dock = new Grid();
            // The fixed 3-px column holds the accent bar, and the star column takes all remaining
            // width for the content.
            dock.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3) });
            dock.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Barre accent violette
            var accentBar = new Border
            {
                Background = (Brush)FindResource("AccentPurple")
            };
            Grid.SetColumn(accentBar, 0);
            dock.Children.Add(accentBar);

            // Contenu
            var contentStack = new StackPanel { Margin = new Thickness(14, 12, 12, 12) };

            // Titre
            contentStack.Children.Add(new TextBlock
            {
                Text = Loc.I.T.Light.PatchNotes.Highlights,
                Foreground = (Brush)FindResource("AccentPurple"),
                FontSize = 13,
                FontWeight = FontWeights.SemiBold,
                FontFamily = new FontFamily("Segoe UI"),
                Margin = new Thickness(0, 0, 0, 10)
            });

            // Liste avec puces
            foreach (var h in highlights)
            {
                var row = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Margin = new Thickness(0, 0, 0, 4)
                };

                // The dot is top-aligned with a 5-px top margin so it sits beside the first line
                // of a wrapped highlight rather than at its vertical middle.
                row.Children.Add(new System.Windows.Shapes.Ellipse
                {
                    Width = 5,
                    Height = 5,
                    Fill = (Brush)FindResource("AccentPurple"),
                    Margin = new Thickness(0, 5, 8, 0),
                    VerticalAlignment = VerticalAlignment.Top
                });

                // A horizontal StackPanel measures its children with unlimited width, so this
                // TextBlock wraps only because MaxWidth bounds it to 780 px.
                row.Children.Add(new TextBlock
                {
                    Text = h,
                    Foreground = (Brush)FindResource("TextMutedBrush"),
                    FontSize = 13,
                    FontFamily = new FontFamily("Segoe UI"),
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth = 780
                });

                contentStack.Children.Add(row);
            }

            Grid.SetColumn(contentStack, 1);
            dock.Children.Add(contentStack);

            outerBorder.Child = dock;
            MainPanel.Children.Add(outerBorder);
        }

        
        /// <summary>
        /// Champions are grouped by normalized type in GroupOrder, so buffs come first, then nerfs,
        /// ajustements and refontes. A champion whose normalized type is none of those four values
        /// lands in no group and gets no card.
        /// </summary>
        private void BuildChampionSection(List<ChampionEntry> champions)
        {
            AddSectionTitle("Champions");
            foreach (var groupName in GroupOrder)
            {
                var group = champions.Where(c => PatchNotesService.NormalizeType(c.Type) == groupName).ToList();
                if (group.Count == 0) continue;

                var color     = TypeColor(groupName);
                var labelText = TypeLabel(groupName);
                BuildGroupHeader(labelText, group.Count, color);

                foreach (var c in group)
                {
                    // A champion without DdragonKey gets no icon URL, and its card keeps the
                    // initials fallback. A key such as "Zed" yields the square image under the
                    // current Data Dragon version.
                    string? iconUrl = string.IsNullOrEmpty(c.DdragonKey) ? null
                        : $"https://ddragon.leagueoflegends.com/cdn/{_ddragonVersion}/img/champion/{c.DdragonKey}.png";

                    // ddragonKey is passed so that BuildEntryCard can register spell icons for
                    // this champion's changes; item, rune and system cards pass null instead.
                    var card = BuildEntryCard(c.Name, c.Type, c.Description, c.Changes, iconUrl,
                                              isChampion: true, ddragonKey: c.DdragonKey);
                    MainPanel.Children.Add(card);
                }
            }
        }

        /// <summary>
        /// Same grouping as the champion section, used for items, runes and system changes, with
        /// the section title supplied by the caller.
        /// </summary>
        private void BuildSection(string sectionTitle, List<EntryBase> entries)
        {
            AddSectionTitle(sectionTitle);

            foreach (var groupName in GroupOrder)
            {
                var group = entries.Where(e => PatchNotesService.NormalizeType(e.Type) == groupName).ToList();
                if (group.Count == 0) continue;

                var color     = TypeColor(groupName);
                var labelText = TypeLabel(groupName);
                BuildGroupHeader(labelText, group.Count, color);

                foreach (var e in group)
                {
                    // Icon priority: a DdragonId builds a Data Dragon item image URL, for example
                    // id 1001 gives ".../img/item/1001.png". Otherwise a non-empty IconUrl is used
                    // as is, and with neither the card shows initials.
                    string? iconUrl = null;
                    if (e.DdragonId.HasValue)
                        iconUrl = $"https://ddragon.leagueoflegends.com/cdn/{_ddragonVersion}/img/item/{e.DdragonId}.png";
                    else if (!string.IsNullOrEmpty(e.IconUrl))
                        iconUrl = e.IconUrl;

                    var card = BuildEntryCard(e.Name, e.Type, e.Description, e.Changes, iconUrl,
                                              isChampion: false, ddragonKey: null);
                    MainPanel.Children.Add(card);
                }
            }
        }


        /// <summary>
        /// Puts the section title and a 1-px line in one StackPanel. Its 24-px top margin is what
        /// separates consecutive sections.
        /// </summary>
        private void AddSectionTitle(string title)
        {
            // Titre + trait accent sous le titre
            var sectionHeader = new StackPanel { Margin = new Thickness(0, 24, 0, 4) };
            sectionHeader.Children.Add(new TextBlock
            {
                Text = title,
                Foreground = (Brush)FindResource("TextBrush"),
                FontSize = 20,
                FontWeight = FontWeights.Bold,
                FontFamily = new FontFamily("Segoe UI"),
                Margin = new Thickness(0, 0, 0, 8)
            });
            // Trait accent
            sectionHeader.Children.Add(new Border
            {
                Height = 1,
                Background = new SolidColorBrush(Color.FromRgb(0x2a, 0x12, 0x45)),
                Margin = new Thickness(0, 0, 0, 8)
            });
            MainPanel.Children.Add(sectionHeader);
        }

        /// <summary>
        /// Builds a three-column grid (Auto, Star, Auto) so the line in the middle stretches
        /// between the group label and the count. The count chip's background uses alpha 40 of 255
        /// of the type colour, about 16 % opacity, and CornerRadius 99 turns it into a pill at any
        /// height.
        /// </summary>
        private void BuildGroupHeader(string label, int count, Color typeColor)
        {
            // Grille: [label] [──────────── trait] [compteur]
            var grid = new Grid
            {
                Margin = new Thickness(0, 8, 0, 6)
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Label groupe (BUFF, NERF, AJUSTEMENT)
            var labelTb = new TextBlock
            {
                Text = label.ToUpperInvariant(),
                Foreground = new SolidColorBrush(typeColor),
                FontSize = 12,
                FontWeight = FontWeights.SemiBold,
                FontFamily = new FontFamily("Segoe UI"),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(labelTb, 0);
            grid.Children.Add(labelTb);

            // Trait horizontal
            var traitBorder = new Border
            {
                Height = 1,
                Background = new SolidColorBrush(Color.FromRgb(0x2a, 0x12, 0x45)),
                Margin = new Thickness(8, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(traitBorder, 1);
            grid.Children.Add(traitBorder);

            // Compteur dans chip semi-colorée
            var countBorder = new Border
            {
                CornerRadius = new CornerRadius(99),
                Background   = new SolidColorBrush(Color.FromArgb(40, typeColor.R, typeColor.G, typeColor.B)),
                Padding      = new Thickness(8, 2, 8, 2),
                Child        = new TextBlock
                {
                    Text = count.ToString(),
                    Foreground = new SolidColorBrush(typeColor),
                    FontSize = 11,
                    FontWeight = FontWeights.Bold,
                    FontFamily = new FontFamily("Segoe UI")
                }
            };
            Grid.SetColumn(countBorder, 2);
            grid.Children.Add(countBorder);

            MainPanel.Children.Add(grid);
        }

        /// <summary>
        /// Builds one change card: a 3-px bar in the type colour beside a content stack. The header
        /// row has the icon, then the name with a type chip, an optional collapsible description
        /// and the inline list of changes. The normalized type decides the bar colour, the chip
        /// label and the colour of "after" values.
        /// </summary>
        private Border BuildEntryCard(string name, string type, string description,
            List<ChangeEntry> changes, string? iconUrl, bool isChampion, string? ddragonKey)
        {
            string normalized = PatchNotesService.NormalizeType(type);
            var typeColor     = TypeColor(normalized);
            var typeLabel     = TypeLabel(normalized);

            // Conteneur principal : grille avec barre accent à gauche
            var dock = new Grid();
            dock.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3) });
            dock.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Barre accent colorée
            var accentBar = new Border
            {
                Background = new SolidColorBrush(typeColor)
            };
            Grid.SetColumn(accentBar, 0);
            dock.Children.Add(accentBar);

            // Contenu
            var contentStack = new StackPanel
            {
                Margin = new Thickness(12, 10, 12, 10)
            };

            // Ligne 1 : icône + nom + chip type
            var headerRow = new Grid();
            headerRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Icône
            var (iconBorder, iconImg, fallbackBorder) = MakeIconControl(name, 36);
            Grid.SetColumn(iconBorder, 0);
            headerRow.Children.Add(iconBorder);

            // Without a URL nothing is loaded, and the initials stay visible because the Image
            // starts collapsed.
            if (!string.IsNullOrEmpty(iconUrl))
                LoadImageAsync(iconImg, fallbackBorder, iconUrl);

            // Nom + chip
            var nameAndChip = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(nameAndChip, 1);

            var nameRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 2)
            };
            nameRow.Children.Add(new TextBlock
            {
                Text = name,
                Foreground = (Brush)FindResource("TextBrush"),
                FontSize = 14,
                FontWeight = FontWeights.SemiBold,
                FontFamily = new FontFamily("Segoe UI"),
                VerticalAlignment = VerticalAlignment.Center
            });

            // Chip type (BUFF, NERF…)
            var typeChip = new Border
            {
                Margin = new Thickness(8, 0, 0, 0),
                Padding = new Thickness(6, 2, 6, 2),
                CornerRadius = new CornerRadius(99),
                Background = new SolidColorBrush(Color.FromArgb(34, typeColor.R, typeColor.G, typeColor.B)),
                VerticalAlignment = VerticalAlignment.Center
            };
            typeChip.Child = new TextBlock
            {
                Text = typeLabel,
                Foreground = new SolidColorBrush(typeColor),
                FontSize = 10,
                FontFamily = new FontFamily("Segoe UI")
            };
            nameRow.Children.Add(typeChip);
            nameAndChip.Children.Add(nameRow);

            // Description pliable (cliquable)
            if (!string.IsNullOrWhiteSpace(description))
            {
                // The description starts collapsed; the toggle text comes from the localized
                // DescriptionToggle format with the arrow glyph as its argument.
                var descTb = new TextBlock
                {
                    Text = description,
                    Foreground = (Brush)FindResource("TextMutedBrush"),
                    FontSize = 12,
                    FontFamily = new FontFamily("Segoe UI"),
                    FontStyle = FontStyles.Italic,
                    TextWrapping = TextWrapping.Wrap,
                    Visibility = Visibility.Collapsed,
                    Margin = new Thickness(0, 4, 0, 0)
                };

                var descToggle = new TextBlock
                {
                    Text = string.Format(Loc.I.T.Light.PatchNotes.DescriptionToggle, "▼"),
                    Foreground = (Brush)FindResource("TextMutedBrush"),
                    FontSize = 10,
                    FontFamily = new FontFamily("Segoe UI"),
                    Cursor = System.Windows.Input.Cursors.Hand,
                    Margin = new Thickness(0, 2, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Left
                };

                // descOpen is a local captured by this card's handler only, so each card keeps its
                // own open state. Every click flips it and rewrites both the description's
                // visibility and the arrow in the toggle text.
                bool descOpen = false;
                descToggle.MouseLeftButtonUp += (_, _) =>
                {
                    descOpen = !descOpen;
                    descTb.Visibility = descOpen ? Visibility.Visible : Visibility.Collapsed;
                    descToggle.Text   = string.Format(Loc.I.T.Light.PatchNotes.DescriptionToggle, descOpen ? "▲" : "▼");
                };

                nameAndChip.Children.Add(descToggle);
                nameAndChip.Children.Add(descTb);
            }

            // Changements sur une ligne inline
            if (changes.Count > 0)
            {
                // A WrapPanel lets several changes share one line and wrap to the next when the
                // card is narrow; the 12-px right margin on each row spaces them apart.
                var changesWrap = new WrapPanel
                {
                    Margin = new Thickness(0, 6, 0, 0)
                };

                foreach (var c in changes)
                {
                    var changeRow = new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Margin = new Thickness(0, 0, 12, 4),
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    // Icône sort déclencheur (ex: R.png de Zed)
                    if (isChampion && !string.IsNullOrEmpty(c.Spell) && !string.IsNullOrEmpty(ddragonKey))
                    {
                        // The spell icon starts without a Source. FetchOneChampionSpellsAsync
                        // assigns the bitmap later if the spell resolves to a Data Dragon slot. It
                        // is created only for champion cards that have both a DdragonKey and a
                        // Spell.
                        var spellImg = new Image
                        {
                            Width  = 16,
                            Height = 16,
                            Margin = new Thickness(0, 0, 4, 0),
                            Stretch = Stretch.UniformToFill,
                            VerticalAlignment = VerticalAlignment.Center,
                            ToolTip = c.Spell,
                        };
                        spellImg.Clip = new System.Windows.Media.RectangleGeometry(
                            new System.Windows.Rect(0, 0, 16, 16), 3, 3);
                        // Key example: DdragonKey "Zed" and Spell "R" give "Zed_r", matching the
                        // "r" slot built by the fetch. Only spells whose lower-case form is q, w,
                        // e, r or passive can receive an image. When the key already exists, this
                        // Image is still shown but not registered, so only the first Image under
                        // that key is given a Source.
                        string imgKey = ddragonKey + "_" + c.Spell!.ToLowerInvariant();
                        if (!_spellImages.ContainsKey(imgKey))
                            _spellImages[imgKey] = spellImg;
                        changeRow.Children.Add(spellImg);
                    }

                    changeRow.Children.Add(new TextBlock
                    {
                        Text = c.Label,
                        Foreground = (Brush)FindResource("TextMutedBrush"),
                        FontSize = 13,
                        FontFamily = new FontFamily("Segoe UI"),
                        VerticalAlignment = VerticalAlignment.Center
                    });

                    // The "before → after" pair is drawn only when both values are non-empty;
                    // otherwise the row shows just the label.
                    if (!string.IsNullOrEmpty(c.Before) && !string.IsNullOrEmpty(c.After))
                    {
                        changeRow.Children.Add(new TextBlock
                        {
                            Text = "  ",
                            FontSize = 13,
                            VerticalAlignment = VerticalAlignment.Center
                        });
                        // Avant — gris
                        changeRow.Children.Add(new TextBlock
                        {
                            Text = c.Before,
                            Foreground = (Brush)FindResource("TextMutedBrush"),
                            FontSize = 13,
                            FontFamily = new FontFamily("Segoe UI"),
                            VerticalAlignment = VerticalAlignment.Center
                        });
                        // Flèche →
                        changeRow.Children.Add(new TextBlock
                        {
                            Text = " → ",
                            Foreground = (Brush)FindResource("TextMutedBrush"),
                            FontSize = 13,
                            VerticalAlignment = VerticalAlignment.Center
                        });
                        // Après — vert (buff), rouge (nerf), sinon couleur du texte
                        var afterColor = normalized switch
                        {
                            "buff"  => new SolidColorBrush(ColorBuff),
                            "nerf"  => new SolidColorBrush(ColorNerf),
                            _       => (Brush)FindResource("TextBrush"),
                        };
                        // The after value is drawn semi-bold in afterColor: buff and nerf use
                        // their own colours, and ajustement, refonte or any other type use the
                        // TextBrush resource.
                        changeRow.Children.Add(new TextBlock
                        {
                            Text = c.After,
                            Foreground = afterColor,
                            FontSize = 13,
                            FontWeight = FontWeights.SemiBold,
                            FontFamily = new FontFamily("Segoe UI"),
                            VerticalAlignment = VerticalAlignment.Center
                        });
                    }

                    changesWrap.Children.Add(changeRow);
                }

                nameAndChip.Children.Add(changesWrap);
            }

            // nameAndChip fills the star column of the header row, and contentStack is placed in
            // the star column of the dock beside the accent bar.
            headerRow.Children.Add(nameAndChip);
            Grid.SetColumn(contentStack, 1);
            contentStack.Children.Add(headerRow);

            dock.Children.Add(contentStack);

            // Carte : fond arrondi
            var outerBorder = new Border
            {
                Background      = new SolidColorBrush(Color.FromRgb(0x0d, 0x00, 0x20)),
                CornerRadius    = new CornerRadius(10),
                Margin          = new Thickness(0, 0, 0, 6),
                BorderThickness = new Thickness(0),
                ClipToBounds    = true
            };
            // The outer border's ClipToBounds makes the square accent bar follow the 10-px rounded
            // corners of the card.
            outerBorder.Child = dock;

            return outerBorder;
        }

        //  COMPOSANTS UI

        private static Border MakeChip(string text, Color bg, Color border, Color fg, double rightMargin = 0)
        {
            // Static because it uses only the colours passed in and no resources; rightMargin
            // spaces a chip from the next one in the row.
            return new Border
            {
                Background    = new SolidColorBrush(bg),
                BorderBrush   = new SolidColorBrush(border),
                BorderThickness = new Thickness(1),
                CornerRadius  = new CornerRadius(12),
                Padding       = new Thickness(10, 4, 10, 4),
                Margin        = new Thickness(0, 0, rightMargin, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = text,
                    Foreground = new SolidColorBrush(fg),
                    FontSize = 12,
                    FontFamily = new FontFamily("Segoe UI"),
                    FontWeight = FontWeights.SemiBold
                }
            };
        }

        /// <summary>
        /// An instance method because FindResource needs the control's resource lookup. Each cell
        /// uses the BlockBorder style, with the number on top and the label upper-cased with
        /// invariant rules below it.
        /// </summary>
        private Border MakeCounterCell(int value, string label)
        {
            var cellBorder = new Border
            {
                Style = (Style)FindResource("BlockBorder"),
                Padding = new Thickness(12),
                Margin = new Thickness(4)
            };
            var inner = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            inner.Children.Add(new TextBlock
            {
                Text = value.ToString(),
                Foreground = (Brush)FindResource("TextBrush"),
                FontSize = 28,
                FontWeight = FontWeights.Bold,
                FontFamily = new FontFamily("Segoe UI"),
                HorizontalAlignment = HorizontalAlignment.Center
            });
            inner.Children.Add(new TextBlock
            {
                Text = label.ToUpperInvariant(),
                Foreground = (Brush)FindResource("TextMutedBrush"),
                FontSize = 11,
                FontFamily = new FontFamily("Segoe UI"),
                HorizontalAlignment = HorizontalAlignment.Center
            });
            cellBorder.Child = inner;
            return cellBorder;
        }

        /// <summary>
        /// Stacks the initials fallback and the image in one single-cell Grid; the image is added
        /// last, so once visible it draws over the fallback. Initials are the first two characters,
        /// so "Ahri" gives "Ah"; a one-character name is shown whole. The container gets its fixed
        /// size at creation, so a late image never changes the layout.
        /// </summary>
        private static (Border container, Image imgControl, Border fallback) MakeIconControl(string name, double size)
        {
            // Fallback : initiales
            var fb = new Border
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                Child = new TextBlock
                {
                    Text = name.Length >= 2 ? name[..2] : name,
                    Foreground = new SolidColorBrush(Color.FromRgb(0x8f, 0xa6, 0xc4)),
                    FontSize = 13,
                    FontFamily = new FontFamily("Segoe UI"),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                }
            };

            // Image réelle
            var img = new Image
            {
                Stretch = Stretch.UniformToFill,
                Visibility = Visibility.Collapsed
            };

            // Clip arrondi sur l'image
            img.Clip = new System.Windows.Media.RectangleGeometry(
                new Rect(0, 0, size, size), 8, 8);

            // Conteneur : taille FIXE dès la création (0 flash layout)
            // Grid empile fallback + image en superposition
            var container = new Border
            {
                Width = size, Height = size,
                CornerRadius = new CornerRadius(8),
                Background = new SolidColorBrush(Color.FromRgb(0x1a, 0x05, 0x35)),
                Margin = new Thickness(0, 0, 10, 0),
                ClipToBounds = true,
                Child = new Grid
                {
                    Children = { fb, img }
                }
            };

            // The caller places the container and passes the other two controls to LoadImageAsync.
            return (container, img, fb);
        }

        /// <summary>
        /// The method runs synchronously and awaits nothing; for a remote URI, BitmapImage
        /// downloads in the background after EndInit. The image is shown at once, and the view
        /// reverts to the initials when DownloadFailed or ImageFailed fires. A malformed URL throws
        /// from new Uri and goes straight to Fallback.
        /// </summary>
        private static void LoadImageAsync(Image imgControl, Border fallbackBorder, string url)
        {
            // L'image est déjà dans la grille avec taille fixe — on swap juste la visibilité
            void Fallback()
            {
                imgControl.Visibility = Visibility.Collapsed;
                fallbackBorder.Visibility = Visibility.Visible;
            }

            try
            {
                var bmp = new System.Windows.Media.Imaging.BitmapImage();
                bmp.BeginInit();
                bmp.UriSource = new Uri(url);
                bmp.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.None;
                bmp.EndInit();
                bmp.DownloadFailed += (_, _) => Fallback();
                imgControl.ImageFailed += (_, _) => Fallback();
                imgControl.Source = bmp;
                imgControl.Visibility = Visibility.Visible;
                fallbackBorder.Visibility = Visibility.Collapsed;
            }
            catch { Fallback(); }
        }

        //  CHARGEMENT ICÔNES SORTS

        /// <summary>
        /// Récupère les URLs des sorts (Q/W/E/R + passif) des champions depuis Data Dragon
        /// et met à jour les Image controls déjà créés
        /// </summary>
        private async Task FetchSpellIconsAsync(PatchNote patch)
        {
            // The Data Dragon version is read once, at the start, so every request for this patch
            // uses the same value. Only champions with a DdragonKey and at least one change naming
            // a spell are fetched, one request each, all running concurrently. WhenAll completes
            // once every champion has finished, since each task catches its own errors.
            string version = _ddragonVersion;
            var champsWithSpells = patch.Summary.Champions
                .Where(c => !string.IsNullOrEmpty(c.DdragonKey) && c.Changes.Any(ch => !string.IsNullOrEmpty(ch.Spell)))
                .ToList();

            await Task.WhenAll(champsWithSpells.Select(c => FetchOneChampionSpellsAsync(c, version)));
        }

        /// <summary>
        /// Downloads one champion's Data Dragon JSON and maps the q, w, e, r and passive slots to
        /// image URLs. It starts bitmap loads for each slot, then assigns them on the UI thread to
        /// the Image controls registered under the same keys.
        /// </summary>
        private async Task FetchOneChampionSpellsAsync(ChampionEntry champ, string version)
        {
            try
            {
                // Endpoint individuel par champion
                // Clé exacte via DdragonKey (ex: "MonkeyKing")
                string url = $"https://ddragon.leagueoflegends.com/cdn/{version}/data/fr_FR/champion/{champ.DdragonKey}.json";
                // The locale segment is fixed to fr_FR whatever Loc.I.Culture is; only image file
                // names are read from the response.
                string json = await _ddragonHttp.GetStringAsync(url);

                using var doc = JsonDocument.Parse(json);
                // GetProperty throws KeyNotFoundException when "data" or the champion key is
                // missing; the outer catch then logs it and this champion's icons stay blank.
                var chData = doc.RootElement.GetProperty("data").GetProperty(champ.DdragonKey);

                // 4 sorts dans l'ordre Q/W/E/R
                var slots = new[] { "q", "w", "e", "r" };
                var spellArr = chData.GetProperty("spells").EnumerateArray().ToArray();
                var urlMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // Spells are mapped to slots by their position in the array: index 0 is q through
                // index 3 is r. Math.Min stops early when fewer than four exist, so three spells
                // give only q, w and e. A missing "full" string becomes "", and the URL then ends
                // at "/img/spell/".
                for (int i = 0; i < Math.Min(4, spellArr.Length); i++)
                {
                    string imgFull = spellArr[i].GetProperty("image").GetProperty("full").GetString() ?? "";
                    urlMap[slots[i]] = $"https://ddragon.leagueoflegends.com/cdn/{version}/img/spell/{imgFull}";
                }

                // Passif
                string passImg = chData.GetProperty("passive").GetProperty("image").GetProperty("full").GetString() ?? "";
                // The passive gets its own "passive" slot, read from a separate JSON object and
                // served from the passive image folder.
                urlMap["passive"] = $"https://ddragon.leagueoflegends.com/cdn/{version}/img/passive/{passImg}";

                // Pré-charger les images
                var bitmaps = new Dictionary<string, System.Windows.Media.Imaging.BitmapImage?>(StringComparer.OrdinalIgnoreCase);
                // Each slot is decoded on its own; a slot whose bitmap can't be created is stored
                // as null and skipped on the UI thread, without affecting the others.
                foreach (var (slot, imageUrl) in urlMap)
                {
                    try
                    {
                        var bmp = new System.Windows.Media.Imaging.BitmapImage();
                        bmp.BeginInit();
                        bmp.UriSource = new Uri(imageUrl);
                        // OnLoad caching keeps the decoded pixels in memory once loaded; Freeze,
                        // when CanFreeze allows it, makes the bitmap read-only and usable from any
                        // thread.
                        bmp.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                        bmp.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.None;
                        bmp.EndInit();
                        if (bmp.CanFreeze) bmp.Freeze();
                        bitmaps[slot] = bmp;
                    }
                    catch { bitmaps[slot] = null; }
                }

                // Envoi sur thread UI — simple affectation de Source, pas de layout !
                await Dispatcher.InvokeAsync(() =>
                {
                    // Runs on the UI thread and only assigns Source where an Image is registered
                    // under the champion key plus the slot; slots that no change refers to are
                    // dropped.
                    foreach (var (slot, bmp) in bitmaps)
                    {
                        if (bmp == null) continue;
                        string imgKey = champ.DdragonKey + "_" + slot;
                        if (_spellImages.TryGetValue(imgKey, out var targetImg))
                            targetImg.Source = bmp;
                    }
                });
            }
            catch (Exception ex)
            {
                // Any failure for this champion (HTTP, JSON shape, missing property) is written to
                // the console with its key and message; its spell icons stay empty, and other
                // champions are unaffected.
                System.Console.WriteLine($"[PatchNotes] Sorts {champ.DdragonKey} : {ex.Message}");
            }
        }

        /// <summary>
        /// Colour per normalized type; any value other than buff, nerf or refonte falls back to the
        /// ajustement colour.
        /// </summary>
        private static Color TypeColor(string normalizedType) => normalizedType switch
        {
            "buff"      => ColorBuff,
            "nerf"      => ColorNerf,
            "refonte"   => ColorRefonte,
            _           => ColorAjustement
        };

        /// <summary>
        /// Labels are fixed literal strings rather than Loc entries; BuildGroupHeader upper-cases
        /// them, while the card chip shows them as returned here.
        /// </summary>
        private static string TypeLabel(string normalizedType) => normalizedType switch
        {
            "buff"      => "Buff",
            "nerf"      => "Nerf",
            "refonte"   => "Refonte",
            _           => "Ajustement"
        };
    }
}
