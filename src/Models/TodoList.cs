using System;
using System.Collections.Generic;

namespace Logiciel_Assistant_LOL.Models;

/// <summary>Une liste de tâches ; une seule est active à la fois (celle qu'affiche l'overlay).</summary>
public class TodoList
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Title { get; set; } = "";
    public string Description { get; set; } = "";
    public List<TodoItem> Items { get; set; } = new();
    public bool IsActive { get; set; }
}
