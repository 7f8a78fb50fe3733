/*
 * Defines a rune page: a primary path with keystone and runes, a secondary path with its runes,
 * and stat shards.
 */
using System.Collections.Generic;
using Logiciel_Assistant_LOL.I18n;

namespace Logiciel_Assistant_LOL.Models;

public class RuneConfig
{
    public string PrimaryPath { get; set; } = "";
    public string Keystone { get; set; } = "";
    public List<string> PrimaryRunes { get; set; } = new();
    public string SecondaryPath { get; set; } = "";
    public List<string> SecondaryRunes { get; set; } = new();
    public List<string> Shards { get; set; } = new();
}
