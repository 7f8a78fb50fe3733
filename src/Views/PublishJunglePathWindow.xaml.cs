// Fenêtre maison de publication d'un chemin de jungle (modale). Signature
// inline : le pseudo est remémorisé dans JungleWorkshopService.CreatorName.
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;
using System.Windows;
using System.Windows.Controls;
using Loc = Logiciel_Assistant_LOL.I18n.Loc;

namespace Logiciel_Assistant_LOL.Views
{
    public partial class PublishJunglePathWindow : Window
    {
        /// <summary>
        /// The jungle path being published; its Champion, Side, Elements and Strokes are sent
        /// unchanged.
        /// </summary>
        private readonly JunglePath _path;

        /// <summary>
        /// Pre-fills the title with the path name, the last used nickname and the current game
        /// version as patch; all three remain editable.
        /// </summary>
        public PublishJunglePathWindow(JunglePath path)
        {
            InitializeComponent();
            _path = path;
            TitreBox.Text = path.Name;
            CreatorBox.Text = JungleWorkshopService.CreatorName;
            PatchBox.Text = ChampionService.GetCurrentVersion();
        }

        // Publie le chemin courant dans l'atelier.
        private async void Publish_Click(object sender, RoutedEventArgs e)
        {
            ErrorText.Visibility = Visibility.Collapsed;

            string creator = CreatorBox.Text.Trim();
            string titre = TitreBox.Text.Trim();
            // The nickname is checked before the title, and the first empty one gets the error and
            // focus.
            if (string.IsNullOrEmpty(creator))
            {
                ErrorText.Text = Loc.I.T.Strategy.Workshop.Publish.ErrNickname;
                ErrorText.Visibility = Visibility.Visible;
                CreatorBox.Focus();
                return;
            }
            if (string.IsNullOrEmpty(titre))
            {
                ErrorText.Text = Loc.I.T.Strategy.Workshop.Publish.ErrTitle;
                ErrorText.Visibility = Visibility.Visible;
                TitreBox.Focus();
                return;
            }

            // Remembered before the request, so a failed publish still keeps the nickname for the
            // next attempt.
            JungleWorkshopService.CreatorName = creator;

            // Locks the button while the request runs, which blocks a second click from sending it
            // twice.
            PublishBtn.IsEnabled = false;
            PublishBtn.Content = Loc.I.T.Strategy.Workshop.Publish.Publishing;

            // Unlike the build window, this sends no role, loads no rune data and does no cloud
            // link: the path data goes straight to the service.
            var res = await JungleWorkshopService.PublishAsync(
                titre, DescriptionBox.Text.Trim(), creator,
                _path.Champion, _path.Side, PatchBox.Text.Trim(),
                _path.Elements, _path.Strokes);
            // On success the dialog closes with a true result; on failure the error is shown and
            // the button is restored for a retry.
            if (res.success)
            {
                DialogResult = true;
                Close();
            }
            else
            {
                ErrorText.Text = string.Format(Loc.I.T.Strategy.Workshop.Publish.ErrPublish, res.error);
                ErrorText.Visibility = Visibility.Visible;
                PublishBtn.IsEnabled = true;
                PublishBtn.Content = Loc.I.T.Strategy.Workshop.Publish.Publish;
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
