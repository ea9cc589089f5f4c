/*
 * Tests the paths that go through the kongregateFunctions JavaScript calls: saving to and loading
 * from the cloud, and buying a pet for Kreds. bUnit's JSInterop answers those calls with a fixed
 * user ID and token. A purchase is finished by calling PurchaseComplete or PurchaseFailed on the
 * object the store passed to kongregateFunctions.purchasePet, just as the JavaScript side would.
 */
using System.Linq;
using System.Threading.Tasks;
using Bunit;
using Microsoft.JSInterop;
using Quepland.Pages;
using Xunit;

namespace Quepland.Tests
{
    public class KongregateTests : GameTest
    {
        public KongregateTests()
        {
            // Both answers are set in the constructor, so they are in place before any component
            // renders.
            JSInterop.Setup<string>("kongregateFunctions.getUserID").SetResult("kong-tester");
            JSInterop.Setup<string>("kongregateFunctions.getToken").SetResult("kong-token");
        }

        private Player Player => GameState.GetPlayer();

        /// <summary>Opens the Kreds store, clicks Buy on the pet and returns the object handed to the Kongregate glue.</summary>
        private DotNetObjectReference<PetPurchase> BuyForKreds(IRenderedComponent<PetStore> store, string name)
        {
            // Switch Stores brings up the Kreds list, whose heading is checked next.
            store.FindAll("button").Single(b => b.TextContent == "Switch Stores").Click();
            Assert.Contains("Buy Pets for Kreds", store.Markup);
            // The pet's row is found by its first cell, and the first button in it is clicked.
            store.FindAll("tbody tr").Single(r => r.QuerySelector("td").TextContent == name).QuerySelector("button").Click();
            var invocation = JSInterop.VerifyInvoke("kongregateFunctions.purchasePet");
            // The JavaScript call receives the lowercased pet name, while GameState.petToBuy holds
            // the pet until the purchase is answered.
            Assert.Equal(name.ToLowerInvariant(), invocation.Arguments[0]);
            Assert.Equal(name, GameState.petToBuy.Name);
            // The second argument is the callback object; its Value lets a test answer the
            // purchase.
            return Assert.IsType<DotNetObjectReference<PetPurchase>>(invocation.Arguments[1]);
        }

        [Fact]
        public async Task CloudSaveThenLoadRestoresTheGame()
        {
            var index = StartGame();
            // The cloud buttons are waited for rather than checked at once.
            index.WaitForAssertion(() => Assert.Contains("Save Game To Cloud", index.Markup));
            Assert.Contains("Load From Cloud", index.Markup);
            Withdraw("Fishing Rod", 1);
            Player.GainExperience("Fishing", 100);
            Player.activeFollower = Program.followerManager.GetFollowerByID(1);
            Pet kitten = Program.petManager.GetPets().Single(p => p.Name == "Kitten");
            Player.Pets.Add(kitten);
            Player.activePet = kitten;
            Program.buildingManager.GetBuildingByID(1).TanneryItems.Add(new TanningSlot { ItemID = 23, Amount = 2 });

            // Everything set above is saved; the changes that follow undo each part, so the load
            // has to restore all of it.
            await index.InvokeAsync(() => index.Instance.SaveCloudManually());
            Inventory.RemoveItems(Item("Fishing Rod"), 1);
            BankInventory.AddItem(Item("Fishing Rod"));
            Player.GainExperience("Fishing", 5000);
            Player.activeFollower = null;
            Player.Pets.Clear();
            Player.activePet = null;
            await index.InvokeAsync(() => index.Instance.LoadDataFromCloud());

            index.WaitForAssertion(() => Assert.True(HasMessage("Save game loaded.")));
            Assert.True(Inventory.HasItem(Item("Fishing Rod")));
            Assert.False(BankInventory.HasItem(Item("Fishing Rod")));
            Assert.Equal(600, BankInventory.GetCoins());
            Assert.Equal(100, Player.GetSkill("Fishing").SkillExperience);
            // 100 Fishing experience gives level 2, and the 5000 gained after the save is gone.
            Assert.Equal(2, Player.GetLevel("Fishing"));
            Assert.Equal(1, Player.activeFollower.ID);
            Assert.Equal("Kitten", Assert.Single(Player.Pets).Name);
            Assert.Equal("Kitten", Player.activePet.Name);
            // The tannery slot was not removed after saving, so finding a single slot shows that
            // loading replaced the list instead of adding to it.
            Assert.Equal(2, Assert.Single(Program.buildingManager.GetBuildingByID(1).TanneryItems).Amount);
        }

        [Fact]
        public async Task KredsPurchaseAnsweredUnpaidAddsNoPet()
        {
            StartGame();
            var store = Render<PetStore>();
            var purchase = BuyForKreds(store, "Scarab");

            // The callback runs through InvokeAsync so the store updates on its dispatcher.
            await store.InvokeAsync(() => purchase.Value.PurchaseFailed());

            // An unpaid purchase adds no pet, clears petToBuy and leaves Scarab on sale.
            Assert.Empty(Player.Pets);
            Assert.Null(GameState.petToBuy);
            Assert.Contains(store.FindAll("tbody tr"), r => r.QuerySelector("td").TextContent == "Scarab");
        }

        [Fact]
        public async Task KredsPurchaseCompletedAddsThePet()
        {
            StartGame();
            var store = Render<PetStore>();
            var purchase = BuyForKreds(store, "Frog");

            await store.InvokeAsync(() => purchase.Value.PurchaseComplete());

            // A completed purchase adds the Frog, clears petToBuy and removes the Frog from the
            // list.
            Assert.Equal("Frog", Assert.Single(Player.Pets).Name);
            Assert.Null(GameState.petToBuy);
            Assert.DoesNotContain(store.FindAll("tbody tr"), r => r.QuerySelector("td").TextContent == "Frog");
        }
    }
}
