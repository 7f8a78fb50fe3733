using System.Windows;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;

namespace Logiciel_Assistant_LOL.Views;

/// <summary>
/// Build temporaire d'un match-up (hors « Mes builds ») : l'éditeur de build dans une fenêtre modale.
/// Valider remplit <see cref="ResultBuild"/> ; annuler ou fermer laisse <see cref="Validated"/> à false.
/// </summary>
public partial class TempBuildEditorWindow : Window
{
    public bool Validated { get; private set; }
    public ItemBuild? ResultBuild { get; private set; }

    public TempBuildEditorWindow(ItemBuild initial, Window? owner)
    {
        InitializeComponent();
        if (owner != null) Owner = owner;
        Title = Loc.I.T.Builder.Editor.TempTitle;
        Content = new BuildEditorView(initial, build =>
        {
            Validated = build != null;
            ResultBuild = build;
            Close();
        });
    }
}
