/*
 * Loads item and reward definitions from data/items.json and data/rewards.json and looks them up
 * by ID or name. Lookups return null until LoadItems has finished, or when nothing matches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Quepland
{
    public class ItemDatabase
    {
        private List<GameItem> items = new List<GameItem>();
        private List<Reward> rewards = new List<Reward>();

        public async Task LoadItems(HttpClient Http)
        {
            // A failure fetching items throws before rewards are requested.
            items = await Http.GetFromJsonAsync<List<GameItem>>("data/items.json");
            rewards = await Http.GetFromJsonAsync<List<Reward>>("data/rewards.json");
        }

        public GameItem GetItemByID(int id)
        {
            return items.Find(item => item.Id == id);
        }

        public List<GameItem> GetAllItems()
        {
            return items;
        }

        public List<int> GetAllItemIDs()
        {
            // Builds a new list on each call, unlike GetAllItems, which hands out the stored list
            // itself.
            return items.Select(item => item.Id).ToList();
        }

        /// <summary>The coins, item 0.</summary>
        public GameItem GetGold()
        {
            return GetItemByID(0);
        }

        public List<Reward> GetRewards()
        {
            return rewards;
        }

        public Reward GetRewardByName(string name)
        {
            // Returns the first reward with that name, or null.
            return rewards.Find(reward => reward.Name == name);
        }
    }

    /// <summary>A weighted draw of items: ItemIDs[i] comes up Weights[i] times in their sum.</summary>
    public class Reward
    {
        public string Name { get; set; }
        public int[] ItemIDs { get; set; }
        public int[] Weights { get; set; }
    }
}
