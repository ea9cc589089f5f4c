/*
 * Plays fishing, gem mining and follower flows through the real menus and data, moving timers one
 * tick at a time. Helpers find buttons and table rows by their exact text, start bait fishing at
 * Lake or a vein search at Mountain, and pause timers after each click so that only Tick moves the
 * game. The facts check items and experience gained per tick and followers moving items between
 * inventory and bank. They also check the cases that stop or limit an action: a fish above the
 * player's level, a full inventory and a follower below the fish level.
 */
using System.Linq;
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Quepland.Pages;
using Quepland.Shared;
using Xunit;

namespace Quepland.Tests
{
    public class GatheringTests : GameTest
    {
        /// <summary>
        /// FishHeld counts only these three names, Minnow bait included, so it measures bait plus
        /// catch together.
        /// </summary>
        private static readonly string[] fishNames = { "Minnow", "Trout", "Pike" };

        /// <summary>
        /// Single throws unless exactly one button has exactly this text, so a renamed or
        /// duplicated button fails the test.
        /// </summary>
        private static IElement Button<T>(IRenderedComponent<T> cut, string text) where T : IComponent
            => cut.FindAll("button").Single(button => button.TextContent == text);

        /// <summary>
        /// Rows are matched by the text of their first cell.
        /// </summary>
        private static IElement Row<T>(IRenderedComponent<T> cut, string name) where T : IComponent
            => cut.FindAll("tbody tr").Single(row => row.QuerySelector("td").TextContent == name);

        private int FishHeld => fishNames.Sum(name => Inventory.GetAmountOfItem(Item(name)));

        /// <summary>Picks the bait from the dropdown and clicks Fish.</summary>
        private IRenderedComponent<BaitFishingMenu> StartFishing(string bait)
        {
            var menu = Render<BaitFishingMenu>(p => p.Add(c => c.thisArea, "Lake"));
            // The bait is chosen from the dropdown first, then Fish starts with that choice.
            // StopTimers leaves any timers the click created in place but paused.
            menu.FindAll("a.dropdown-item").Single(a => a.TextContent == bait).Click();
            Button(menu, "Fish").Click();
            StopTimers();
            return menu;
        }

        /// <summary>Searches for a vein until the countdown ends and returns the vein named in the message.</summary>
        private string FindVein(IRenderedComponent<GemMiningMenu> menu)
        {
            Button(menu, "Search for new vein").Click();
            StopTimers();
            // The search runs ten ticks in all: after nine, the countdown must read 1 second, and
            // the tenth ends it and posts the found message.
            for (int i = 0; i < 9; i++)
            {
                Tick(() => GameState.miningVeinSearchTimer);
            }
            Assert.Contains("Searching... 1 seconds remaining", menu.Markup);
            Tick(() => GameState.miningVeinSearchTimer);
            string found = MessageManager.GetMessages().Single(m => m.Text.StartsWith("You found a ")).Text;
            // Drops the prefix and trailing period, so "You found a X." gives "X". The tests use
            // that name for the reward lookup and the Mine button text.
            return found.Substring("You found a ".Length).TrimEnd('.');
        }

        /// <summary>Starts a game with a pickaxe equipped and Mining high enough for every gem, then finds a vein.</summary>
        private IRenderedComponent<GemMiningMenu> StartMining(out string vein)
        {
            StartGame();
            // Experience stays 0 here, which is why later checks can compare it with a single
            // tick's gain.
            GameState.GetPlayer().GetSkill("Mining").SetSkillLevel(20);
            Withdraw("Pickaxe", 1);
            GameState.GetPlayer().EquipItem(Item("Pickaxe"));
            var menu = Render<GemMiningMenu>(p => p.Add(c => c.thisArea, "Mountain"));
            vein = FindVein(menu);
            return menu;
        }

        [Fact]
        public void FishingTickUsesBaitAndAddsAFishWithFishingExperience()
        {
            StartGame();
            GameState.GetPlayer().GetSkill("Fishing").SetSkillLevel(10);
            Withdraw("Fishing Rod", 1);
            Withdraw("Minnow", 3);

            var menu = StartFishing("Minnow");
            Assert.True(GameState.isGathering);
            // One tick spends one Minnow and adds one fish, so FishHeld goes from 3 minnows to 2
            // minnows plus 1 fish, still 3.
            Tick(() => GameState.gatherTimer);

            // The caught fish is found by which of the three gather messages was posted; Single
            // requires exactly one.
            GameItem caught = fishNames.Select(Item).Single(fish => HasMessage(fish.GatherString));
            Assert.Equal(3, FishHeld);
            // ExperienceGained has the form "Skill:amount"; since experience began at 0, one
            // tick's amount must equal the total.
            Assert.Equal(long.Parse(caught.ExperienceGained.Split(':')[1]), GameState.GetPlayer().GetSkill("Fishing").SkillExperience);
            Assert.Contains("Stop Fishing", menu.Markup);
        }

        [Fact]
        public void MiningTickAddsAGemFromTheVeinFound()
        {
            var menu = StartMining(out string vein);
            // Once the vein is found, the search timer field is cleared to null, not just paused.
            Assert.Null(GameState.miningVeinSearchTimer);
            Reward reward = Program.itemDatabase.GetRewardByName(vein);
            // At least one of these gem names must appear in the vein name.
            Assert.Contains(new[] { "Emerald", "Topaz", "Chrysoberyl", "Sapphire", "Ruby", "Diamond" }, gem => vein.Contains(gem));

            Button(menu, "Mine " + vein).Click();
            StopTimers();
            Tick(() => GameState.gatherTimer);

            // The gem is the one non-equipable Mining item, which excludes the pickaxe.
            GameItem gem = Inventory.GetItems().Keys.Single(item => item.ActionRequired == "Mining" && !item.IsEquipable);
            Assert.Contains(gem.Id, reward.ItemIDs);
            Assert.Equal(long.Parse(gem.ExperienceGained.Split(':')[1]), GameState.GetPlayer().GetSkill("Mining").SkillExperience);
            Assert.Contains("Stop", menu.FindAll("button").Select(b => b.TextContent));
        }

        [Fact]
        public void MiningFollowerHaulsGemsToTheBankUntilUnassigned()
        {
            var menu = StartMining(out string vein);
            // The follower is set directly before Mine is clicked; the later Tick on
            // autoCollectTimer needs that timer to exist.
            GameState.GetPlayer().activeFollower = Program.followerManager.GetFollowers().Single(f => f.Name == "Miner Mo");
            Button(menu, "Mine " + vein).Click();
            StopTimers();
            Tick(() => GameState.gatherTimer);
            GameItem gem = Inventory.GetItems().Keys.Single(item => item.ActionRequired == "Mining" && !item.IsEquipable);

            // One collect tick moves the single gem to the bank and posts the follower's message.
            Tick(() => GameState.autoCollectTimer);
            Assert.False(Inventory.HasItem(gem));
            Assert.Equal(1, BankInventory.GetAmountOfItem(gem));
            Assert.True(HasMessage("Miner Mo takes as many gems as they can back to the bank."));

            // A second gem is mined, then Unfollow clears the follower. The next collect tick
            // leaves that gem in place, so exactly one remains in the inventory.
            Tick(() => GameState.gatherTimer);
            Button(Render<Quepland.Pages.Followers>(), "Unfollow").Click();
            Tick(() => GameState.autoCollectTimer);
            Assert.Single(Inventory.GetItems().Keys, item => item.ActionRequired == "Mining" && !item.IsEquipable);
        }

        [Fact]
        public void FollowerAutoCollectMovesFishToTheBankAndBringsBait()
        {
            StartGame();
            GameState.GetPlayer().GetSkill("Fishing").SetSkillLevel(100);
            GameState.GetPlayer().activeFollower = Program.followerManager.GetFollowers().Single(f => f.Name == "Fisher Fred");
            Withdraw("Fishing Rod", 1);
            Withdraw("Minnow", 4);
            // The inventory then holds the rod, 4 Minnows and 2 Trout.
            Inventory.AddMultipleOfItem(Item("Trout"), 2);

            StartFishing("Minnow");
            Assert.True(HasMessage("Fisher Fred stands ready to collect your fish."));
            // One collect tick banks both Trout and brings bait from the bank. The inventory ends
            // with 10 Minnows, the bank with none, and the rod stays.
            Tick(() => GameState.autoCollectTimer);

            Assert.False(Inventory.HasItem(Item("Trout")));
            Assert.Equal(2, BankInventory.GetAmountOfItem(Item("Trout")));
            Assert.Equal(10, Inventory.GetAmountOfItem(Item("Minnow")));
            Assert.False(BankInventory.HasItem(Item("Minnow")));
            Assert.True(Inventory.HasItem(Item("Fishing Rod")));
            Assert.True(HasMessage("Fisher Fred returns with more bait."));

            // A Trout added just before unfollowing stays in the inventory through the next
            // collect tick.
            Inventory.AddItem(Item("Trout"));
            Button(Render<Quepland.Pages.Followers>(), "Unfollow").Click();
            Tick(() => GameState.autoCollectTimer);
            Assert.True(Inventory.HasItem(Item("Trout")));
        }

        [Fact]
        public void FollowersPageAssignsUnfollowsAndReturnsToTheBank()
        {
            StartGame();
            var page = Render<Quepland.Pages.Followers>();
            // The page lists exactly two followers, and Old Olga is not among them.
            Assert.Equal(2, page.FindAll("tbody tr").Count);
            Assert.DoesNotContain("Old Olga", page.Markup);

            Row(page, "Miner Mo").QuerySelector("button").Click();
            Assert.Equal("Miner Mo", GameState.GetPlayer().activeFollower.Name);
            // The assigned row is marked by an aquamarine style, and the other row's button still
            // reads Assign.
            Assert.Contains("aquamarine", Row(page, "Miner Mo").GetAttribute("style"));
            Assert.Equal("Assign", Row(page, "Fisher Fred").QuerySelector("button").TextContent);

            Button(page, "Unfollow").Click();
            Assert.Null(GameState.GetPlayer().activeFollower);
            Assert.DoesNotContain("aquamarine", page.Markup);

            Button(page, "Return").Click();
            // Return navigates to the bank route, read back through the NavigationManager bUnit
            // registers.
            Assert.EndsWith("/Bank/", Services.GetRequiredService<NavigationManager>().Uri);
        }

        [Fact]
        public void FollowersMenuAssignsAndUnfollows()
        {
            StartGame();
            var menu = Render<FollowersMenu>(p => p.Add(c => c.splitViewPosition, 0));

            Row(menu, "Fisher Fred").QuerySelector("button").Click();
            Assert.Equal("Fisher Fred", GameState.GetPlayer().activeFollower.Name);
            Assert.Contains("aquamarine", Row(menu, "Fisher Fred").GetAttribute("style"));

            Button(menu, "Unfollow").Click();
            Assert.Null(GameState.GetPlayer().activeFollower);
            Assert.Equal("Assign", Row(menu, "Fisher Fred").QuerySelector("button").TextContent);
        }

        [Fact]
        public void FishAbovePlayersLevelEscapesAndStopsFishing()
        {
            StartGame();
            Reward reward = Program.itemDatabase.GetRewardByName("Bait Fishing");
            // Rewriting the Bait Fishing reward makes Pike the only possible catch. Fishing stays
            // at the starting level here.
            reward.ItemIDs = new[] { Item("Pike").Id };
            reward.Weights = new[] { 1 };
            Withdraw("Fishing Rod", 1);
            Withdraw("Minnow", 3);

            var menu = StartFishing("Minnow");
            Tick(() => GameState.gatherTimer);

            Assert.True(HasMessage("too strong for you to reel in"));
            // The bait is still spent (3 becomes 2), but no Pike is added and no experience given.
            // Gathering stops and the Fish button returns.
            Assert.Equal(2, Inventory.GetAmountOfItem(Item("Minnow")));
            Assert.False(Inventory.HasItem(Item("Pike")));
            Assert.Equal(0, GameState.GetPlayer().GetSkill("Fishing").SkillExperience);
            Assert.False(GameState.isGathering);
            Assert.Contains("Fish", menu.FindAll("button").Select(b => b.TextContent));
        }

        [Fact]
        public void FullInventoryStopsMining()
        {
            var menu = StartMining(out string vein);
            Button(menu, "Mine " + vein).Click();
            StopTimers();
            // Fills every free slot with Trout, so the next mining tick finds no room.
            Inventory.AddMultipleOfItem(Item("Trout"), Inventory.GetAvailableSpaces());

            Tick(() => GameState.gatherTimer);

            Assert.True(HasMessage("You don't have any inventory space to mine anymore."));
            Assert.DoesNotContain(Inventory.GetItems().Keys, item => item.ActionRequired == "Mining" && !item.IsEquipable);
            // Stopping for lack of space sets gatherTimer to null and gives no gem or experience.
            Assert.Null(GameState.gatherTimer);
            Assert.False(GameState.isGathering);
            Assert.Equal(0, GameState.GetPlayer().GetSkill("Mining").SkillExperience);
        }

        [Fact]
        public void FollowerBelowTheFishLevelDoesNotCollect()
        {
            StartGame();
            Follower fred = Program.followerManager.GetFollowers().Single(f => f.Name == "Fisher Fred");
            // With AutoCollectLevel 99, the follower is below the level of these fish. Starting to
            // fish posts the refusal and creates no collect timer, while fishing itself continues.
            fred.AutoCollectLevel = 99;
            GameState.GetPlayer().activeFollower = fred;
            Withdraw("Fishing Rod", 1);
            Withdraw("Minnow", 3);

            StartFishing("Minnow");

            Assert.True(HasMessage("Fisher Fred cannot collect these high level fish for you."));
            Assert.Null(GameState.autoCollectTimer);
            Assert.True(GameState.isGathering);
        }
    }
}
