/*
 * Holds the game's areas from data/areas.json and saves or restores which of them are unlocked as
 * a '/'-joined list of IDs. LoadAreas must finish before the lookups or LoadSaveData have anything
 * to work on; until then the list is empty and lookups return null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Quepland
{
    public class Area
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string URL { get; set; }
        public bool IsUnlocked { get; set; }
        /// <summary>What the area page offers: BaitFishing, GemMining, LiftWeights, PetForgetter, Shop.</summary>
        public List<string> Actions { get; set; } = new List<string>();
    }

    public class AreaManager
    {
        private List<Area> areas = new List<Area>();

        public async Task LoadAreas(HttpClient Http)
        {
            areas = await Http.GetFromJsonAsync<List<Area>>("data/areas.json");
        }

        public List<Area> GetAreas()
        {
            return areas;
        }

        public Area GetAreaByID(int id)
        {
            return areas.Find(area => area.ID == id);
        }

        public Area GetAreaByURL(string url)
        {
            return areas.Find(area => area.URL == url);
        }

        public void UnlockAllAreas()
        {
            areas.ForEach(area => area.IsUnlocked = true);
        }

        /// <summary>Reads the unlocked area IDs written by GetSaveData.</summary>
        public void LoadSaveData(string data)
        {
            List<int> ids = Extensions.GetIDsFromString(data);
            // Every area is reassigned, so an area missing from the saved list is locked again:
            // "3/7" unlocks exactly areas 3 and 7, and an empty string locks them all.
            areas.ForEach(area => area.IsUnlocked = ids.Contains(area.ID));
        }

        public string GetSaveData()
        {
            // IDs are written in list order, for example "1/3/7"; with none unlocked the result is
            // an empty string.
            return string.Join("/", areas.Where(area => area.IsUnlocked).Select(area => area.ID));
        }
    }
}
