/*
 * Tests the game's UI components and the rules for player and pet experience, using bUnit. Each
 * test calls StartGame first and then renders a component. It clicks or changes elements and
 * checks GameState, Player and Inventory. After a click starts the workout timer, StopTimers halts
 * it, and Tick advances it by hand so each periodic gain happens a known number of times. The
 * lookup helpers match exact text with Single, so a missing or duplicated label fails the test.
 */
using System.Linq;
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Quepland.Pages;
using Quepland.Shared;
using Xunit;

namespace Quepland.Tests
{
    public class SkillsAndPetsTests : GameTest
    {
        /// <summary>
        /// Reads GameState on every access, so it returns the player that StartGame set up.
        /// </summary>
        private Player Player => GameState.GetPlayer();

        /// <summary>
        /// Single throws when no button, or more than one, has exactly this text.
        /// </summary>
        private static IElement Button<T>(IRenderedComponent<T> cut, string text) where T : IComponent
            => cut.FindAll("button").Single(button => button.TextContent == text);

        /// <summary>
        /// Matches a body row by the text of its first cell only.
        /// </summary>
        private static IElement Row<T>(IRenderedComponent<T> cut, string name) where T : IComponent
            => cut.FindAll("tbody tr").Single(row => row.QuerySelector("td").TextContent == name);

        /// <summary>
        /// Returns the instance held by petManager. Tests add that same object to the player, which
        /// is why Assert.Same on activePet holds.
        /// </summary>
        private Pet Pet(string name) => Program.petManager.GetPets().Single(pet => pet.Name == name);

        /// <summary>
        /// Runs on the renderer's dispatcher and blocks with Wait, so the gain and any re-render
        /// finish before the next assertion.
        /// </summary>
        private void Gain(string skill, long amount) => Renderer.Dispatcher.InvokeAsync(() => Player.GainExperience(skill, amount)).Wait();

        [Fact]
        public void LiftingWeightsGrantsStrengthExperienceUntilStopped()
        {
            StartGame();
            var button = Render<StrengthButton>();

            Button(button, "Lift Weights").Click();
            // Each Tick is one workout step worth 6 Strength experience, so two ticks give 12.
            StopTimers();
            Tick(() => GameState.workoutTimer);
            Tick(() => GameState.workoutTimer);

            Assert.Equal(12, Player.GetSkill("Strength").SkillExperience);
            Assert.True(HasMessage("You lift weights for a while."));
            Button(button, "Stop Lifting").Click();
            // Stopping both clears the timer and resets the flag, and the button label switches
            // back.
            Assert.Null(GameState.workoutTimer);
            Assert.False(GameState.isWorkingOut);
            Assert.NotNull(Button(button, "Lift Weights"));
        }

        [Fact]
        public void PetStoreSellsAPetForCoinsAndDisablesBuyWithoutThem()
        {
            StartGame();
            // Withdraws 600 coins. Buying the kitten leaves 300, which the store treats as too
            // little for the puppy.
            Withdraw("Coins", 600);
            var store = Render<PetStore>();

            Row(store, "Kitten").QuerySelector("button").Click();

            Assert.Equal(300, Inventory.GetCoins());
            Assert.Contains(Player.Pets, pet => pet.Name == "Kitten");
            // A pet that has been bought disappears from the store's list.
            Assert.DoesNotContain(store.FindAll("tbody tr"), row => row.QuerySelector("td").TextContent == "Kitten");
            IElement buyPuppy = Row(store, "Puppy").QuerySelector("button");
            Assert.True(buyPuppy.HasAttribute("disabled"));
            Assert.Equal("You don't have enough coins with you to buy this.", buyPuppy.GetAttribute("title"));
        }

        [Fact]
        public void PetMenuAssignsAPetAndSortsByLevels()
        {
            StartGame();
            Player.Pets.AddRange(Program.petManager.GetPets());
            Pet("Puppy").skills.Single(s => s.SkillName == "Woodworking").SetSkillLevel(5);
            var menu = Render<PetMenu>(p => p.Add(c => c.splitViewPosition, 0));
            // The initial order of these three names is alphabetical.
            Assert.Equal(new[] { "Kitten", "Owl", "Puppy" }, menu.FindAll("tbody tr").Select(r => r.QuerySelector("td").TextContent));

            Row(menu, "Owl").QuerySelector("button").Click();
            Assert.Same(Pet("Owl"), Player.activePet);
            // The active pet's row is highlighted, and its assign button is disabled so it can't
            // be assigned again.
            Assert.Contains("aquamarine", Row(menu, "Owl").GetAttribute("style"));
            Assert.True(Row(menu, "Owl").QuerySelector("button").HasAttribute("disabled"));
            Assert.False(Row(menu, "Kitten").QuerySelector("button").HasAttribute("disabled"));

            // Sorting by levels puts Puppy first because its Woodworking level was raised to 5.
            menu.FindAll("th").Single(th => th.TextContent == "Levels").Click();
            Assert.Equal("Puppy", menu.Find("tbody tr td").TextContent);
        }

        [Fact]
        public void PetForgetterForgetsOneLevelThenAllForTheirCost()
        {
            StartGame();
            Inventory.AddMultipleOfItem(Item("Coins"), 50000);
            Player.Pets.Add(Pet("Kitten"));
            Skill fishing = Pet("Kitten").skills.Single(s => s.SkillName == "Fishing");
            fishing.SetSkillLevel(5);
            // n.GetExperienceRequired() is the total needed to reach level n+1, so this puts
            // Fishing 50 points into level 5.
            fishing.SkillExperience = 4.GetExperienceRequired() + 50;
            var forgetter = Render<PetForgetter>();
            forgetter.FindAll("a.dropdown-item").Single(a => a.TextContent == "Kitten").Click();
            forgetter.FindAll("a.dropdown-item").Single(a => a.TextContent == "Fishing").Click();
            // Reads the number after the label in the cost paragraph.
            int cost = int.Parse(forgetter.Find("p").TextContent.Replace("Cost to forget:", ""));
            Assert.True(cost > 0);

            Button(forgetter, "Forget").Click();
            Button(forgetter, "Confirm Forgetting Fishing on Kitten?").Click();

            Assert.Equal(4, fishing.GetSkillLevelUnboosted());
            // Forgetting one level drops the skill to level 4, with experience one point past the
            // level 4 threshold.
            Assert.Equal(3.GetExperienceRequired() + 1, fishing.SkillExperience);
            Assert.Equal(50000 - cost, Inventory.GetCoins());
            int secondCost = int.Parse(forgetter.Find("p").TextContent.Replace("Cost to forget:", ""));
            // The cost to forget a level falls as the level gets lower.
            Assert.True(secondCost < cost);

            // Ticking the checkbox makes Forget reset the skill all the way to level 1.
            forgetter.Find("input[type=checkbox]").Change(true);
            Button(forgetter, "Forget").Click();
            Button(forgetter, "Confirm Forgetting Fishing on Kitten?").Click();

            Assert.Equal(1, fishing.GetSkillLevelUnboosted());
            Assert.Equal(0, fishing.SkillExperience);
            Assert.Equal(50000 - cost - secondCost, Inventory.GetCoins());
            // Forget is disabled once the skill can't go any lower.
            Assert.True(Button(forgetter, "Forget").HasAttribute("disabled"));

            Player.Pets.Add(Pet("Puppy"));
            // Render is called by hand because Player.Pets was changed outside any component
            // event.
            forgetter.Render();
            forgetter.FindAll("a.dropdown-item").Single(a => a.TextContent == "Puppy").Click();
            // Picking another pet clears the chosen skill, so the cost shows as 0.
            Assert.Equal("Cost to forget:0", forgetter.Find("p").TextContent);
            Assert.Contains("Select a Skill", forgetter.Markup);
            Assert.Equal("Select a pet and skill first.", Button(forgetter, "Forget").GetAttribute("title"));
        }

        [Fact]
        public void ExperienceCardShowsTheLastLevelUpAndItsLockKeepsIt()
        {
            StartGame();
            Player.GetSkill("Strength").SkillExperience = 80;
            var card = Render<ExperienceCard>();
            var lift = Render<StrengthButton>();
            // The card renders nothing until a level-up has happened.
            Assert.Equal("", card.Markup.Trim());

            Button(lift, "Lift Weights").Click();
            StopTimers();
            Tick(() => GameState.workoutTimer);

            Assert.True(HasMessage("Congratulations! Your Strength level is now 2."));
            Assert.Contains("Strength(2)", card.Markup);
            Assert.Contains("Current:86", card.Markup);
            // 174 - 86 leaves 88 experience to the next level.
            Assert.Contains("To Level:" + (2.GetExperienceRequired() - 86), card.Markup);

            // Clicking the image locks the card, so a later Fishing level-up (83 experience
            // reaches level 2) doesn't replace Strength.
            card.Find("img").Click();
            Assert.Contains("Lock.png", card.Find("img").GetAttribute("src"));
            Gain("Fishing", 83);
            Tick(() => GameState.workoutTimer);

            Assert.Equal(2, Player.GetSkill("Fishing").GetSkillLevelUnboosted());
            Assert.Contains("Strength(2)", card.Markup);
            Assert.Contains("Current:92", card.Markup);
        }

        [Fact]
        public void MenuButtonsChooseThePanelAtTheirPositionAndSplitTheView()
        {
            StartGame();
            var layout = Render<MainLayout>();
            // A single Split View button shows before the view is split.
            Assert.Single(layout.FindAll("button"), b => b.TextContent == "Split View");

            layout.FindAll("button").First(b => b.TextContent == "Pets").Click();
            // The first Pets button sets only the first panel's menu, and the second panel keeps
            // Crafting.
            Assert.Equal(new[] { "Pets", "Crafting" }, GameState.sideMenus);
            Assert.Contains("You don't have any pets.", layout.Markup);
            Assert.DoesNotContain("Fisher Fred", layout.Markup);

            layout.FindAll("button").Single(b => b.TextContent == "Split View").Click();
            Assert.True(GameState.isSplitView);
            // When split, each panel has its own Single View button.
            Assert.Equal(2, layout.FindAll("button").Count(b => b.TextContent == "Single View"));

            // The second Followers button belongs to the second panel, so it sets sideMenus[1].
            layout.FindAll("button").Where(b => b.TextContent == "Followers").ElementAt(1).Click();
            Assert.Equal(new[] { "Pets", "Followers" }, GameState.sideMenus);
            Assert.Contains("You don't have any pets.", layout.Markup);
            Assert.Contains("Fisher Fred", layout.Markup);

            layout.FindAll("button").First(b => b.TextContent == "Single View").Click();
            Assert.False(GameState.isSplitView);
            // Returning to single view hides the second panel's followers list.
            Assert.DoesNotContain("Fisher Fred", layout.Markup);
        }

        [Fact]
        public void ExperienceCurveGivesClassicTotals()
        {
            StartGame();

            Assert.Equal(83, 1.GetExperienceRequired());
            Assert.Equal(174, 2.GetExperienceRequired());
            Assert.Equal(1154, 9.GetExperienceRequired());
            Assert.Equal(13034431, 98.GetExperienceRequired());
            // 15,000,000 is more than the 13,034,431 total for level 99.
            Gain("Mining", 15000000);
            Assert.True(Player.GetLevel("Mining") >= 99);
        }

        [Fact]
        public void ActivePetLearnsATenthOfEvenSmallGainsAndMoreInItsAffinityAndBoostsThePlayer()
        {
            StartGame();
            Pet kitten = Pet("Kitten");
            Player.activePet = kitten;

            // The active pet gets a tenth of the player's gain, 10 from 100. Fishing gives 20,
            // double that share, as the kitten's affinity.
            Gain("Mining", 100);
            Gain("Fishing", 100);

            Assert.Equal(100, Player.GetSkill("Mining").SkillExperience);
            Assert.Equal(10, kitten.skills.Single(s => s.SkillName == "Mining").SkillExperience);
            Assert.Equal(20, kitten.skills.Single(s => s.SkillName == "Fishing").SkillExperience);
            // Each gain is worth 0.6 to the pet: a tenth of 6, or double a tenth of 3. Five gains
            // add 3 in each skill, so fractional shares build up instead of being dropped.
            for (int gain = 0; gain < 5; gain++)
            {
                Gain("Mining", 6);
                Gain("Fishing", 3);
            }
            Assert.Equal(13, kitten.skills.Single(s => s.SkillName == "Mining").SkillExperience);
            Assert.Equal(23, kitten.skills.Single(s => s.SkillName == "Fishing").SkillExperience);

            // At pet Woodworking level 11, the player's gain of 50 becomes 55.
            kitten.skills.Single(s => s.SkillName == "Woodworking").SetSkillLevel(11);
            Gain("Woodworking", 50);
            Assert.Equal(55, Player.GetSkill("Woodworking").SkillExperience);
        }

        [Fact]
        public void BlockedPetSkillGainsNothing()
        {
            StartGame();
            Pet kitten = Pet("Kitten");
            Player.Pets.Add(kitten);
            Player.activePet = kitten;
            var menu = Render<PetMenu>(p => p.Add(c => c.splitViewPosition, 0));
            // Clicking the pet's name cell lists its skills. Clicking the Mining image locks that
            // skill.
            Row(menu, "Kitten").QuerySelector("td").Click();
            IElement miningRow = menu.FindAll("tbody tr").Single(r => r.TextContent.Contains("Mining"));
            miningRow.QuerySelector("img").Click();
            Assert.Contains("Lock.png", menu.FindAll("tbody tr").Single(r => r.TextContent.Contains("Mining")).QuerySelector("img").GetAttribute("src"));

            // The player still gets the full gain, while the locked pet skill stays at 0.
            Gain("Mining", 100);

            Assert.Equal(100, Player.GetSkill("Mining").SkillExperience);
            Assert.Equal(0, kitten.skills.Single(s => s.SkillName == "Mining").SkillExperience);
        }
    }
}
