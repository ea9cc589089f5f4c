/*
 * Bank page that lists the current tab's items with their counts and Withdraw buttons for 1, 5 or
 * all. While shown it sets GameState.canBank, and Dispose clears it again. It redraws on every
 * GameState.StateChanged. Tab buttons appear only when there are several tabs, and they switch
 * bank.currentTab.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Quepland.Shared;

namespace Quepland.Pages
{
    [Layout(typeof(MainLayout))]
    [Route("/Bank/")]
    public class BankPage : ComponentBase, IDisposable
    {
        [Inject] private GameState GameState { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            Bank bank = GameState.GetPlayerBank();
            builder.AddMarkupContent(0, "<h1>Bank</h1>");
            if (bank.tabs.Count > 1)
            {
                for (int i = 0; i < bank.tabs.Count; i++)
                {
                    // Copies the loop variable so each button's lambda keeps its own tab number
                    // instead of the final value of i.
                    int tab = i;
                    builder.OpenElement(1, "button");
                    builder.AddAttribute(2, "class", tab == bank.currentTab ? "btn btn-primary" : "btn btn-secondary");
                    builder.AddAttribute(3, "style", "margin:2px");
                    builder.AddAttribute(4, "onclick", new Action(() => { bank.currentTab = tab; GameState.UpdateState(); }));
                    builder.AddContent(5, "Tab " + (tab + 1));
                    builder.CloseElement();
                }
            }
            builder.OpenElement(6, "table");
            builder.AddAttribute(7, "style", "width:100%");
            builder.OpenElement(8, "tbody");
            // Tabs hold item IDs. IDs missing from the item database, or with a count of zero, are
            // skipped.
            foreach (int id in bank.tabs[bank.currentTab])
            {
                GameItem item = Program.itemDatabase.GetItemByID(id);
                int amount = item == null ? 0 : bank.GetInventory().GetAmountOfItem(item);
                if (amount == 0)
                {
                    continue;
                }
                builder.OpenElement(9, "tr");
                builder.OpenElement(10, "td");
                builder.OpenElement(11, "img");
                builder.AddAttribute(12, "src", "data/ItemIcons/" + item.Icon + ".png");
                builder.AddAttribute(13, "style", "width:40px;opacity:0.6");
                builder.CloseElement();
                builder.AddContent(14, item.ItemName);
                builder.CloseElement();
                builder.OpenElement(15, "td");
                builder.AddContent(16, amount);
                builder.CloseElement();
                builder.OpenElement(17, "td");
                builder.AddContent(18, "Withdraw");
                // The int.MaxValue button is labelled "All". Withdraw clamps it to the amount in
                // the bank.
                foreach (int n in new[] { 1, 5, int.MaxValue })
                {
                    builder.OpenElement(19, "button");
                    builder.AddAttribute(20, "class", "btn btn-primary");
                    builder.AddAttribute(21, "style", "margin:2px");
                    builder.AddAttribute(22, "onclick", new Action(() => Withdraw(item, n)));
                    builder.AddContent(23, n == int.MaxValue ? "All" : n.ToString());
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        private void Withdraw(GameItem item, int amount)
        {
            Inventory inventory = GameState.GetPlayerInventory();
            // Clamps the amount to what is banked, and for non-stackable items also to the free
            // inventory spaces. Example: "All" on 30 logs with 12 free spaces moves 12.
            amount = Math.Min(amount, GameState.GetPlayerBank().GetInventory().GetAmountOfItem(item));
            if (!item.IsStackable)
            {
                amount = Math.Min(amount, inventory.GetAvailableSpaces());
            }
            // The bank copy is removed only when AddMultipleOfItem returns true.
            if (amount > 0 && inventory.AddMultipleOfItem(item, amount))
            {
                GameState.GetPlayerBank().GetInventory().RemoveItems(item, amount);
            }
            GameState.UpdateState();
        }

        protected override void OnInitialized()
        {
            // Banking is enabled only while this page is shown. Dispose clears the flag and the
            // subscription.
            GameState.canBank = true;
            GameState.StateChanged += OnGameStateChanged;
            GameState.UpdateState();
        }

        public void Dispose()
        {
            GameState.canBank = false;
            GameState.StateChanged -= OnGameStateChanged;
            GameState.UpdateState();
        }

        private void OnGameStateChanged(object sender, EventArgs e) => StateHasChanged();
    }
}
