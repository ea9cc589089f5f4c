using System.Linq;
using Bunit;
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
    }
}
