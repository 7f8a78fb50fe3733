using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;
using Xunit;

namespace SyvaRex.Tests;

public class TodoTests
{
    [Fact]
    public void OneListIsActiveAndTicksAreSavedAndReadBack()
    {
        TestState.InTempConfig(dir =>
        {
            TodoService.Load();
            var laning = new TodoList { Title = "Laning", Items = { new TodoItem { Text = "Ward at 2:45" } } };
            var macro = new TodoList { Title = "Macro", Items = { new TodoItem { Text = "Group mid" } } };
            TodoService.Add(laning);
            TodoService.Add(macro);
            Assert.StartsWith(dir, Directory.GetFiles(dir, "todolists.json", SearchOption.AllDirectories).Single());

            TodoService.SetActive(laning.Id);
            TodoService.SetActive(macro.Id);
            Assert.Same(macro, TodoService.ActiveList);
            Assert.False(laning.IsActive);

            macro.Items[0].IsChecked = true;
            TodoService.Save();
            TodoService.Load();
            Assert.Equal("Macro", TodoService.ActiveList!.Title);
            Assert.True(TodoService.ActiveList.Items[0].IsChecked);

            TodoService.ResetChecks();
            TodoService.Remove(TodoService.ActiveList.Id);
            TodoService.Load();
            Assert.Null(TodoService.ActiveList);
            Assert.Equal("Laning", Assert.Single(TodoService.Lists).Title);

            // An unreadable file is kept aside before the next save replaces it.
            var file = Directory.GetFiles(dir, "todolists.json", SearchOption.AllDirectories).Single();
            File.WriteAllText(file, "{ not json");
            TodoService.Load();
            TodoService.Add(new TodoList { Title = "After" });
            Assert.Equal("{ not json", File.ReadAllText(file + ".bak"));
        });
    }
}
