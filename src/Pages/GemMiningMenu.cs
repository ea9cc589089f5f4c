/*
 * Lets the player search for a gem vein and then mine it on a repeating timer, while a suitable
 * active follower can haul mined gems to the bank on a second timer. SearchForNewVein starts a
 * one-second countdown, and after ten ticks it picks a random gem name and a matching reward as
 * currentVein. MineGems then starts GameState.gatherTimer, whose ticks run Mine to add a drawn
 * item and GetNextItem to reschedule with a fresh delay. The timers live on the shared GameState
 * so the buttons can read them, and the private stopMining flag is checked by every timer callback
 * before it does any work. Because work happens in timer callbacks rather than UI events, each
 * change is pushed out through GameState.UpdateState and StateHasChanged.
 */
#pragma warning disable 1591

namespace Quepland.Pages
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.JSInterop;
    using Blazored.LocalStorage;
    using System;
    using System.Net.Http;
    using System.Collections.Generic;
    [Route("/{thisArea}/GemMining/")]
    [Layout(typeof(Quepland.Shared.MainLayout))]
    public class GemMiningMenu : ComponentBase, IDisposable
    {
        Area area;
        /// <summary>
        /// Set by GetNextItem to the item whose GatherSpeed decides the next tick delay. Mine draws
        /// the item it actually adds again, separately.
        /// </summary>
        GameItem nextItem = null;
        /// <summary>
        /// A single static generator is shared by every instance, for both gem and vein choices.
        /// </summary>
        private static Random rand = new Random();
        /// <summary>
        /// Null until the first search finishes. While it is null, the mine button is disabled.
        /// </summary>
        Reward currentVein = null;
        int timeSpentMining = 0;
        /// <summary>
        /// Seconds left in a vein search. It starts at 10 and is shown in the "Searching..." line.
        /// </summary>
        int timeRemaining = 0;
        DateTime lastGemTime;
        bool isAutoCollecting = false;
        /// <summary>
        /// FindVein keeps rewards whose Name contains the chosen string. Each entry here therefore
        /// needs at least one matching reward, because rand.Next(0) returns 0 and indexing an empty
        /// list throws.
        /// </summary>
        string[] gems = new string[]{"Emerald", "Topaz", "Chrysoberyl", "Sapphire", "Ruby", "Diamond" };
        bool GemPeakMessageSent = false;
        int timeToCenter = 20 * 60;

        [Inject] private MessageManager MessageManager { get; set; }

        [Inject] private GameState GameState { get; set; }

        [Inject] private HttpClient Http { get; set; }

        /// <summary>
        /// Bound from the first URL segment of the route, for example "Forest" for
        /// "/Forest/GemMining/".
        /// </summary>
        [Parameter] public string thisArea { get; set; }

        /// <summary>
        /// Set to true by StopGathering and reset to false by MineGems and SearchForNewVein. While
        /// it is true, the mine button stays disabled and the timer callbacks do nothing.
        /// </summary>
        private bool stopMining = false;

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            // The whole page comes from the fragment LoadMenu returns, added as one content item
            // at sequence 0.
            builder.AddContent(0,LoadMenu());
        }

        private RenderFragment LoadMenu() => (__builder) => {
                __builder.OpenElement(1, "p");
            __builder.OpenElement(2, "button");
            __builder.AddAttribute(3, "class", "btn btn-primary");
            __builder.AddAttribute(4, "style", "");

                // The first button takes one of three states. When nothing is gathering or
                // auto-collecting and the Mining action is enabled, it is a mine button. When
                // Mining is not enabled, it is disabled. Otherwise a timer is running and the
                // button becomes Stop.
                if (GameState.gatherTimer == null && GameState.GetPlayerInventory().ActionIsEnabled("Mining") && GameState.autoCollectTimer == null)
                {
                        // A stopped vein cannot be resumed: once stopMining is true, the button
                        // stays disabled until a new search resets the flag.
                        if (currentVein == null || GameState.miningVeinSearchTimer != null) {
                            __builder.AddAttribute(6,"disabled", true);
                            __builder.AddAttribute(7,"title", "You need to find a vein first.");
                            __builder.AddContent(8,"Mine For Gems");
                        }
                        else if (stopMining == false) {
                        __builder.AddAttribute(5,"onclick",() => MineGems());
                        __builder.AddContent(8,"Mine " +currentVein.Name);
                        }
                        else {
                            __builder.AddAttribute(6,"disabled", true);
                            __builder.AddAttribute(7,"title", "You need to find a new vein first.");
                            __builder.AddContent(8,"Mine For Gems");
                        }
                } else if (!GameState.GetPlayerInventory().ActionIsEnabled("Mining")) {
                        __builder.AddAttribute(6,"disabled", true);
                        __builder.AddAttribute(7,"title", "You don't have a pickaxe equipped.");
                        if (currentVein != null) {
                        __builder.AddContent(8,"Mine " + currentVein.Name);
                        } else {
                        __builder.AddContent(8,"Mine For Gems");
                        }
                } else {
                   // This branch is reached only when Mining is enabled and a gather or
                   // auto-collect timer exists.
                   __builder.AddAttribute(9,"onclick",() => StopGathering());
                    __builder.AddContent(10, "Stop");
                }

            __builder.CloseElement();
            __builder.CloseElement();

            __builder.OpenElement(11, "p");
            __builder.OpenElement(12, "button");
            __builder.AddAttribute(13, "class", "btn btn-primary");
            __builder.AddAttribute(14, "style", "");
                    // Searching is blocked while a search timer runs or while
                    // GameState.isGathering is set.
                    if (GameState.miningVeinSearchTimer != null || GameState.isGathering == true) {
                        __builder.AddAttribute(15, "disabled", true);
                    }
            __builder.AddAttribute(16, "onclick", () => SearchForNewVein());
            __builder.AddContent(17, "Search for new vein");
            __builder.CloseElement();

            // The countdown line appears only while the search timer exists, and SearchForNewVein
            // sets the timer to null when it finishes.
            if (GameState.miningVeinSearchTimer != null) {
                    __builder.OpenElement(18, "div");
                    __builder.AddContent(19, "Searching... " + timeRemaining + " seconds remaining");
                    __builder.CloseElement();
            }

             __builder.CloseElement();
        };


        private void MineGems()
        {
            // StopGathering sets stopMining to true, so the flag must be cleared after it.
            // Reversing these two lines would leave Mine and AutoCollect doing nothing.
            StopGathering();
            GameState.StopActions();
            stopMining = false;
            GameItem item = Program.itemDatabase.GetItemByID(Extensions.GetRandomReward(currentVein));
            GameState.isGathering = true;

            // An auto-collect timer starts only when a follower is active and passes
            // FollowerCanAutoCollect for Mining. Its due time and period both equal the follower's
            // AutoCollectSpeed in milliseconds.
            if (GameState.GetPlayer().activeFollower != null && Extensions.FollowerCanAutoCollect(GameState.GetPlayer().activeFollower, "Mining", 125))
            {
                isAutoCollecting = true;
                MessageManager.AddMessage(GameState.GetPlayer().activeFollower.Name + " lowers into a good stance for hauling your gems.");
                GameState.autoCollectTimer = new System.Threading.Timer((_) =>
                {
                    AutoCollect();
                }, null, GameState.GetPlayer().activeFollower.AutoCollectSpeed, GameState.GetPlayer().activeFollower.AutoCollectSpeed);
            }
            else if (GameState.GetPlayer().activeFollower != null && !Extensions.FollowerCanAutoCollect(GameState.GetPlayer().activeFollower, "Mining", 125))
            {
                MessageManager.AddMessage(GameState.GetPlayer().activeFollower.Name + " cannot collect gems for you.");
            }

            // The first tick fires after 10000 ms times the gather-speed multiplier, for example
            // 8000 ms at 0.8. After each successful mine, GetNextItem replaces both the due time
            // and the period.
            GameState.gatherTimer = new System.Threading.Timer((_) =>
            {
                Mine();
                GameState.UpdateState();

            }, null, (int)(10000 * GameState.GetPlayer().GetGatherSpeed("Mining")), (int)(10000 * GameState.GetPlayer().GetGatherSpeed("Mining")));

            GameState.UpdateState();

        }

        public void AutoCollect()
        {
            if(stopMining || GameState.GetPlayer().activeFollower == null){
                return;
            }
            // currentAmount keeps the total hauled at or below MaxCarry. For example, with
            // MaxCarry 10, 6 Ruby and 7 Topaz, the follower takes 6 Ruby and then Math.Min(7, 4) =
            // 4 Topaz, and any later stacks get 0.
            int currentAmount = 0;
            // Amounts are collected first and moved in a second pass, so the inventory is not
            // changed while it is being enumerated.
            Dictionary<GameItem, int> itemsToRemove = new Dictionary<GameItem, int>();
            foreach (KeyValuePair<GameItem, int> entry in GameState.GetPlayerInventory().GetItems())
            {
                // Only non-equipable items tied to the Mining action count, so a tool used for
                // mining is never hauled away.
                if (entry.Key.ActionRequired != null && entry.Key.ActionRequired == "Mining" && entry.Key.IsEquipable == false)
                {
                    int amountToRemove = Math.Min(entry.Value, GameState.GetPlayer().activeFollower.MaxCarry - currentAmount);
                    itemsToRemove[entry.Key] = amountToRemove;
                    currentAmount += amountToRemove;
                }
                if (currentAmount >= GameState.GetPlayer().activeFollower.MaxCarry)
                {
                    StateHasChanged();
                    GameState.UpdateState();
                }
            }

            // Each counted amount is removed from the player's inventory and added to the bank, in
            // the same order.
            foreach (KeyValuePair<GameItem, int> entry in itemsToRemove)
            {
                GameState.GetPlayerInventory().RemoveItems(entry.Key, entry.Value);
                GameState.GetPlayerBank().GetInventory().AddMultipleOfItem(entry.Key, entry.Value);
            }

            // This message is sent on every tick, even when no gems were carried.
            MessageManager.AddMessage(GameState.GetPlayer().activeFollower.Name + " takes as many gems as they can back to the bank.");
            StateHasChanged();
            GameState.UpdateState();
        }

        void Mine()
        {
            if (stopMining == false) {
                GameItem item = Program.itemDatabase.GetItemByID(Extensions.GetRandomReward(currentVein));
                // A drawn item above the player's Mining level is lost with a message, but mining
                // still continues through GetNextItem.
                if (GameState.GetPlayer().GetLevel("Mining") >= item.RequiredLevel) {
                // A false return from AddItem means there is no room. Actions then stop and
                // GetNextItem is not called, so the timer is not rescheduled.
                if (GameState.GetPlayerInventory().AddItem(item)) {

                    // Experience is granted only when the item's ExperienceGained mentions Mining.
                    if (item.ExperienceGained != null && item.ExperienceGained.Contains("Mining")) {
                        GameState.GetPlayer().GainExperience(item.ExperienceGained);
                    }
                    lastGemTime = DateTime.UtcNow;
                    MessageManager.AddMessage(item.GatherString);
                    GetNextItem();
                } else {
                    MessageManager.AddMessage($"You don't have any inventory space to mine anymore.");
                    GameState.StopActions();
                    GameState.UpdateState();
                }
                } else {
                    MessageManager.AddMessage($"You tried to mine a " + item.ItemName + " but accidentally smashed it to bits!");
                    GetNextItem();
                }
            }
            GameState.UpdateState();
        }

        void GetNextItem()
        {
            // This check stops gathering when the vein is gone, the timer was cleared, or a stop
            // was requested, so a tick that races with StopGathering never reschedules.
            if(currentVein == null || GameState.gatherTimer == null || stopMining == true){
                StopGathering();
                return;
            }

            nextItem = Program.itemDatabase.GetItemByID(Extensions.GetRandomReward(currentVein));
            // The delay is drawn by GetGaussianRandomInt from the next item's GatherSpeed and half
            // of it, then scaled by the player's multiplier and raised to at least 50 ms. For
            // example, 4000 at 0.5 gives 2000, and a draw of 60 at 0.5 gives 30, which becomes 50.
            int gatherDelay = Extensions.GetGaussianRandomInt(nextItem.GatherSpeed, nextItem.GatherSpeed/2);
            int newDelay = Math.Max((int)(gatherDelay * GameState.GetPlayer().GetGatherSpeed("Mining")),50);
            // Change resets both the due time and the period, so each tick uses the newly drawn
            // delay.
            GameState.gatherTimer.Change( newDelay, newDelay);
            GameState.UpdateState();
        }

        void SearchForNewVein() {
            // Any mining on the old vein stops before the ten one-second search ticks begin.
            StopGathering();
            timeRemaining = 10;
            stopMining = false;
            MessageManager.AddMessage("You begin looking for a new vein to mine.");
            GameState.miningVeinSearchTimer = new System.Threading.Timer((_) =>
            {
                // At zero the vein is chosen and the timer is disposed and set to null, which
                // re-enables the buttons that check for it.
                timeRemaining--;
                if(timeRemaining <= 0) {
                    currentVein = FindVein(GetGem());
                    timeSpentMining = 0;
                    MessageManager.AddMessage("You found a " + currentVein.Name + ".");
                    GameState.UpdateState();
                    GameState.miningVeinSearchTimer.Dispose();
                    GameState.miningVeinSearchTimer = null;
                }
                GameState.UpdateState();

            }, null, 1000, 1000);
            GameState.UpdateState();
        }

        string GetGem() {
            // Each name in gems is equally likely.
            return gems[rand.Next(gems.Length)];
        }

        Reward FindVein(string gem) {
            List<Reward> rewards = new List<Reward>();
            foreach(Reward reward in Program.itemDatabase.GetRewards()) {
                // The match is a substring test, so any reward whose Name contains the gem word
                // counts as a vein of that gem.
                if (reward.Name.Contains(gem)) {
                    rewards.Add(reward);
                }
            }
            return rewards[rand.Next(rewards.Count)];
        }

        private void StopGathering()
        {
            // The flag is set before StopActions so that a timer callback already running sees the
            // stop and returns.
            stopMining = true;
            if (GameState.GetPlayerInventory().GetAvailableSpaces() == 0)
            {
                MessageManager.AddMessage("Your inventory is full.");
            }
            GameState.StopActions();
            GemPeakMessageSent = false;
            GameState.safeToSave = true;
            GameState.UpdateState();
            StateHasChanged();
        }

        public void SetArea(string areaURL)
        {
            // Looks up the area for the given URL segment, then redraws this component and
            // notifies the shared state.
            this.area = Program.areaManager.GetAreaByURL(areaURL);
            StateHasChanged();
            GameState.UpdateState();
        }

        protected override void OnInitialized()
        {
            // Set up a handler for state changes (e.g., from the menus Blazor components)
            GameState.StateChanged += OnGameStateChanged;
            StateHasChanged();
        }

        void IDisposable.Dispose()
        {
            // Removing the handler keeps later state changes from calling back into a disposed
            // page.
            GameState.StateChanged -= OnGameStateChanged;
        }

        void OnGameStateChanged(object sender, EventArgs e)
        {
            // Any state change, including ones raised from timer callbacks, redraws the menu.
            StateHasChanged();
        }
    }
}
#pragma warning restore 1591
