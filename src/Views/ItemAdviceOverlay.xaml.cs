/*
 * Shows a floating window of item suggestions against the enemy team in the current game,
 * refreshed every 30 seconds and on demand. RefreshAsync loads item data and the live-game cache,
 * reads the enemy and local champion names, asks ItemAdviceService for advice and passes the
 * result to DisplayAdvice on the UI thread. DisplayAdvice rebuilds the panel from scratch and
 * keeps its inputs, so a language change can redraw the panel without fetching again. ShowPanel
 * and HidePanel start and stop the timer together with visibility, and closing also unsubscribes
 * from language changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Logiciel_Assistant_LOL.Services;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.I18n;

namespace Logiciel_Assistant_LOL.Views
{
    public partial class ItemAdviceOverlay : Window, ILocalizable
    {
        /// <summary>
        /// Runs on the dispatcher thread; it is started in the constructor, so refreshes happen
        /// even before ShowPanel is first called.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _refreshTimer;

        public ItemAdviceOverlay()
        {
            InitializeComponent();
            ApplyLanguage();
            Loc.I.LanguageChanged += OnLanguageChanged;

            // Uses the Width set by InitializeComponent, so it must come after it; the window sits
            // 20 pixels from the right edge of the primary screen.
            Left = SystemParameters.PrimaryScreenWidth - Width - 20;
            Top = 100;

            _refreshTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(30)
            };
            // The returned task is discarded, so each tick starts a refresh and returns at once
            // without waiting for it to finish.
            _refreshTimer.Tick += (s, e) => RefreshAsync();
            _refreshTimer.Start();
            // Fills the panel straight away instead of waiting for the first 30-second tick.
            RefreshAsync();
        }

        private void ApplyLanguage()
        {
            HeaderTitle.Text = "💡 " + Loc.I.T.Overlay.Advice.Title;
        }

        private void OnLanguageChanged(Lang lang) => RelocalizeUi();

        /// <summary>
        /// Redraws from _lastAdvice and _lastEnemies, so changing language makes no service calls.
        /// </summary>
        public void RelocalizeUi()
        {
            ApplyLanguage();
            // Re-render the advice with fresh translations using cached data.
            DisplayAdvice(_lastAdvice, _lastEnemies);
        }

        /// <summary>
        /// Start empty so a relocalize before the first refresh shows the no-game message instead
        /// of failing.
        /// </summary>
        private List<ItemAdvice> _lastAdvice = new();
        private List<string> _lastEnemies = new();

        private async Task RefreshAsync()
        {
            // Both loads are awaited before the players are read, and their exceptions are not
            // caught here, unlike the enemy fetch below.
            await DDragonItemService.LoadItemsAsync();
            await LiveGameService.RefreshCache();

            var enemies = new List<string>();
            // Any failure while fetching enemies leaves the list empty, which DisplayAdvice shows
            // as the no-game message.
            try
            {
                var players = await LiveGameService.GetEnemyPlayers();
                enemies = players.Select(e => e.ChampionName).ToList();
            }
            catch { }

            var me = LiveGameService.GetLocalPlayerChampion();
            var advice = ItemAdviceService.GetAdvice(enemies, me);

            // Dispatcher.Invoke runs DisplayAdvice on the UI thread; if the continuation is
            // already there, it runs synchronously.
            Dispatcher.Invoke(() => DisplayAdvice(advice, enemies));
        }

        /// <summary>
        /// Checks run in order: no enemies shows NoGame, enemies with no advice shows NoAdvice, and
        /// otherwise one section is shown per champion.
        /// </summary>
        private void DisplayAdvice(List<ItemAdvice> advice, List<string> enemies)
        {
            _lastAdvice = advice;
            _lastEnemies = enemies;

            var L = Loc.I.T.Overlay.Advice;
            // Clearing first makes every call a full rebuild, so repeated refreshes never stack
            // duplicate rows.
            AdvicePanel.Children.Clear();

            if (enemies.Count == 0)
            {
                AdvicePanel.Children.Add(new System.Windows.Controls.TextBlock
                {
                    Text = L.NoGame,
                    Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(120, 120, 140)),
                    FontSize = 11,
                    Margin = new Thickness(0, 4, 0, 4)
                });
                return;
            }

            if (advice.Count == 0)
            {
                AdvicePanel.Children.Add(new System.Windows.Controls.TextBlock
                {
                    Text = L.NoAdvice,
                    Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(120, 120, 140)),
                    FontSize = 11,
                    Margin = new Thickness(0, 4, 0, 4),
                    TextWrapping = TextWrapping.Wrap
                });
                return;
            }

            // Group by champion
            var grouped = advice.GroupBy(a => a.ForChampion);
            // GroupBy keeps the order in which each champion first appears and the item order
            // within each group; for example, advice for A, B, A gives header A with two rows,
            // then header B with one.
            foreach (var group in grouped)
            {
                // Header
                AdvicePanel.Children.Add(new System.Windows.Controls.TextBlock
                {
                    Text = string.Format(L.VersusChampion, group.Key),
                    Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(229, 57, 53)),
                    FontSize = 11,
                    FontWeight = FontWeights.Bold,
                    Margin = new Thickness(0, 6, 0, 4)
                });

                foreach (var item in group)
                {
                    // Item row
                    var border = new System.Windows.Controls.Border
                    {
                        Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(60, 40, 40, 80)),
                        BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(60, 100, 100, 180)),
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(4),
                        Margin = new Thickness(0, 0, 0, 4),
                        Padding = new Thickness(6)
                    };

                    var sp = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };

                    // Item icon
                    var img = new System.Windows.Controls.Image { Width = 36, Height = 36, Margin = new Thickness(0, 0, 8, 0) };
                    // A null or malformed IconUrl throws from the Uri constructor; catching it
                    // leaves the icon blank instead of aborting the whole render.
                    try
                    {
                        var bi = new System.Windows.Media.Imaging.BitmapImage();
                        bi.BeginInit();
                        bi.UriSource = new Uri(item.Item.IconUrl);
                        // Decoding at the display width keeps only a 36-pixel-wide bitmap in
                        // memory.
                        bi.DecodePixelWidth = 36;
                        bi.EndInit();
                        img.Source = bi;
                    }
                    catch { }
                    sp.Children.Add(img);

                    var textPanel = new System.Windows.Controls.StackPanel { VerticalAlignment = VerticalAlignment.Center };

                    textPanel.Children.Add(new System.Windows.Controls.TextBlock
                    {
                        Text = item.Item.Name,
                        Foreground = System.Windows.Media.Brushes.White,
                        FontSize = 11,
                        FontWeight = FontWeights.Bold
                    });

                    // A null label means the row shows only the name and cost, without a reason
                    // line.
                    var reasonLabel = ItemAdviceService.ReasonLabel(item.ReasonKey);
                    if (reasonLabel != null)
                    {
                        textPanel.Children.Add(new System.Windows.Controls.TextBlock
                        {
                            Text = reasonLabel,
                            Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(160, 160, 180)),
                            FontSize = 10,
                            TextWrapping = TextWrapping.Wrap
                        });
                    }

                    // Gold cost
                    var goldPanel = new System.Windows.Controls.StackPanel
                    {
                        Orientation = System.Windows.Controls.Orientation.Horizontal,
                        Margin = new Thickness(0, 2, 0, 0)
                    };
                    var goldImg = new System.Windows.Controls.Image { Width = 12, Height = 12, Margin = new Thickness(0, 0, 3, 0) };
                    try
                    {
                        var gbi = new System.Windows.Media.Imaging.BitmapImage();
                        gbi.BeginInit();
                        // The gold icon is an application resource, reloaded for every row.
                        gbi.UriSource = new Uri("pack://application:,,,/Images/Stats/Gold.png", UriKind.Absolute);
                        gbi.DecodePixelWidth = 12;
                        gbi.EndInit();
                        goldImg.Source = gbi;
                    }
                    catch { }
                    goldPanel.Children.Add(goldImg);
                    // Shows the cost with a g suffix, for example 3000 becomes 3000g.
                    goldPanel.Children.Add(new System.Windows.Controls.TextBlock
                    {
                        Text = $"{item.Item.Gold}g",
                        Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(249, 168, 37)),
                        FontSize = 10
                    });
                    textPanel.Children.Add(goldPanel);

                    sp.Children.Add(textPanel);
                    border.Child = sp;
                    AdvicePanel.Children.Add(border);
                }
            }
        }

        private void DragHeader_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove lets the header move the window and must be called while the left button is
            // down, which this handler guarantees.
            DragMove();
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshAsync();
        }

        public void ShowPanel()
        {
            // Restarting the timer and refreshing at once means a reshown panel never shows
            // content up to 30 seconds old.
            Show();
            _refreshTimer.Start();
            RefreshAsync();
        }

        public void HidePanel()
        {
            // The timer stops before hiding, so no refreshes run while the panel is invisible.
            _refreshTimer.Stop();
            Hide();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Hiding instead of closing keeps the window and its timer so ShowPanel can bring it
            // back.
            HidePanel();
        }

        protected override void OnClosed(EventArgs e)
        {
            _refreshTimer.Stop();
            // Unsubscribing stops Loc.I from holding a reference to the closed window and calling
            // RelocalizeUi on it.
            Loc.I.LanguageChanged -= OnLanguageChanged;
            base.OnClosed(e);
        }
    }
}
