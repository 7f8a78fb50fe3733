using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Logiciel_Assistant_LOL.I18n;
using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;

namespace Logiciel_Assistant_LOL.Views;

public partial class TodoTab : UserControl
{
    /// <summary>
    /// Id of the list the form is editing; null means Save_Click creates a new list.
    /// </summary>
    private Guid? _editingListId;
    /// <summary>
    /// Item rows of the form in display order; in edit mode each box's Tag carries the item's
    /// checked state so a save keeps it.
    /// </summary>
    private readonly List<TextBox> _itemBoxes = new();

    public TodoTab()
    {
        InitializeComponent();
        TodoService.Load();
        RefreshList();
        ShowCreatePanel(false);
    }

    private void RefreshList()
    {
        // Capture the selected Guid first, because clearing the items drops the selection and the
        // rebuilt ListBoxItems are new objects.
        var selected = (ListBox.SelectedItem as ListBoxItem)?.Tag as Guid?;
        ListBox.Items.Clear();
        foreach (var list in TodoService.Lists)
        {
            ListBox.Items.Add(new ListBoxItem
            {
                Content = list.IsActive ? $"★  {list.Title}" : list.Title,
                Tag = list.Id,
                Foreground = list.IsActive
                    ? new SolidColorBrush(Colors.LightGreen)
                    : new SolidColorBrush(Colors.White)
            });
        }
        // Reselect by Guid; setting SelectedItem raises SelectionChanged, which redraws the detail
        // panel. A removed list simply stays unselected.
        if (selected != null)
            foreach (ListBoxItem item in ListBox.Items)
                if ((Guid)item.Tag == selected.Value) { ListBox.SelectedItem = item; break; }
        UpdateButtons();
    }

    private void UpdateButtons()
    {
        // Set active, edit and delete act on the selection; deactivate depends only on whether any
        // list is active.
        var hasSelection = ListBox.SelectedItem != null;
        var hasActive = TodoService.ActiveList != null;
        SetActiveBtn.IsEnabled = hasSelection;
        EditBtn.IsEnabled = hasSelection;
        DeleteBtn.IsEnabled = hasSelection;
        DeactivateBtn.IsEnabled = hasActive;
    }

    private void ListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        UpdateButtons();
        // A missing selection, or a Tag that is not a Guid, falls back to an empty create form.
        if (ListBox.SelectedItem is not ListBoxItem item || item.Tag is not Guid id)
        {
            ShowCreatePanel(false);
            return;
        }
        var list = TodoService.Lists.FirstOrDefault(l => l.Id == id);
        if (list == null) return;
        ShowDetailPanel(list);
    }

    private void ShowDetailPanel(TodoList list)
    {
        DetailPanel.Visibility = Visibility.Visible;
        CreatePanel.Visibility = Visibility.Collapsed;
        // The detail view is not an edit, so a later save from here would not target this list.
        _editingListId = null;

        DetailTitle.Text = list.Title;
        ActiveBadge.Visibility = list.IsActive ? Visibility.Visible : Visibility.Collapsed;

        // Null, empty or whitespace-only descriptions hide the block.
        DetailDesc.Visibility = !string.IsNullOrWhiteSpace(list.Description)
            ? Visibility.Visible
            : Visibility.Collapsed;
        DetailDesc.Text = list.Description;

        DetailItemsPanel.Children.Clear();
        // An empty list shows a placeholder and skips building checkboxes.
        if (list.Items.Count == 0)
        {
            DetailItemsPanel.Children.Add(new TextBlock
            {
                Text = Loc.I.T.Light.Todo.EmptyList,
                Foreground = new SolidColorBrush(Color.FromRgb(0x64, 0x64, 0x78)),
                FontSize = 12,
                FontStyle = FontStyles.Italic
            });
            return;
        }

        foreach (var item in list.Items)
        {
            var cb = new CheckBox
            {
                Content = item.Text,
                IsChecked = item.IsChecked,
                Foreground = new SolidColorBrush(Colors.White),
                Margin = new Thickness(0, 0, 0, 6)
            };
            var captured = item;
            cb.Checked   += (_, _) => { captured.IsChecked = true;  TodoService.Save(); };
            cb.Unchecked += (_, _) => { captured.IsChecked = false; TodoService.Save(); };
            DetailItemsPanel.Children.Add(cb);
        }
    }

    private void ShowCreatePanel(bool editMode, TodoList? list = null)
    {
        DetailPanel.Visibility = Visibility.Collapsed;
        CreatePanel.Visibility = Visibility.Visible;
        // Rows from any earlier form are dropped so Save_Click reads only this form's boxes.
        _itemBoxes.Clear();
        ItemsPanel.Children.Clear();

        // Edit mode needs a list; editMode true with a null list falls through to a blank create
        // form.
        if (editMode && list != null)
        {
            _editingListId = list.Id;
            FormTitle.Text = Loc.I.T.Light.Todo.EditList;
            SaveBtn.Content = Loc.I.T.Light.Todo.SaveList;
            TitleBox.Text = list.Title;
            DescBox.Text = list.Description;
            foreach (var item in list.Items)
            {
                // Tag keeps IsChecked; rows added by AddItem_Click have no Tag and save as
                // unchecked.
                var box = new TextBox
                {
                    Text = item.Text,
                    Tag = item.IsChecked,
                    Margin = new Thickness(0, 0, 0, 6),
                    Style = (Style)FindResource(typeof(TextBox))
                };
                _itemBoxes.Add(box);
                ItemsPanel.Children.Add(box);
            }
        }
        else
        {
            _editingListId = null;
            FormTitle.Text = Loc.I.T.Light.Todo.NewList;
            SaveBtn.Content = Loc.I.T.Light.Todo.CreateList;
            TitleBox.Text = "";
            DescBox.Text = "";
        }
    }

    private void NewList_Click(object sender, RoutedEventArgs e)
    {
        ListBox.SelectedItem = null;
        ShowCreatePanel(false);
    }
    private void Edit_Click(object sender, RoutedEventArgs e)
    {
        if (ListBox.SelectedItem is not ListBoxItem item || item.Tag is not Guid id) return;
        var list = TodoService.Lists.FirstOrDefault(l => l.Id == id);
        if (list == null) return;
        ShowCreatePanel(true, list);
    }

    private void SetActive_Click(object sender, RoutedEventArgs e)
    {
        if (ListBox.SelectedItem is not ListBoxItem item || item.Tag is not Guid id) return;
        // Rebuild the entries so the star and colour move, then redraw the details so the active
        // badge updates.
        TodoService.SetActive(id);
        RefreshList();
        var list = TodoService.Lists.FirstOrDefault(l => l.Id == id);
        if (list != null) ShowDetailPanel(list);
    }

    private void Deactivate_Click(object sender, RoutedEventArgs e)
    {
        TodoService.ClearActive();
        RefreshList();
        // The selected list may have been the active one, so its badge must be redrawn.
        if (ListBox.SelectedItem is ListBoxItem item && item.Tag is Guid id)
        {
            var list = TodoService.Lists.FirstOrDefault(l => l.Id == id);
            if (list != null) ShowDetailPanel(list);
        }
    }

    private void Delete_Click(object sender, RoutedEventArgs e)
    {
        if (ListBox.SelectedItem is not ListBoxItem item || item.Tag is not Guid id) return;
        TodoService.Remove(id);
        // Clear the selection before RefreshList so the deleted list's Guid is not restored.
        ListBox.SelectedItem = null;
        ShowCreatePanel(false);
        RefreshList();
    }

    private void AddItem_Click(object sender, RoutedEventArgs e)
    {
        // The cap stops only new rows: editing a list with seven items still shows all seven, but
        // no more can be added.
        if (_itemBoxes.Count >= 5) return;
        var box = new TextBox
        {
            Margin = new Thickness(0, 0, 0, 6),
            Style = (Style)FindResource(typeof(TextBox))
        };
        _itemBoxes.Add(box);
        ItemsPanel.Children.Add(box);
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        // A blank or whitespace-only title makes the save do nothing.
        if (string.IsNullOrWhiteSpace(TitleBox.Text)) return;

        // Blank rows are dropped and text trimmed; boxes "Milk ", "" and "  " give one item,
        // "Milk".
        var items = _itemBoxes
            .Where(b => !string.IsNullOrWhiteSpace(b.Text))
            .Select(b => new TodoItem { Text = b.Text.Trim(), IsChecked = b.Tag is true })
            .ToList();

        if (_editingListId.HasValue)
        {
            var editingId = _editingListId.Value;
            var list = TodoService.Lists.FirstOrDefault(l => l.Id == editingId);
            // If the list has disappeared, nothing is saved but the list view is still refreshed.
            if (list != null)
            {
                list.Title = TitleBox.Text.Trim();
                list.Description = DescBox.Text.Trim();
                list.Items = items;
                TodoService.Save();
            }
            RefreshList();
            // Look the list up again after the refresh to show its saved state in the detail
            // panel.
            var updated = TodoService.Lists.FirstOrDefault(l => l.Id == editingId);
            if (updated != null) ShowDetailPanel(updated);
        }
        else
        {
            TodoService.Add(new TodoList
            {
                Title = TitleBox.Text.Trim(),
                Description = DescBox.Text.Trim(),
                Items = items
            });
            // The new list is not selected; the form is reset so another list can be entered.
            RefreshList();
            ShowCreatePanel(false);
        }
    }
}
