/*
 * Holds the followers from data/followers.json, each able to auto-collect one skill up to a level,
 * and saves or restores which are unlocked as a '/'-joined ID list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Quepland
{
    public class Follower
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string AutoCollectSkill { get; set; }
        public int AutoCollectLevel { get; set; }
        /// <summary>Milliseconds between trips to the bank.</summary>
        public int AutoCollectSpeed { get; set; }
        public int MaxCarry { get; set; }
        public bool IsUnlocked { get; set; }
    }

    public class FollowerManager
    {
        private List<Follower> followers = new List<Follower>();

        public async Task LoadFollowers(HttpClient Http)
        {
            followers = await Http.GetFromJsonAsync<List<Follower>>("data/followers.json");
        }

        public List<Follower> GetFollowers()
        {
            return followers;
        }

        public Follower GetFollowerByID(int id)
        {
            // Find returns null when no follower has the ID, so callers must check.
            return followers.Find(follower => follower.ID == id);
        }

        /// <summary>Reads the unlocked follower IDs written by GetSaveData.</summary>
        public void LoadSaveData(string data)
        {
            List<int> ids = Extensions.GetIDsFromString(data);
            // Every follower is reassigned, so one absent from the saved IDs becomes locked; an
            // empty string locks them all.
            followers.ForEach(follower => follower.IsUnlocked = ids.Contains(follower.ID));
        }

        public string GetSaveData()
        {
            // IDs are written in list order, for example "2/5"; with nothing unlocked the result
            // is an empty string.
            return string.Join("/", followers.Where(follower => follower.IsUnlocked).Select(follower => follower.ID));
        }
    }
}
