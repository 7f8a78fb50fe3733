using Logiciel_Assistant_LOL.Models;
using Logiciel_Assistant_LOL.Services;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Logiciel_Assistant_LOL.ViewModels.Accueil
{
    public class RotationViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public ObservableCollection<Champion> Champions { get; } = new();

        public async void LoadRotation()
        {
            var ids = await RiotService.GetFreeRotationIds();
            foreach (var id in ids)
            {
                var name = await RiotService.GetChampionName(id);
                Champions.Add(new Champion
                {
                    Id = id,
                    Name = name,
                    IconUrl = $"https://ddragon.leagueoflegends.com/cdn/14.8.1/img/champion/{name}.png",
                    // Lowercase : les adresses des pages champions sont en minuscules.
                    PageUrl = "https://www.leagueoflegends.com/fr-fr/champions/" + name.ToLower() + "/"
                });
            }
        }

    }
}
