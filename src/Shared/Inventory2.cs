/*
 * Renders the player's inventory as a Blazor table and turns button clicks into changes on the
 * shared GameState service. BuildRenderTree walks the inventory's item-to-count pairs and asks
 * LoadItem for each row's content. LoadItem stacks optional sections (use, unpack, eat, equip,
 * bank, sell), chosen by the item's flags and by GameState switches such as canBank and canSell.
 * Click handlers change the inventory, bank, player and timers, several of them lowering
 * safeToSave while they work, then call UpdateState. The component rerenders through its own
 * StateChanged subscription. Use must run before any creation button appears, since UseButton and
 * Create read the usableIDs table that Use fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Quepland.Shared {
    /// <summary>
    /// Subscribes to GameState.StateChanged in OnInitialized and removes that handler in Dispose,
    /// so the framework must dispose the component for the shared service to stop calling it.
    /// </summary>
    public class Inventory2 : ComponentBase, IDisposable {

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        [Inject]
        private MessageManager MessageManager { get; set; }

        [Inject]
        private GameState GameState { get; set; }

        /// <summary>
        /// Quantity for the third sell button, shown as its label. SetSellAmount changes it. A
        /// negative value disables that button, and Sell returns without selling.
        /// </summary>
        public int sellAmount = 20;

        /// <summary>
        /// The item whose Use button was last pressed. Use compares against it to avoid rebuilding
        /// usableIDs, Create reads its DestroyOnUse and ActionRequired, and CancelUse clears it.
        /// </summary>
        private GameItem currentUsedItem;
        /// <summary>
        /// Table built from currentUsedItem.UsableIDs. Each row pairs an inventory item ID in
        /// column 0 with the ID of the item it produces in column 1. Null means no use is in
        /// progress, and LoadItem then draws no creation buttons.
        /// </summary>
        private int[,] usableIDs;
        /// <summary>
        /// Captured from the tbody during rendering and handed to JavaScript by MakeSortable, so it
        /// only points at the element after the first render.
        /// </summary>
        private ElementReference inventoryRef;

        /// <summary>
        /// Rebuilds the whole table from the current inventory on every render; nothing is cached,
        /// so any GameState change appears the next time StateHasChanged runs.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder) {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "table-hover");
            builder.AddMarkupContent(2, "\r\n    <h1>Inventory</h1>\r\n    ");
            builder.OpenElement(3, "table");
            builder.AddAttribute(4, "style", "width:100%");
            builder.AddMarkupContent(5, "\r\n        <thead>\r\n        </thead>\r\n        ");
            builder.OpenElement(6, "tbody");
            builder.AddAttribute(7, "id", "inventoryRef");
            builder.AddElementReferenceCapture(8, __value => inventoryRef = __value);
            builder.AddMarkupContent(9, "\r\n");

            // GetItems yields item-to-count pairs; an empty inventory renders only the heading and
            // an empty body.
            foreach (var item in GameState.GetPlayerInventory().GetItems())
            {
                // Equipped items get the same row content as the others, only with a highlighted
                // background.
                if (item.Key.IsEquipped)
                {
                    builder.AddContent(10, "                    ");
                    builder.OpenElement(11, "tr");
                    builder.AddAttribute(12, "style", "background-color:aquamarine");
                    builder.AddMarkupContent(13, "                    \r\n                            ");
                    builder.AddContent(14, LoadItem(item));
                    builder.AddMarkupContent(15, "\r\n\r\n                    ");
                    builder.CloseElement();
                    builder.AddMarkupContent(16, "\r\n");
                }
                else
                {
                    builder.AddContent(17, "                    ");
                    builder.OpenElement(18, "tr");
                    builder.AddMarkupContent(19, "\r\n                        ");
                    builder.AddContent(20, LoadItem(item));
                    builder.AddMarkupContent(21, "\r\n                    ");
                    builder.CloseElement();
                    builder.AddMarkupContent(22, "\r\n");
                }
            }

            builder.AddContent(23, "        ");
            builder.CloseElement();
            builder.AddMarkupContent(24, "\r\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(25, "\r\n");
            builder.CloseElement();
        }

        /// <summary>
        /// Builds one item's content: a header with icon, lock toggle, name and count, then the
        /// optional action sections in a fixed order. In the pair, Value is the number held, while
        /// item.Key.Value is the item's own worth used for prices.
        /// </summary>
        private RenderFragment LoadItem(KeyValuePair<GameItem, int> item) {
            return builder => {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "buddy-top");
                builder.OpenElement(2, "div");
                // Hover text joins the description with LastAddedToInventory.
                builder.AddAttribute(3, "title", item.Key.ItemDescription + ", " + item.Key.LastAddedToInventory);
                builder.AddAttribute(4, "style", "text-align:left;font-weight:bold;");
                builder.OpenElement(5, "img");
                builder.AddAttribute(6, "src", "data/ItemIcons/" + item.Key.Icon + ".png");
                builder.AddAttribute(7, "style", "width:40px;opacity:0.6;color:green");
                // The experience tooltip is only added when ExperienceGained is non-null.
                if(item.Key.ExperienceGained != null)
                {
                    builder.AddAttribute(8, "title", "+ " + item.Key.ExperienceGained + " exp");
                }
                builder.CloseElement();
                builder.OpenElement(9, "div");
                builder.OpenElement(10, "img");
                builder.AddAttribute(11, "src", "data/ItemIcons/Up.png");
                builder.AddAttribute(12, "style", "width:10px;opacity:0.6;margin:1px");
                builder.CloseElement();
                builder.OpenElement(13, "img");
                // The lock icon reflects IsLocked, and clicking it flips the flag through
                // ToggleLock. Many action buttons below disable themselves while the flag is set.
                if (item.Key.IsLocked)
                {
                    builder.AddAttribute(14, "src", "data/ItemIcons/Lock.png");
                    builder.AddAttribute(15, "style", "width:20px;opacity:0.6;margin:2px");
                }
                else
                {
                    builder.AddAttribute(14, "src", "data/ItemIcons/Unlock.png");
                    builder.AddAttribute(15, "style", "width:20px;opacity:0.6;margin:2px");
                }
                builder.AddAttribute(21, "onclick", new Action(() => { ToggleLock(item.Key); }));
                builder.OpenElement(18, "img");
                builder.AddAttribute(19, "src", "data/ItemIcons/Down.png");
                builder.AddAttribute(20, "style", "width:10px;opacity:0.6;margin:1px");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddContent(22, item.Key.ItemName);
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "style", "text-align:right;float:right;position:relative;line-height:40px");
                builder.OpenElement(25, "font");
                builder.AddAttribute(26, "size", "4");
                // Worth is half the item's Value times the count held, computed as a float.
                // Example: Value 15 with 4 held gives 7.5 * 4 = 30, shown as "Worth 30(7.5 each)".
                // With exactly 1 held, the per-each part is dropped.
                if (item.Value == 1) {
                    builder.AddAttribute(27, "title", "Worth " + item.Key.Value / 2f * item.Value);
                }
                else {
                    builder.AddAttribute(27, "title", "Worth " + item.Key.Value / 2f * item.Value + "(" + item.Key.Value / 2f + " each)");
                }

                // Stackable items show their count as a single stack; others show the bare count.
                if (item.Key.IsStackable) {
                    builder.AddContent(28, "1 Stack of " + item.Value);
                }
                else builder.AddContent(28, item.Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // The Use/Cancel choice depends on the global GameState.isUsing, not on which item
                // is in use, so while any use is active every usable item shows Cancel.
                if (item.Key.IsUsable) {
                    builder.OpenElement(29, "div");
                    builder.AddAttribute(30, "class", "buddy-mid");
                    builder.OpenElement(31, "td");
                    builder.AddAttribute(32, "colspan", "4");
                    builder.AddAttribute(33, "style", "text-align:right;float:right");
                    builder.OpenElement(34, "button");
                    builder.AddAttribute(35, "class", "btn btn-primary");
                    // When CanLeave is false the button is disabled, but its onclick is still
                    // attached.
                    if (!GameState.CanLeave()) {
                        builder.AddAttribute(36, "disabled", true);
                        builder.AddAttribute(37, "title", "You can't do that while you are doing what you're doing.");
                    }

                    if (!GameState.isUsing) {
                        builder.AddAttribute(38, "onclick", new Action(() => { Use(item.Key); }));
                        builder.AddContent(39, "Use " + item.Key.ItemName);
                    }
                    else {
                        builder.AddAttribute(40, "onclick", new Action(() => { CancelUse(); }));
                        builder.AddContent(41, "Cancel");
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                
                // Draws one creation button for each usableIDs row whose column 0 equals this
                // item's Id. The row index is passed on so UseButton and Create can find the
                // product in column 1.
                if (usableIDs != null) {
                    for (int i = 0; i < usableIDs.GetLength(0); i++) {
                        if (usableIDs[i, 0] == item.Key.Id) {
                            builder.AddContent(42, UseButton(i, item.Key));
                        }
                    }
                }

                if (item.Key.IsUnpackable) {
                    builder.AddContent(43, UnpackButton(item));
                }

                if (item.Key.IsEdible) {
                    builder.AddContent(44, EatButton(item.Key));
                }

                if (item.Key.IsEquipable) {
                    builder.AddContent(45, EquipButtons(item));
                }

                if (item.Key.IsArrow) {
                    builder.AddContent(46, ArrowInfo(item));
                }

                // The bank and sell sections depend on GameState switches rather than item flags,
                // so they appear on every row while those switches are set. Items with Id 0 never
                // get sell buttons.
                if (GameState.canBank) {
                    builder.AddContent(47, BankButtons(item));
                }

                if (GameState.canSell && item.Key.Id != 0) {
                    builder.AddContent(48, SellButtons(item));
                }
            };
        }

        /// <summary>
        /// Shows only damage for arrows; with Damage 0 the cell is rendered empty.
        /// </summary>
        private RenderFragment ArrowInfo(KeyValuePair<GameItem, int> item) {
            return builder => {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "buddy-mid");
                builder.OpenElement(2, "td");
                string itemInfoString = "";
                if (item.Key.Damage > 0) itemInfoString += "Damage: " + item.Key.Damage;
                builder.AddContent(3, itemInfoString);
                builder.CloseElement();
                builder.CloseElement();
            };
        }

        /// <summary>
        /// Unpack button, labelled with UnpackString and wired to UnpackItem. Space is checked
        /// before the lock, so when both apply, the title gives the space message.
        /// </summary>
        private RenderFragment UnpackButton(KeyValuePair<GameItem, int> item) {
            return builder => {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "buddy-mid");
                builder.OpenElement(2, "td");
                builder.AddAttribute(3, "colspan", "4");
                builder.AddAttribute(4, "style", "text-align:right; float:right");
                builder.OpenElement(5, "button");
                builder.AddAttribute(6, "class", "btn btn-primary");
                builder.AddAttribute(7, "onclick", new Action(() => { UnpackItem(item.Key); }));
                // Disabled when free spaces are fewer than the number of UnpackIDs, unless there
                // is exactly one unpack ID and the packed item is not stackable. Example: three
                // IDs with two free spaces disables it; one ID on a non-stackable item stays
                // enabled even with no free space.
                if (GameState.GetPlayerInventory().GetAvailableSpaces() < item.Key.UnpackIDs.Length &&
                    (item.Key.UnpackIDs.Length != 1 || item.Key.IsStackable)) {
                    builder.AddAttribute(8, "disabled", true);
                    builder.AddAttribute(9, "title", "You don't have enough free inventory space.");
                }
                else if (item.Key.IsLocked) {
                    builder.AddAttribute(8, "disabled", true);
                    builder.AddAttribute(9, "title", "This item is locked. Click the lock by the name to unlock it.");
                }
                builder.AddContent(10, item.Key.UnpackString);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            };
        }

        /// <summary>
        /// Shows combat and gathering stats together with an Equip or Unequip button.
        /// </summary>
        private RenderFragment EquipButtons(KeyValuePair<GameItem, int> item) {
            return builder => {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "style", "width:100%");
                // DPS treats AttackSpeed as milliseconds per attack. Example: Damage 10 at 2000 ms
                // gives 10 / 2 = 5. AttackSpeed 0 skips the tooltip instead of dividing by zero.
                if (item.Key.AttackSpeed != 0) {
                    builder.AddAttribute(2, "title", "DPS: " + item.Key.Damage / (item.Key.AttackSpeed / 1000f));
                }
                builder.AddAttribute(3, "class", "buddy-mid");
                builder.OpenElement(4, "td");
                builder.AddAttribute(4, "colspan", "3");
                builder.AddAttribute(4, "style", "float:left;position:relative;top:6px");
                // Joins the stats that are present: only positive Damage, Armor and
                // GatherSpeedBonus are written, and a comma goes in only after an earlier part.
                // GatherSpeedBonus is printed times 100, so 0.25 shows as 25%.
                string itemInfoString = "";
                if (item.Key.Damage > 0) itemInfoString += "Damage: " + item.Key.Damage;
                if (item.Key.Armor > 0) {
                    if (item.Key.Damage > 0) {
                        itemInfoString += ", ";
                    }

                    itemInfoString += " Armor: " + item.Key.Armor;
                }

                if (item.Key.GatherSpeedBonus > 0) {
                    if (item.Key.Damage > 0 || item.Key.Armor > 0) {
                        itemInfoString += ", ";
                    }

                    itemInfoString += "Gather Efficiency: " + item.Key.GatherSpeedBonus * 100 + "%";
                }

                builder.AddContent(4, itemInfoString);
                builder.CloseElement();
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "style", "text-align:right; float:right");
                builder.AddAttribute(7, "alight", "right");
                builder.OpenElement(7, "button");
                builder.AddAttribute(8, "class", "btn btn-primary");
                if (item.Key.IsEquipped) {
                    builder.AddAttribute(9, "onclick", new Action(() => { Unequip(item.Key); }));
                    builder.AddContent(10, "Unequip");
                }
                else {
                    builder.AddAttribute(11, "onclick", new Action(() => { Equip(item.Key); }));
                    // Compares the player's level in ActionRequired with RequiredLevel. Items
                    // whose ActionRequired contains "Leatherworking" are never disabled by this
                    // check.
                    if (GameState.GetPlayer().GetLevel(item.Key.ActionRequired) < item.Key.RequiredLevel &&
                        !item.Key.ActionRequired.Contains("Leatherworking")) {
                        builder.AddAttribute(12, "disabled", true);
                        builder.AddAttribute(13, "title",
                            "You don't have the " + item.Key.ActionRequired + " level to equip this item. (" +
                            item.Key.RequiredLevel + ")");
                    }

                    builder.AddContent(14, "Equip");
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            };
        }

        /// <summary>
        /// Deposit buttons for 1, 5 and all. "All" passes Int32.MaxValue, which Deposit clamps to
        /// the count held. Each button is disabled while the item is locked.
        /// </summary>
        private RenderFragment BankButtons(KeyValuePair<GameItem, int> item) {
            return builder => {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "buddy-mid");
                builder.OpenElement(3, "div");
                builder.AddAttribute(4, "style", "text-align:left;float:left;top:10px;position:relative");
                builder.AddContent(4, "Deposit");
                builder.CloseElement();
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "style", "text-align:right");
                builder.AddAttribute(6, "colspan", "3");
                builder.OpenElement(7, "button");
                builder.AddAttribute(8, "class", "btn btn-primary");
                builder.AddAttribute(9, "style", "margin:2px;float:right");
                builder.AddAttribute(10, "onclick", new Action(() => { Deposit(item, 1); }));
                if (item.Key.IsLocked) {
                    builder.AddAttribute(11, "disabled", true);
                    builder.AddAttribute(12, "title", "This item is locked. Click the lock by the name to unlock it.");
                }

                builder.AddContent(13, "1");
                builder.CloseElement();
                builder.OpenElement(14, "button");
                builder.AddAttribute(15, "class", "btn btn-primary");
                builder.AddAttribute(16, "style", "margin:2px;float:right");
                builder.AddAttribute(17, "onclick", new Action(() => { Deposit(item, 5); }));
                if (item.Key.IsLocked) {
                    builder.AddAttribute(18, "disabled", true);
                    builder.AddAttribute(19, "title", "This item is locked. Click the lock by the name to unlock it.");
                }

                builder.AddContent(20, "5");
                builder.CloseElement();
                builder.OpenElement(21, "button");
                builder.AddAttribute(22, "class", "btn btn-primary");
                builder.AddAttribute(23, "style", "margin:2px;float:right");
                builder.AddAttribute(24, "onclick", new Action(() => { Deposit(item, Int32.MaxValue); }));
                if (item.Key.IsLocked) {
                    builder.AddAttribute(25, "disabled", true);
                    builder.AddAttribute(26, "title", "This item is locked. Click the lock by the name to unlock it.");
                }

                builder.AddContent(27, "All");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            };
        }

        /// <summary>
        /// Sell buttons for 1, 5, sellAmount and all, plus a per-each price label.
        /// </summary>
        private RenderFragment SellButtons(KeyValuePair<GameItem, int> item) {
            return builder => {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "buddy-mid");
                builder.OpenElement(2, "td");
                builder.AddAttribute(3, "style", "float:left;line-height:40px");
                // The label rounds half the Value with Math.Round, which rounds halves to even:
                // Value 15 shows 8 and Value 5 shows 2. Sell pays its own truncated total instead.
                builder.AddContent(4, "Sell for " + Math.Round(item.Key.Value / 2f) + " each");
                builder.CloseElement();
                builder.OpenElement(5, "td");
                builder.AddAttribute(6, "colspan", "4");
                builder.AddAttribute(7, "style", "text-align:right; float:right");
                builder.OpenElement(8, "button");
                builder.AddAttribute(9, "class", "btn btn-primary");
                builder.AddAttribute(10, "style", "margin:3px;");
                builder.AddAttribute(11, "onclick", new Action(() => { Sell(item, 1); }));
                // A partial sale of a stack is disabled when the inventory has no free space and
                // holds no coins. Example: 3 held with the 1 button, zero free spaces and zero
                // coins disables it. Selling the whole stack, where the count is not greater than
                // the amount, stays enabled.
                if (item.Key.IsStackable && item.Value > 1 && GameState.GetPlayerInventory().GetAvailableSpaces() == 0 &&
                    GameState.GetPlayerInventory().GetCoins() == 0) {
                    builder.AddAttribute(12, "disabled", true);
                    builder.AddAttribute(13, "title",
                        "You don't have inventory space for the coins you would receive.");
                }
                else if (item.Key.IsLocked) {
                    builder.AddAttribute(12, "disabled", true);
                    builder.AddAttribute(13, "title", "This item is locked. Click the lock by the name to unlock it.");
                }

                builder.AddContent(14, "1");
                builder.CloseElement();
                builder.OpenElement(15, "button");
                builder.AddAttribute(16, "class", "btn btn-primary");
                builder.AddAttribute(17, "style", "margin:3px");
                builder.AddAttribute(18, "onclick", new Action(() => { Sell(item, 5); }));
                if (item.Key.IsStackable && item.Value > 5 && GameState.GetPlayerInventory().GetAvailableSpaces() == 0 &&
                    GameState.GetPlayerInventory().GetCoins() == 0) {
                    builder.AddAttribute(19, "disabled", true);
                    builder.AddAttribute(20, "title",
                        "You don't have inventory space for the coins you would receive.");
                }
                else if (item.Key.IsLocked) {
                    builder.AddAttribute(19, "disabled", true);
                    builder.AddAttribute(20, "title", "This item is locked. Click the lock by the name to unlock it.");
                }

                builder.AddContent(21, "5");
                builder.CloseElement();
                builder.OpenElement(22, "button");
                builder.AddAttribute(23, "class", "btn btn-primary");
                builder.AddAttribute(24, "style", "margin:3px");
                builder.AddAttribute(25, "onclick", new Action(() => { Sell(item, sellAmount); }));
                // The custom button also disables negative amounts. The lock check follows as a
                // separate if, so for a locked item the lock title is applied after either of the
                // other reasons.
                if ((item.Key.IsStackable && item.Value > sellAmount &&
                     GameState.GetPlayerInventory().GetAvailableSpaces() == 0 &&
                     GameState.GetPlayerInventory().GetCoins() == 0) || sellAmount < 0) {
                    builder.AddAttribute(26, "disabled", true);
                    if (sellAmount < 0) {
                        builder.AddAttribute(27, "title",
                            "You can't sell a negative amount of something.");
                    }
                    else {
                        builder.AddAttribute(27, "title",
                            "You don't have inventory space for the coins you would receive.");
                    }
                }

                if (item.Key.IsLocked) {
                    builder.AddAttribute(26, "disabled", true);
                    builder.AddAttribute(27, "title", "This item is locked. Click the lock by the name to unlock it.");
                }

                builder.AddContent(28, sellAmount);
                builder.CloseElement();
                builder.OpenElement(29, "button");
                builder.AddAttribute(30, "class", "btn btn-primary");
                builder.AddAttribute(31, "style", "margin:3px");
                // The "All" button is disabled only by the lock; no space check applies to it.
                builder.AddAttribute(32, "onclick", new Action(() => { Sell(item, Int32.MaxValue); }));
                if (item.Key.IsLocked) {
                    builder.AddAttribute(33, "disabled", true);
                    builder.AddAttribute(34, "title", "This item is locked. Click the lock by the name to unlock it.");
                }

                builder.AddContent(35, "All");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            };
        }

        /// <summary>
        /// Button that makes the item in column 1 of usableIDs row i from the clicked inventory
        /// item. itemsMade is the free space the check requires: MadeOnCreation for a non-stackable
        /// product, 1 for a stackable product not yet held, 0 if one is already held. Example: a
        /// non-stackable product with MadeOnCreation 3 needs 3 free spaces.
        /// </summary>
        private RenderFragment UseButton(int i, GameItem item) {
            return builder => {
                GameItem createdItem = Program.itemDatabase.GetItemByID(usableIDs[i, 1]);
                int itemsMade = createdItem.MadeOnCreation;
                if (createdItem.IsStackable) {
                    itemsMade = 1;
                    if (GameState.GetPlayerInventory().HasItem(createdItem)) {
                        itemsMade = 0;
                    }
                }

                builder.OpenElement(0, "div");
                builder.AddAttribute(0, "class", "buddy-mid");
                builder.OpenElement(1, "td");
                builder.AddAttribute(2, "colspan", "4");
                builder.AddAttribute(3, "style", "float:right");
                builder.OpenElement(4, "button");
                builder.AddAttribute(5, "class", "btn btn-primary");
                builder.AddAttribute(6, "onclick", new Action(() => { Create(item, i); }));
                // Disabling reasons are tried in order, and only the first match sets the title:
                // level, an ongoing gathering, hunting or smithing activity, lock, ingredient
                // count, then space. Only the first IngredientIDs entry is compared with
                // AmountOfIngredientsToCreate; needing 3 while holding 2 disables the button.
                if (!GameState.GetPlayer().HasRequiredLevel(createdItem)) {
                    builder.AddAttribute(7, "disabled", true);
                    builder.AddAttribute(8, "title",
                        "You lack the " + createdItem.ActionRequired + " level to do this. (" +
                        createdItem.RequiredLevel + ")");
                }
                else if (GameState.isGathering || GameState.isHunting || GameState.isSmithing) {
                    builder.AddAttribute(9, "disabled", true);
                    builder.AddAttribute(10, "title", "You can't make things while doing what you're doing.");
                }
                else if (item.IsLocked) {
                    builder.AddAttribute(9, "disabled", true);
                    builder.AddAttribute(10, "title", "This item is locked. Click the lock by the name to unlock it.");
                }
                else if (createdItem.IngredientIDs != null &&
                         createdItem.AmountOfIngredientsToCreate >
                         GameState.GetPlayerInventory()
                             .GetAmountOfItem(
                                 Program.itemDatabase.GetItemByID(createdItem.IngredientIDs[0]))) {
                    builder.AddAttribute(9, "disabled", true);
                    builder.AddAttribute(10, "title",
                        "You don't have enough " +
                        Program.itemDatabase.GetItemByID(createdItem.IngredientIDs[0]).ItemName + ".(" +
                        createdItem.AmountOfIngredientsToCreate + ")");
                }
                else if (GameState.GetPlayerInventory().GetAvailableSpaces() < itemsMade) {
                    builder.AddAttribute(9, "disabled", true);
                    builder.AddAttribute(10, "title", "You don't have enough inventory space to make " +
                                                      createdItem.ItemName + "(" + itemsMade + ")");
                }

                builder.AddContent(11, createdItem.ItemName);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            };
        }

        /// <summary>
        /// Eat button; disabled while the item is locked, otherwise it calls Eat.
        /// </summary>
        private RenderFragment EatButton(GameItem item) {
            return builder => {
                builder.OpenElement(0, "div");
                builder.AddAttribute(0, "class", "buddy-mid");
                builder.OpenElement(1, "td");
                builder.AddAttribute(2, "colspan", "4");
                builder.AddAttribute(3, "style", "float:right");
                builder.OpenElement(4, "button");
                builder.AddAttribute(5, "class", "btn btn-primary");
                builder.AddAttribute(6, "onclick", new Action(() => { Eat(item); }));
                if (item.IsLocked) {
                    builder.AddAttribute(7, "disabled", true);
                    builder.AddAttribute(8, "title", "This item is locked. Click the lock by the name to unlock it.");
                }

                builder.AddContent(9, "Eat");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            };
        }

        /// <summary>
        /// Stores the quantity for the custom sell button, which shows the new value on the next
        /// render, and returns an empty string.
        /// </summary>
        public string SetSellAmount(int value) {
            sellAmount = value;
            return "";
        }

        /// <summary>
        /// Moves up to amount of the item from the inventory to the bank, after cancelling any
        /// running use, with safeToSave false during the change. Amounts above the count held
        /// shrink to that count, so Int32.MaxValue moves everything. An equipped item is unequipped
        /// before it leaves, and the bank add happens before the inventory removal.
        /// </summary>
        private string Deposit(KeyValuePair<GameItem, int> item, int amount) {
            CancelUse();
            GameState.safeToSave = false;
            if (amount > item.Value) {
                amount = item.Value;
            }

            if (item.Key.IsEquipable && item.Key.IsEquipped) {
                Unequip(item.Key);
            }

            GameState.GetPlayerBank().GetInventory().AddMultipleOfItem(item.Key, amount);
            GameState.GetPlayerInventory().RemoveItems(item.Key, amount);
            GameState.safeToSave = true;
            GameState.UpdateState();
            return "";
        }

        /// <summary>
        /// Sells up to amount: clamps to the count held, does nothing for a negative amount, and
        /// unequips the item if needed. It then removes the items and adds gold.
        /// </summary>
        private string Sell(KeyValuePair<GameItem, int> item, int amount) {
            CancelUse();
            GameState.safeToSave = false;
            if (amount > item.Value) {
                amount = item.Value;
            }

            if (amount < 0) {
                return "";
            }

            if (item.Key.IsEquipable && item.Key.IsEquipped) {
                Unequip(item.Key);
            }

            // Gold is half the Value per item, truncated by the int cast. Example: Value 15 with
            // amount 3 gives 15 * 3 / 2 = 22.5, paid as 22 gold.
            GameState.GetPlayerInventory().RemoveItems(item.Key, amount);
            GameState.GetPlayerInventory().AddMultipleOfItem(Program.itemDatabase.GetGold(),
                (int) (item.Key.Value * amount / 2d));
            GameState.safeToSave = true;
            GameState.UpdateState();
            return "";
        }

        /// <summary>
        /// Flips IsLocked on the shared item object, then publishes the change and rerenders this
        /// component.
        /// </summary>
        public void ToggleLock(GameItem item) {
            item.IsLocked = !item.IsLocked;
            GameState.UpdateState();
            StateHasChanged();
        }

        /// <summary>
        /// The usableIDs table is rebuilt only when a different usable item is chosen, so pressing
        /// Use again for the same item keeps the existing table. Setting isUsing turns every Use
        /// button into Cancel, and LoadItem can then show the creation buttons.
        /// </summary>
        private string Use(GameItem item) {
            if (currentUsedItem != item && item.IsUsable) {
                usableIDs = item.UsableIDs.To2DArray<int>();
                currentUsedItem = item;
            }

            GameState.isUsing = true;
            GameState.UpdateState();
            StateHasChanged();
            return "";
        }

        /// <summary>
        /// Stops any use in progress: disposes the repeating create timer if present, clears the
        /// current item and usableIDs, turns isUsing off and restores safeToSave. Deposit, Sell,
        /// Eat, UnpackItem, Equip and Unequip call it first, so a running creation loop stops
        /// before they change the inventory.
        /// </summary>
        private string CancelUse() {
            if (GameState.createRepeatTimer != null) {
                GameState.createRepeatTimer.Dispose();
            }

            currentUsedItem = null;
            GameState.isUsing = false;
            usableIDs = null;
            GameState.safeToSave = true;
            GameState.UpdateState();
            StateHasChanged();
            return "";
        }

        /// <summary>
        /// Eating replaces any active buff. EndBoostTimer clears the previous boost and timer,
        /// SetBuffItem records the new item, and its BuffAmount is written to the Boost of its
        /// BuffedSkill.
        /// </summary>
        public void Eat(GameItem item) {
            CancelUse();
            EndBoostTimer();
            GameState.SetBuffItem(item);
            GameState.GetPlayer().GetSkill(GameState.currentBuffItem.BuffedSkill).Boost =
                GameState.currentBuffItem.BuffAmount;
            // Fires once a second, after a one-second delay, on a timer thread. Each tick counts
            // buffSecondsLeft down, heals HealAmount capped at MaxHP and grants that much HP
            // experience; 45 HP with MaxHP 50 and HealAmount 10 gives 50. At zero the boost is
            // reset and the timer ends.
            GameState.foodTimer = new Timer(_ => {
                GameState.buffSecondsLeft--;
                GameState.GetPlayer().CurrentHP = Math.Min(GameState.GetPlayer().CurrentHP + GameState.currentBuffItem.HealAmount,
                    GameState.GetPlayer().MaxHP);
                GameState.GetPlayer()
                    .GainExperience("HP", GameState.currentBuffItem.HealAmount);
                if (GameState.buffSecondsLeft <= 0) {
                    GameState.GetPlayer().GetSkill(GameState.currentBuffItem.BuffedSkill).Boost = 0;
                    MessageManager.AddMessage("Your buff has expired.");
                    EndBoostTimer();
                }

                GameState.UpdateState();
                StateHasChanged();
            }, null, 1000, 1000);
            // The eaten item is removed only after the timer has started, with safeToSave false
            // just around the removal.
            GameState.safeToSave = false;
            MessageManager.AddMessage("You eat a " + item.ItemName + " healing " + item.HealAmount +
                                      " and  boosting your " + item.BuffedSkill + " by " + item.BuffAmount + ".");
            GameState.GetPlayerInventory().RemoveOneOfItem(item);
            GameState.safeToSave = true;
            GameState.UpdateState();
            StateHasChanged();
        }

        /// <summary>
        /// Opens one packed item into its contents. The space check uses the stackability of the
        /// first content item: too few free spaces aborts unless there is a single content ID and
        /// that item is stackable. Example: three IDs with two free spaces returns without changes.
        /// </summary>
        private string UnpackItem(GameItem item) {
            CancelUse();
            int itemCreateAmount = item.UnpackIDs.Length;
            GameState.safeToSave = false;
            if (GameState.GetPlayerInventory().GetAvailableSpaces() < itemCreateAmount) {
                if (itemCreateAmount != 1 || !Program.itemDatabase.GetItemByID(item.UnpackIDs[0]).IsStackable) {
                    GameState.safeToSave = true;
                    return "";
                }
            }

            // One packed item is removed, then each unpack ID receives max(1, MadeOnCreation)
            // copies, where MadeOnCreation is read from the packed item, not from the content.
            GameState.GetPlayerInventory().RemoveOneOfItem(item);
            foreach (var id in item.UnpackIDs) {
                GameState.GetPlayerInventory()
                    .AddMultipleOfItem(Program.itemDatabase.GetItemByID(id),
                        Math.Max(1, item.MadeOnCreation));
            }

            GameState.safeToSave = true;
            GameState.UpdateState();
            StateHasChanged();
            return "";
        }

        /// <summary>
        /// Starts a repeating creation loop for usableIDs row usableIndex, replacing any existing
        /// loop. Each tick consumes itemUsed (the clicked inventory item), adds the product, gives
        /// experience and a message, and stops through CancelUse when an input runs out or the
        /// product does not fit. usableIDs must be non-null, because both the setup and every tick
        /// read it.
        /// </summary>
        private string Create(GameItem itemUsed, int usableIndex) {
            if (GameState.createRepeatTimer != null) {
                GameState.createRepeatTimer.Dispose();
                GameState.createRepeatTimer = null;
            }

            // Timing comes from the product's GatherSpeed. The first tick comes after (500 +
            // GatherSpeed / 2) ms and later ticks every (1000 + GatherSpeed) ms, both scaled by
            // the player's gather speed for the used item's ActionRequired. Example: GatherSpeed
            // 2000 with factor 1 gives 1500 ms, then 3000 ms. GatherSpeed / 2 is integer division.
            int gatherSpeed =
                Program.itemDatabase.GetItemByID(usableIDs[usableIndex, 1]).GatherSpeed;
            GameState.createRepeatTimer = new Timer(_ => {
                GameItem item = Program.itemDatabase.GetItemByID(usableIDs[usableIndex, 1]);
                GameState.safeToSave = false;
                // A product with no ingredient count consumes one itemUsed per tick and yields
                // max(MadeOnCreation, 1) copies.
                if (item.AmountOfIngredientsToCreate == 0) {
                    if (GameState.GetPlayerInventory().RemoveOneOfItem(itemUsed)) {
                        int amountCreated = Math.Max(item.MadeOnCreation, 1);
                        // If the product does not fit, the consumed item is returned with
                        // AddMultipleOfItemUnlimited and the loop ends, so a full inventory stops
                        // creation without losing the input.
                        if (!GameState.GetPlayerInventory().AddMultipleOfItem(item, amountCreated)) {
                            GameState.GetPlayerInventory().AddMultipleOfItemUnlimited(itemUsed, 1);
                            CancelUse();
                            return;
                        }

                        MessageManager.AddMessage(item.GatherString);
                        GameState.GetPlayer().GainExperience(item.ExperienceGained);
                        // A DestroyOnUse tool is used up one per successful tick, and the loop
                        // stops when none remain.
                        if (currentUsedItem.DestroyOnUse) {
                            GameState.GetPlayerInventory().RemoveOneOfItem(currentUsedItem);
                            if (!GameState.GetPlayerInventory().HasItem(currentUsedItem)) {
                                MessageManager.AddMessage("You have run out of " +
                                                          currentUsedItem.ItemName + ".");
                                CancelUse();
                            }
                        }

                        if (!GameState.GetPlayerInventory().HasItem(itemUsed)) {
                            MessageManager.AddMessage("You have run out of " +
                                                      itemUsed.ItemName + ".");
                            CancelUse();
                        }
                    }
                }
                else {
                    // Ingredient recipes remove AmountOfIngredientsToCreate of itemUsed and add a
                    // single product; a failed add refunds that same amount and stops.
                    GameState.GetPlayerInventory().RemoveItems(itemUsed, item.AmountOfIngredientsToCreate);

                    if (!GameState.GetPlayerInventory().AddItem(item)) {
                        GameState.GetPlayerInventory().AddMultipleOfItemUnlimited(itemUsed, item.AmountOfIngredientsToCreate);
                        CancelUse();
                        return;
                    }
                    MessageManager.AddMessage(item.GatherString);
                    GameState.GetPlayer().GainExperience(item.ExperienceGained);
                    if (currentUsedItem.DestroyOnUse) {
                        GameState.GetPlayerInventory().RemoveOneOfItem(currentUsedItem);
                        if (!GameState.GetPlayerInventory().HasItem(currentUsedItem)) {
                            MessageManager.AddMessage("You have run out of " +
                                                      currentUsedItem.ItemName + ".");
                            CancelUse();
                        }
                    }

                    // Stops when fewer ingredients remain than one more product needs, e.g. 2 left
                    // when 3 are required.
                    if (!GameState.GetPlayerInventory().HasItem(itemUsed) || GameState.GetPlayerInventory().GetAmountOfItem(itemUsed) < item.AmountOfIngredientsToCreate) {
                        MessageManager.AddMessage("You have run out of " +
                                                  itemUsed.ItemName + ".");
                        CancelUse();
                    }
                }

                // Reached only when the tick has no early return; both early returns call
                // CancelUse, which restores safeToSave.
                GameState.safeToSave = true;
                GameState.UpdateState();
                StateHasChanged();
            }, null, (int) ((500 + gatherSpeed / 2) * GameState.GetPlayer().GetGatherSpeed(currentUsedItem.ActionRequired)),
                (int) ((1000 + gatherSpeed) * GameState.GetPlayer().GetGatherSpeed(currentUsedItem.ActionRequired)));
            return "";
        }

        /// <summary>
        /// Equips after cancelling any use. An existing attack timer is rescheduled to the new
        /// weapon attack speed, so the next attack follows the new interval.
        /// </summary>
        public void Equip(GameItem item) {
            CancelUse();
            GameState.GetPlayer().EquipItem(item);
            if (GameState.attackTimer != null) {
                GameState.attackTimer.Change(GameState.GetPlayer().GetWeaponAttackSpeed(),
                    GameState.GetPlayer().GetWeaponAttackSpeed());
            }

            GameState.UpdateState();
            StateHasChanged();
        }

        /// <summary>
        /// Mirror of Equip: unequips and reschedules any attack timer to the resulting weapon
        /// speed. Deposit and Sell also call it before an equipped item leaves the inventory.
        /// </summary>
        public void Unequip(GameItem item) {
            CancelUse();
            GameState.GetPlayer().UnequipItem(item);
            if (GameState.attackTimer != null) {
                GameState.attackTimer.Change(GameState.GetPlayer().GetWeaponAttackSpeed(),
                    GameState.GetPlayer().GetWeaponAttackSpeed());
            }

            GameState.UpdateState();
            StateHasChanged();
        }

        /// <summary>
        /// Does nothing when no food timer exists. Otherwise it resets the current buff skill's
        /// Boost, disposes the timer and clears it, so Eat can start a new one. Called from Eat and
        /// from the timer's own final tick.
        /// </summary>
        private void EndBoostTimer() {
            if (GameState.foodTimer != null) {
                GameState.GetPlayer().GetSkill(GameState.currentBuffItem.BuffedSkill).Boost = 0;
                GameState.foodTimer.Dispose();
                GameState.foodTimer = null;
                GameState.UpdateState();
                StateHasChanged();
            }
        }

        /// <summary>
        /// Passes the captured tbody reference to a JavaScript function on the page, so it needs a
        /// finished render for inventoryRef to point at the element.
        /// </summary>
        public async void MakeSortable() {
            await JSRuntime.InvokeAsync<object>("kongregateFunctions.createSortableList", inventoryRef);
            Console.WriteLine("nothing");
        }

        /// <summary>
        /// Writes the kind of the first dragged data item to the console.
        /// </summary>
        private void TestOnDrag(DragEventArgs uIDragEvent) {
            Console.WriteLine(uIDragEvent.DataTransfer.Items[0].Kind);
        }
        
        /// <summary>
        /// Subscribes to GameState changes, so updates made elsewhere, including timer callbacks,
        /// rerender this component.
        /// </summary>
        protected override void OnInitialized() {
            GameState.StateChanged += OnGameStateChanged;
        }

        protected override void OnAfterRender(bool firstRender) {
            
        }

        /// <summary>
        /// Removes the subscription added in OnInitialized, so the shared GameState no longer calls
        /// into this component.
        /// </summary>
        public void Dispose() {
            GameState.StateChanged -= OnGameStateChanged;
        }

        /// <summary>
        /// Rerenders whenever GameState raises StateChanged.
        /// </summary>
        private void OnGameStateChanged(object sender, EventArgs e) {
            StateHasChanged();
        }


    }
}
