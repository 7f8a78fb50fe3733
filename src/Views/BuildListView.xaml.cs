/*
 * Draws the saved item builds in code, grouping them by champion with one header per group and one
 * card per build, all rebuilt from ItemBuildService.Builds. RefreshBuilds clears BuildsList and
 * recreates every header and card. Each card button changes the service (reorder, toggle,
 * duplicate, delete) and then calls RefreshBuilds, so the cards never patch themselves in place.
 * Workshop publication state lives in _publishedMap, which WorkshopService fills asynchronously on
 * each Loaded event and after a publish. Editing and creating go through the parent BuildTab's
 * ShowEditor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;
using Logiciel_Assistant_LOL.I18n;

namespace Logiciel_Assistant_LOL.Views;

public partial class BuildListView : UserControl
{
    /// <summary>
    /// Owning tab, used only to open the editor, for an existing build or for a new one.
    /// </summary>
    private readonly BuildTab _parent;
    /// <summary>
    /// Its keys decide whether a card shows Publish or Unpublish. A load replaces the whole
    /// dictionary, and a successful unpublish removes one entry. While empty, for example before
    /// the first load finishes, every card offers Publish.
    /// </summary>
    private Dictionary<Guid, Guid> _publishedMap = new();
    // BuildId local → GuidWorkshop

    public BuildListView(BuildTab parent)
    {
        InitializeComponent();
        _parent = parent;
        // À chaque affichage : un build enregistré depuis le Workshop apparaît, les publications suivent la session.
        Loaded += (_, _) => { RefreshBuilds(); _ = LoadPublishedMapAsync(); };

    }

    /// <summary>
    /// Queries the workshop with the ids of all current builds and swaps in the returned map. It
    /// then redraws because cards read the map only when they are built. On Loaded, the list is
    /// therefore drawn once right away and again when this task completes.
    /// </summary>
    private async Task LoadPublishedMapAsync()
    {
        _publishedMap = await WorkshopService.GetPublishedMapAsync(ItemBuildService.Builds.Select(b => b.Id));
        RefreshBuilds();
    }

    private void RefreshBuilds()
    {
        // Every refresh discards the previous cards along with their click handlers, so each
        // handler only ever acts on the build it captured when its card was built.
        BuildsList.Children.Clear();

        // With no builds, a single muted hint replaces the whole list and no group logic runs.
        if (ItemBuildService.Builds.Count == 0)
        {
            BuildsList.Children.Add(new TextBlock
            {
                Text = Loc.I.T.Builder.List.Empty,
                Foreground = new SolidColorBrush(Color.FromRgb(100, 100, 120)),
                FontSize = 13, Margin = new Thickness(4,8,0,0)
            });
            return;
        }

        // Groupement par champion. Les champions sont affichés par ordre alphabétique,
        // et "Sans champion" reste en dernier.
        var groups = ItemBuildService.Builds
            .GroupBy(b => LiveGameService.ChampionKey(b.Champion))
            .Select(g => (ChampionKey: g.Key, Builds: ItemBuildService.GetChampionGroup(g.First())))
            .OrderBy(g => g.ChampionKey.Length == 0 ? 1 : 0)
            .ThenBy(g => GroupDisplayName(g.Builds), StringComparer.CurrentCultureIgnoreCase)
            .ToList();

        // Each group's list comes from ItemBuildService.GetChampionGroup(g.First()), not from the
        // grouping itself, so the order inside a group is the service's priority order. The index
        // i below is that rank.
        foreach (var (championKey, builds) in groups)
        {
            // Titre du groupe champion
            BuildsList.Children.Add(GroupHeader(championKey, builds));

            // Index and group size let each card show its rank (i + 1) and disable the arrow that
            // would leave the group. In a group of 3, row 0 has ↑ disabled and row 2 has ↓
            // disabled.
            for (int i = 0; i < builds.Count; i++)
                BuildsList.Children.Add(BuildRow(builds[i], i, builds.Count));
        }
    }

    /// <summary>
    /// Takes the first build whose Champion is not blank and trims it, falling back to the
    /// localized no-champion label. The same name is used for sorting groups and for the header
    /// text, so both always agree.
    /// </summary>
    private static string GroupDisplayName(List<ItemBuild> builds) =>
        builds.FirstOrDefault(b => !string.IsNullOrWhiteSpace(b.Champion))?.Champion.Trim()
        ?? Loc.I.T.Builder.List.NoChampion;

    /// <summary>
    /// Header for one champion group: the name, an active/total counter, and an optional italic
    /// note, wrapped in a border with a faint bottom line.
    /// </summary>
    private Border GroupHeader(string championKey, List<ItemBuild> builds)
    {
        var container = new StackPanel { Margin = new Thickness(0, 10, 0, 8) };

        var titleRow = new StackPanel { Orientation = Orientation.Horizontal };
        titleRow.Children.Add(new TextBlock
        {
            Text = GroupDisplayName(builds),
            Foreground = new SolidColorBrush(Color.FromRgb(124, 131, 253)),
            FontSize = 14, FontWeight = FontWeights.Bold,
            VerticalAlignment = VerticalAlignment.Center
        });
        // Counts active builds in the group to pick the label and to decide whether the note below
        // appears.
        int activeCount = builds.Count(b => b.IsActive);
        var bl = Logiciel_Assistant_LOL.I18n.Loc.I.T.Builder.List;
        // Zero active formats only the total into ActiveCountNone. Otherwise Plural picks the
        // one/other form by the active count, and the form receives both numbers. With 2 of 5
        // active, the "other" form gets {0}=2 and {1}=5.
        string activeLabel = activeCount == 0
            ? string.Format(bl.ActiveCountNone, builds.Count)
            : string.Format(Logiciel_Assistant_LOL.I18n.Loc.I.Plural(activeCount, bl.ActiveCountOne, bl.ActiveCountOther), activeCount, builds.Count);
        titleRow.Children.Add(new TextBlock
        {
            Text = activeLabel,
            Foreground = new SolidColorBrush(Color.FromRgb(110, 110, 135)),
            FontSize = 11, VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8,0,0,0)
        });
        container.Children.Add(titleRow);

        // An empty champion key is the no-champion group, which always gets the warning and hint.
        // The DefaultInGame note appears only for a named group with more than one active build.
        if (championKey.Length == 0)
        {
            container.Children.Add(new TextBlock
            {
                Text = Loc.I.T.Builder.List.NoChampionWarning +
                        Loc.I.T.Builder.List.NoChampionHint,
                Foreground = new SolidColorBrush(Color.FromRgb(249, 168, 37)),
                FontSize = 11, FontStyle = FontStyles.Italic,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0,3,0,0)
            });
        }
        else if (activeCount > 1)
        {
            container.Children.Add(new TextBlock
            {
                Text = Loc.I.T.Builder.List.DefaultInGame,
                Foreground = new SolidColorBrush(Color.FromRgb(110, 110, 135)),
                FontSize = 11, FontStyle = FontStyles.Italic,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0,3,0,0)
            });
        }

        return new Border
        {
            BorderBrush = new SolidColorBrush(Color.FromArgb(60, 124, 131, 253)),
            BorderThickness = new Thickness(0,0,0,1),
            Padding = new Thickness(0,0,0,6),
            Margin = new Thickness(0,0,0,8),
            Child = container
        };
    }

    /// <summary>
    /// One card per build. indexInGroup and groupCount come from RefreshBuilds and drive the rank
    /// badge and the enabling of the arrow buttons.
    /// </summary>
    private Border BuildRow(ItemBuild build, int indexInGroup, int groupCount)
    {
        var b = new Border
        {
            Margin = new Thickness(0,0,0,8),
            Background = new SolidColorBrush(Color.FromArgb(80, 40, 40, 80)),
            BorderBrush = new SolidColorBrush(build.IsActive ? Color.FromRgb(76, 175, 80) : Color.FromArgb(80, 100, 100, 180)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(14,10,14,10)
        };

        var inner = new StackPanel();

        // Ligne priorité + nom + tags
        var topRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0,0,0,5) };

        // Badge priorité (1 = défaut dans ce groupe)
        bool isDefaultPick = indexInGroup == 0 && build.IsActive;
        // The green default styling applies only when the build sits at rank 1 and is active. If
        // the first build is inactive, no card in that group is highlighted, even when later ones
        // are active.
        var prioBadge = new Border
        {
            Background = new SolidColorBrush(isDefaultPick
                ? Color.FromArgb(90, 76, 175, 80)
                : Color.FromArgb(50, 90, 90, 120)),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6,2,6,2),
            Margin = new Thickness(0,0,8,0),
            VerticalAlignment = VerticalAlignment.Center,
            ToolTip = isDefaultPick ? Loc.I.T.Builder.List.DefaultTooltip : Loc.I.T.Builder.List.RankTooltip,
            Child = new TextBlock
            {
                Text = string.Format(Loc.I.T.Builder.List.RankInGroup, indexInGroup + 1),
                Foreground = new SolidColorBrush(isDefaultPick ? Color.FromRgb(76, 175, 80) : Color.FromRgb(150, 150, 175)),
                FontSize = 11, FontWeight = FontWeights.Bold
            }
        };
        topRow.Children.Add(prioBadge);

        // Icône champion si disponible
        var champData = ChampionService.GetByName(build.Champion);
        // The icon is optional. With no champion match or no URL, the name simply starts right
        // after the rank badge.
        if (champData != null && !string.IsNullOrEmpty(champData.IconUrl))
        {
            // Any exception while building the image, such as a malformed URL rejected by the Uri
            // constructor, is swallowed so the card still renders without an icon.
            try {
                var champIcon = new Image {
                    Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(champData.IconUrl)),
                    Width = 30, Height = 30,
                    Stretch = System.Windows.Media.Stretch.UniformToFill,
                    Margin = new Thickness(0,0,10,0),
                    VerticalAlignment = VerticalAlignment.Center
                };
                // A radius-15 ellipse centred at (15,15) crops the 30×30 image to a circle.
                champIcon.Clip = new System.Windows.Media.EllipseGeometry(new Point(15,15), 15, 15);
                topRow.Children.Add(champIcon);
            } catch { }
        }

        topRow.Children.Add(new TextBlock
        {
            Text = build.Name,
            Foreground = Brushes.White, FontSize = 14, FontWeight = FontWeights.Bold,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis,
            MaxWidth = 340
        });

        // Badge statut
        if (build.IsActive)
        {
            topRow.Children.Add(new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(80, 76, 175, 80)),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(7,2,7,2), Margin = new Thickness(10,0,0,0),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = Loc.I.T.Builder.List.ActiveBadge,
                    Foreground = new SolidColorBrush(Color.FromRgb(76, 175, 80)), FontSize = 10, FontWeight = FontWeights.Bold
                }
            });
        }

        // Badge Workshop si importé
        if (build.IsFromWorkshop)
        {
            topRow.Children.Add(new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(60, 124, 131, 253)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(120, 124, 131, 253)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(7,2,7,2), Margin = new Thickness(6,0,0,0),
                VerticalAlignment = VerticalAlignment.Center,
                Child = new TextBlock
                {
                    Text = Loc.I.T.Builder.List.WorkshopBadge,
                    Foreground = new SolidColorBrush(Color.FromRgb(124, 131, 253)), FontSize = 10, FontWeight = FontWeights.Bold
                }
            });
        }

        inner.Children.Add(topRow);

        // Info sous-titre
        var info = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(40,0,0,8) };
        // Counts item entries across all blocks. Each entry counts once, whatever its Count
        // quantity.
        int itemCount = build.Blocks.SelectMany(b => b.Items).Count();
        var infoBadges = new List<string>();
        // The champion name appears only when set, while the block and item counts always appear,
        // pluralised by their own numbers, e.g. "2 blocks" and "7 items".
        if (!string.IsNullOrEmpty(build.Champion)) infoBadges.Add(build.Champion);
        infoBadges.Add(string.Format(Logiciel_Assistant_LOL.I18n.Loc.I.Plural(build.Blocks.Count, Loc.I.T.Builder.List.BlockCountOne, Loc.I.T.Builder.List.BlockCountOther), build.Blocks.Count));
        infoBadges.Add(string.Format(Logiciel_Assistant_LOL.I18n.Loc.I.Plural(itemCount, Loc.I.T.Builder.List.ItemCountOne, Loc.I.T.Builder.List.ItemCountOther), itemCount));

        info.Children.Add(new TextBlock
        {
            Text = string.Join("  ·  ", infoBadges),
            Foreground = new SolidColorBrush(Color.FromRgb(130, 130, 155)), FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center
        });

        // The creator line is added only for builds that carry a non-empty Creator.
        if (!string.IsNullOrEmpty(build.Creator))
        {
            info.Children.Add(new TextBlock
            {
                Text = string.Format(Loc.I.T.Builder.List.ByCreator, build.Creator),
                Foreground = new SolidColorBrush(Color.FromRgb(124, 131, 253)), FontSize = 12,
                VerticalAlignment = VerticalAlignment.Center
            });
        }

        inner.Children.Add(info);

        // Actions : priorité ↑/↓ + actif + éditer + publier + dupliquer + supprimer
        var actions = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(40,0,0,0) };

        // Local factory for the ↑/↓ buttons. A disabled button is also dimmed to 35% opacity and
        // loses the hand cursor, so the end-of-group limits are visible.
        Button MkBtn(string glyph, int delta, bool enabled, string tip)
        {
            var btn = new Button
            {
                Content = glyph, Background = new SolidColorBrush(Color.FromArgb(50, 80, 80, 100)),
                Margin = new Thickness(0,0,3,0), Style = (Style)FindResource("CardBtn"),
                IsEnabled = enabled, Opacity = enabled ? 1.0 : 0.35,
                Cursor = enabled ? System.Windows.Input.Cursors.Hand : System.Windows.Input.Cursors.Arrow,
                ToolTip = tip
            };
            // delta is -1 for up and +1 for down. The service performs the move, and the redraw
            // shows the new ranks.
            btn.Click += (s, e) => { ItemBuildService.MoveInPriority(build.Id, delta); RefreshBuilds(); };
            return btn;
        }
        actions.Children.Add(MkBtn("↑", -1, indexInGroup > 0,      Loc.I.T.Builder.List.MoveUpTooltip));
        actions.Children.Add(MkBtn("↓", +1, indexInGroup < groupCount - 1, Loc.I.T.Builder.List.MoveDownTooltip));

        var btnToggle = new Button
        {
            Content = build.IsActive ? Loc.I.T.Builder.List.Deactivate : Loc.I.T.Builder.List.Activate,
            Background = new SolidColorBrush(build.IsActive ? Color.FromArgb(60, 56, 142, 60) : Color.FromArgb(50, 80, 80, 100)),
            Margin = new Thickness(0,0,6,0),
            Style = (Style)FindResource("CardBtn"),
            Cursor = System.Windows.Input.Cursors.Hand
        };
        // Flips the build's active flag in the service, then redraws so the border colour, status
        // badge, counters and default highlight all follow.
        btnToggle.Click += (s, e) => { ItemBuildService.ToggleActive(build.Id); RefreshBuilds(); };
        actions.Children.Add(btnToggle);

        var btnEdit = new Button
        {
            Content = Loc.I.T.Builder.List.Edit,
            Background = new SolidColorBrush(Color.FromArgb(60, 92, 107, 192)),
            Margin = new Thickness(0,0,6,0),
            Style = (Style)FindResource("CardBtn"),
            Cursor = System.Windows.Input.Cursors.Hand
        };
        // Opens the editor on this exact build object.
        btnEdit.Click += (s, e) => _parent.ShowEditor(build);
        actions.Children.Add(btnEdit);

        // Bouton Publier / Dépublier Workshop
        bool isPublished = _publishedMap.ContainsKey(build.Id);
        // Label, colour and tooltip reflect the map as it was when this card was built.
        var btnPublish = new Button
        {
            Content = isPublished ? Loc.I.T.Builder.List.Unpublish : Loc.I.T.Builder.List.Publish,
            Background = new SolidColorBrush(isPublished
                ? Color.FromArgb(60, 229, 57, 53)   // warmRed si déjà publié
                : Color.FromArgb(60, 124, 131, 253)),
            Margin = new Thickness(0,0,6,0),
            Style = (Style)FindResource("CardBtn"),
            Cursor = System.Windows.Input.Cursors.Hand,
            ToolTip = isPublished ? Loc.I.T.Builder.List.UnpublishTooltip : Loc.I.T.Builder.List.PublishTooltip
        };
        // Re-reads the map at click time instead of using the captured isPublished, so the action
        // matches the current map entry.
        btnPublish.Click += async (s, e) =>
        {
            if (_publishedMap.ContainsKey(build.Id))
                await UnpublishBuildAsync(build);
            else
                await PublishBuildAsync(build);
        };
        actions.Children.Add(btnPublish);

        var btnDup = new Button
        {
            Content = Loc.I.T.Builder.List.Duplicate,
            Background = new SolidColorBrush(Color.FromArgb(60, 249, 168, 37)),
            Margin = new Thickness(0,0,6,0),
            Style = (Style)FindResource("CardBtn"),
            Cursor = System.Windows.Input.Cursors.Hand
        };
        btnDup.Click += (s, e) =>
        {
            // Nothing is copied unless the user answers Yes.
            if (MessageBox.Show(string.Format(Loc.I.T.Builder.List.ConfirmDuplicate, build.Name),
                Loc.I.T.Common.ConfirmTitle, MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;

            // Copies the name with a suffix, the champion and the blocks, always starting
            // inactive. Blocks and their item entries are rebuilt as new objects, so editing the
            // copy's lists leaves the original's lists alone. Other properties are left at
            // ItemBuild's defaults.
            var dup = new ItemBuild
            {
                Name     = build.Name + " (copie)",
                Champion = build.Champion,
                IsActive = false,
                Blocks   = build.Blocks.Select(blk => new BuildBlock
                {
                    Title = blk.Title,
                    Items = blk.Items.Select(i => new BuildItem
                    { Id = i.Id, Name = i.Name, IconUrl = i.IconUrl, Gold = i.Gold, Count = i.Count, Tags = i.Tags }).ToList()
                }).ToList()
            };
            // Adds the copy through the service, then redraws so it appears in its champion group.
            ItemBuildService.Add(dup);
            RefreshBuilds();
        };
        actions.Children.Add(btnDup);

        var btnDel = new Button
        {
            Content = "✕",
            Background = new SolidColorBrush(Color.FromArgb(60, 229, 57, 53)),
            Style = (Style)FindResource("CardBtn"),
            Cursor = System.Windows.Input.Cursors.Hand
        };
        btnDel.Click += (s, e) =>
        {
            if (MessageBox.Show(string.Format(Loc.I.T.Builder.List.ConfirmDelete, build.Name),
                Loc.I.T.Common.ConfirmTitle, MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
            // Removal happens only after confirmation, and the redraw drops the card and
            // recomputes ranks for the rest of the group.
            ItemBuildService.Remove(build.Id);
            RefreshBuilds();
        };
        actions.Children.Add(btnDel);

        inner.Children.Add(actions);
        b.Child = inner;
        return b;
    }

    /// <summary>
    /// Publishing happens inside a modal window owned by the host window. Only a true dialog result
    /// shows the success message and reloads the map so the card switches to Unpublish; cancelling
    /// changes nothing.
    /// </summary>
    private async Task PublishBuildAsync(ItemBuild build)
    {
        var wnd = new PublishBuildWindow(build) { Owner = Window.GetWindow(this) };
        if (wnd.ShowDialog() == true)
        {
            MessageBox.Show(Loc.I.T.Builder.List.Published,
                Loc.I.T.Common.SuccessTitle, MessageBoxButton.OK, MessageBoxImage.None);
            await LoadPublishedMapAsync();
        }
    }

    private async Task UnpublishBuildAsync(ItemBuild build)
    {
        // Returns silently if the build has no workshop id in the current map, for example after a
        // concurrent reload removed it.
        if (!_publishedMap.TryGetValue(build.Id, out var guidWorkshop)) return;
        if (MessageBox.Show(string.Format(Loc.I.T.Builder.List.ConfirmUnpublish, build.Name),
            Loc.I.T.Common.ConfirmTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes) return;

        // The service reports success and an error text instead of throwing. On success, only the
        // local entry is dropped, with no reload. On failure, the map stays unchanged and the
        // error text is shown.
        var (ok, err) = await WorkshopService.UnpublishAsync(guidWorkshop);
        if (ok)
        {
            _publishedMap.Remove(build.Id);
            RefreshBuilds();
        }
        else
        {
            MessageBox.Show(string.Format(Loc.I.T.Builder.List.UnpublishError, err),
                Loc.I.T.Builder.List.ErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Passing null asks the parent tab to open the editor for a new build rather than an existing
    /// one.
    /// </summary>
    private void NewBuild_Click(object sender, RoutedEventArgs e)
        => _parent.ShowEditor(null);
}
