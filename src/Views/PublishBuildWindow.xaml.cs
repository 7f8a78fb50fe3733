// Fenêtre maison de publication d'un build (modale). Signature inline
// (sans prénom/nom) : le pseudo est remémorisé dans WorkshopService.CreatorName
// et pré-rempli aux prochaines publications.
using System;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;
using System.Windows;
using System.Windows.Controls;
using Loc = Logiciel_Assistant_LOL.I18n.Loc;

namespace Logiciel_Assistant_LOL.Views
{
    public partial class PublishBuildWindow : Window
    {
        private readonly ItemBuild _build;

        public PublishBuildWindow(ItemBuild build)
        {
            InitializeComponent();
            _build = build;
            TitreBox.Text = build.Name;
            CreatorBox.Text = WorkshopService.CreatorName;
            PatchBox.Text = ChampionService.GetCurrentVersion();
        }

        /// <summary>
        /// Validation runs first and nothing is sent while a field is empty. Only then is the
        /// nickname saved and the button locked, and the awaits run in order: optional cloud
        /// upsert, rune data load, then the workshop publish.
        /// </summary>
        private async void Publish_Click(object sender, RoutedEventArgs e)
        {
            // Clears the previous attempt's error so that only the current validation or publish
            // result is shown.
            ErrorText.Visibility = Visibility.Collapsed;

            string creator = CreatorBox.Text.Trim();
            string titre = TitreBox.Text.Trim();
            // The nickname is checked before the title, so when both are empty only the nickname
            // error and focus appear.
            if (string.IsNullOrEmpty(creator))
            {
                ErrorText.Text = Loc.I.T.Builder.Publish.ErrNickname;
                ErrorText.Visibility = Visibility.Visible;
                CreatorBox.Focus();
                return;
            }
            if (string.IsNullOrEmpty(titre))
            {
                ErrorText.Text = Loc.I.T.Builder.Publish.ErrTitle;
                ErrorText.Visibility = Visibility.Visible;
                TitreBox.Focus();
                return;
            }

            // The nickname is stored as soon as validation passes, so it is pre-filled next time
            // even if this publish then fails.
            WorkshopService.CreatorName = creator;
            // The role is the selected item's Tag; with no selection or a non-string Tag it
            // becomes an empty string.
            string role = (RoleBox.SelectedItem as ComboBoxItem)?.Tag as string ?? "";
            string patch = PatchBox.Text.Trim();
            string desc = DescriptionBox.Text.Trim();

            // Stays disabled through every await below and is re-enabled only on failure, because
            // success closes the window.
            PublishBtn.IsEnabled = false;
            PublishBtn.Content = Loc.I.T.Builder.Publish.Publishing;

            // Auto-sync : si la synchro est active et que l'upsert réussit,
            // le build publié est rattaché à son duplicata cloud.
            Guid? linkedId = null;
            // With no sync service, or when the upsert returns false, linkedId stays null and
            // publishing still goes ahead, just unlinked.
            if (ItemBuildService.SyncService is { } sync
                && await sync.UpsertAsync(_build))
                linkedId = _build.Id;

            // Rune data is loaded before ToConfig converts the build's runes into the form that is
            // published.
            await RuneDataService.LoadAsync();
            var res = await WorkshopService.PublishAsync(
                titre, desc, creator, _build.Champion, role,
                patch, _build.Blocks, RuneDataService.ToConfig(_build.Runes), linkedId);
            if (res.success)
            {
                DialogResult = true;
                Close();
            }
            else
            {
                // The service's error message is inserted into the localized template, and the
                // button label is restored so the user can retry in place.
                ErrorText.Text = string.Format(Loc.I.T.Builder.Publish.ErrPublish, res.error);
                ErrorText.Visibility = Visibility.Visible;
                PublishBtn.IsEnabled = true;
                PublishBtn.Content = Loc.I.T.Builder.Publish.Publish;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
