/*
 * Holds one skin's name, number and splash image URL.
 */
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Logiciel_Assistant_LOL.Services;

public class ChampionSkin
{
    public string Name { get; set; } = "";
    public int Num { get; set; }
    public string SplashUrl { get; set; } = "";
}
