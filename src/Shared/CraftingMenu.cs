/*
 * Renders a crafting table from the player's inventory and runs crafting on a repeating timer. On
 * each render the code walks the inventory. For each usable item, GetCreatableItems returns pairs
 * of a created item and the source item it consumes, and LoadItem draws one row per pair with a
 * can-make count and One and All buttons. A click calls CreateItem, which stores a
 * System.Threading.Timer in GameState.createRepeatTimer; each tick swaps inventory until craftMany
 * is false, materials run out, or CancelUse disposes the timer. currentCraftingItem,
 * GameState.isUsing and GameState.safeToSave are the state that the buttons, the timer callback
 * and other game code share.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;


namespace Quepland.Shared
{
    public class CraftingMenu : ComponentBase, IDisposable
    {
        [Inject]
        private MessageManager MessageManager { get; set; }

        [Inject]
        private GameState GameState { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The whole menu is one render fragment, so each re-render from StateHasChanged
            // rebuilds every row from the current inventory.
            builder.AddContent(0, LoadCraftingMenu());
        }

        [Parameter]
        public int splitViewPosition { get; set; }

        /// <summary>
        /// Decides whether the empty-state row is added after the inventory loop.
        /// </summary>
        bool hasItemsToShow = false;
        private RenderFragment LoadCraftingMenu() => builder =>
        {
            builder.OpenComponent<MenuButtons>(0);
            builder.AddAttribute(2, "splitViewPosition", splitViewPosition);
            builder.CloseComponent();

            builder.OpenElement(1, "table");
            builder.AddAttribute(2, "class", "table-hover");
            builder.AddAttribute(2, "style", "width:100%");

            builder.OpenElement(2, "h1");
            builder.AddContent(3, "Craft");
            builder.CloseElement();

            builder.OpenElement(4, "thead");
            builder.AddAttribute(5, "style", "width:100%");

            builder.CloseElement();

            builder.OpenElement(6, "tbody");
            // Reset on every build because the field lives as long as the component, not just one
            // render.
            hasItemsToShow = false;
            foreach (KeyValuePair<GameItem, int> item in GameState.GetPlayerInventory().GetItems())
            {

                // Only items flagged IsUsable are asked for recipes; other inventory entries add
                // no rows.
                if (item.Key.IsUsable)
                {
                    // index walks sourceItems in step with the creatable list, because
                    // GetCreatableItems fills both lists in the same order, so sourceItems[index]
                    // is the input paired with creatableItem. When UsableIDs is null, sourceItems
                    // is null, but the returned list is then empty, so the body never indexes it.
                    int index = 0;
                    foreach (GameItem creatableItem in GetCreatableItems(item.Key, out List<GameItem> sourceItems))
                    {
                        hasItemsToShow = true;
                        builder.AddContent(7, LoadItem(creatableItem, item.Key, sourceItems[index]));
                        index++;
                    }
                }

            }
            // Reached when no usable item produced a recipe whose source the player holds.
            if (!hasItemsToShow)
            {
                builder.OpenElement(8, "tr");
                builder.AddAttribute(9, "class", "buddy-top");
                builder.OpenElement(10, "td");
                builder.AddContent(11, "You don't have anything you can craft right now.");
                builder.CloseElement(); // td
                builder.CloseElement(); // tr
            }

            builder.CloseElement(); // tbody
            builder.CloseElement(); // table
        };
        /// <summary>
        /// Builds one row: icon and name, a can-make count, then the One and All buttons, which
        /// start crafting or, on the row currently being crafted, stop it.
        /// </summary>
        private RenderFragment LoadItem(GameItem item, GameItem itemUsed, GameItem sourceItem) => builder =>
        {
            builder.OpenElement(0, "tr");
            builder.AddAttribute(1, "class", "buddy-top");

            builder.OpenElement(3, "td");
            builder.AddAttribute(4, "title", item.ItemDescription);
            builder.AddAttribute(5, "style", "text-align:left;font-weight:bold;line-height:40px;display:flex");

            builder.OpenElement(6, "img");
            builder.AddAttribute(7, "src", "data/ItemIcons/" + item.Icon + ".png");
            builder.AddAttribute(8, "style", "width:40px;height:40px;opacity:0.6;color:green;float:left");
            // The experience tooltip on the icon is only added when ExperienceGained is set.
            if (item.ExperienceGained != null)
            {
                builder.AddAttribute(9, "title", "+ " + item.ExperienceGained + " exp");
            }
            builder.CloseElement();

            builder.AddContent(10, item.ItemName);
            builder.CloseElement();

            builder.OpenElement(11, "td");
            // itemUsed is the usable item from the inventory loop and sourceItem the material
            // taken from its UsableIDs row.
            if (!itemUsed.DestroyOnUse)
            {
                //You don't actually destroy anything to initiate the creation,
                //so you can create as many items as you have items of the source item
                builder.AddContent(12, "Can make:" + GameState.GetPlayerInventory().GetAmountOfItem(sourceItem));
            }
            else
            {
                //You need at least the amount to make and destroy at least one of the item used to create.
                int max = Math.Max(item.AmountOfIngredientsToCreate, 1);
                // max is at least 1, so the quotient never exceeds the held count and amount is
                // the number of full batches: 10 source items at 3 per item gives 3, and a zero
                // ingredient count divides by 1.
                int amount = Math.Min(GameState.GetPlayerInventory().GetAmountOfItem(sourceItem), GameState.GetPlayerInventory().GetAmountOfItem(sourceItem) / max);

                // Each craft also removes one itemUsed, so with 3 batches possible but only 2 of
                // itemUsed held the row shows 2.
                if (itemUsed.DestroyOnUse)
                {
                    //If you need also to destroy that one either.
                    amount = Math.Min(GameState.GetPlayerInventory().GetAmountOfItem(itemUsed), amount);
                }

                builder.AddContent(12, "Can make:" + amount);
            }
            builder.CloseElement();

            //Button to create 1.
            builder.OpenElement(13, "td");
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "class", "btn btn-primary");
            builder.AddAttribute(16, "style", "float:right;margin-right:5px;");
            builder.AddAttribute(17, "title", "Create one " + item.ItemName + " using " + itemUsed.ItemName + " and " + sourceItem.ItemName);
            // Rows for other items get a start button, while the row matching currentCraftingItem
            // gets a Stop button that calls CancelUse.
            if (currentCraftingItem != item)
            {
                builder.AddAttribute(18, "onclick", new Action(() => CreateItem(item, itemUsed, sourceItem, false)));
                // The checks run in order and the first failing one disables the button and sets
                // its explanation: required level, then GameState.CanLeave, then enough source
                // items when the recipe lists IngredientIDs.
                if (!GameState.GetPlayer().HasRequiredLevel(item))
                {
                    builder.AddAttribute(19, "disabled", true);
                    builder.AddAttribute(20, "title", "You lack the " + item.ActionRequired + " level to do this. (" + item.RequiredLevel + ")");
                }
                else if (!GameState.CanLeave())
                {
                    builder.AddAttribute(19, "disabled", true);
                    builder.AddAttribute(20, "title", "Finish what you're doing first.");
                }
                else if (item.IngredientIDs != null && item.AmountOfIngredientsToCreate > GameState.GetPlayerInventory().GetAmountOfItem(sourceItem))
                {
                    builder.AddAttribute(19, "disabled", true);
                    builder.AddAttribute(20, "title", "You don't have enough materials to make this.(" + item.AmountOfIngredientsToCreate + ")");
                }
                builder.AddContent(21, "One");
            }
            else if (currentCraftingItem == item)
            {
                builder.AddAttribute(18, "onclick", new Action(() => CancelUse()));

                builder.AddContent(21, "Stop");
            }

            builder.CloseElement();
            builder.CloseElement();

            //Button to create all.
            builder.OpenElement(13, "td");
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "class", "btn btn-primary");
            builder.AddAttribute(16, "style", "float:right;margin-right:5px;");
            builder.AddAttribute(17, "title", "Create as many " + item.ItemName + " using " + itemUsed.ItemName + " and " + sourceItem.ItemName + " as you can");
            // Same checks and Stop behaviour as the One button; only the craftMany flag differs,
            // and it keeps the timer running after the first craft.
            if (currentCraftingItem != item)
            {
                builder.AddAttribute(18, "onclick", new Action(() => CreateItem(item, itemUsed, sourceItem, true)));
                if (!GameState.GetPlayer().HasRequiredLevel(item))
                {
                    builder.AddAttribute(19, "disabled", true);
                    builder.AddAttribute(20, "title", "You lack the " + item.ActionRequired + " level to do this. (" + item.RequiredLevel + ")");
                }
                else if (!GameState.CanLeave())
                {
                    builder.AddAttribute(19, "disabled", true);
                    builder.AddAttribute(20, "title", "Finish what you're doing first.");
                }
                else if (item.IngredientIDs != null && item.AmountOfIngredientsToCreate > GameState.GetPlayerInventory().GetAmountOfItem(sourceItem))
                {
                    builder.AddAttribute(19, "disabled", true);
                    builder.AddAttribute(20, "title", "You don't have enough materials to make this.(" + item.AmountOfIngredientsToCreate + ")");
                }
                builder.AddContent(21, "All");
            }
            else if (currentCraftingItem == item)
            {
                builder.AddAttribute(18, "onclick", new Action(() => CancelUse()));

                builder.AddContent(21, "Stop");
            }

            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        };





        /// <summary>
        /// Set by CreateItem and cleared by CancelUse; LoadItem compares each row's item against it
        /// to choose between start and Stop buttons.
        /// </summary>
        GameItem currentCraftingItem = null;
        /// <summary>
        /// Disposes any timer already in GameState.createRepeatTimer before creating a new one, so
        /// only one craft repeats at a time. It returns an empty string, and all inventory work
        /// happens in the timer callback.
        /// </summary>
        string CreateItem(GameItem itemCreated, GameItem itemUsed, GameItem sourceItem, bool craftMany)
        {
            if (GameState.createRepeatTimer != null)
            {
                GameState.createRepeatTimer.Dispose();
                GameState.createRepeatTimer = null;
            }
            int expectedTime = itemCreated.GatherSpeed;
            currentCraftingItem = itemCreated;
            // isUsing is set before the first tick, so the player counts as busy during the
            // initial delay too.
            GameState.isUsing = true;
            GameState.createRepeatTimer = new System.Threading.Timer((_) =>
            {
                // safeToSave stays false while the inventory is being changed within a tick and is
                // set back to true at the end.
                GameState.safeToSave = false;
                // A zero ingredient count means one source item is consumed per craft and
                // MadeOnCreation items, at least 1, are produced. Otherwise
                // AmountOfIngredientsToCreate source items are consumed for one created item.
                if (itemCreated.AmountOfIngredientsToCreate == 0)
                {
                    //If the item doesn't consume any of the items it needs just to create.
                    if (GameState.GetPlayerInventory().RemoveOneOfItem(sourceItem))
                    {
                        //Remove 1 of the item used to make it.

                        int resultingAmount = Math.Max(itemCreated.MadeOnCreation, 1);
                        // If the created items cannot be added, the removed source item is
                        // returned through AddMultipleOfItemUnlimited and crafting stops, so a
                        // failed add costs nothing.
                        if (!GameState.GetPlayerInventory().AddMultipleOfItem(itemCreated, resultingAmount))
                        {
                            GameState.GetPlayerInventory().AddMultipleOfItemUnlimited(sourceItem, 1);
                            CancelUse();
                            return;
                        }
                        MessageManager.AddMessage(itemCreated.GatherString);
                        GameState.GetPlayer().GainExperience(itemCreated.ExperienceGained);

                        // A destroyable itemUsed loses one per craft; running out stops further
                        // ticks, but this craft has already been made.
                        if (itemUsed.DestroyOnUse)
                        {
                            GameState.GetPlayerInventory().RemoveOneOfItem(itemUsed);

                            if (!GameState.GetPlayerInventory().HasItem(itemUsed))
                            {
                                MessageManager.AddMessage("You have run out of " + itemUsed.ItemName + ".");
                                CancelUse();
                            }
                        }

                        if (!GameState.GetPlayerInventory().HasItem(sourceItem))
                        {
                            MessageManager.AddMessage("You have run out of " + sourceItem.ItemName + ".");
                            CancelUse();
                        }
                    }

                }
                else
                {
                    //If the creation item has a cost to create.
                    GameState.GetPlayerInventory().RemoveItems(sourceItem, itemCreated.AmountOfIngredientsToCreate);
                    // On a failed add, the whole batch of source items is returned before
                    // stopping.
                    if (!GameState.GetPlayerInventory().AddItem(itemCreated))
                    {
                        GameState.GetPlayerInventory().AddMultipleOfItemUnlimited(sourceItem, itemCreated.AmountOfIngredientsToCreate);
                        CancelUse();
                        return;
                    }
                    MessageManager.AddMessage(itemCreated.GatherString);
                    GameState.GetPlayer().GainExperience(itemCreated.ExperienceGained);

                    if (itemUsed.DestroyOnUse)
                    {
                        GameState.GetPlayerInventory().RemoveOneOfItem(itemUsed);

                        if (!GameState.GetPlayerInventory().HasItem(itemUsed))
                        {
                            MessageManager.AddMessage("You have run out of " + itemUsed.ItemName + ".");
                            CancelUse();
                        }
                    }

                    // Also stops when fewer source items remain than one batch needs, for example
                    // 2 left with 3 required.
                    if (!GameState.GetPlayerInventory().HasItem(sourceItem) || (GameState.GetPlayerInventory().GetAmountOfItem(sourceItem) < itemCreated.AmountOfIngredientsToCreate))
                    {
                        MessageManager.AddMessage("You have run out of " + sourceItem.ItemName + ".");
                        CancelUse();
                    }
                }
                
                // A single craft disposes the timer after this first tick and clears the crafting
                // state through CancelUse.
                if (!craftMany)
                {
                    GameState.createRepeatTimer.Dispose();
                    GameState.createRepeatTimer = null;
                    CancelUse();
                }
                GameState.safeToSave = true;
                GameState.UpdateState();
                StateHasChanged();
            }, null, (int)((500 + expectedTime / 2)* GameState.GetPlayer().GetGatherSpeed(itemUsed.ActionsEnabled)), (int)((1000 + expectedTime) * GameState.GetPlayer().GetGatherSpeed(itemUsed.ActionsEnabled)));
            return "";
        }

        /// <summary>
        /// Stops crafting and redraws. It is called from the buttons and also from inside timer
        /// ticks when materials run out or an add fails.
        /// </summary>
        string CancelUse()
        {
            if (GameState.createRepeatTimer != null)
            {
                GameState.createRepeatTimer.Dispose();
                
            }
            currentCraftingItem = null;
            GameState.isUsing = false;
            // Restoring safeToSave here matters because a cancel after a failed add returns before
            // the callback's own reset.
            GameState.safeToSave = true;
            GameState.UpdateState();
            StateHasChanged();
            return "";
        }

        /// <summary>
        /// Reads UsableIDs as rows of source ID and created ID and keeps only rows whose source ID
        /// the player holds. For rows {{4, 7}, {5, 8}} with only item 5 held, it returns [item 8]
        /// with sourceItems [item 5].
        /// </summary>
        List<GameItem> GetCreatableItems(GameItem item, out List<GameItem> sourceItems)
        {
            if (item.UsableIDs == null)
            {
                // An item without UsableIDs writes to the console and yields an empty list with
                // null sourceItems.
                Console.WriteLine("No usable ids for " + item.ItemName);
                sourceItems = null;
                return (new List<GameItem>() { });
            }
            int[,] usableIDs = item.UsableIDs.To2DArray<int>();
            List<GameItem> items = new List<GameItem>();
            sourceItems = new List<GameItem>();
            for (int i = 0; i < usableIDs.GetLength(0); i++)
            {
                if (GameState.GetPlayerInventory().HasItem(usableIDs[i, 0]))
                {
                    items.Add(Program.itemDatabase.GetItemByID(usableIDs[i, 1]));
                    sourceItems.Add(Program.itemDatabase.GetItemByID(usableIDs[i, 0]));
                }
            }
            return items;
        }

        /// <summary>
        /// Subscribes to GameState.StateChanged so inventory changes made elsewhere redraw the
        /// menu.
        /// </summary>
        protected override void OnInitialized()
        {
            GameState.StateChanged += OnGameStateChanged;
            StateHasChanged();
        }

        /// <summary>
        /// Removes the subscription so a component taken off the page no longer gets StateChanged
        /// calls.
        /// </summary>
        public void Dispose()
        {

            GameState.StateChanged -= OnGameStateChanged;
        }

        private void OnGameStateChanged(object sender, EventArgs e) => StateHasChanged();
    }
}
