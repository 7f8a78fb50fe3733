/*
 * Hosts the workshop tab. A TabLoader runs LoadCoreAsync, which loads the workshop entries, then
 * the liked ones, and then shows the list view. The loader calls Render to show a loading text, or
 * an error view whose retry reloads.
 */
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Services;
using Logiciel_Assistant_LOL.Views;

namespace Logiciel_Assistant_LOL.Views;

public partial class WorkshopTab : System.Windows.Controls.UserControl
{
    private readonly TabLoader _loader;

    public WorkshopTab()
    {
        InitializeComponent();

        _loader = new TabLoader(
            this,
            LoadCoreAsync,
            Render,
            refreshBehindContent: true);
    }

    public System.Threading.Tasks.Task LoadAsync()
    {
        // Reloading is handed to the loader, so the returned task finishes at once and does not
        // wait for the data.
        _loader.Reload();
        return System.Threading.Tasks.Task.CompletedTask;
    }

    private async System.Threading.Tasks.Task LoadCoreAsync(
        System.Threading.CancellationToken ct)
    {
        // WaitAsync stops waiting when the token is cancelled, while the service call itself keeps
        // running; the list is shown only after both loads complete.
        await WorkshopService.LoadAsync().WaitAsync(ct);
        await WorkshopService.LoadLikedAsync().WaitAsync(ct);

        ShowList();
    }

    private void Render(TabLoadPhase phase, System.Exception? ex)
    {
        if (phase == TabLoadPhase.Loading)
        {
            ShowLoading();
            return;
        }

        if (phase == TabLoadPhase.Error)
        {
            MainContent.Content = TabLoaderUi.BuildErrorView(ex, _loader.Reload);
            return;
        }

    }

    public void ShowList()
    {
        MainContent.Content = new WorkshopListView(this);
    }

    private void ShowLoading()
    {
        MainContent.Content = new System.Windows.Controls.TextBlock
        {
            Text                = Loc.I.T.Strategy.Workshop.Shared.Loading,
            Foreground          = System.Windows.Media.Brushes.Gray,
            FontSize            = 13,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalAlignment   = System.Windows.VerticalAlignment.Center,
            Margin              = new System.Windows.Thickness(0, 40, 0, 0)
        };
    }
}
