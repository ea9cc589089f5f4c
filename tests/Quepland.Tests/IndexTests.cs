/*
 * Checks the start page and a few fixed pages. After StartGame, the index offers save, load and
 * reset, and the bank holds the Axe. The Help, Workshop, PetUpdate and OldUpdates pages render
 * their text, and the main layout draws each message in its own colour.
 */
using System.Linq;
using Bunit;
using Quepland.Pages;
using Quepland.Shared;
using Xunit;

namespace Quepland.Tests
{
    public class IndexTests : GameTest
    {
        [Fact]
        public void StartLoadsTheDataAndOffersSaveLoadAndReset()
        {
            var index = StartGame();

            var buttons = index.FindAll("button").Select(button => button.TextContent).ToList();
            Assert.Contains("Save Game", buttons);
            Assert.Contains("Load Game", buttons);
            Assert.Contains("Reset Game", buttons);
            Assert.Contains(Item("Axe"), BankInventory.GetItems().Keys);
        }

        [Fact]
        public void FixedPagesShowTheirTextAndOldUpdatesTestsTheKongregateApi()
        {
            // The username call is answered with a known value, so the message raised by the
            // button click can be matched exactly.
            JSInterop.Setup<string>("kongregateFunctions.getUsername").SetResult("kong-tester");
            StartGame();

            Assert.Contains("How do I Craft?", Render<Help>().Markup);
            Assert.Contains("Inside you find all the tools you need to start processing lumber.", Render<Workshop>().Markup);
            Assert.Contains("its first in-app purchases", Render<PetUpdate>().Markup);
            var oldUpdates = Render<OldUpdates>();
            Assert.Contains("6/13/2019", oldUpdates.Markup);

            oldUpdates.FindAll("button").Single(button => button.TextContent == "Test Kongregate API").Click();
            // WaitForAssertion retries until the message appears, instead of checking once
            // straight after the click.
            oldUpdates.WaitForAssertion(() => Assert.True(HasMessage("Your username is kong-tester")));
        }

        [Fact]
        public void TheLayoutShowsEachMessageInItsColour()
        {
            StartGame();
            var layout = Render<MainLayout>();

            // The message is added through InvokeAsync, so the layout's re-render runs on the
            // renderer's dispatcher.
            layout.InvokeAsync(() => MessageManager.AddMessage("A trout got away.", "red"));

            layout.WaitForAssertion(() => Assert.Contains("<div style=\"color:red\">A trout got away.</div>", layout.Markup));
        }
    }
}
