using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Views;

/// <summary>
/// <para>Réglage « Réécrire une rune page » de la page Paramètres : la page de runes à réutiliser pour le
/// compte connecté.</para>
/// <para>La préférence est gardée PAR COMPTE : tant que le compte est inconnu (client fermé), la liste est
/// désactivée et un message l'indique.</para>
/// </summary>
public partial class RunePageRewriteSetting : UserControl
{
    private string? _compte;

    /// <summary>Vrai pendant le remplissage du ComboBox, pour ne pas écrire un réglage à chaque élément ajouté.</summary>
    private bool _chargement;

    public RunePageRewriteSetting()
    {
        InitializeComponent();
        Loaded += async (_, _) =>
        {
            Loc.I.LanguageChanged += OnLanguageChanged;
            await RefreshAsync();
        };
        // Paired with the subscription in Loaded, so each load adds exactly one handler.
        Unloaded += (_, _) => Loc.I.LanguageChanged -= OnLanguageChanged;
    }

    /// <summary>
    /// Rebuilds the list so the "none" entry takes the new language.
    /// </summary>
    private void OnLanguageChanged(Lang lang) => Dispatcher.InvokeAsync(RefreshAsync);

    /// <summary>Ramène le champ au premier plan.</summary>
    public void Reveal()
    {
        Root.BringIntoView();
        PageCombo.Focus();
    }

    /// <summary>À l'ouverture du menu : la liste doit refléter les pages ajoutées/renommées entre-temps.</summary>
    private async void PageCombo_DropDownOpened(object sender, EventArgs e) => await RefreshAsync();

    private async Task RefreshAsync()
    {
        var joueur = await LcuService.GetCurrentSummonerAsync();
        var compte = joueur?.Item1;
        IReadOnlyList<(long Id, string Nom)>? pages = compte is null
            ? null
            : await RunePageService.ListRewritablePagesAsync();

        // Set only after the awaits, so that filling the list and restoring the saved choice do
        // not trigger a write in PageCombo_SelectionChanged.
        _chargement = true;
        try
        {
            _compte = compte;
            var aucune = new Choix(null, Loc.I.T.Builder.List.RunePageNone);
            var choix = new List<Choix> { aucune };
            if (pages is not null)
                choix.AddRange(pages.Select(p => new Choix(p.Id, p.Nom)));
            var garde = compte is null ? null : SettingsService.GetRunePageRewriteTarget(compte);

            PageCombo.ItemsSource = choix;
            // A missing saved target gives a null PageId, which matches the "none" entry. A saved
            // page that is no longer listed also falls back to "none".
            PageCombo.SelectedItem = choix.FirstOrDefault(c => c.PageId == garde?.PageId) ?? aucune;
            // A null list means the account is unknown, so choosing is disabled.
            PageCombo.IsEnabled = pages is not null;
            ClientClosedText.Visibility = pages is null ? Visibility.Visible : Visibility.Collapsed;
        }
        finally
        {
            _chargement = false;
        }
    }

    private void PageCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_chargement || _compte is null || PageCombo.SelectedItem is not Choix c) return;
        // Choosing "none" stores null and clears the account's target.
        SettingsService.SetRunePageRewriteTarget(_compte, c.PageId is long id
            ? new RunePageRewriteTarget
            {
                PageId = id, PageName = c.Libelle, ChosenAt = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
            }
            : null);
    }

    private sealed record Choix(long? PageId, string Libelle)
    {
        /// <summary>
        /// Gives the text the ComboBox displays.
        /// </summary>
        public override string ToString() => Libelle;
    }
}
