/*
 * Shows a pet shop that switches between two lists. One holds the pets from Program.petManager,
 * bought with in-game gold. The other holds six pets priced in Kreds, whose purchase goes through
 * the kongregateFunctions JavaScript helpers. Both lists hide pets the player already owns.
 * OnInitialized fills buyablePets through LoadBuyablePets and subscribes to
 * GameState.StateChanged. A Kreds purchase first requires a user ID, then connects through
 * Program.playfabManager if needed, then hands the pet's identifier to JavaScript along with a
 * .NET object reference it can call back on. The showLocalStore and isRestoringPurchases flags
 * decide which parts render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Quepland.Pages
{
    [Layout(typeof(Quepland.Shared.MainLayout))]
    [Route("/PetStore")]
    public class PetStore : ComponentBase, IDisposable
    {
        [Inject]
        private IJSRuntime JSRuntime { get; set; }
        [Inject]
        private NavigationManager UriHelper { get; set; }
        [Inject]
        private MessageManager MessageManager { get; set; }
        [Inject]
        private GameState GameState { get; set; }
        [Inject]
        private HttpClient Http { get; set; }

        /// <summary>
        /// True shows the gold store; false shows the Kreds store with the restore button.
        /// SwitchStores toggles it.
        /// </summary>
        private bool showLocalStore = true;
        /// <summary>
        /// Kreds-priced pets built by LoadBuyablePets and also published through
        /// GameState.buyablePets.
        /// </summary>
        private List<Pet> buyablePets = new List<Pet>();
        /// <summary>
        /// Pet picked for a Kreds purchase. TryBuyPetFromKong sets it, and BuyPetFromKong or
        /// CancelBuyPetFromKong clears it.
        /// </summary>
        private Pet currentPetToBuy;
        /// <summary>
        /// Progress text, shown below the disabled restore button only while isRestoringPurchases
        /// is true.
        /// </summary>
        private string restoringPurchasesString = "";
        /// <summary>
        /// While true, the restore button renders disabled and the progress text appears;
        /// RestorePurchases sets and clears it around its JavaScript call.
        /// </summary>
        private bool isRestoringPurchases = false;

        protected override void BuildRenderTree (Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<h1>Welcome To The Pet Store</h1>\r\n\r\n");
            __builder.OpenElement(1, "button");
            __builder.AddAttribute(2, "class", "btn btn-primary");
            __builder.AddAttribute(3, "onclick", new Action(() => SwitchStores()));
            __builder.AddContent(4, "Switch Stores");
            __builder.CloseElement();
            __builder.AddMarkupContent(5, "\r\n\r\n");
            // Only one store renders at a time, and the restore-purchases button belongs to the
            // Kreds view.
            if(showLocalStore)
            {
                __builder.AddContent(6, LoadPetStore());
            }
            else
            {
                if (!isRestoringPurchases)
                {
                    __builder.AddContent(7, "        ");
                    __builder.OpenElement(8, "button");
                    __builder.AddAttribute(9, "class", "btn btn-primary");
                    __builder.AddAttribute(10, "onclick", new Action(() => RestorePurchases()));
                    __builder.AddContent(11, "Restore Purchases");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(12, "\r\n");
                }
                else
                {
                    __builder.AddContent(13, "        ");
                    __builder.OpenElement(14, "button");
                    __builder.AddAttribute(15, "class", "btn btn-primary");
                    __builder.AddAttribute(16, "disabled", true);
                    // This disabled copy keeps the same handler, but browsers do not fire clicks
                    // on a disabled button, so a second restore cannot start while one is running.
                    __builder.AddAttribute(17, "onclick", new Action(() => RestorePurchases()));
                    __builder.AddContent(18, "Restore Purchases");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(19, "\r\n");
                    __builder.AddContent(20, restoringPurchasesString);
                }
                __builder.AddContent(21, LoadKongPetStore());
            }
        }

        private RenderFragment LoadPetStore()
        {
            return (__builder) =>
            {
                __builder.OpenElement(0, "div");
                __builder.OpenElement(1, "table");
                __builder.AddAttribute(2, "class", "");
                __builder.AddAttribute(3, "style", "");
                __builder.OpenElement(4, "thead");
                __builder.OpenElement(5, "tr");
                __builder.OpenElement(6, "th");
                __builder.AddContent(7, "Pet");
                __builder.CloseElement();
                __builder.OpenElement(8, "th");
                __builder.AddContent(9, "Description");
                __builder.CloseElement();
                __builder.OpenElement(10, "th");
                __builder.AddContent(11, "Price");
                __builder.CloseElement();
                __builder.OpenElement(12, "th");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.OpenElement(13, "tbody");
                // Goes through every pet the pet manager returns and skips those the player
                // already owns, so a bought pet disappears from the list on the next render.
                foreach (Pet pet in Program.petManager.GetPets())
                {
                    if (!GameState.GetPlayer().HasPet(pet))
                    {
                        __builder.OpenElement(13, "tr");
                        __builder.AddAttribute(13, "class", "buddy-top");
                        __builder.OpenElement(14, "td");
                        __builder.OpenElement(14, "img");
                        // The icon is looked up by display name, for example
                        // data/ItemIcons/Frog.png.
                        __builder.AddAttribute(14, "src", "data/ItemIcons/" + pet.Name + ".png");
                        __builder.AddAttribute(14, "style", "width:100px;height:100px;opacity:1");
                        __builder.CloseElement();
                        __builder.AddContent(15, pet.Name);
                        __builder.CloseElement();
                        __builder.OpenElement(16, "td");
                        __builder.AddContent(17, pet.Description);
                        __builder.CloseElement();
                        __builder.OpenElement(18, "td");
                        __builder.AddContent(19, pet.Cost);
                        __builder.CloseElement();
                        __builder.OpenElement(20, "td");
                        __builder.OpenElement(21, "button");
                        __builder.AddAttribute(22, "class", "btn btn-primary");
                        __builder.AddAttribute(23, "style", "");
                        // Affordability is checked at render time. Only then is BuyPet wired;
                        // otherwise the button is disabled and its title explains why.
                        if (GameState.GetPlayerInventory().GetCoins() >= pet.Cost)
                        {
                            __builder.AddAttribute(24, "onclick", new Action(() => BuyPet(pet)));
                        }
                        else
                        {
                            __builder.AddAttribute(24, "title", "You don't have enough coins with you to buy this.");
                            __builder.AddAttribute(25, "disabled", true);
                        }
                        __builder.AddContent(26, "Buy");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            };
        }

        private RenderFragment LoadKongPetStore()
        {
            return (__builder) =>
            {
                __builder.OpenElement(0, "div");
                __builder.OpenElement(1, "h1");
                __builder.AddContent(2, "Buy Pets for Kreds");
                __builder.CloseElement();
                __builder.OpenElement(3, "table");
                __builder.AddAttribute(4, "class", "");
                __builder.AddAttribute(5, "style", "");
                __builder.OpenElement(6, "thead");
                __builder.OpenElement(7, "tr");
                __builder.OpenElement(8, "th");
                __builder.AddContent(9, "Pet");
                __builder.CloseElement();
                __builder.OpenElement(10, "th");
                __builder.AddContent(11, "Description");
                __builder.CloseElement();
                __builder.OpenElement(12, "th");
                __builder.AddContent(13, "Price");
                __builder.CloseElement();
                __builder.OpenElement(14, "th");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.OpenElement(15, "tbody");
                // Applies the same ownership filter as the gold list to the six pets from
                // LoadBuyablePets.
                foreach (Pet pet in buyablePets)
                {
                    if (!GameState.GetPlayer().HasPet(pet))
                    {
                        __builder.OpenElement(16, "tr");
                        __builder.AddAttribute(17, "class", "buddy-top");
                        __builder.OpenElement(18, "td");
                        __builder.OpenElement(19, "img");
                        __builder.AddAttribute(20, "src", "data/ItemIcons/" + pet.Name + ".png");
                        __builder.AddAttribute(21, "style", "width:100px;height:100px;opacity:1");
                        __builder.CloseElement();
                        __builder.AddContent(22, pet.Name);
                        __builder.CloseElement();
                        __builder.OpenElement(23, "td");
                        __builder.AddContent(24, pet.Description);
                        __builder.CloseElement();
                        __builder.OpenElement(25, "td");
                        __builder.AddAttribute(25, "style", "text-align:center");
                        __builder.OpenElement(26, "img");
                        __builder.AddAttribute(27, "src", "data/ItemIcons/Kreds.png");
                        __builder.AddAttribute(28, "style", "width:90px;height:50px;opacity:1");
                        __builder.CloseElement();
                        __builder.AddContent(29, pet.Cost);
                        __builder.CloseElement();
                        __builder.OpenElement(30, "td");
                        __builder.OpenElement(31, "button");
                        __builder.AddAttribute(32, "class", "btn btn-primary");
                        __builder.AddAttribute(33, "style", "");
                        // There is no coin check here, because the price is in Kreds and the
                        // purchase is handed to the JavaScript side through TryBuyPetFromKong.
                        __builder.AddAttribute(34, "onclick", new Action(() => TryBuyPetFromKong(pet)));
                        __builder.AddContent(35, "Buy");
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            };
        }

        /// <summary>
        /// Flips between the two stores and asks for a redraw both through GameState and directly.
        /// </summary>
        public void SwitchStores()
        {
            showLocalStore = !showLocalStore;
            GameState.UpdateState();
            StateHasChanged();
        }

        /// <summary>
        /// Declared async void so it can serve as a click handler. Setting the flag first disables
        /// the button and reveals the progress text until the JavaScript restore call completes;
        /// then the flag is cleared.
        /// </summary>
        public async void RestorePurchases()
        {
            isRestoringPurchases = true;
            GameState.UpdateState();
            restoringPurchasesString = "Restoring purchases... This may take a while.";
            // The JavaScript side receives a DotNetObjectReference to a new PetPurchase built with
            // GameState, through which it can invoke .NET methods on that object.
            await JSRuntime.InvokeAsync<object>("kongregateFunctions.restorePurchases", DotNetObjectReference.Create(new PetPurchase(GameState)));
            isRestoringPurchases = false;
            GameState.UpdateState();
        }

        /// <summary>
        /// Runs three steps in order. Without a user ID it shows registration and stops; otherwise
        /// it connects if needed, then records the pet and starts the purchase in JavaScript.
        /// </summary>
        public async void TryBuyPetFromKong(Pet pet)
        {
            // Null and empty both count as having no user. ConnectToPlayFab stores an empty string
            // when reading the ID fails.
            if (GameState.userID == null || GameState.userID == "")
            {
                await JSRuntime.InvokeAsync<object>("kongregateFunctions.showRegistration", DotNetObjectReference.Create(new PetPurchase(GameState)));
                GameState.UpdateState();
                return;
            }
            // ConnectToPlayFab is awaited before the purchase call, so its login and save finish
            // first.
            if (!Program.playfabManager.IsConnected)
                await ConnectToPlayFab();
            currentPetToBuy = pet;
            // The pet is kept both on this component and on GameState, so it can be reached from
            // GameState as well.
            GameState.petToBuy = pet;
            // Passes the pet's lowercase Identifier, for example "frog", rather than its display
            // name.
            await JSRuntime.InvokeAsync<object>("kongregateFunctions.purchasePet", pet.Identifier, DotNetObjectReference.Create(new PetPurchase(GameState)));
            GameState.UpdateState();
        }

        /// <summary>
        /// Adds the pet held in currentPetToBuy to the player's pets and clears the field. It
        /// expects TryBuyPetFromKong to have set that field first.
        /// </summary>
        public void BuyPetFromKong()
        {
            GameState.GetPlayer().Pets.Add(currentPetToBuy);
            currentPetToBuy = null;
            StateHasChanged();
            GameState.UpdateState();
        }

        /// <summary>
        /// Drops the pending Kreds pet without adding it to the player.
        /// </summary>
        public void CancelBuyPetFromKong()
        {
            currentPetToBuy = null;
            StateHasChanged();
            GameState.UpdateState();
        }

        /// <summary>
        /// Takes pet.Cost gold and adds the pet. The store wires this only when coins cover the
        /// cost at render time, and the method performs no check of its own.
        /// </summary>
        private void BuyPet(Pet pet)
        {
            GameState.GetPlayerInventory().RemoveItems(Program.itemDatabase.GetGold(), pet.Cost);
            GameState.GetPlayer().Pets.Add(pet);
            StateHasChanged();
            GameState.UpdateState();
        }

        /// <summary>
        /// Builds the six Kreds pets in code. MinLevel goes from 1 to 20 to 30 as Cost goes from 10
        /// to 30 to 50, two pets at each tier.
        /// </summary>
        private async void LoadBuyablePets(HttpClient Http)
        {
            // A fresh list replaces the field, and all pets are added before the first await. They
            // can therefore appear on screen before their skills arrive.
            buyablePets = new List<Pet>();
            Pet pet;
            pet = new Pet();
            pet.Name = "Scarab";
            pet.Nickname = "";
            pet.Affinity = "Woodworking";
            pet.Description = "The scarab is a shiny companion. His hard outer shell makes it hard to be friends with him, but he'll help you grow in your skills a little more quickly. He has a natural affinity for Woodworking, as it's his favorite food.";
            pet.MinLevel = 1;
            pet.Cost = 10;
            pet.Identifier = "scarab";
            buyablePets.Add(pet);

            pet = new Pet();
            pet.Name = "Frog";
            pet.Nickname = "";
            pet.Affinity = "Mining";
            pet.Description = "The frog is a slimy companion. He loves to eat bugs and teach people about things from the well where he lives. He'll help your skills grow a little bit more quickly. He has a natural affinity for Mining, though no one is quite sure why.";
            pet.MinLevel = 1;
            pet.Cost = 10;
            pet.Identifier = "frog";
            buyablePets.Add(pet);

            pet = new Pet();
            pet.Name = "Falcon";
            pet.Nickname = "";
            pet.Affinity = "Smithing";
            pet.Description = "The Falcon is a feathery companion. As a trained flying bird, he'll help you grow in your skills exceptionally quickly. He has a natural gift for Smithing, in part thanks to his excellent eyesight.";
            pet.MinLevel = 20;
            pet.Cost = 30;
            pet.Identifier = "falcon";
            buyablePets.Add(pet);

            pet = new Pet();
            pet.Name = "Tetropus";
            pet.Nickname = "";
            pet.Affinity = "Axemanship";
            pet.Description = "The Tetropus is a quadrupedal companion. He'll help you learn exceptionally more quickly with his four arms. He has a natural ability for wielding axes, which came from many, many mistakes using axes. He wasn't always a tetropus...";
            pet.MinLevel = 20;
            pet.Cost = 30;
            pet.Identifier = "tetropus";
            buyablePets.Add(pet);

            pet = new Pet();
            pet.Name = "Nail Boy";
            pet.Nickname = "";
            pet.Affinity = "Woodcutting";
            pet.Description = "Nail Boy is a huggable companion. The smartest of all the pets in Quepland, Nail Boy knows how to help you improve your skills extremely quickly. He has a natural affinity for Woodcutting thanks to his ability to hammer himself to any tree he's chopping.";
            pet.MinLevel = 30;
            pet.Cost = 50;
            pet.Identifier = "nailboy";
            buyablePets.Add(pet);

            pet = new Pet();
            pet.Name = "Dragon";
            pet.Nickname = "";
            pet.Affinity = "Swordsmanship";
            pet.Description = "The dragon is a beastly companion. The largest and most powerful pet you can own. He'll help you grow extremely quickly. He has a natural talent for Swordsmanship because of all the swordsmen he's eaten.";
            pet.MinLevel = 30;
            pet.Cost = 50;
            pet.Identifier = "dragon";
            buyablePets.Add(pet);

            // Each pet fetches and deserializes data/skills.json on its own, so every pet gets its
            // own Skill objects instead of sharing one list whose levels would change together.
            foreach (Pet p in buyablePets)
            {
                Skill[] skills = await Http.GetFromJsonAsync<Skill[]>("data/skills.json");
                p.skills = skills.ToList();
            }
            // Published on GameState only after every skill list has loaded.
            GameState.buyablePets = buyablePets;
        }

        /// <summary>
        /// Reads the user ID and token from JavaScript, logs in through Program.playfabManager, and
        /// then saves the current game as an encrypted string.
        /// </summary>
        private async Task ConnectToPlayFab()
        {
            // If we're already connected, then don't connect again
            if (Program.playfabManager.IsConnected)
                return;
            // If either JavaScript call fails, both values become empty strings, and the login
            // below is still attempted with them.
            try
            {
                GameState.userID = await JSRuntime.InvokeAsync<string>("kongregateFunctions.getUserID");
                GameState.token = await JSRuntime.InvokeAsync<string>("kongregateFunctions.getToken");
            }
            catch
            {
                GameState.userID = "";
                GameState.token = "";
            }
            await Program.playfabManager.TryLogin(GameState.userID, GameState.token);
            // Right after login, uploads a save that GetSaveStringEncrypted builds from the area,
            // follower, NPC, building and battle managers.
            Program.playfabManager.Save(GameState.GetSaveStringEncrypted(Program.areaManager, Program.followerManager, Program.npcManager, Program.buildingManager, Program.battleManager, false));
            GameState.UpdateState();
        }

        /// <summary>
        /// LoadBuyablePets is async void and not awaited, so initialization carries on while the
        /// skill data loads.
        /// </summary>
        protected override void OnInitialized()
        {
            if (buyablePets.Count == 0)
            {
                LoadBuyablePets(Http);
            }
            GameState.StateChanged += OnGameStateChanged;
            StateHasChanged();
        }

        /// <summary>
        /// Removes the handler added in OnInitialized, so GameState stops calling StateHasChanged
        /// on this disposed component.
        /// </summary>
        void IDisposable.Dispose()
        {
            GameState.StateChanged -= OnGameStateChanged;
        }

        /// <summary>
        /// Handler for GameState.StateChanged that redraws the store, for example after a purchase
        /// changes the player's pets or coins.
        /// </summary>
        private void OnGameStateChanged(object sender, EventArgs e)
        {
            StateHasChanged();
        }
    }
}
