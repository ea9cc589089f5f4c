/*
 * Loads the NPC list from data/npcs.json and saves or restores which NPCs are unlocked as a
 * '/'-joined list of IDs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Quepland
{
    public class NPC
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public bool IsUnlocked { get; set; }
    }

    public class NPCManager
    {
        private List<NPC> npcs = new List<NPC>();

        public async Task LoadNPCs(HttpClient Http)
        {
            npcs = await Http.GetFromJsonAsync<List<NPC>>("data/npcs.json");
        }

        /// <summary>Reads the unlocked NPC IDs written by GetNPCData.</summary>
        public void LoadNPCData(string data)
        {
            List<int> ids = Extensions.GetIDsFromString(data);
            // Every NPC is reassigned, so one absent from the saved IDs becomes locked; an empty
            // string locks them all.
            npcs.ForEach(npc => npc.IsUnlocked = ids.Contains(npc.ID));
        }

        public string GetNPCData()
        {
            // With nothing unlocked, this writes an empty string.
            return string.Join("/", npcs.Where(npc => npc.IsUnlocked).Select(npc => npc.ID));
        }
    }
}
