using System.Reflection;
using System.Text.RegularExpressions;
using Logiciel_Assistant_LOL.I18n;
using Xunit;

namespace SyvaRex.Tests;

public class I18nTests
{
    // Every string leaf of the text tree, keyed by its path (Nav.Tabs.Home...).
    private static Dictionary<string, string?> Leaves(object node, string path = "")
    {
        var leaves = new Dictionary<string, string?>();
        foreach (var p in node.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
        {
            if (p.GetIndexParameters().Length > 0 || p.Name == "EqualityContract") continue;
            var value = p.GetValue(node);
            var key = path + "." + p.Name;
            if (p.PropertyType == typeof(string)) leaves[key] = (string?)value;
            else if (p.PropertyType.Namespace == typeof(Dict).Namespace)
            {
                Assert.True(value != null, key + " is null");
                foreach (var kv in Leaves(value!, key)) leaves[kv.Key] = kv.Value;
            }
        }
        return leaves;
    }

    [Fact]
    public void BothLanguagesBuildTheWholeTreeWithMatchingPlaceholders()
    {
        var fr = Leaves(Fr.D);
        var en = Leaves(En.D);
        Assert.True(fr.Count > 1000);
        Assert.Equal(fr.Keys.OrderBy(k => k), en.Keys.OrderBy(k => k));
        var placeholder = new Regex(@"\{\d+");
        foreach (var (key, text) in fr)
        {
            Assert.False(string.IsNullOrWhiteSpace(text), "fr " + key);
            Assert.False(string.IsNullOrWhiteSpace(en[key]), "en " + key);
            Assert.Equal(placeholder.Matches(text!).Select(m => m.Value).Distinct().OrderBy(v => v),
                placeholder.Matches(en[key]!).Select(m => m.Value).Distinct().OrderBy(v => v));
        }
    }

    [Fact]
    public void EveryXamlTrPathIsAStringInBothLanguages()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "src", "Logiciel_Assistant_LOL.csproj"))) dir = dir.Parent!;
        var fr = Leaves(Fr.D);
        var en = Leaves(En.D);
        var paths = Directory.EnumerateFiles(Path.Combine(dir.FullName, "src"), "*.xaml", SearchOption.AllDirectories)
            .SelectMany(f => Regex.Matches(File.ReadAllText(f), @"\{loc:Tr\s+(?:Path=)?([^}\s]+)\s*\}").Select(m => "." + m.Groups[1].Value))
            .ToList();
        Assert.True(paths.Count > 100);
        foreach (var path in paths)
        {
            Assert.False(string.IsNullOrWhiteSpace(fr.GetValueOrDefault(path)), "fr " + path);
            Assert.False(string.IsNullOrWhiteSpace(en.GetValueOrDefault(path)), "en " + path);
        }
    }

    [Fact]
    public void LanguageParsingCultureAndPlurals()
    {
        Assert.Equal(Lang.En, Loc.Parse("EN"));
        Assert.Equal(Lang.Fr, Loc.Parse(null));
        Assert.Equal(Lang.Fr, Loc.Parse("de"));
        Assert.Equal("en", Loc.Serialize(Lang.En));
        Assert.Equal("en-GB", Loc.CultureFor(Lang.En).Name);
        Assert.Equal("fr-FR", Loc.CultureFor(Lang.Fr).Name);
        Assert.True(Loc.IsSingular(Lang.Fr, 0));
        Assert.False(Loc.IsSingular(Lang.En, 0));
        Assert.False(Loc.IsSingular(Lang.Fr, 2));
        Assert.True(Loc.IsSingular(Lang.En, -1));
    }

    [Fact]
    public void LabelHelpersMapBackendWords()
    {
        var t = Fr.D;
        Assert.Equal(t.Nav.Tiers.Apprenti, t.Nav.Tiers.Label(""));
        Assert.Equal("inconnu", t.Nav.Tiers.Label("inconnu"));
        Assert.Equal(t.Light.Shop.Rarity.Common, t.Light.Shop.Rarity.Label(null));
    }
}
