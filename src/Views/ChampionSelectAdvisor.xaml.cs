/*
 * A floating window that gives champion-select advice, refreshed by polling LcuService every two
 * seconds while the window is visible. Each poll updates the rune notice band, then redraws the
 * allied picks, the open roles and the composition analysis from ChampionAdviceService, but only
 * when the team's position and champion signature has changed. The last active session and its
 * signature are kept so that a language change can redraw the same data in the new language. When
 * no active session exists, the panels are cleared and a waiting message is shown.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Views;

public partial class ChampionSelectAdvisor : Window, ILocalizable
{
    /// <summary>
    /// Created in the constructor and stopped whenever the window is hidden or closed.
    /// </summary>
    private DispatcherTimer   _pollTimer;
    /// <summary>
    /// Signature of the session last drawn; an empty string means nothing current is drawn, so the
    /// next poll always redraws.
    /// </summary>
    private string           _lastSignature = "";
    /// <summary>
    /// Last active session, kept so RelocalizeUi can redraw without waiting for a poll; null while
    /// no session is active.
    /// </summary>
    private ChampSelectSession? _lastSession;

    private static readonly SolidColorBrush _muted    = new(Color.FromRgb(0xA0, 0xA0, 0xB4));
    private static readonly SolidColorBrush _green    = new(Color.FromRgb(0x4C, 0xAF, 0x50));
    private static readonly SolidColorBrush _red      = new(Color.FromRgb(0xE5, 0x39, 0x35));
    private static readonly SolidColorBrush _amber    = new(Color.FromRgb(0xE6, 0x9F, 0x27));
    private static readonly SolidColorBrush _localBl  = new(Color.FromRgb(0x7C, 0x83, 0xFD));

    public ChampionSelectAdvisor()
    {
        InitializeComponent();
        // Fixed starting position in screen units, near the left edge.
        Left = 20; Top = 200;

        Loc.I.LanguageChanged += OnLanguageChanged;

        _pollTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
        _pollTimer.Tick += async (_, _) => await PollAsync();
        _pollTimer.Start();
        // Polls once at once so the window fills without waiting two seconds for the first tick;
        // the returned task is deliberately discarded.
        _ = PollAsync();
        // Polling follows visibility, so a hidden window makes no session requests, and showing it
        // again resumes them.
        IsVisibleChanged += (_, _) => { if (IsVisible) _pollTimer.Start(); else _pollTimer.Stop(); };
    }

    private void OnLanguageChanged(Lang _) => RelocalizeUi();

    /// <summary>
    /// Re-renders the hardcoded micro-copy in the new language. The poller dedups on an
    /// unchanged signature, so the signature is cleared first or the fragments built at startup
    /// would stay.
    /// </summary>
    public void RelocalizeUi()
    {
        _lastSignature = "";
        if (_lastSession == null) ShowWaiting();
        else RefreshDisplay(_lastSession);
    }

    /// <summary>
    /// Only position and champion name go into the signature, so a team with top Garen, an empty
    /// jungle and mid Ahri gives "top:Garen|jungle:|middle:Ahri". Changes to any other player field
    /// do not trigger a redraw on their own.
    /// </summary>
    private static string SignatureOf(ChampSelectSession session) =>
        string.Join("|", session.MyTeam.Select(p => p.AssignedPosition + ":" + p.ChampionName));

    // ── Logic ─────────────────────────────────────────────────────────────

    private void ShowWaiting()
    {
        // Collapses both headers so no stale section titles remain above the emptied panels.
        SummaryText.Text = Loc.I.T.ChampSelect.Window.WaitingSession;
        AlliedChampsPanel.Children.Clear();
        RolesPanel.Children.Clear();
        CompPanel.Children.Clear();
        RolesHeader.Visibility = CompHeader.Visibility = Visibility.Collapsed;
    }

    private async Task PollAsync()
    {
        var session = await LcuService.GetChampSelectSessionAsync();
        // The work below touches controls, so it runs on the UI thread.
        Dispatcher.Invoke(() =>
        {
            // Runs before the active check so the rune band is also cleared or expired when the
            // session ends.
            UpdateRuneNotice(session);
            // Clearing the signature here makes the next active session redraw even if its picks
            // match the last ones drawn.
            if (session == null || !session.IsActive) { _lastSession = null; _lastSignature = ""; ShowWaiting(); return; }
            _lastSession = session;

            // An unchanged signature skips the rebuild, so the panels are not recreated every two
            // seconds.
            if (SignatureOf(session) == _lastSignature) return;
            RefreshDisplay(session);
        });
    }

    /// <summary>Amber band while the local champion's rune page is applying and after.</summary>
    private void UpdateRuneNotice(ChampSelectSession? session)
    {
        // Only an active session yields a local player; otherwise champId stays null.
        var me = session?.IsActive == true ? session.MyTeam.FirstOrDefault(p => p.IsLocalPlayer) : null;
        // Prefers the champion key and falls back to the display name when the key is null or
        // empty.
        var champId = me is null ? null : (string.IsNullOrEmpty(me.ChampionKey) ? me.ChampionName : me.ChampionKey);
        // Re-evaluated every poll, so the notice expires on time without a separate timer.
        var text = RunePageService.NoticeText(
            RunePageService.NoticeFor(RunePageService.LastResult, champId, DateTime.Now), Loc.I.T.Overlay.Runes);
        // A null notice becomes an empty string, and the band is collapsed.
        RuneNoticeText.Text = text ?? "";
        RuneNoticeBand.Visibility = text == null ? Visibility.Collapsed : Visibility.Visible;
    }

    private void RefreshDisplay(ChampSelectSession session)
    {
        // Stored first, so a redraw triggered by RelocalizeUi also counts as the current drawing
        // for later polls.
        _lastSignature = SignatureOf(session);

        AlliedChampsPanel.Children.Clear();
        RolesPanel.Children.Clear();
        CompPanel.Children.Clear();

        // Slots without a champion name get no card, but the full team is still passed to Analyze
        // below.
        var namedPicks = session.MyTeam.Where(p => !string.IsNullOrEmpty(p.ChampionName)).ToList();

        // ── Allied champions ──────────────────────────────────────────────
        foreach (var pick in namedPicks)
        {
            // Fixed width keeps cards aligned and lets long names trim with an ellipsis.
            var card = new StackPanel { Width = 48, Margin = new Thickness(0, 0, 4, 0) };
            card.Children.Add(BuildChampImage(pick.ChampionName, 36));
            card.Children.Add(new TextBlock
            {
                Text = pick.ChampionName,
                Foreground = pick.IsLocalPlayer ? _localBl : Brushes.White,
                FontSize = 8,
                TextAlignment = TextAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            });
            // The role line is added only when a position is set, so RoleLabel never receives an
            // empty string from here.
            if (!string.IsNullOrEmpty(pick.AssignedPosition))
                card.Children.Add(new TextBlock
                {
                    Text = RoleLabel(pick.AssignedPosition),
                    Foreground = _muted,
                    FontSize = 8,
                    TextAlignment = TextAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Center
                });
            AlliedChampsPanel.Children.Add(card);
        }

        // ── Analysis ──────────────────────────────────────────────────────
        var analysis = ChampionAdviceService.Analyze(session.MyTeam);

        SummaryText.Text = ChampionAdviceService.BuildVerdict(analysis);

        BuildRolesSection(analysis);
        BuildCompSection(analysis.Comp);
    }

    // ── Roles section ──────────────────────────────────────────────────

    private void BuildRolesSection(TeamAnalysis analysis)
    {
        // Without role data the whole roles section is hidden rather than reporting every role as
        // open.
        if (!analysis.HasRoleData)
        {
            RolesHeader.Visibility = RolesPanel.Visibility = Visibility.Collapsed;
            return;
        }
        RolesHeader.Visibility = RolesPanel.Visibility = Visibility.Visible;

        var roles = Loc.I.T.ChampSelect.Roles;
        var openRoles = analysis.OpenRoles;
        // An empty open-role list means every role is taken, so one green line replaces the cards.
        if (openRoles.Count == 0)
        {
            RolesPanel.Children.Add(new TextBlock
            {
                Text = roles.AllFilled,
                Foreground = _green,
                FontSize = 11,
                Margin = new Thickness(2, 2, 0, 4),
                TextWrapping = TextWrapping.Wrap
            });
            return;
        }

        foreach (var slot in openRoles)
        {
            var card = MakeCard();
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock
            {
                Text = string.Format(roles.ToFill, slot.Icon, RoleLabel(slot.Role)),
                Foreground = _amber,
                FontSize = 12,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 6)
            });
            // A role with no suggestions still gets its card, but without an empty champion row.
            if (slot.Suggestions.Count > 0)
                panel.Children.Add(BuildChampRow(roles.Suggestions, slot.Suggestions));
            card.Child = panel;
            RolesPanel.Children.Add(card);
        }
    }

    // ── Comp section ───────────────────────────────────────────────────

    private void BuildCompSection(CompProfile comp)
    {
        var c = Loc.I.T.ChampSelect.Comp;
        // Re-shown on every redraw because ShowWaiting collapses it.
        CompHeader.Visibility = Visibility.Visible;

        // Zero picks shows a waiting line instead of damage and trait figures computed from
        // nothing.
        if (comp.PickCount == 0)
        {
            CompPanel.Children.Add(new TextBlock
            {
                Text = Loc.I.T.ChampSelect.Window.WaitingPicks,
                Foreground = _muted,
                FontSize = 11,
                Margin = new Thickness(2, 2, 0, 4)
            });
            return;
        }

        // Info band: damage split + frontline count, then the traits line
        CompPanel.Children.Add(new TextBlock
        {
            Text = string.Format(c.DamageLine, ChampionAdviceService.BuildDamageSummary(comp), comp.Frontline),
            Foreground = Brushes.White,
            FontSize = 11,
            Margin = new Thickness(2, 0, 0, 2),
            TextWrapping = TextWrapping.Wrap
        });
        // Plural chooses the singular or plural template from the count, and the count is then
        // formatted in. For example, 2 unrated champions use UnratedOther; 0 adds nothing to the
        // traits line.
        string unknownNote = comp.UnknownTraitChamps > 0
            ? string.Format(Loc.I.Plural(comp.UnknownTraitChamps, c.UnratedOne, c.UnratedOther), comp.UnknownTraitChamps)
            : "";
        CompPanel.Children.Add(new TextBlock
        {
            Text = string.Format(c.TraitsLine, comp.Cc, comp.Engage, comp.Heal) + unknownNote,
            Foreground = _muted,
            FontSize = 10,
            Margin = new Thickness(2, 0, 0, 6),
            TextWrapping = TextWrapping.Wrap
        });

        // No needs means the composition is reported as balanced in green, with no cards.
        if (comp.Needs.Count == 0)
        {
            CompPanel.Children.Add(new TextBlock
            {
                Text = c.Balanced,
                Foreground = _green,
                FontSize = 11,
                Margin = new Thickness(2, 2, 0, 4),
                TextWrapping = TextWrapping.Wrap
            });
            return;
        }

        foreach (var need in comp.Needs)
        {
            var card = MakeCard();
            var panel = new StackPanel();
            // Uncertain needs use the amber NeedUncertain wording, and definite gaps use the red
            // NeedMissing wording.
            panel.Children.Add(new TextBlock
            {
                Text = string.Format(need.Uncertain ? c.NeedUncertain : c.NeedMissing,
                    need.Icon, ChampionAdviceService.NeedLabel(need.Category)),
                Foreground = need.Uncertain ? _amber : _red,
                FontSize = 12,
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 0, 0, 6),
                TextWrapping = TextWrapping.Wrap
            });
            if (need.SuggestedChampions.Count > 0)
                panel.Children.Add(BuildChampRow(c.SuggestedChampions, need.SuggestedChampions));
            card.Child = panel;
            CompPanel.Children.Add(card);
        }
    }

    // ── Helpers ──────────────────────────────────────────────────────────

    private static Border MakeCard() => new()
    {
        Background = new SolidColorBrush(Color.FromRgb(0x1A, 0x10, 0x35)),
        BorderBrush = new SolidColorBrush(Color.FromRgb(0x3D, 0x28, 0x70)),
        BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(6),
        Padding = new Thickness(10, 8, 10, 8),
        Margin = new Thickness(0, 0, 0, 6)
    };

    /// <summary>
    /// Builds a muted caption above a wrapping grid of icon-and-name cells, which is shared by the
    /// role suggestions and the composition suggestions.
    /// </summary>
    private StackPanel BuildChampRow(string label, List<string> champions)
    {
        var panel = new StackPanel();
        panel.Children.Add(new TextBlock
        {
            Text = label,
            Foreground = _muted,
            FontSize = 10,
            Margin = new Thickness(0, 0, 0, 4)
        });
        var wrap = new WrapPanel();
        foreach (var ch in champions)
        {
            // Cells are slightly wider than the 40-pixel icon to leave room for the trimmed name.
            var cell = new StackPanel { Width = 52, Margin = new Thickness(0, 0, 6, 4) };
            cell.Children.Add(BuildChampImage(ch, 40));
            cell.Children.Add(new TextBlock
            {
                Text = ch,
                Foreground = Brushes.White,
                FontSize = 8,
                TextAlignment = TextAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            });
            wrap.Children.Add(cell);
        }
        panel.Children.Add(wrap);
        return panel;
    }

    /// <summary>
    /// Looks the name up case-insensitively in ChampionService.Champions. An unknown name or a
    /// failed load still returns an empty image of the requested size, so the layout stays aligned.
    /// </summary>
    private static Image BuildChampImage(string champName, int size)
    {
        var img = new Image { Width = size, Height = size };
        var champ = ChampionService.Champions.FirstOrDefault(c =>
            c.Name.Equals(champName, StringComparison.OrdinalIgnoreCase));
        if (champ is not null)
        {
            try
            {
                var bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.UriSource = new Uri(champ.IconUrl);
                // Decodes at the displayed width instead of the full source resolution, which
                // keeps memory low for many small icons.
                bmp.DecodePixelWidth = size;
                bmp.EndInit();
                img.Source = bmp;
            }
            catch { /* champion icon is best-effort, never breaks the panel */ }
        }
        return img;
    }

    /// <summary>
    /// Matching is case-insensitive, so "MIDDLE" and "middle" both map to the Mid role name. Any
    /// other value is shown unchanged.
    /// </summary>
    private static string RoleLabel(string position) =>
        position.ToLowerInvariant() switch
        {
            "top" => Loc.I.T.Stats.Radar.Top.RoleName,
            "jungle" => Loc.I.T.Stats.Radar.Jungle.RoleName,
            "middle" => Loc.I.T.Stats.Radar.Mid.RoleName,
            "bottom" => Loc.I.T.Stats.Radar.Adc.RoleName,
            "utility" => Loc.I.T.Stats.Radar.Support.RoleName,
            _ => position
        };

    private void DragHeader_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e) => DragMove();
    /// <summary>
    /// Hides rather than closes, so the window can be shown again; stopping the timer here matches
    /// what the visibility handler would do.
    /// </summary>
    private void Close_Click(object sender, RoutedEventArgs e) { _pollTimer.Stop(); LcuService.Disconnect(); Hide(); }
    /// <summary>
    /// Unsubscribing stops language changes from calling RelocalizeUi on a closed window.
    /// </summary>
    protected override void OnClosed(EventArgs e) { _pollTimer.Stop(); Loc.I.LanguageChanged -= OnLanguageChanged; base.OnClosed(e); }
}
