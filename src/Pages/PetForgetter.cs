/*
 * Renders a page section where the player picks one of their pets and one of that pet's skills,
 * sees a gold cost, and lowers that skill either by one level or back to level 1. The selection
 * lives in the currentPet, currentSkill, confirmed and costToForget fields. SetPet and SetSkill
 * fill those fields from dropdown clicks, and UpdateCost derives the price from the skill's
 * unboosted level. The button needs two clicks, TryForget and then Forget, before any level or
 * gold changes. The component subscribes to GameState.StateChanged on initialization, unsubscribes
 * on disposal, and re-renders whenever that event fires.
 */
using System;
using System.Linq;
using System.Net.Http;
using Microsoft.AspNetCore.Components;

namespace Quepland.Pages
{
    [Layout(typeof(Quepland.Shared.MainLayout))]
    public class PetForgetter : ComponentBase, IDisposable
    {
        [Inject]
        private MessageManager MessageManager { get; set; }
        [Inject]
        private GameState GameState { get; set; }
        [Inject]
        private HttpClient Http { get; set; }

        /// <summary>
        /// The pet chosen in the first dropdown. It is null until SetPet runs, and while it is null
        /// the skill list shows only a prompt and the button stays disabled.
        /// </summary>
        private Pet currentPet;
        /// <summary>
        /// The skill chosen in the second dropdown. SetPet clears it back to null, so a skill
        /// picked for an earlier pet is not carried over to a newly chosen one.
        /// </summary>
        private Skill currentSkill;
        /// <summary>
        /// Bound two-way to the checkbox. True makes Forget reset the skill to level 1 with zero
        /// experience; false lowers it by one level.
        /// </summary>
        private bool forgetAllLevels;
        /// <summary>
        /// Second-click flag for the button. TryForget sets it so the button turns into a
        /// confirmation prompt, and Forget clears it again whether or not anything was forgotten.
        /// </summary>
        private bool confirmed;
        /// <summary>
        /// Gold price for the current selection, computed by UpdateCost from the selected skill's
        /// unboosted level. It is zero after initialization and after SetPet, until a skill is
        /// chosen.
        /// </summary>
        private int costToForget;

        /// <summary>
        /// Lays out the cost line and the checkbox, then the dropdowns and button produced by
        /// RenderPetForgetter.
        /// </summary>
        protected override void BuildRenderTree (Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "p");
            __builder.AddContent(1, "Cost to forget:");
            __builder.AddContent(2, costToForget);
            __builder.CloseElement();
            __builder.AddMarkupContent(3, "\r\n");
            __builder.OpenElement(4, "p");
            __builder.AddMarkupContent(5, "\r\n    ");
            __builder.OpenElement(6, "input");
            __builder.AddAttribute(7, "type", "checkbox");
            __builder.AddAttribute(8, "checked", Microsoft.AspNetCore.Components.BindConverter.FormatValue(forgetAllLevels));
            // On change, the binder writes the checkbox's new value into forgetAllLevels, so
            // Forget reads the latest choice when it runs.
            __builder.AddAttribute(9, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => forgetAllLevels = __value, forgetAllLevels));
            __builder.CloseElement();
            __builder.AddMarkupContent(10, "\r\n    Forget to level 1?\r\n");
            __builder.CloseElement();
            __builder.AddMarkupContent(11, "\r\n");
            __builder.OpenElement(12, "p");
            __builder.AddContent(13, RenderPetForgetter());
            __builder.CloseElement();
        }

        /// <summary>
        /// Composes the pet dropdown, the skill dropdown and the button, in that order, into one
        /// fragment.
        /// </summary>
        private RenderFragment RenderPetForgetter()
        {
            return (__builder) =>
            {
                __builder.AddContent(0, RenderPetList());
                __builder.AddContent(1, RenderSkillList());
                __builder.AddContent(2, RenderConfirmButton());
            };
        }

        private RenderFragment RenderPetList()
        {
            return (__builder) =>
            {
                __builder.OpenElement(0, "p");
                __builder.OpenElement(1, "div");
                __builder.AddAttribute(2, "class", "dropdown");
                __builder.AddAttribute(2, "style", "margin-bottom:10px");
                __builder.OpenElement(3, "button");
                __builder.AddAttribute(4, "class", "btn btn-primary dropdown-toggle");
                __builder.AddAttribute(5, "type", "button");
                __builder.AddAttribute(6, "id", "dropdownMenuButton");
                __builder.AddAttribute(7, "data-toggle", "dropdown");
                __builder.AddAttribute(8, "aria-haspopup", "true");
                __builder.AddAttribute(9, "aria-expanded", "false");
                if (currentPet == null)
                {
                    __builder.AddContent(10, "Select a Pet");
                }
                else
                {
                    __builder.AddContent(10, currentPet.Name);
                }
                __builder.CloseElement();
                __builder.OpenElement(12, "div");
                __builder.AddAttribute(13, "class", "dropdown-menu");
                __builder.AddAttribute(14, "aria-labelledby", "dropdownMenuButton");
                // Lists every pet the player owns. Each item's handler captures its own loop
                // variable, so a click calls SetPet with exactly that pet.
                foreach (Pet pet in GameState.GetPlayer().Pets)
                {
                    __builder.OpenElement(15, "a");
                    __builder.AddAttribute(16, "class", "dropdown-item");
                    __builder.AddAttribute(17, "onclick",new Action(() => SetPet(pet)));
                    __builder.AddContent(18, pet.Name);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            };
        }

        private RenderFragment RenderSkillList()
        {
            return (__builder) =>
            {
                __builder.OpenElement(0, "p");
                __builder.OpenElement(1, "div");
                __builder.AddAttribute(2, "class", "dropdown");
                __builder.AddAttribute(2, "style", "margin-bottom:10px");
                __builder.OpenElement(3, "button");
                __builder.AddAttribute(4, "class", "btn btn-primary dropdown-toggle");
                __builder.AddAttribute(5, "type", "button");
                __builder.AddAttribute(6, "id", "dropdownMenuButton");
                __builder.AddAttribute(7, "data-toggle", "dropdown");
                __builder.AddAttribute(8, "aria-haspopup", "true");
                __builder.AddAttribute(9, "aria-expanded", "false");
                if (currentSkill == null)
                {
                    __builder.AddContent(10, "Select a Skill");
                }
                else
                {
                    __builder.AddContent(10, currentSkill.SkillName);
                }
                __builder.CloseElement();
                __builder.OpenElement(12, "div");
                __builder.AddAttribute(13, "class", "dropdown-menu");
                __builder.AddAttribute(14, "aria-labelledby", "dropdownMenuButton");
                // With no pet chosen there are no skills to list, so a single item with no click
                // handler shows a prompt instead.
                if(currentPet == null)
                {
                    __builder.OpenElement(15, "a");
                    __builder.AddAttribute(16, "class", "dropdown-item");
                    __builder.AddContent(18, "Select a pet first.");
                    __builder.CloseElement();
                }
                else
                {
                    // Items come from the chosen pet's own skills list, so SetSkill receives a
                    // Skill taken from currentPet.skills.
                    foreach (Skill skill in currentPet.skills)
                    {
                        __builder.OpenElement(15, "a");
                        __builder.AddAttribute(16, "class", "dropdown-item");
                        __builder.AddAttribute(17, "onclick", new Action(() => SetSkill(skill)));
                        __builder.AddContent(18, skill.SkillName);
                        __builder.CloseElement();
                    }
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            };
        }

        private RenderFragment RenderConfirmButton()
        {
            return (__builder) =>
            {
                // The button has three shapes: disabled with a hint until both a pet and a skill
                // are chosen, a Forget button before confirmation, and a confirmation prompt after
                // TryForget.
                if (currentPet != null && currentSkill != null)
                {
                    if (!confirmed)
                    {
                        __builder.OpenElement(0, "button");
                        __builder.AddAttribute(1, "class", "btn btn-primary");
                        __builder.AddAttribute(2, "style", "");
                        // Looks up the pet's skill by name and tests it first. A skill whose
                        // unboosted level is already 1 cannot drop further, so the button is
                        // disabled whatever the coin count.
                        if (currentPet.skills.Find(x => x.SkillName == currentSkill.SkillName).GetSkillLevelUnboosted() == 1)
                        {
                            __builder.AddAttribute(3, "disabled", true);
                            __builder.AddAttribute(4, "title", "Your pet can't forget any more than they already have.");
                            __builder.AddContent(5, "Forget");
                            
                        }
                        else if (GameState.GetPlayerInventory().GetCoins() >= costToForget)
                        {
                            // The button gets a click handler only when the player carries at
                            // least costToForget coins, and that first click only arms the
                            // confirmation.
                            __builder.AddAttribute(3, "onclick", new Action(() => TryForget()));
                            __builder.AddContent(4, "Forget");
                            
                        }
                        else
                        {
                            __builder.AddAttribute(3, "disabled", true);
                            __builder.AddAttribute(4, "title", "You don't have enough coins.");
                            __builder.AddContent(5, "Forget");

                        }
                        __builder.CloseElement();
                    }
                    else
                    {
                        __builder.OpenElement(0, "button");
                        __builder.AddAttribute(1, "class", "btn btn-primary");
                        __builder.AddAttribute(2, "style", "");
                        // Coins are checked again at the confirmation stage, because this branch
                        // renders on its own and reads the inventory afresh.
                        if (GameState.GetPlayerInventory().GetCoins() >= costToForget)
                        {
                            __builder.AddAttribute(3, "onclick", new Action(() => Forget()));
                            __builder.AddContent(4, "Confirm Forgetting " + currentSkill.SkillName + " on " + currentPet.Name + "?");
                        }
                        else
                        {
                            __builder.AddAttribute(3, "disabled", true);
                            __builder.AddAttribute(4, "title", "You don't have enough coins.");
                            __builder.AddContent(5, "Confirm Forgetting " + currentSkill.SkillName + " on " + currentPet.Name + "?");
                        }
                        __builder.CloseElement();
                    }
                }
                else
                {
                    __builder.OpenElement(0, "button");
                    __builder.AddAttribute(1, "class", "btn btn-primary");
                    __builder.AddAttribute(2, "style", "");
                    __builder.AddAttribute(3, "disabled", true);
                    __builder.AddAttribute(4, "title", "Select a pet and skill first.");
                    __builder.AddContent(5, "Forget");
                    __builder.CloseElement();
                }
            };
        }

        /// <summary>
        /// First step of the two-click flow. It marks the selection as confirmed, so the next
        /// render shows the confirmation button wired to Forget.
        /// </summary>
        private void TryForget()
        {
            confirmed = true;
            GameState.UpdateState();
        }

        private void Forget()
        {
            // Both selections must be set for anything to change; otherwise this block is skipped,
            // but confirmed is still reset below.
            if(currentPet != null && currentSkill != null)
            {
                if (forgetAllLevels)
                {
                    // Full reset for the pet's skill with the selected name: level 1 and zero
                    // experience.
                    currentPet.skills.Find(x => x.SkillName == currentSkill.SkillName).SetSkillLevel(1);
                    currentPet.skills.Find(x => x.SkillName == currentSkill.SkillName).SkillExperience = 0;
                    MessageManager.AddMessage("The pet forgetter takes your " + currentPet.Name + " to the back room of the cave. You hear a loud thwack! And the two return, your pet looking quite dazed but otherwise unharmed.");
                }
                else
                {
                    // Lowers the unboosted level by one, for example from 10 to 9.
                    currentPet.skills.Find(x => x.SkillName == currentSkill.SkillName).SetSkillLevel(currentPet.skills.Find(x => x.SkillName == currentSkill.SkillName).GetSkillLevelUnboosted() - 1);
                    // Reads the level after the line above has set it. If that read returns the
                    // new level 9, the experience becomes 8.GetExperienceRequired() plus one.
                    currentPet.skills.Find(x => x.SkillName == currentSkill.SkillName).SkillExperience = (currentPet.skills.Find(x => x.SkillName == currentSkill.SkillName).GetSkillLevelUnboosted() - 1).GetExperienceRequired() + 1;
                    MessageManager.AddMessage("The pet forgetter takes your " + currentPet.Name + " to the back room of the cave. You hear a thwack! And the two return, your pet looking somewhat dazed but otherwise unharmed.");
                }
                // Gold is removed after the level change, in the amount that was priced from the
                // level before forgetting.
                GameState.GetPlayerInventory().RemoveItems(Program.itemDatabase.GetGold(), costToForget);
                // Reprices from the lowered level so the cost line matches the next forget. For
                // example, level 9 gives 3000 × 9^1.3, which is about 52,200.
                UpdateCost(currentPet.skills.Find(x => x.SkillName == currentSkill.SkillName));
            }
            // Reset on every path so the button returns to its first stage.
            confirmed = false;
            GameState.UpdateState();
        }

        /// <summary>
        /// Choosing a pet clears the skill and the cost, because the old skill came from the
        /// previous pet's list.
        /// </summary>
        private void SetPet(Pet pet)
        {
            currentPet = pet;
            currentSkill = null;
            costToForget = 0;
            GameState.UpdateState();
        }

        /// <summary>
        /// Choosing a skill prices it at once, so the cost line and the button's coin checks use
        /// the new value.
        /// </summary>
        private void SetSkill(Skill skill)
        {
            currentSkill = skill;
            UpdateCost(skill);
            GameState.UpdateState();
        }

        /// <summary>
        /// The price grows as 3000 × level^1.3 and is truncated by the int cast. Level 2 gives 3000
        /// × 2.462 ≈ 7,386, and level 10 gives 3000 × 19.95 ≈ 59,857. The 2,000,000,000 cap,
        /// reached near level 30,000, keeps the double under int.MaxValue so the cast stays in
        /// range.
        /// </summary>
        private void UpdateCost(Skill skill)
        {
            costToForget = (int)Math.Min(3000 * Math.Pow(skill.GetSkillLevelUnboosted(), 1.3), 2000000000);
        }

        /// <summary>
        /// Subscribes so the component redraws whenever GameState raises StateChanged, and starts
        /// with no cost shown.
        /// </summary>
        protected override void OnInitialized()
        {
            GameState.StateChanged += OnGameStateChanged;
            costToForget = 0;
            StateHasChanged();
        }

        /// <summary>
        /// Removes the handler added in OnInitialized. Without this, GameState would keep a
        /// reference to the disposed component and keep calling StateHasChanged on it.
        /// </summary>
        void IDisposable.Dispose()
        {
            GameState.StateChanged -= OnGameStateChanged;
        }

        /// <summary>
        /// Handler for GameState.StateChanged that asks the framework to re-render this component.
        /// </summary>
        private void OnGameStateChanged(object sender, EventArgs e)
        {
            StateHasChanged();
        }
    }
}
