/*
 * Shows every stored match-up as a card in a wrapping panel and lets the user open, copy or delete
 * each one. RefreshMatchUps rebuilds the panel from MatchUpService.MatchUps, and BuildCard turns
 * one match-up into a card. Copy and delete ask for confirmation, change the service, then call
 * RefreshMatchUps so the panel matches the service again. Editing and creating are handed to the
 * owning MatchUpTab, which replaces this view.
 */
using System.Windows;
using System.Windows.Controls;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Views;

public partial class MatchUpListView : UserControl
{
    /// <summary>
    /// Owning tab; the edit and new buttons call it to switch the tab's content to the editor.
    /// </summary>
    private readonly MatchUpTab _parent;

    public MatchUpListView(MatchUpTab parent)
    {
        InitializeComponent();
        _parent = parent;
        // The list is built once here, so cards show the service's state at construction, plus any
        // later copy or delete made from this view.
        RefreshMatchUps();
    }

    private void RefreshMatchUps()
    {
        // Every card is discarded and rebuilt on each refresh, so no card can outlive the match-up
        // it shows.
        MatchUpsPanel.Children.Clear();

        if (MatchUpService.MatchUps.Count == 0)
        {
            MatchUpsPanel.Children.Add(new TextBlock
            {
                Text = Loc.I.T.Analysis.List.Empty,
                Foreground = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(120, 120, 140)),
                FontSize = 14,
                Margin = new Thickness(0, 20, 0, 0)
            });
            // With nothing stored, the panel holds only the localized empty-list message.
            return;
        }

        foreach (var mu in MatchUpService.MatchUps)
            MatchUpsPanel.Children.Add(BuildCard(mu));
    }

    /// <summary>
    /// Builds one card top to bottom: mode badge, name, ally icons, the versus label, enemy icons,
    /// optional quick analysis, creation date, and the edit, copy and delete buttons. Each button
    /// handler captures this matchUp instance.
    /// </summary>
    private Border BuildCard(MatchUp matchUp)
    {
        var card = new Border
        {
            Width = 280,
            Margin = new Thickness(0, 0, 12, 12),
            Background = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromArgb(80, 40, 40, 80)),
            BorderBrush = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromArgb(80, 100, 100, 180)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(12),
            Cursor = System.Windows.Input.Cursors.Hand
        };

        var stack = new StackPanel();

        // Mode badge
        var modeBadge = new Border
        {
            Background = new System.Windows.Media.SolidColorBrush(
                matchUp.Mode == "1v1"
                    ? System.Windows.Media.Color.FromArgb(80, 92, 107, 192)
                    : System.Windows.Media.Color.FromArgb(80, 56, 142, 60)),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(6, 2, 6, 2),
            Margin = new Thickness(0, 0, 0, 8),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
            Child = new TextBlock
            {
                Text = matchUp.Mode,
                Foreground = System.Windows.Media.Brushes.White,
                FontSize = 10,
                FontWeight = FontWeights.Bold
            }
        };
        // A Mode of exactly "1v1" gets a blue badge; any other value, including null, gets a green
        // one.
        stack.Children.Add(modeBadge);

        // Name
        stack.Children.Add(new TextBlock
        {
            Text = matchUp.Name,
            Foreground = System.Windows.Media.Brushes.White,
            FontSize = 14,
            FontWeight = FontWeights.Bold,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Margin = new Thickness(0, 0, 0, 8)
        });

        // Champions icon row
        var iconsRow = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };
        foreach (var ally in matchUp.Allies)
        {
            var img = new Image
            {
                Width = 36, Height = 36,
                Margin = new Thickness(0, 0, 2, 0)
            };
            // The Uri constructor throws on a null or malformed IconUrl. The catch leaves the
            // Image without a source, but it is still added below, so the icon row keeps its
            // spacing.
            try
            {
                var bmp = new System.Windows.Media.Imaging.BitmapImage();
                bmp.BeginInit();
                bmp.UriSource = new Uri(ally.IconUrl);
                // Decoding at 36 pixels wide matches the display size and avoids holding the
                // full-size bitmap in memory.
                bmp.DecodePixelWidth = 36;
                bmp.EndInit();
                img.Source = bmp;
            }
            catch { /* icon load failure is non-critical */ }
            iconsRow.Children.Add(img);
        }

        iconsRow.Children.Add(new TextBlock
        {
            Text = Loc.I.T.Analysis.List.Versus,
            Foreground = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromRgb(200, 50, 50)),
            FontWeight = FontWeights.Bold,
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Margin = new Thickness(6, 0, 6, 0)
        });

        // Mirrors the ally loop for the enemy side.
        foreach (var enemy in matchUp.Enemies)
        {
            var img = new Image
            {
                Width = 36, Height = 36,
                Margin = new Thickness(0, 0, 2, 0)
            };
            try
            {
                var bmp = new System.Windows.Media.Imaging.BitmapImage();
                bmp.BeginInit();
                bmp.UriSource = new Uri(enemy.IconUrl);
                bmp.DecodePixelWidth = 36;
                bmp.EndInit();
                img.Source = bmp;
            }
            catch { /* icon load failure is non-critical */ }
            iconsRow.Children.Add(img);
        }

        stack.Children.Add(iconsRow);

        // Quick analysis
        if (!string.IsNullOrEmpty(matchUp.QuickAnalysis))
        {
            // MaxHeight 60 at font size 11 caps long analyses at a few wrapped lines. Empty or
            // null text adds no block at all.
            stack.Children.Add(new TextBlock
            {
                Text = matchUp.QuickAnalysis,
                Foreground = new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromRgb(160, 160, 180)),
                FontSize = 11,
                TextWrapping = TextWrapping.Wrap,
                MaxHeight = 60,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Margin = new Thickness(0, 0, 0, 8)
            });
        }

        // Date
        stack.Children.Add(new TextBlock
        {
            Text = matchUp.CreatedAt.ToString("d", Loc.I.Culture),
            Foreground = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromRgb(100, 100, 120)),
            FontSize = 10,
            Margin = new Thickness(0, 0, 0, 10)
        });

        // Action buttons
        var btnRow = new StackPanel { Orientation = Orientation.Horizontal };

        var editBtn = new Button
        {
            Content = Loc.I.T.Analysis.List.Edit,
            Background = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromArgb(60, 92, 107, 192)),
            Margin = new Thickness(0, 0, 4, 0),
            Style = (Style)FindResource("CardBtn")
        };
        // Marking the click handled stops the routed event from bubbling further up through the
        // card's ancestors.
        editBtn.Click += (s, e) =>
        {
            e.Handled = true;
            _parent.ShowEditor(matchUp);
        };

        var duplicateBtn = new Button
        {
            Content = Loc.I.T.Analysis.List.Duplicate,
            Background = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromArgb(60, 249, 168, 37)),
            Margin = new Thickness(0, 0, 4, 0),
            Style = (Style)FindResource("CardBtn")
        };
        duplicateBtn.Click += (s, e) =>
        {
            e.Handled = true;
            var l = Loc.I.T.Analysis.List;
            if (MessageBox.Show(string.Format(l.DuplicateConfirm, matchUp.Name),
                                Loc.I.T.Common.ConfirmTitle,
                                MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
            // Only Name, Mode and the two champion lists are carried over; every other MatchUp
            // property keeps its default. For example, "Top" with a suffix format of "{0} (copy)"
            // becomes "Top (copy)".
            var copy = new MatchUp
            {
                Name      = string.Format(l.CopySuffix, matchUp.Name),
                Mode      = matchUp.Mode,
                Allies    = matchUp.Allies.Select(CloneChampion).ToList(),
                Enemies   = matchUp.Enemies.Select(CloneChampion).ToList(),
            };
            MatchUpService.Add(copy);
            // The panel is rebuilt so the new card appears; the existing cards are replaced too.
            RefreshMatchUps();
        };

        var deleteBtn = new Button
        {
            Content = "✕",
            Background = new System.Windows.Media.SolidColorBrush(
                System.Windows.Media.Color.FromArgb(60, 229, 57, 53)),
            Style = (Style)FindResource("CardBtn")
        };
        deleteBtn.Click += (s, e) =>
        {
            e.Handled = true;
            if (MessageBox.Show(string.Format(Loc.I.T.Analysis.List.DeleteConfirm, matchUp.Name),
                                Loc.I.T.Common.ConfirmTitle,
                                MessageBoxButton.YesNo) != MessageBoxResult.Yes) return;
            // Removal is by Id, so the card's captured instance only supplies the key.
            MatchUpService.Remove(matchUp.Id);
            RefreshMatchUps();
        };

        btnRow.Children.Add(editBtn);
        btnRow.Children.Add(duplicateBtn);
        btnRow.Children.Add(deleteBtn);
        stack.Children.Add(btnRow);

        card.Child = stack;
        return card;
    }

    /// <summary>
    /// Builds a fresh champion. BaseStats gets a new dictionary, so stat edits on one side don't
    /// reach the other, while the remaining properties are assigned directly.
    /// </summary>
    private static MatchUpChampion CloneChampion(MatchUpChampion c) => new()
    {
        Name       = c.Name,
        IconUrl    = c.IconUrl,
        BaseStats  = new Dictionary<string, double>(c.BaseStats),
        BuildId    = c.BuildId,
        TempBuild  = c.TempBuild,
        Level      = c.Level,
        Role       = c.Role,
    };

    /// <summary>
    /// With no argument, ShowEditor receives null, which opens the editor for a new match-up.
    /// </summary>
    private void NewMatchUp_Click(object sender, RoutedEventArgs e) => _parent.ShowEditor();
}
