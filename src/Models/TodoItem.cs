/*
 * Stores one to-do entry: its text and checked state.
 */
namespace Logiciel_Assistant_LOL.Models;

public class TodoItem
{
    public bool IsChecked { get; set; }
    public string Text { get; set; } = "";
}
