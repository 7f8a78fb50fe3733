using System.Windows.Controls;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Views
{
    public partial class BuildTab : UserControl, I18n.IVolatileEdit
    {
        /// <summary>
        /// False when no view is shown or the shown view does not track edits.
        /// </summary>
        public bool HasUnsavedWork
            => MainContent?.Content is I18n.IVolatileEdit ve && ve.HasUnsavedWork;

        public BuildTab()
        {
            InitializeComponent();
            // Load runs before ShowList so the first list view is created after loading.
            ItemBuildService.Load();
            ShowList();
        }

        public void ShowList()
        {
            MainContent.Content = new BuildListView(this);
        }

        /// <summary>
        /// Land on the build list's rune page section.
        /// Only acts on the build list; if the user is mid-edit on a build we
        /// leave them alone instead of yanking them away.
        /// </summary>
        public void ShowRunePageSetting()
        {
            if (MainContent.Content is I18n.IVolatileEdit ve && ve.HasUnsavedWork) return;
            if (MainContent.Content is not BuildListView) ShowList();
            // Reveal is queued at Loaded priority so it runs after a freshly created list has been
            // laid out, not while its controls are still unbuilt.
            if (MainContent.Content is BuildListView list)
                Dispatcher.InvokeAsync(list.RunePageSetting.Reveal,
                    System.Windows.Threading.DispatcherPriority.Loaded);
        }

        /// <param name="build">Null = new build, otherwise edit existing.</param>
        public void ShowEditor(ItemBuild? build = null)
        {
            MainContent.Content = new BuildEditorView(this, build);
        }
    }
}
