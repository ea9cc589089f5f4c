/*
 * Page for bait fishing. The player picks a fish from the inventory as bait, then fishes through
 * two timers stored on GameState. The gather timer spends one bait per tick, draws a random fish
 * from the "Bait Fishing" rewards, gathers it if the Fishing level allows, and reschedules itself.
 * The optional auto-collect timer lets the active follower haul fish to the bank and bring bait
 * back. StopGathering disposes both timers and runs before every new cast, when bait changes, and
 * whenever a tick cannot continue.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Net.Http;
using System.Linq;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using System.Threading;

namespace Quepland.Pages
{
	[Layout(typeof(Shared.MainLayout))]
	[Route("/{thisArea}/BaitFishing/")]
	public class BaitFishingMenu : ComponentBase, IDisposable
	{
		[Inject]
		private MessageManager MessageManager { get; set; }
        [Inject]
        private GameState GameState { get; set; }
        [Inject]
		private HttpClient Http { get; set; }

		private Area area;
		/// <summary>
		/// Null means no bait is chosen. The fish button stays disabled until SetBait sets it.
		/// </summary>
		private GameItem currentBait;
		/// <summary>
		/// Holds the fish of the latest draw. CatchFish replaces it on each tick.
		/// </summary>
		private GameItem caughtFish;
		private bool isAutoCollecting;

		protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
		{
			builder.AddContent(0, LoadMenu());
		}

		[Parameter]
		public string thisArea { get; set; }

		private RenderFragment LoadBait() => builder =>
		{
			builder.OpenElement(0, "p");
			builder.OpenElement(1, "div");
			builder.AddAttribute(2, "class", "dropdown");
			builder.AddAttribute(2, "style", "margin-bottom:10px");
			builder.OpenElement(3, "button");
			builder.AddAttribute(4, "class", "btn btn-primary dropdown-toggle");
			builder.AddAttribute(5, "type", "button");
			builder.AddAttribute(6, "id", "dropdownMenuButton");
			builder.AddAttribute(7, "data-toggle", "dropdown");
			builder.AddAttribute(8, "aria-haspopup", "true");
			builder.AddAttribute(9, "aria-expanded", "false");
			// The bait choice is locked while gathering, so bait is changed only between casts.
			if (GameState.isGathering == true)
			{
				builder.AddAttribute(10, "disabled", true);
			}
			if (currentBait == null)
			{
				builder.AddContent(11, "Choose a fish for bait");
			}
			else
			{
				builder.AddContent(11, currentBait.ItemName);
			}
			builder.CloseElement();
			builder.OpenElement(12, "div");
			builder.AddAttribute(13, "class", "dropdown-menu");
			builder.AddAttribute(14, "aria-labelledby", "dropdownMenuButton");
			bool canBait = false;
			// Any inventory item whose ExperienceGained text contains "Fishing" is offered as
			// bait.
			foreach (GameItem item in GameState.GetPlayerInventory().GetItems().Keys)
			{
				if (item.ExperienceGained != null)
				{
					if (item.ExperienceGained.Contains("Fishing"))
					{
						canBait = true;
						builder.OpenElement(15, "a");
						builder.AddAttribute(16, "class", "dropdown-item");
						builder.AddAttribute(17, "onclick", new Action(() => SetBait(item)));
						builder.AddContent(18, item.ItemName);
						builder.CloseElement();
					}
				}
			}
			if (canBait == false)
			{
				builder.OpenElement(14, "a");
				builder.AddAttribute(15, "class", "dropdown-item");
				builder.AddContent(18, "You don't have anything to use as bait");
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		};

		private RenderFragment LoadMenu() => builder =>
		{
			builder.AddContent(0, LoadBait());
			builder.OpenElement(1, "p");
			builder.OpenElement(2, "button");
			builder.AddAttribute(3, "class", "btn btn-primary");
			builder.AddAttribute(4, "style", "");
			// Checks in order: no bait, no rod for "Bait Fishing", idle, and otherwise running,
			// where the same button stops fishing.
			if (currentBait == null)
			{
				builder.AddAttribute(5, "disabled", true);
				builder.AddAttribute(6, "title", "You need to pick a bait first.");
				builder.AddContent(7, "Fish");
			}
			else if(GameState.GetPlayerInventory().ActionIsEnabled("Bait Fishing", true) == false)
            {
				builder.AddAttribute(5, "disabled", true);
				builder.AddAttribute(6, "title", "You need a fishing rod to fish here.");
				builder.AddContent(7, "Fish");
			}
			else if (currentBait != null && GameState.isGathering == false)
			{
				builder.AddAttribute(5, "onclick", new Action(() => Fish()));
				builder.AddContent(6, "Fish");
			}
			else
			{
				builder.AddAttribute(5, "onclick", new Action(() => StopGathering()));
				builder.AddContent(6, "Stop Fishing");
			}
			builder.CloseElement();
			builder.CloseElement();
		};

		private void Fish()
		{
			MessageManager.AddMessage("You cast out your line.");
			// Disposing any earlier timers first means a second cast does not leave the first loop
			// running.
			StopGathering();
			GameState.isGathering = true;
			// This first draw decides only the first tick's delay. Each tick draws again in
			// CatchFish.
			caughtFish = Program.itemDatabase.GetItemByID(Program.itemDatabase.GetRewardByName("Bait Fishing").GetRandomReward());
			if(GameState.GetPlayer().activeFollower != null)
            {
				// When the follower declines, fishing goes on without collection.
				if(GameState.GetPlayer().activeFollower.FollowerCanAutoCollect("Fishing", 100))
                {
					isAutoCollecting = true;
					MessageManager.AddMessage(GameState.GetPlayer().activeFollower.Name + " stands ready to collect your fish.");
					// Runs every AutoCollectSpeed milliseconds, with the first run after the same
					// delay.
					GameState.autoCollectTimer = new Timer(_ => AutoCollect(), null, GameState.GetPlayer().activeFollower.AutoCollectSpeed, GameState.GetPlayer().activeFollower.AutoCollectSpeed);
				}
				else
                {
					MessageManager.AddMessage(GameState.GetPlayer().activeFollower.Name + " cannot collect these high level fish for you.");
				}
			}
			// Each tick spends one bait before it catches anything. With no bait left, the bait is
			// cleared and fishing stops. The first tick waits GatherSpeed times the equipment
			// multiplier. The initial period is half of that until a successful catch calls
			// Change.
			GameState.gatherTimer = new Timer(_ =>
			{
				if (currentBait != null)
				{
					if (GameState.GetPlayerInventory().RemoveOneOfItem(currentBait) == false)
					{
						MessageManager.AddMessage("You have run out of bait.");
						currentBait = null;
						StopGathering();
						return;
					}
				}
				CatchFish();
				// Fishing stops if the fish is above the player's boosted Fishing level or if
				// gatherManager.Gather returns false.
				if (caughtFish.RequiredLevel <= GameState.GetPlayer().GetLevel("Fishing") && Program.gatherManager.Gather(caughtFish))
				{
					MessageManager.AddMessage(caughtFish.GatherString);
					GameState.GetPlayer().GainExperience(caughtFish.ExperienceGained);
					// Example: for GatherSpeed 6000 the draw is Gaussian around 6000 with spread
					// 3000, say 6400. Half the bait's GatherSpeed of 2000 is subtracted, giving
					// 5400, with a floor of 1000. Multiplying by an equipment factor of 0.9 gives
					// 4860 ms, with a floor of 50.
					int gatherSpeed = Extensions.GetGaussianRandomInt(caughtFish.GatherSpeed, caughtFish.GatherSpeed / 2);
					gatherSpeed = Math.Max(gatherSpeed - currentBait.GatherSpeed / 2, 1000);
					int newSpeed = Math.Max((int)(gatherSpeed * GameState.GetPlayer().GetGatherSpeed(caughtFish.ActionRequired)), 50);
					// Sets both the next delay and the period to the new value.
					GameState.gatherTimer.Change(newSpeed, newSpeed);
				}
				else
				{
					StopGathering();
				}
				GameState.UpdateState();
				StateHasChanged();
			}, null, (int)(caughtFish.GatherSpeed * GameState.GetPlayer().GetGatherSpeed(caughtFish.ActionRequired)), (int)(caughtFish.GatherSpeed * GameState.GetPlayer().GetGatherSpeed(caughtFish.ActionRequired) / 2));
			GameState.UpdateState();
			StateHasChanged();
		}

		private void CatchFish()
		{
			caughtFish = Program.itemDatabase.GetItemByID(Program.itemDatabase.GetRewardByName("Bait Fishing").GetRandomReward());
			if (caughtFish.RequiredLevel > GameState.GetPlayer().GetLevel("Fishing"))
			{
				MessageManager.AddMessage("You got something on the line, but it was too strong for you to reel in!");
			}
		}

		public void AutoCollect()
		{
			// Does nothing if the follower was removed while the timer was still running.
			if (GameState.GetPlayer().activeFollower == null)
			{
				return;
			}
			int totalFish = 0;
			Dictionary<GameItem, int> transactionItems = new Dictionary<GameItem, int>();
			foreach (KeyValuePair<GameItem, int> pair in GameState.GetPlayerInventory().GetItems())
			{
				if (pair.Key.ActionRequired != null)
				{
					// Hauls only non-equipable Fishing items other than the bait, and only while
					// bait is set.
					if (pair.Key.ActionRequired == "Fishing" && pair.Key.IsEquipable == false && currentBait != null)
					{
						if (pair.Key.ItemName != currentBait.ItemName)
						{
							// Caps the total at the follower's MaxCarry. Example: with MaxCarry 20
							// and stacks of 15 and 10, it takes 15 and then 5.
							int transactionAmount = Math.Min(pair.Value, GameState.GetPlayer().activeFollower.MaxCarry - totalFish);
							transactionItems[pair.Key] = transactionAmount;
							totalFish += transactionAmount;
						}
					}
				}
				if(totalFish >= GameState.GetPlayer().activeFollower.MaxCarry)
                {
					StateHasChanged();
					GameState.UpdateState();
				}
			}
			// Items move only after the scan, so the inventory is not changed while its items are
			// being enumerated.
			foreach (KeyValuePair<GameItem, int> pair in transactionItems)
			{
				GameState.GetPlayerInventory().RemoveItems(pair.Key, pair.Value);
				GameState.GetPlayerBank().GetInventory().AddMultipleOfItem(pair.Key, pair.Value);
			}
			if (transactionItems.Count > 0)
			{
				MessageManager.AddMessage(GameState.GetPlayer().activeFollower.Name + " hauls all your fish to the bank.");
			}
			if (currentBait != null)
			{
				// Refills bait from the bank, up to the number of free inventory spaces.
				if (GameState.GetPlayerBank().GetInventory().HasItem(currentBait) == true && GameState.GetPlayerInventory().GetAvailableSpaces() > 0)
				{
					int transactionAmount = Math.Min(GameState.GetPlayerInventory().GetAvailableSpaces(), GameState.GetPlayerBank().GetInventory().GetAmountOfItem(currentBait));
					GameState.GetPlayerBank().GetInventory().RemoveItems(currentBait, transactionAmount);
					GameState.GetPlayerInventory().AddMultipleOfItem(currentBait, transactionAmount);
					MessageManager.AddMessage(GameState.GetPlayer().activeFollower.Name + " returns with more bait." + "(" + GameState.GetPlayerBank().GetInventory().GetAmountOfItem(currentBait) + " remaining)");
				}
			}
			StateHasChanged();
			GameState.UpdateState();
		}

		private void StopGathering()
		{
			if(GameState.GetPlayerInventory().GetAvailableSpaces() == 0)
            {
				MessageManager.AddMessage("Your inventory is full.");
			}
			if (GameState.autoCollectTimer != null)
			{
				this.GameState.autoCollectTimer.Dispose();
				GameState.autoCollectTimer = null;
			}
			if (GameState.gatherTimer != null)
			{
				GameState.gatherTimer.Dispose();
				GameState.gatherTimer = null;
				// The gathering flags are cleared only when a gather timer existed.
				GameState.gatherItem = "";
				GameState.isGathering = false;
			}
			// Index.SaveData waits while safeToSave is false, so setting it here lets pending
			// saves go ahead.
			GameState.safeToSave = true;
			GameState.UpdateState();
			StateHasChanged();
		}

		private void SetBait(GameItem item)
		{
			// Changing bait stops any fishing in progress.
			StopGathering();
			currentBait = item;
			GameState.UpdateState();
		}

		public void SetArea(string areaURL)
		{
			area = Program.areaManager.GetAreaByURL(areaURL);
			StateHasChanged();
			GameState.UpdateState();
		}

		protected override void OnInitialized()
		{
			// Redraws on every GameState change, including those made from timer callbacks.
			// Dispose removes this handler.
			GameState.StateChanged += OnGameStateChanged;
			StateHasChanged();
		}

		void IDisposable.Dispose()
		{
			GameState.StateChanged -= OnGameStateChanged;
		}

		private void OnGameStateChanged(object sender, EventArgs e)
		{
			StateHasChanged();
		}
	}
}
