/*
 * Shows the workshop's shared builds as cards, filtered by a search box, champion and role combo
 * boxes, and ordered by a sort box. The constructor fills both filter combos, then RefreshBuilds
 * runs ApplyFilters over WorkshopService.Builds and rebuilds every card through CreateCard. Each
 * card reads its saved and liked state from WorkshopService when it is built. The like button
 * redraws only itself after ToggleLikeAsync, while saving rebuilds the whole list. Reloading the
 * data itself is handed to the parent WorkshopTab.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Views
{
    public partial class WorkshopListView : UserControl
    {
        /// <summary>
        /// Owning tab, used here only by Refresh_Click to ask for a reload.
        /// </summary>
        private readonly WorkshopTab _parent;

        // Role keys with their display labels and badge colors; the key is what gets stored and filtered.
        private static readonly Dictionary<string, string> RoleLabels = new()
        {
            { "TOP",     "⚔ Top" },
            { "JUNGLE",  "🌿 Jungle" },
            { "MID",     "✦ Mid" },
            { "ADC",     "🏹 ADC" },
            { "SUPPORT", "🛡 Support" }
        };

        /// <summary>
        /// Badge colors use the same keys as RoleLabels. The lookup in CreateCard uses the
        /// dictionary's default case-sensitive comparer, so a build whose Role is "top" still
        /// passes the TOP filter but gets no badge.
        /// </summary>
        private static readonly Dictionary<string, Color> RoleColors = new()
        {
            { "TOP",     Color.FromRgb(229, 115, 115) },
            { "JUNGLE",  Color.FromRgb(102, 187, 106) },
            { "MID",     Color.FromRgb(100, 181, 246) },
            { "ADC",     Color.FromRgb(255, 213,  79) },
            { "SUPPORT", Color.FromRgb(149, 117, 205) }
        };

        public WorkshopListView(WorkshopTab parent)
        {
            // Must run first, because every later step touches the named controls it creates.
            InitializeComponent();
            _parent = parent;
            // The combos are filled before the first refresh, so ApplyFilters sees their index-0
            // "all" entries and applies no champion or role filter.
            PopulateChampionFilter();
            RefreshBuilds();
        }

        private void PopulateChampionFilter()
        {
            // Clearing first lets this method run again without duplicating entries. The first
            // item's empty Tag is the "no filter" marker that ApplyFilters skips.
            ChampionFilter.Items.Clear();
            ChampionFilter.Items.Add(new ComboBoxItem { Content = Loc.I.T.Strategy.Workshop.Shared.AllChampions, Tag = "", IsSelected = true });

            // Champion names come from the loaded builds, skipping blank ones and sorted. Distinct
            // compares case-sensitively, so "Ahri" and "ahri" would both appear, yet the filter
            // itself matches ignoring case.
            foreach (var champ in WorkshopService.Builds.Select(b => b.Champion).Where(c => !string.IsNullOrWhiteSpace(c)).Distinct().OrderBy(c => c))
                ChampionFilter.Items.Add(new ComboBoxItem { Content = champ, Tag = champ });

            ChampionFilter.SelectedIndex = 0;

            RoleFilter.Items.Clear();
            RoleFilter.Items.Add(new ComboBoxItem { Content = Loc.I.T.Strategy.Workshop.Builds.AllRoles, Tag = "", IsSelected = true });
            // Role entries follow the table's key order. The Tag holds the key (for example
            // "MID"), which is the value ApplyFilters compares against build.Role.
            foreach (var role in RoleLabels)
                RoleFilter.Items.Add(new ComboBoxItem { Content = role.Value, Tag = role.Key });
            RoleFilter.SelectedIndex = 0;
        }

        private void RefreshBuilds()
        {
            // Returns without doing anything if BuildsPanel has not been created yet, so a call
            // that arrives before the visual tree exists is harmless.
            if (BuildsPanel == null) return;

            // The filtered query is deferred and is enumerated exactly once by the loop below,
            // after the old cards are cleared.
            var builds = ApplyFilters(WorkshopService.Builds);
            BuildsPanel.Children.Clear();

            foreach (var build in builds)
                BuildsPanel.Children.Add(CreateCard(build));

            // Zero children here means no build survived the filters, or the service list was
            // empty. A single placeholder text then stands in for the cards.
            if (BuildsPanel.Children.Count == 0)
            {
                BuildsPanel.Children.Add(new TextBlock
                {
                    Text = Loc.I.T.Strategy.Workshop.Builds.Empty,
                    Foreground = new SolidColorBrush(Color.FromRgb(100, 100, 120)),
                    FontSize = 14,
                    Margin = new Thickness(8)
                });
            }
        }

        /// <summary>
        /// Builds a lazy query in four stages: text search, champion, role, then sort. Each stage
        /// only narrows or reorders the previous one, and the source list is never modified.
        /// </summary>
        private IEnumerable<WorkshopBuild> ApplyFilters(List<WorkshopBuild> builds)
        {
            IEnumerable<WorkshopBuild> q = builds;

            // The trimmed search text matches when any of title, creator, champion or description
            // contains it, ignoring case. For example, "ahr" keeps a build whose Champion is
            // "Ahri".
            var search = SearchBox.Text.Trim();
            if (!string.IsNullOrWhiteSpace(search))
                q = q.Where(b =>
                    b.Titre.Contains(search, System.StringComparison.OrdinalIgnoreCase) ||
                    b.CreatorName.Contains(search, System.StringComparison.OrdinalIgnoreCase) ||
                    b.Champion.Contains(search, System.StringComparison.OrdinalIgnoreCase) ||
                    b.Description.Contains(search, System.StringComparison.OrdinalIgnoreCase));

            // Applies only when the selected item carries a non-empty string Tag. This excludes
            // the "all champions" entry, whose Tag is "".
            if (ChampionFilter.SelectedItem is ComboBoxItem champItem &&
                champItem.Tag is string champTag && champTag.Length > 0)
                q = q.Where(b => b.Champion.Equals(champTag, System.StringComparison.OrdinalIgnoreCase));

            if (RoleFilter.SelectedItem is ComboBoxItem roleItem &&
                roleItem.Tag is string roleTag && roleTag.Length > 0)
                q = q.Where(b => b.Role.Equals(roleTag, System.StringComparison.OrdinalIgnoreCase));

            // Sort index 0 is newest first, 1 oldest first, 2 most likes, 3 most saves, 4 champion
            // then title, and 5 creator then title. Any other index, including -1 when nothing is
            // selected, falls back to newest first. LINQ ordering is stable, so ties keep list
            // order.
            q = SortBox.SelectedIndex switch
            {
                0 => q.OrderByDescending(b => b.CreatedAt),
                1 => q.OrderBy(b => b.CreatedAt),
                2 => q.OrderByDescending(b => b.Likes),
                3 => q.OrderByDescending(b => b.Saves),
                4 => q.OrderBy(b => b.Champion).ThenBy(b => b.Titre),
                5 => q.OrderBy(b => b.CreatorName).ThenBy(b => b.Titre),
                _ => q.OrderByDescending(b => b.CreatedAt)
            };

            return q;
        }

        private Border CreateCard(WorkshopBuild build)
        {
            // Read once per card. The save button's look and handler are fixed from this value
            // until the next RefreshBuilds.
            bool isSaved = WorkshopService.IsAlreadySaved(build);

            var card = new Border
            {
                Width = 280,
                Margin = new Thickness(0, 0, 12, 12),
                Background = new SolidColorBrush(Color.FromArgb(80, 30, 30, 60)),
                BorderBrush = new SolidColorBrush(Color.FromArgb(100, 124, 131, 253)),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(12)
            };

            var stack = new StackPanel();

            // Header: champion icon + champion name + build title + role badge
            var header = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };

            // The icon is added only when the champion is found by name and has an icon URL.
            // Otherwise the header starts with the text stack.
            var champion = ChampionService.GetByName(build.Champion);
            if (champion != null && !string.IsNullOrEmpty(champion.IconUrl))
            {
                // new Uri throws on a malformed URL. The empty catch then leaves the header
                // without an icon instead of failing the whole card.
                try
                {
                    var icon = new Image
                    {
                        Source = new BitmapImage(new System.Uri(champion.IconUrl)),
                        Width = 34, Height = 34,
                        Stretch = Stretch.UniformToFill,
                        Margin = new Thickness(0, 0, 8, 0)
                    };
                    // The ellipse is centered at half the 34-pixel size with radius 17, which
                    // clips the square image to a circle.
                    icon.Clip = new System.Windows.Media.EllipseGeometry(new Point(17, 17), 17, 17);
                    header.Children.Add(icon);
                }
                catch { }
            }

            var titleStack = new StackPanel { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left };
            titleStack.Children.Add(new TextBlock
            {
                Text = build.Champion,
                Foreground = new SolidColorBrush(Color.FromRgb(180, 180, 220)),
                FontSize = 11
            });
            // MaxWidth 180 combined with CharacterEllipsis cuts long titles with "…" so the badge
            // stays on the same row.
            titleStack.Children.Add(new TextBlock
            {
                Text = build.Titre,
                Foreground = Brushes.White,
                FontSize = 14,
                FontWeight = FontWeights.Bold,
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxWidth = 180
            });
            header.Children.Add(titleStack);

            // Role badge
            if (!string.IsNullOrEmpty(build.Role) && RoleColors.TryGetValue(build.Role, out var roleColor))
            {
                // The fill and border reuse the role color at alpha 40 and 120, while the label
                // text uses it fully opaque. GetValueOrDefault falls back to the raw role key if
                // no label exists.
                var badge = new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(40, roleColor.R, roleColor.G, roleColor.B)),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(120, roleColor.R, roleColor.G, roleColor.B)),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(4),
                    Padding = new Thickness(6, 2, 6, 2),
                    Margin = new Thickness(8, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    Child = new TextBlock
                    {
                        Text = RoleLabels.GetValueOrDefault(build.Role, build.Role),
                        Foreground = new SolidColorBrush(roleColor),
                        FontSize = 10,
                        FontWeight = FontWeights.SemiBold
                    }
                };
                header.Children.Add(badge);
            }

            stack.Children.Add(header);

            // Creator · date · patch
            var metaRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
            metaRow.Children.Add(new TextBlock
            {
                Text = string.Format(Loc.I.T.Strategy.Workshop.Shared.ByCreator, build.CreatorName),
                Foreground = new SolidColorBrush(Color.FromRgb(124, 131, 253)),
                FontSize = 11
            });
            // The "d" format gives the short date pattern of Loc.I.Culture, not of the machine's
            // culture.
            metaRow.Children.Add(new TextBlock
            {
                Text = string.Format(Loc.I.Culture, "  ·  {0:d}", build.CreatedAt),
                Foreground = new SolidColorBrush(Color.FromRgb(90, 90, 110)),
                FontSize = 11
            });
            if (!string.IsNullOrEmpty(build.Patch))
            {
                metaRow.Children.Add(new TextBlock
                {
                    Text = "  ·  " + string.Format(Loc.I.T.Strategy.Workshop.Shared.PatchBadge, build.Patch),
                    Foreground = new SolidColorBrush(Color.FromRgb(90, 90, 110)),
                    FontSize = 11
                });
            }
            stack.Children.Add(metaRow);

            if (!string.IsNullOrWhiteSpace(build.Description))
            {
                // The wrapped description is capped at 40 pixels high, with trailing ellipsis, so
                // every card stays compact.
                stack.Children.Add(new TextBlock
                {
                    Text = build.Description,
                    Foreground = new SolidColorBrush(Color.FromRgb(150, 150, 170)),
                    FontSize = 11,
                    TextWrapping = TextWrapping.Wrap,
                    MaxHeight = 40,
                    Margin = new Thickness(0, 0, 0, 8),
                    TextTrimming = TextTrimming.CharacterEllipsis
                });
            }

            // Item icons row — the first six items of the build, in block order
            var items = build.Items.SelectMany(b => b.Items).Take(6).ToList();
            if (items.Count > 0)
            {
                var iconRow = new WrapPanel { Margin = new Thickness(0, 0, 0, 10) };
                foreach (var item in items)
                {
                    var border = new Border
                    {
                        Width = 30, Height = 30, Margin = new Thickness(0, 0, 3, 3),
                        CornerRadius = new CornerRadius(4),
                        Background = new SolidColorBrush(Color.FromRgb(15, 15, 35)),
                        ToolTip = item.Name
                    };
                    // Same pattern as the champion icon: a bad URL leaves an empty dark square
                    // that still shows the item name as its tooltip.
                    if (!string.IsNullOrEmpty(item.IconUrl))
                    {
                        try
                        {
                            border.Child = new Image
                            {
                                Source = new BitmapImage(new System.Uri(item.IconUrl)),
                                Stretch = Stretch.UniformToFill
                            };
                        }
                        catch { }
                    }
                    iconRow.Children.Add(border);
                }
                stack.Children.Add(iconRow);
            }

            // Runes badge
            if (!string.IsNullOrEmpty(build.Runes.Keystone))
            {
                // Shown only when a keystone is set. The secondary path is printed after the
                // separator even when it is empty.
                stack.Children.Add(new TextBlock
                {
                    Text = $"◈ {build.Runes.Keystone}  ·  {build.Runes.SecondaryPath}",
                    Foreground = new SolidColorBrush(Color.FromRgb(200, 170, 255)),
                    FontSize = 11,
                    Margin = new Thickness(0, 0, 0, 8)
                });
            }

            // Footer: like button, saves count, save button
            var footer = new Grid { Margin = new Thickness(0, 4, 0, 0) };
            // Columns hold like, saves, a star spacer and save. The spacer takes the remaining
            // width and pushes the save button to the right edge in column 3.
            footer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            footer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            footer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            footer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var likeBtn = new Button
            {
                BorderThickness = new Thickness(1),
                Padding = new Thickness(8, 4, 8, 4),
                FontSize = 11,
                Style = (Style)FindResource("CardBtn")
            };
            // Lets the tooltip explain why the like button is disabled, since a disabled button
            // shows no tooltip otherwise.
            ToolTipService.SetShowOnDisabled(likeBtn, true);
            // Added below the footer at the end of the card. It stays collapsed until a like
            // toggle fails.
            var likeError = new TextBlock
            {
                Foreground = new SolidColorBrush(Color.FromRgb(229, 115, 115)),
                FontSize = 11,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 4, 0, 0),
                Visibility = Visibility.Collapsed
            };

            // Refreshes only the like button's own content, so the card and its error line stay in place.
            void UpdateLikeButton()
            {
                var dict = Loc.I.T.Strategy.Workshop.Builds;
                // The button is enabled only when Resolve reports Likeable and the service has not
                // flagged likes as unavailable.
                var avail = WorkshopLikes.Resolve(WorkshopService.CurrentUserId, build.CreatorId);
                bool liked = WorkshopService.IsLiked(build.Id);
                bool enabled = avail == WorkshopLikes.Availability.Likeable && !WorkshopService.LikesUnavailable;

                // build.Likes is read at every call, so after a toggle the count shows whatever
                // the build object holds at that moment.
                likeBtn.Content = $"{(liked ? "♥" : "♡")} {build.Likes}";
                likeBtn.Foreground = liked
                    ? new SolidColorBrush(Color.FromRgb(229, 57, 53))
                    : new SolidColorBrush(Color.FromRgb(160, 160, 175));
                likeBtn.Background = liked
                    ? new SolidColorBrush(Color.FromArgb(60, 229, 57, 53))
                    : new SolidColorBrush(Color.FromArgb(20, 255, 255, 255));
                likeBtn.BorderBrush = liked
                    ? new SolidColorBrush(Color.FromArgb(120, 229, 57, 53))
                    : new SolidColorBrush(Color.FromArgb(50, 255, 255, 255));
                likeBtn.IsEnabled = enabled;
                likeBtn.Cursor = enabled ? System.Windows.Input.Cursors.Hand : System.Windows.Input.Cursors.Arrow;
                // LikesUnavailable takes precedence over the per-user availability. Otherwise
                // signed-out and own-build cases get their own tooltips, and a likeable build
                // shows Like or Unlike.
                likeBtn.ToolTip = WorkshopService.LikesUnavailable ? dict.LikeUnavailable
                    : avail switch
                    {
                        WorkshopLikes.Availability.SignedOut => dict.LikeSignedOut,
                        WorkshopLikes.Availability.Own => dict.LikeOwn,
                        _ => liked ? dict.Unlike : dict.Like
                    };
            }
            UpdateLikeButton();

            likeBtn.Click += async (s, e) =>
            {
                // Disabled during the await to block repeated clicks. The old error is hidden
                // before the new attempt.
                likeBtn.IsEnabled = false;
                likeError.Visibility = Visibility.Collapsed;
                var (res, err) = await WorkshopService.ToggleLikeAsync(build.Id);
                // A null result means the toggle failed. err picks the message, and any unlisted
                // kind shows the generic LikeError.
                if (res == null)
                {
                    var dict = Loc.I.T.Strategy.Workshop.Builds;
                    likeError.Text = err switch
                    {
                        WorkshopLikes.ErrorKind.Unavailable => dict.LikeUnavailable,
                        WorkshopLikes.ErrorKind.Own => dict.LikeOwn,
                        WorkshopLikes.ErrorKind.SignedOut => dict.LikeSignedOut,
                        _ => dict.LikeError
                    };
                    likeError.Visibility = Visibility.Visible;
                }
                // Runs on both success and failure. It is what re-enables the button, according to
                // the freshly read state.
                UpdateLikeButton();
            };

            Grid.SetColumn(likeBtn, 0);
            footer.Children.Add(likeBtn);

            var savesLabel = new TextBlock
            {
                Text = $"⬇ {build.Saves}",
                Foreground = new SolidColorBrush(Color.FromRgb(100, 100, 120)),
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(8, 0, 0, 0)
            };
            Grid.SetColumn(savesLabel, 1);
            footer.Children.Add(savesLabel);

            var saveBtn = new Button
            {
                Content = isSaved ? Loc.I.T.Strategy.Workshop.Shared.SavedItem : Loc.I.T.Strategy.Workshop.Shared.SaveItem,
                IsEnabled = !isSaved,
                Foreground = isSaved ? new SolidColorBrush(Color.FromRgb(76, 175, 80)) : Brushes.White,
                Background = isSaved
                    ? new SolidColorBrush(Color.FromArgb(40, 76, 175, 80))
                    : new SolidColorBrush(Color.FromArgb(60, 124, 131, 253)),
                BorderBrush = isSaved
                    ? new SolidColorBrush(Color.FromArgb(100, 76, 175, 80))
                    : new SolidColorBrush(Color.FromArgb(100, 124, 131, 253)),
                BorderThickness = new Thickness(1),
                Padding = new Thickness(10, 4, 10, 4),
                FontSize = 12,
                Cursor = isSaved ? System.Windows.Input.Cursors.Arrow : System.Windows.Input.Cursors.Hand,
                Style = (Style)FindResource("CardBtn")
            };

            if (!isSaved)
            {
                // The handler is attached only to unsaved builds. After SaveLocally, the full
                // RefreshBuilds rebuilds every card, so this one shows the saved state, and any
                // like error lines on other cards disappear.
                saveBtn.Click += (s, e) =>
                {
                    WorkshopService.SaveLocally(build);
                    RefreshBuilds();
                };
            }

            Grid.SetColumn(saveBtn, 3);
            footer.Children.Add(saveBtn);

            stack.Children.Add(footer);
            stack.Children.Add(likeError);
            card.Child = stack;
            return card;
        }

        /// <summary>
        /// The plain EventArgs parameter lets one handler serve controls whose events pass
        /// different argument types.
        /// </summary>
        private void Filter_Changed(object sender, System.EventArgs e) => RefreshBuilds();

        /// <summary>
        /// Resets the controls to their first entries without calling RefreshBuilds itself. The
        /// list updates only if these changes raise the controls' change handlers.
        /// </summary>
        private void ResetFilters_Click(object sender, RoutedEventArgs e)
        {
            SearchBox.Text = "";
            ChampionFilter.SelectedIndex = 0;
            RoleFilter.SelectedIndex = 0;
            SortBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Only asks the parent to reload. This view does not call RefreshBuilds here.
        /// </summary>
        private async void Refresh_Click(object sender, RoutedEventArgs e) => await _parent.LoadAsync();
    }
}
