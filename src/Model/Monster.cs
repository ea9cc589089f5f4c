/*
 * Loads monsters and dojos from data/monsters.json and data/dojos.json, hands out the monster
 * list, and saves or restores each dojo's current opponent as "dojoID,opponent" pairs joined by
 * '/'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.JSInterop;

namespace Quepland
{
    public class Monster
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int KillCount { get; set; }
    }

    public class Dojo
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int CurrentOpponent { get; set; }
    }

    public class BattleManager
    {
        private List<Monster> monsters = new List<Monster>();
        private List<Dojo> dojos = new List<Dojo>();

        public async Task LoadMonsters(HttpClient Http, GameState gameState, MessageManager messageManager, ItemDatabase itemDatabase, IJSRuntime JSRuntime)
        {
            monsters = await Http.GetFromJsonAsync<List<Monster>>("data/monsters.json");
            dojos = await Http.GetFromJsonAsync<List<Dojo>>("data/dojos.json");
        }

        public List<Monster> GetAllMonsters()
        {
            // Returns the stored list itself, so kill counts set on it are seen by everyone
            // holding it.
            return monsters;
        }

        /// <summary>Reads "dojoID,currentOpponent" joined by '/', as GetDojoSaveData writes it.</summary>
        public void LoadDojoSaveData(string data)
        {
            foreach (string entry in data.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split(',');
                // Unknown dojo IDs are skipped, and dojos absent from the save keep their current
                // opponent.
                Dojo dojo = dojos.Find(x => x.ID == int.Parse(parts[0]));
                if (dojo != null)
                {
                    // A malformed entry throws FormatException or IndexOutOfRangeException and
                    // stops the rest of the load.
                    dojo.CurrentOpponent = int.Parse(parts[1]);
                }
            }
        }

        public string GetDojoSaveData()
        {
            // Two dojos give, for example, "1,0/2,3"; every dojo is written, including those still
            // at opponent 0.
            return string.Join("/", dojos.Select(dojo => dojo.ID + "," + dojo.CurrentOpponent));
        }
    }
}
