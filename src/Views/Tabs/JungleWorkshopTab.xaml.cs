using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Views;

/// <summary>Atelier des chemins de jungle : charge les chemins publiés puis affiche leur liste.</summary>
public partial class JungleWorkshopTab : System.Windows.Controls.UserControl
{
    private readonly TabLoader _loader;

    public JungleWorkshopTab()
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
        _loader.Reload();
        return System.Threading.Tasks.Task.CompletedTask;
    }

    private async System.Threading.Tasks.Task LoadCoreAsync(
        System.Threading.CancellationToken ct)
    {
        await JungleWorkshopService.LoadAsync().WaitAsync(ct);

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
        MainContent.Content = new JungleWorkshopListView(this);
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
