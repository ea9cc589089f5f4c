/*
 * Holds the game's shared mutable state: activity flags, timers, counters, the player with
 * inventory and bank, the monster list and the save writer. Callers such as HuntingManager set the
 * public fields directly and then call UpdateState, which raises StateChanged so subscribers can
 * refresh. The save string joins segments from this class and from the managers passed in, so
 * segment order is the contract with the loader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.JSInterop;

namespace Quepland
{
    public class GameState
    {
        public event EventHandler StateChanged;

        public bool isGathering, isHunting, isUsing, isSmithing, isWorkingOut, canBank, canSell, isSplitView, compactBankView,
            PetShopUnlocked, autoBuySushiSupplies, safeToLoad, saveDataLoaded, saveGameExists, gameDataLoaded;
        public bool safeToSave = true;
        public int expensiveItemThreshold, totalKills, totalDeaths, sushiHouseRice, sushiHouseSeaweed, huntingAreaID, buffSecondsLeft, saveToPlayFab;
        /// <summary>Every how many autosaves the game is also saved to the cloud.</summary>
        public int saveToPlayFabEvery = 10;
        public long totalCoinsEarned;
        public DateTime huntingStartTime, huntingEndTime;
        public string userID, token, gatherItem;
        public Timer gatherTimer, autoCollectTimer, autoSaveTimer, workoutTimer, createRepeatTimer, foodTimer, attackTimer, miningVeinSearchTimer;
        public GameItem currentBuffItem;
        public Pet petToBuy;
        public List<Pet> buyablePets = new List<Pet>();
        public IJSRuntime JSRuntime;
        /// <summary>The menu shown in the side panel at each position, chosen by MenuButtons.</summary>
        public string[] sideMenus = { "Inventory", "Crafting" };

        private const int buffSeconds = 60;
        private readonly Player player = new Player();
        /// <summary>
        /// The carried inventory has 30 spaces; the bank builds its own inventory.
        /// </summary>
        private readonly Inventory playerInventory = new Inventory(30);
        private readonly Bank playerBank = new Bank();
        private List<Monster> monsters = new List<Monster>();

        public void UpdateState()
        {
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        public Player GetPlayer()
        {
            return player;
        }

        public Inventory GetPlayerInventory()
        {
            return playerInventory;
        }

        public Bank GetPlayerBank()
        {
            return playerBank;
        }

        public bool CanLeave()
        {
            // Working out and using do not block leaving; only gathering, hunting and smithing do.
            return !isGathering && !isHunting && !isSmithing;
        }

        public void StopActions()
        {
            // Disposing stops further callbacks, and nulling lets later ?. calls skip the timer.
            // The attack, food, mining-search and other timers, and the hunting flag, are left as
            // they are.
            gatherTimer?.Dispose();
            gatherTimer = null;
            autoCollectTimer?.Dispose();
            autoCollectTimer = null;
            workoutTimer?.Dispose();
            workoutTimer = null;
            isGathering = false;
            isWorkingOut = false;
            gatherItem = "";
        }

        public void SetBuffItem(GameItem item)
        {
            currentBuffItem = item;
            // A new buff replaces any active one and restarts the countdown at 60 seconds.
            buffSecondsLeft = buffSeconds;
        }

        public async Task LoadPlayerData(HttpClient Http)
        {
            player.SetSkills(await Http.GetFromJsonAsync<List<Skill>>("data/skills.json"));
        }

        public void LoadMonsters(List<Monster> monsters)
        {
            // Keeps the caller's list itself, so LoadKC sets counts on the same Monster objects
            // the caller holds.
            this.monsters = monsters;
        }

        /// <summary>Reads kill counts saved as "monsterID,count" joined by '/'.</summary>
        public void LoadKC(string data)
        {
            foreach (string entry in data.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split(',');
                // Unknown monster IDs are skipped, and monsters absent from the save keep their
                // current count.
                Monster monster = monsters.Find(x => x.ID == int.Parse(parts[0]));
                if (monster != null)
                {
                    monster.KillCount = int.Parse(parts[1]);
                }
            }
        }

        /// <summary>
        /// Writes the 19 segments that Index.LoadDataFromString reads, joined by '#', encrypted
        /// for the local save and plain for the cloud.
        /// </summary>
        public string GetSaveStringEncrypted(AreaManager areaManager, FollowerManager followerManager, NPCManager npcManager, BuildingManager buildingManager, BattleManager battleManager, bool encrypt = false)
        {
            // An empty part, such as no active follower, still takes its slot. Tannery buildings
            // are split by '@', a building ID from its slots by '>', and slots by '_', because
            // each slot already uses ','. The "o" round-trip format keeps the hunt times exact
            // with their Kind. For pets, True marks the active pet; because pet skills already use
            // ',' and ':', pets are split by '/' and their fields by '>'.
            string[] segments =
            {
                GetItemString(playerBank.GetInventory()),
                Extensions.GetSkillsString(player.GetSkills()),
                GetItemString(playerInventory),
                areaManager.GetSaveData(),
                followerManager.GetSaveData(),
                player.CurrentHP.ToString(),
                player.activeFollower == null ? "" : player.activeFollower.ID.ToString(),
                string.Join("/", player.GetRecipes()),
                string.Join("/", player.GetEquippedItems().Select(item => item.Id)),
                string.Join(",", isSplitView, compactBankView, expensiveItemThreshold, totalKills, PetShopUnlocked, autoBuySushiSupplies, totalCoinsEarned, totalDeaths),
                npcManager.GetNPCData(),
                sushiHouseRice + "," + sushiHouseSeaweed,
                string.Join("/", buildingManager.GetBuildings().Select(building => building.ID + "," + building.Salt)),
                string.Join("@", buildingManager.GetBuildings().Select(building => building.ID + ">" + string.Join("_", building.TanneryItems.Select(slot => slot.GetDataString())))),
                string.Join(",", isHunting, huntingAreaID, huntingStartTime.ToString("o"), huntingEndTime.ToString("o")),
                playerBank.GetTabsString(),
                string.Join("/", player.Pets.Select(pet => pet.Identifier + ">" + (pet == player.activePet) + ">" + Extensions.GetSkillsString(pet.skills))),
                string.Join("/", monsters.Select(monster => monster.ID + "," + monster.KillCount)),
                battleManager.GetDojoSaveData()
            };
            // Joining on '#' means no segment may contain '#'. Position carries meaning, so adding
            // or moving a segment shifts every later one for the reader.
            string data = string.Join("#", segments);
            return encrypt ? new SimpleAES().EncryptToString(data) : data;
        }

        private static string GetItemString(Inventory inventory)
        {
            // Writes "id,amount" entries, the form GetItemDicFromString reads back.
            return string.Join("/", inventory.GetItems().Select(pair => pair.Key.Id + "," + pair.Value));
        }
    }
}
