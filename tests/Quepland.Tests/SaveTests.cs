/*
 * Round-trips a saved game. The main test sets a non-default value in every part the save covers
 * and records each part as text with Segments. It then saves through the Save Game button and
 * starts a second game whose local storage returns that save. That second game must differ in
 * every part before loading and match in every part after. Another test loads a save cut after
 * segment eight, and a third checks that Reset Game asks for confirmation before clearing local
 * storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Bunit;
using Quepland.Shared;
using Xunit;

namespace Quepland.Tests
{
    public class SaveTests : GameTest
    {
        [Fact]
        public void ASavedGameLoadsBackSegmentBySegment()
        {
            var index = StartGame();
            Player player = GameState.GetPlayer();
            Withdraw("Axe", 1);
            Withdraw("Fishing Rod", 1);
            Withdraw("Minnow", 10);
            Withdraw("Logs", 30);
            player.EquipItem(Item("Axe"));
            player.EquipItem(Item("Fishing Rod"));
            Pet kitten = Program.petManager.GetPets().Single(pet => pet.Name == "Kitten");
            player.Pets.Add(kitten);
            player.Pets.Add(Program.petManager.GetPets().Single(pet => pet.Name == "Puppy"));
            player.activePet = kitten;
            // Blocking one of the active pet's skills checks that the flag survives inside the
            // pets segment.
            kitten.skills.Single(skill => skill.SkillName == "Woodworking").IsBlocked = true;
            player.GainExperience("Fishing", 1000);
            player.GainExperience("Woodworking", 300);
            player.activeFollower = Program.followerManager.GetFollowerByID(2);
            Program.followerManager.GetFollowerByID(3).IsUnlocked = true;
            Program.areaManager.GetAreaByID(4).IsUnlocked = true;
            player.CurrentHP = 37;
            player.LoadRecipes(new List<string> { "17", "18" });
            GameState.isSplitView = true;
            GameState.compactBankView = true;
            GameState.expensiveItemThreshold = 250;
            GameState.totalKills = 12;
            GameState.PetShopUnlocked = true;
            GameState.autoBuySushiSupplies = true;
            // 12345678901 is above Int32.MaxValue (2147483647), so this total must come back
            // without being cut to 32 bits.
            GameState.totalCoinsEarned = 12345678901;
            GameState.totalDeaths = 3;
            Program.npcManager.LoadNPCData("2");
            GameState.sushiHouseRice = 7;
            GameState.sushiHouseSeaweed = 9;
            Program.buildingManager.GetBuildingByID(1).Salt = 42;
            // A fixed TimeDone makes the slot's ticks comparable across the round trip.
            Program.buildingManager.GetBuildingByID(1).TanneryItems.Add(new TanningSlot { ItemID = 23, Amount = 2, TimeDone = new DateTime(2030, 1, 2, 3, 4, 5) });
            GameState.isHunting = true;
            GameState.huntingAreaID = 3;
            // Hunting times are compared by ticks, so the save has to keep them exactly.
            GameState.huntingStartTime = DateTime.Now.AddMinutes(-5);
            GameState.huntingEndTime = DateTime.Now.AddHours(2);
            // The bank gets two tabs: all item IDs except 4 and 14, and then those two in reversed
            // order. The save must therefore keep both the split and the order.
            GameState.GetPlayerBank().tabs = new List<List<int>> { Program.itemDatabase.GetAllItemIDs().Except(new[] { 4, 14 }).ToList(), new List<int> { 14, 4 } };
            // Multiplying by ID gives each monster a different kill count, so a count restored to
            // the wrong monster would show.
            Program.battleManager.GetAllMonsters().ForEach(monster => monster.KillCount = monster.ID * 5);
            Program.battleManager.LoadDojoSaveData("1,4");
            // Recorded before saving, as the reference for the reloaded game.
            Dictionary<string, string> saved = Segments(GameState);

            index.FindAll("button").Single(button => button.TextContent == "Save Game").Click();
            Assert.True(HasMessage("Your game has been saved."));
            Assert.Equal("true", Stored("SaveGameExists"));
            string eSave = Stored("eSave");
            // The stored value is a JSON string of the encrypted save. Decrypted, it splits on #
            // into 19 segments, one per key of Segments.
            Assert.Equal(19, new SimpleAES().DecryptString(JsonSerializer.Deserialize<string>(eSave)).Split('#').Length);

            using var reloaded = new ReloadedGame(eSave);
            var reloadedIndex = reloaded.Start();
            Dictionary<string, string> fresh = Segments(reloaded.State);
            // Every segment of the fresh game differs before loading, so the later match can only
            // come from the load.
            Assert.All(saved, segment => Assert.NotEqual(segment.Value, fresh[segment.Key]));
            var layout = reloaded.Render<MainLayout>();
            reloaded.LoadGame(reloadedIndex);

            Assert.True(reloaded.HasMessage("Save game loaded."));
            Dictionary<string, string> loaded = Segments(reloaded.State);
            Assert.All(saved, segment => Assert.Equal(segment.Value, loaded[segment.Key]));
            // Two Single View buttons appear once the loaded isSplitView is true.
            Assert.Equal(2, layout.FindAll("button").Count(button => button.TextContent == "Single View"));
        }

        [Fact]
        public void ASaveCutAfterSegmentEightStillLoads()
        {
            StartGame();
            Withdraw("Fishing Rod", 1);
            GameState.GetPlayer().EquipItem(Item("Fishing Rod"));
            GameState.GetPlayer().GainExperience("Fishing", 500);
            string save = GameState.GetSaveStringEncrypted(Program.areaManager, Program.followerManager, Program.npcManager, Program.buildingManager, Program.battleManager);
            // Splitting on # and keeping nine parts leaves segments 0 to 8. The result is then
            // encrypted and JSON-wrapped, the same form as the stored eSave.
            string cut = string.Join("#", save.Split('#').Take(9));

            using var reloaded = new ReloadedGame(JsonSerializer.Serialize(new SimpleAES().EncryptToString(cut)));
            reloaded.LoadGame(reloaded.Start());

            Assert.True(reloaded.HasMessage("Save game loaded."));
            Assert.True(Item("Fishing Rod").IsEquipped);
            Assert.Equal(1, reloaded.State.GetPlayerInventory().GetAmountOfItem(Item("Fishing Rod")));
            Assert.Equal(500, reloaded.State.GetPlayer().GetSkill("Fishing").SkillExperience);
            // Segments past 8 are absent, so split view stays off and the bank keeps one tab,
            // while the rod, its equipped flag and the 500 Fishing experience come back.
            Assert.False(reloaded.State.isSplitView);
            Assert.Single(reloaded.State.GetPlayerBank().tabs);
        }

        [Fact]
        public void ResetGameAfterAreYouSureClearsLocalStorage()
        {
            var index = StartGame();

            index.FindAll("button").Single(button => button.TextContent == "Reset Game").Click();
            // The first click only asks for confirmation: local storage is not cleared and the
            // autosave timer is still set.
            Assert.Empty(JSInterop.Invocations["localStorage.clear"]);
            Assert.NotNull(GameState.autoSaveTimer);
            index.FindAll("button").Single(button => button.TextContent == "Are you sure?").Click();

            // The second click clears local storage exactly once and clears the autosave timer.
            Assert.Single(JSInterop.Invocations["localStorage.clear"]);
            Assert.True(HasMessage("Save Game Reset. Please reload the page to avoid errors."));
            Assert.Null(GameState.autoSaveTimer);
        }

        /// <summary>The last value written to local storage under the key.</summary>
        private string Stored(string key)
        {
            // The last write for the key wins, since each save writes it again; Last throws if the
            // key was never written.
            return (string)JSInterop.Invocations["localStorage.setItem"].Last(invocation => (string)invocation.Arguments[0] == key).Arguments[1];
        }

        /// <summary>What each save segment holds, read from the game itself.</summary>
        private static Dictionary<string, string> Segments(GameState game)
        {
            Player player = game.GetPlayer();
            // Items are ordered by ID and written as name=amount, so the text does not depend on
            // dictionary order.
            string Items(Inventory inventory) => string.Join(",", inventory.GetItems().OrderBy(item => item.Key.Id).Select(item => item.Key.ItemName + "=" + item.Value));
            // Each skill contributes its experience, unboosted level and blocked flag, so boosts
            // do not enter the comparison.
            string Skills(List<Skill> skills) => string.Join(",", skills.Select(skill => skill.SkillName + ":" + skill.SkillExperience + ":" + skill.GetSkillLevelUnboosted() + ":" + skill.IsBlocked));
            Building tannery = Program.buildingManager.GetBuildingByID(1);
            // The 19 keys follow the save's segment numbering. Segment 8 checks both the player's
            // equipped list and the items' IsEquipped flags, and the pets segment marks which pet
            // is active.
            return new Dictionary<string, string>
            {
                ["0 bank"] = Items(game.GetPlayerBank().GetInventory()),
                ["1 skills"] = Skills(player.GetSkills()),
                ["2 inventory"] = Items(game.GetPlayerInventory()),
                ["3 areas"] = string.Join(",", Program.areaManager.GetAreas().Where(area => area.IsUnlocked).Select(area => area.Name)),
                ["4 followers"] = string.Join(",", Program.followerManager.GetFollowers().Where(follower => follower.IsUnlocked).Select(follower => follower.Name)),
                ["5 HP"] = player.CurrentHP.ToString(),
                ["6 active follower"] = player.activeFollower?.Name,
                ["7 recipes"] = string.Join(",", player.GetRecipes()),
                ["8 equipped"] = string.Join(",", player.GetEquippedItems().Select(item => item.ItemName)) + "|" + string.Join(",", game.GetPlayerInventory().GetItems().Keys.Where(item => item.IsEquipped).Select(item => item.ItemName)),
                ["9 settings"] = string.Join(",", game.isSplitView, game.compactBankView, game.expensiveItemThreshold, game.totalKills, game.PetShopUnlocked, game.autoBuySushiSupplies, game.totalCoinsEarned, game.totalDeaths),
                ["10 NPCs"] = Program.npcManager.GetNPCData(),
                ["11 sushi"] = game.sushiHouseRice + "," + game.sushiHouseSeaweed,
                ["12 salt"] = tannery.Salt.ToString(),
                ["13 tannery"] = string.Join(",", tannery.TanneryItems.Select(slot => slot.ItemID + "x" + slot.Amount + "@" + slot.TimeDone.Ticks)),
                ["14 hunt"] = string.Join(",", game.isHunting, game.huntingAreaID, game.huntingStartTime.Ticks, game.huntingEndTime.Ticks),
                ["15 bank tabs"] = string.Join("|", game.GetPlayerBank().tabs.Select(tab => string.Join(",", tab))),
                ["16 pets"] = string.Join("|", player.Pets.Select(pet => pet.Name + (pet == player.activePet ? " (active) " : " ") + Skills(pet.skills))),
                ["17 kills"] = string.Join(",", Program.battleManager.GetAllMonsters().Select(monster => monster.Name + "=" + monster.KillCount)),
                ["18 dojos"] = Program.battleManager.GetDojoSaveData(),
            };
        }

        /// <summary>A second start of the game, whose local storage holds the given save.</summary>
        private sealed class ReloadedGame : GameTest
        {
            public ReloadedGame(string eSave)
            {
                // Each getItem answer is matched on its key: SaveGameExists reads "true" and eSave
                // returns the given save.
                JSInterop.Setup<string>("localStorage.getItem", invocation => (string)invocation.Arguments[0] == "SaveGameExists").SetResult("true");
                JSInterop.Setup<string>("localStorage.getItem", invocation => (string)invocation.Arguments[0] == "eSave").SetResult(eSave);
            }

            public GameState State => GameState;

            public IRenderedComponent<Pages.Index> Start() => StartGame();

            public void LoadGame(IRenderedComponent<Pages.Index> index)
            {
                var load = index.FindAll("button").Single(button => button.TextContent == "Load Game");
                // The Load button is expected to be enabled, since local storage reports a saved
                // game.
                Assert.False(load.HasAttribute("disabled"));
                load.Click();
                // Timers are stopped right after loading, so the state under test stays put.
                StopTimers();
            }

            /// <summary>
            /// Makes HasMessage reachable from the outer test, for checking this second game's
            /// messages.
            /// </summary>
            public new bool HasMessage(string text) => base.HasMessage(text);
        }
    }
}
