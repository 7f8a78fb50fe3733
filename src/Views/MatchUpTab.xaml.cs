/*
 * Hosts the match-up feature by swapping MainContent between a list view and an editor, both given
 * this tab so they can navigate; unsaved-work checks defer to the shown view.
 */
using System.Windows;
using System.Windows.Controls;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Views;

public partial class MatchUpTab : UserControl, IVolatileEdit
{
    public bool HasUnsavedWork =>
        MainContent?.Content is IVolatileEdit { HasUnsavedWork: true };

    public MatchUpTab()
    {
        InitializeComponent();
        MatchUpService.Load();
        // Not awaited; the list appears only after champions finish loading.
        _ = InitAsync();
    }

    private async Task InitAsync()
    {
        await ChampionService.LoadAsync();
        Dispatcher.Invoke(ShowList);
    }

    public void ShowList() => MainContent.Content = new MatchUpListView(this);

    public void ShowEditor(MatchUp? matchUp = null) =>
        MainContent.Content = new MatchUpEditorView(this, matchUp);
}
