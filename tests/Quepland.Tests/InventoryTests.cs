/*
 * Exercises the inventory through the rendered Inventory2, BankPage, AreaPage and CraftingMenu
 * components. Each test starts the game and moves items out of the bank with Withdraw. It then
 * clicks buttons in one item's row and checks amounts, coins, skill levels, experience and
 * messages. The page rendered beside Inventory2 decides what its row buttons do: beside the bank
 * they deposit, and beside the Lake area they sell. Timed actions such as eating and crafting are
 * stepped with Tick on the game's timer fields, so each step can be checked. Row and Button locate
 * an item's controls in the rendered markup.
 */
using System.Linq;
using System.Text.RegularExpressions;
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;
using Quepland.Pages;
using Quepland.Shared;
using Xunit;

namespace Quepland.Tests
{
    public class InventoryTests : GameTest
    {
        [Fact]
        public void DepositAtTheBankMovesOneFiveOrAllIntoTheBank()
        {
            StartGame();
            Withdraw("Minnow", 10);
            // BankPage is rendered only so that Inventory2's 1, 5 and All buttons deposit; the
            // page itself is not inspected.
            Render<BankPage>();
            var inventory = Render<Inventory2>();

            // Trace: the 10 minnows start in the inventory with none banked. Clicking 1 gives (9,
            // 1), clicking 5 gives (4, 6), and All moves the last 4 for (0, 10).
            Button(inventory, "Minnow", "1").Click();
            Assert.Equal((9, 1), (Inventory.GetAmountOfItem(Item("Minnow")), BankInventory.GetAmountOfItem(Item("Minnow"))));
            Button(inventory, "Minnow", "5").Click();
            Assert.Equal((4, 6), (Inventory.GetAmountOfItem(Item("Minnow")), BankInventory.GetAmountOfItem(Item("Minnow"))));
            Button(inventory, "Minnow", "All").Click();
            Assert.False(Inventory.HasItem(Item("Minnow")));
            Assert.Equal(10, BankInventory.GetAmountOfItem(Item("Minnow")));
        }

        [Fact]
        public void WithdrawFromTheBankStopsAtTheFreeSpace()
        {
            StartGame();
            // The 27 trout leave room for only three minnows, so withdrawing stops short of the
            // ten in the bank.
            Inventory.AddMultipleOfItem(Item("Trout"), 27);
            var bank = Render<BankPage>();

            // One click takes 1 minnow and All takes the 2 that still fit, leaving 3 in the
            // inventory and 7 in the bank.
            Button(bank, "Minnow", "1").Click();
            Button(bank, "Minnow", "All").Click();
            Assert.Equal(3, Inventory.GetAmountOfItem(Item("Minnow")));
            Assert.Equal(7, BankInventory.GetAmountOfItem(Item("Minnow")));

            // With no free space left, All on Logs moves nothing and all 30 stay in the bank.
            Button(bank, "Logs", "All").Click();
            Assert.False(Inventory.HasItem(Item("Logs")));
            Assert.Equal(30, BankInventory.GetAmountOfItem(Item("Logs")));
        }

        [Fact]
        public void SellingAtAShopPaysHalfTheValueInCoins()
        {
            StartGame();
            Withdraw("Minnow", 10);
            Withdraw("Logs", 30);
            // Rendering the Lake area makes the inventory's row buttons sell for coins instead of
            // deposit.
            Render<AreaPage>(parameters => parameters.Add(page => page.thisArea, "Lake"));
            var inventory = Render<Inventory2>();

            // Each minnow pays 2 coins. Selling 1 gives 2, selling 5 more gives 12, and the 20
            // button sells only the 4 that remain, for 20.
            Button(inventory, "Minnow", "1").Click();
            Assert.Equal(2, Inventory.GetCoins());
            Button(inventory, "Minnow", "5").Click();
            Assert.Equal(12, Inventory.GetCoins());
            Button(inventory, "Minnow", "20").Click();
            Assert.False(Inventory.HasItem(Item("Minnow")));
            Assert.Equal(20, Inventory.GetCoins());
            // The 30 logs pay 75 coins, taking the total from 20 to 95.
            Button(inventory, "Logs", "All").Click();
            Assert.False(Inventory.HasItem(Item("Logs")));
            Assert.Equal(95, Inventory.GetCoins());
            // The Coins row is listed but offers no buttons at all.
            Assert.Empty(Row(inventory, "Coins").Buttons);
        }

        [Fact]
        public void EquipAndUnequipButNotBelowTheLevel()
        {
            StartGame();
            Withdraw("Axe", 1);
            // The Longbow goes straight into the inventory; it only serves to show an Equip button
            // blocked by level.
            Inventory.AddItem(Item("Longbow"));
            var inventory = Render<Inventory2>();

            Button(inventory, "Axe", "Equip").Click();
            Assert.True(Item("Axe").IsEquipped);
            Assert.Contains(Item("Axe"), GameState.GetPlayer().GetEquippedItems());
            // An equipped item's row is highlighted with an aquamarine background.
            Assert.Contains("background-color:aquamarine", Row(inventory, "Axe").Markup);

            Button(inventory, "Axe", "Unequip").Click();
            Assert.False(Item("Axe").IsEquipped);
            Assert.Empty(GameState.GetPlayer().GetEquippedItems());
            Assert.False(Button(inventory, "Axe", "Equip").HasAttribute("disabled"));

            // The player's level is below the Longbow's requirement, so Equip is disabled and its
            // title gives the requirement in parentheses.
            var longbow = Button(inventory, "Longbow", "Equip");
            Assert.True(longbow.HasAttribute("disabled"));
            Assert.Contains("(10)", longbow.GetAttribute("title"));
        }

        [Fact]
        public void EatingHealsAndBuffsTheSkillUntilTheBuffExpires()
        {
            StartGame();
            Withdraw("Cooked Fish", 1);
            // HP is lowered so that the food's healing can be seen one tick at a time.
            GameState.GetPlayer().CurrentHP = 40;
            var inventory = Render<Inventory2>();

            Button(inventory, "Cooked Fish", "Eat").Click();
            Assert.True(HasMessage("You eat a Cooked Fish"));
            Assert.False(Inventory.HasItem(Item("Cooked Fish")));
            // The Cooked Fish buff raises Fishing to level 4 while it lasts.
            Assert.Equal(4, GameState.GetPlayer().GetLevel("Fishing"));

            // One tick of the food timer heals 1 HP, from 40 to 41.
            Tick(() => GameState.foodTimer);
            Assert.Equal(41, GameState.GetPlayer().CurrentHP);
            // The loop ticks until the timer field is cleared. The cap of 100 ticks makes a timer
            // that never ends fail the assertions below instead of hanging the test.
            for (int second = 0; second < 100 && GameState.foodTimer != null; second++)
            {
                Tick(() => GameState.foodTimer);
            }
            Assert.True(HasMessage("Your buff has expired."));
            Assert.Equal(1, GameState.GetPlayer().GetLevel("Fishing"));
            // When the buff ends, Fishing is back at level 1 and healing has carried HP up to
            // MaxHP.
            Assert.Equal(GameState.GetPlayer().MaxHP, GameState.GetPlayer().CurrentHP);
        }

        [Fact]
        public void UnpackingATreasureChestGivesItsCoins()
        {
            StartGame();
            Withdraw("Treasure Chest", 1);
            var inventory = Render<Inventory2>();

            // Opening the chest consumes it and leaves 10000 coins.
            Button(inventory, "Treasure Chest", "Open the chest").Click();
            Assert.False(Inventory.HasItem(Item("Treasure Chest")));
            Assert.Equal(10000, Inventory.GetCoins());
        }

        [Fact]
        public void TheLockDisablesDepositAndTogglesBack()
        {
            StartGame();
            Withdraw("Minnow", 5);
            Render<BankPage>();
            var inventory = Render<Inventory2>();

            // The lock is the row's image. Clicking it toggles IsLocked, and while locked all
            // three deposit buttons are disabled.
            Row(inventory, "Minnow").Lock.Click();
            Assert.True(Item("Minnow").IsLocked);
            Assert.All(new[] { "1", "5", "All" }, text => Assert.True(Button(inventory, "Minnow", text).HasAttribute("disabled")));

            Row(inventory, "Minnow").Lock.Click();
            Assert.False(Item("Minnow").IsLocked);
            Assert.All(new[] { "1", "5", "All" }, text => Assert.False(Button(inventory, "Minnow", text).HasAttribute("disabled")));
        }

        [Fact]
        public void UsingTheKnifeOnLogsMakesArrowShafts()
        {
            StartGame();
            Withdraw("Wood Carving Knife", 1);
            Withdraw("Logs", 30);
            var inventory = Render<Inventory2>();

            // After using the knife, the Logs row offers one button per carvable product; Longbow
            // is listed but disabled.
            Button(inventory, "Wood Carving Knife", "Use Wood Carving Knife").Click();
            Assert.True(Button(inventory, "Logs", "Longbow").HasAttribute("disabled"));
            Button(inventory, "Logs", "Arrow Shafts").Click();
            // One tick of the craft timer carves once: 1 log becomes 15 arrow shafts and gives 5
            // Woodworking experience.
            Tick(() => GameState.createRepeatTimer);

            Assert.Equal(29, Inventory.GetAmountOfItem(Item("Logs")));
            Assert.Equal(15, Inventory.GetAmountOfItem(Item("Arrow Shafts")));
            Assert.Equal(5, GameState.GetPlayer().GetSkill("Woodworking").SkillExperience);
            Assert.True(HasMessage("You carve some arrow shafts."));
        }

        [Fact]
        public void CraftingMenuMakesOneOrAllUntilStopped()
        {
            StartGame();
            var menu = Render<CraftingMenu>();
            // With nothing usable in the inventory, the menu shows only its empty message.
            Assert.Contains("You don't have anything you can craft right now.", menu.Markup);
            Withdraw("Wood Carving Knife", 1);
            Withdraw("Logs", 30);
            Withdraw("Sandpaper", 5);
            // The menu is rendered again so it reflects the withdrawn items.
            menu.Render();
            // Each count is limited by the scarcer input: 30 logs allow 30 shafts, while the 5
            // sandpaper used with logs allow only 5 planks.
            Assert.Contains("Can make:30", Row(menu, "Arrow Shafts").Markup);
            Assert.Contains("Can make:5", Row(menu, "Polished Plank").Markup);
            Assert.True(Button(menu, "Longbow", "One").HasAttribute("disabled"));

            // All repeats on each tick. Two ticks use 2 logs and make 30 shafts, so the menu then
            // offers 28.
            Button(menu, "Arrow Shafts", "All").Click();
            Tick(() => GameState.createRepeatTimer);
            Tick(() => GameState.createRepeatTimer);
            Assert.Equal(30, Inventory.GetAmountOfItem(Item("Arrow Shafts")));
            Assert.Contains("Can make:28", Row(menu, "Arrow Shafts").Markup);
            // While All is running, the row shows a Stop button; clicking it ends the repeat and
            // clears isUsing.
            Row(menu, "Arrow Shafts").Buttons.First(button => button.TextContent == "Stop").Click();
            Assert.False(GameState.isUsing);

            // One crafts a single time. After its tick the timer is gone and the button reads One
            // again. The totals reach 45 shafts, 27 logs and 15 experience, three crafts in all.
            Button(menu, "Arrow Shafts", "One").Click();
            Tick(() => GameState.createRepeatTimer);
            Assert.Null(GameState.createRepeatTimer);
            Assert.False(GameState.isUsing);
            Assert.Equal("One", Button(menu, "Arrow Shafts", "One").TextContent);
            Assert.Equal(45, Inventory.GetAmountOfItem(Item("Arrow Shafts")));
            Assert.Equal(27, Inventory.GetAmountOfItem(Item("Logs")));
            Assert.Equal(15, GameState.GetPlayer().GetSkill("Woodworking").SkillExperience);
        }

        [Fact]
        public void CraftingWithNoRoomForTheProductKeepsTheMaterials()
        {
            StartGame();
            Withdraw("Wood Carving Knife", 1);
            Withdraw("Logs", 30);
            Withdraw("Sandpaper", 5);
            // Every free space is filled with trout, so no product has room.
            Inventory.AddMultipleOfItem(Item("Trout"), Inventory.GetAvailableSpaces());
            var menu = Render<CraftingMenu>();
            var inventory = Render<Inventory2>();

            // Shared check that a refused craft kept the 30 logs and 5 sandpaper, gave no
            // experience and no message, and left nothing running.
            void AssertNothingMade()
            {
                Assert.Equal((30, 5), (Inventory.GetAmountOfItem(Item("Logs")), Inventory.GetAmountOfItem(Item("Sandpaper"))));
                Assert.Equal(0, GameState.GetPlayer().GetSkill("Woodworking").SkillExperience);
                Assert.Empty(MessageManager.GetMessages());
                Assert.False(GameState.isUsing);
            }
            // Each product is tried from the menu's One button, followed by a tick.
            foreach (string product in new[] { "Arrow Shafts", "Wooden Shield" })
            {
                Button(menu, product, "One").Click();
                Tick(() => GameState.createRepeatTimer);
                AssertNothingMade();
            }
            // The same refusal is checked on the inventory route: the knife on logs for Wooden
            // Shield, and sandpaper on logs for Polished Plank.
            foreach (var (tool, product) in new[] { ("Wood Carving Knife", "Wooden Shield"), ("Sandpaper", "Polished Plank") })
            {
                Button(inventory, tool, "Use " + tool).Click();
                Button(inventory, "Logs", product).Click();
                Tick(() => GameState.createRepeatTimer);
                AssertNothingMade();
            }
        }

        [Fact]
        public void AStackTakesOneSpaceHoweverMany()
        {
            StartGame();
            // A separate two-space inventory is used, apart from the player's.
            var inventory = new Inventory(2);

            // 1000 logs fill one space, leaving 1, and the minnow takes the last. Another 500 logs
            // still fit because they join the existing stack, giving 1500 with 0 spaces free.
            Assert.True(inventory.AddMultipleOfItem(Item("Logs"), 1000));
            Assert.Equal(1, inventory.GetAvailableSpaces());
            Assert.True(inventory.AddItem(Item("Minnow")));
            Assert.True(inventory.AddMultipleOfItem(Item("Logs"), 500));
            Assert.Equal(1500, inventory.GetAmountOfItem(Item("Logs")));
            Assert.Equal(0, inventory.GetAvailableSpaces());
        }

        [Fact]
        public void RemoveOneOfItemReturnsFalseWhenThereIsNone()
        {
            StartGame();
            Withdraw("Minnow", 1);

            // Removing an absent item returns false, as does removing again after the last minnow
            // is gone; the emptied stack is dropped from GetItems.
            Assert.False(Inventory.RemoveOneOfItem(Item("Trout")));
            Assert.True(Inventory.RemoveOneOfItem(Item("Minnow")));
            Assert.False(Inventory.HasItem(Item("Minnow")));
            Assert.False(Inventory.RemoveOneOfItem(Item("Minnow")));
            Assert.Empty(Inventory.GetItems());
        }

        /// <summary>
        /// An item's row. Inventory2 puts divs straight into table rows, which the HTML parser moves
        /// out of the table, so the row is cut from the markup and its handler IDs find its elements.
        /// </summary>
        private static (string Markup, IElement[] Buttons, IElement Lock) Row<T>(IRenderedComponent<T> component, string itemName) where T : IComponent
        {
            // A lazy, single-line-spanning regex cuts out each row, and `<tr[ >]` matches only tr
            // tags. The item name must follow a closing div or a self-closing tag and be followed
            // by `<`, so a name that appears only in other text, such as a button label, does not
            // match. Single fails unless exactly one row matches.
            string row = Regex.Matches(component.Markup, "<tr[ >].*?</tr>", RegexOptions.Singleline)
                .Select(match => match.Value)
                .Single(markup => Regex.IsMatch(markup, "(</div>|/>)" + Regex.Escape(itemName) + "<"));
            // Blazor writes each click handler's ID into a blazor:onclick attribute. The IDs found
            // in this row's text tie parsed elements back to the row.
            var ids = Regex.Matches(row, "blazor:onclick=\"(\\d+)\"").Select(match => match.Groups[1].Value).ToHashSet();
            // Buttons and images whose handler ID is in the row's set are its clickable elements,
            // kept in document order.
            var clickable = component.FindAll("button, img").Where(element => ids.Contains(element.GetAttribute("blazor:onclick"))).ToList();
            // The image, if there is one, is the lock; SingleOrDefault gives null for a row
            // without it.
            return (row, clickable.Where(element => element.TagName == "BUTTON").ToArray(), clickable.SingleOrDefault(element => element.TagName == "IMG"));
        }

        private static IElement Button<T>(IRenderedComponent<T> component, string itemName, string text) where T : IComponent
        {
            // Button text is trimmed before comparing, and Single fails unless exactly one button
            // matches.
            return Row(component, itemName).Buttons.Single(button => button.TextContent.Trim() == text);
        }
    }
}
