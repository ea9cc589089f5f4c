/*
 * Renders the companion screen by hand into a Blazor render tree, and each render picks one of two
 * views from whether petToShow is set. One view is a sortable table of the player's pets, built
 * row by row with LoadPet. The other is a detail page for a single pet, which nests LoadSkills for
 * its skill table. Clicks in either view call small handlers that change a field here or the
 * player's state and then ask for a re-render. A GameState.StateChanged subscription made in
 * OnInitialized keeps the screen redrawing when shared game state changes, and Dispose removes it.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Quepland.Shared
{
    /// <summary>
    /// Keeps two pieces of view state as instance fields: which pet is being inspected, if any, and
    /// which sort key the list uses. A new instance of the component starts again from the list
    /// view with sort key 0.
    /// </summary>
    public class PetMenu : ComponentBase, IDisposable
    {
        /// <summary>
        /// Null means the list view is shown. ShowPetInfo sets it from a click on a pet name, and
        /// the Back button clears it through HidePetInfo.
        /// </summary>
        Pet petToShow;
        /// <summary>
        /// Index of the last clicked column header, from 0 to 4, passed unchanged to the player's
        /// GetPetsSorted. It starts at 0, the Pets column.
        /// </summary>
        int sortStyle = 0;

        /// <summary>
        /// Chooses the whole view on every render from petToShow, so setting or clearing that field
        /// and re-rendering is all it takes to switch screens.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (petToShow == null)
            {
                builder.AddContent(0, LoadPetMenu());
            }
            else
            {
                builder.AddContent(1, LoadPetInfoMenu());
            }
        }

        /// <summary>
        /// Passed through to MenuButtons in the list view only. The detail view opens MenuButtons
        /// without it.
        /// </summary>
        [Parameter] public int splitViewPosition { get; set; }

        /// <summary>
        /// Builds the list view: menu buttons, then a header row whose cells each set one sort key,
        /// then a body filled from the player's pets.
        /// </summary>
        private RenderFragment LoadPetMenu()
        {
            return (builder) =>
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "table-hover");
                builder.OpenComponent<MenuButtons>(2);
                builder.AddAttribute(2, "splitViewPosition", splitViewPosition);
                builder.CloseComponent();

                builder.OpenElement(4, "table");
                builder.AddAttribute(5, "style", "width:100%");
                builder.OpenElement(6, "thead");
                builder.OpenElement(7, "tr");

                builder.OpenElement(8, "th");
                builder.AddAttribute(9, "align", "left");
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "style", "cursor:pointer");
                builder.AddAttribute(12, "onclick", () =>
                {
                    SetSortStyle(0);
                });
                builder.AddContent(13, "Pets");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(13, "th");
                builder.AddAttribute(13, "onclick", () =>
                {
                    SetSortStyle(1);
                });
                builder.AddAttribute(13, "style", "cursor:pointer");
                builder.AddContent(14, "Levels");
                builder.CloseElement();

                builder.OpenElement(15, "th");
                builder.AddAttribute(16, "onclick", () =>
                {
                    SetSortStyle(2);
                });
                builder.AddAttribute(16, "style", "cursor:pointer");
                builder.AddContent(17, "Affinity");
                builder.CloseElement();

                builder.OpenElement(18, "th");
                builder.AddAttribute(19, "onclick", () =>
                {
                    SetSortStyle(3);
                });
                builder.AddAttribute(19, "style", "cursor:pointer");
                builder.AddContent(20, "Highest Level");
                builder.CloseElement();

                builder.OpenElement(21, "th");
                builder.AddAttribute(22, "text-align", "right");
                builder.AddAttribute(22, "onclick", () =>
                {
                    SetSortStyle(4);
                });
                builder.AddAttribute(22, "style", "cursor:pointer");
                builder.AddContent(23, "Assign");
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(24, "tbody");
                // With no player, the body stays empty, with neither pet rows nor the no-pets
                // message.
                if (GameState.GetPlayer() != null)
                {
                    // Rows are rebuilt from GetPetsSorted(sortStyle) on every render, so a new
                    // sort key takes effect the next time this fragment runs.
                    foreach (Pet pet in GameState.GetPlayer().GetPetsSorted(sortStyle))
                    {
                        builder.AddContent(25, LoadPet(pet));
                    }
                    // Checked on the Pets collection itself after the loop. A player with no pets
                    // sees one message row in the body.
                    if (GameState.GetPlayer().Pets.Count == 0)
                    {
                        builder.OpenElement(26, "tr");
                        builder.OpenElement(27, "td");
                        builder.AddContent(28, "You don't have any pets. Visit the pet store near Mount Queple to buy one.");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            };
        }

        /// <summary>
        /// Builds one table row for a pet. The active pet is found by comparing Name, not by
        /// reference, both for the highlight and for the disabled Assign button.
        /// </summary>
        private RenderFragment LoadPet(Pet pet)
        {
            return (builder) =>
            {
                builder.OpenElement(17, "tr");
                builder.AddAttribute(17, "class", "skill-table");
                // activePet is tested for null first, so a player with no pet following skips the
                // Name comparison and gets no highlight.
                if (GameState.GetPlayer().activePet != null && GameState.GetPlayer().activePet.Name == pet.Name)
                {
                    builder.AddAttribute(17, "style", "background-color:aquamarine");
                }

                builder.OpenElement(18, "td");
                builder.AddAttribute(18, "onclick", () =>
                {
                    ShowPetInfo(pet);
                });
                // Hovering the name shows the affinity as a tooltip, and clicking it opens the
                // detail view for this pet.
                builder.AddAttribute(19, "title", pet.Affinity);
                builder.AddAttribute(20, "style", "cursor:pointer");
                builder.AddContent(21, pet.Name);
                builder.CloseElement();

                builder.OpenElement(18, "td");

                builder.AddContent(19, pet.GetTotalLevels());
                builder.CloseElement();

                builder.OpenElement(18, "td");
                builder.AddContent(19, pet.Affinity);
                builder.CloseElement();

                builder.OpenElement(18, "td");
                // When GetHighestSkill returns null, the cell reads Untrained. Otherwise the text
                // is the skill name with its unboosted level in parentheses, for example a level 5
                // skill reads Name(5), and the tooltip shows GetExperienceRequired for that level
                // followed by "exp to level".
                if (pet.GetHighestSkill() != null)
                {
                    builder.AddAttribute(19, "title", Extensions.GetExperienceRequired(pet.GetHighestSkill().GetSkillLevelUnboosted()) + " exp to level");
                    builder.AddContent(19, pet.GetHighestSkill().SkillName + "(" + pet.GetHighestSkill().GetSkillLevelUnboosted() + ")");
                }
                else
                {
                    builder.AddContent(19, "Untrained");
                }
                builder.CloseElement();


                builder.OpenElement(18, "td");
                builder.OpenElement(18, "button");
                builder.AddAttribute(18, "class", "btn btn-primary");
                // The button colour depends only on MinLevel: the values 1, 20 and 30 each get a
                // fixed colour, and any other value gets an empty style.
                if (pet.MinLevel == 1)
                {
                    builder.AddAttribute(18, "style", "background-color:#8ad3e7;border-color:#8ad3e7");
                }
                else if (pet.MinLevel == 20)
                {
                    builder.AddAttribute(18, "style", "background-color:#78e06d;border-color:#78e06d");
                }
                else if (pet.MinLevel == 30)
                {
                    builder.AddAttribute(18, "style", "background-color:#d85247;border-color:#d85247");
                }
                else
                {
                    builder.AddAttribute(18, "style", "");
                }
                // The pet already following the player gets a disabled button with a tooltip and
                // no click handler. Every other pet's button makes that pet the active pet.
                if (GameState.GetPlayer().activePet == null || GameState.GetPlayer().activePet.Name != pet.Name)
                {
                    builder.AddAttribute(18, "onclick", () =>
                    {
                        AssignPet(pet);
                    });
                    builder.AddContent(18, "Assign");
                }
                else
                {
                    builder.AddAttribute(18, "disabled", true);
                    builder.AddAttribute(18, "title", "This pet is already following you.");
                    builder.AddContent(18, "Assign");
                }
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            };
        }

        /// <summary>
        /// Builds the detail view for petToShow. BuildRenderTree only calls it when that field is
        /// not null, which is why the member accesses here have no null check.
        /// </summary>
        private RenderFragment LoadPetInfoMenu()
        {
            return (builder) =>
            {
                builder.OpenComponent<MenuButtons>(0);
                builder.CloseComponent();

                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "buddy-top");
                builder.OpenElement(2, "h1");
                builder.AddAttribute(3, "title", petToShow.Description);
                builder.AddAttribute(4, "style", "text-align:left;font-weight:bold;line-height:40px;display:flex");

                builder.OpenElement(5, "img");
                // The portrait path is built from the pet name, so the image file must be named
                // exactly after the pet, with a .png extension.
                builder.AddAttribute(6, "src", "data/ItemIcons/" + petToShow.Name + ".png");
                builder.AddAttribute(7, "style", "width:100px;height:100px;opacity:1");


                builder.CloseElement();
                builder.AddContent(8, petToShow.Name);
                builder.CloseElement();

                builder.OpenElement(9, "button");
                builder.AddAttribute(10, "class", "btn btn-primary");
                builder.AddAttribute(11, "style", "");

                builder.AddAttribute(12, "onclick", () =>
                {
                    HidePetInfo();
                });

                builder.AddContent(13, "Back");
                builder.CloseElement();

                builder.OpenElement(14, "div");
                builder.AddContent(15, petToShow.Description);
                builder.CloseElement();

                builder.AddContent(16, LoadSkills(petToShow));

                builder.CloseElement();
            };
        }

        /// <summary>
        /// Builds the skill table for the given pet, with one row per entry in skills holding a
        /// lock icon, a progress bar and the level. The parameter hides the field of the same name,
        /// and the caller passes petToShow.
        /// </summary>
        private RenderFragment LoadSkills(Pet petToShow)
        {
            return (builder) =>
            {
                builder.OpenElement(2, "h1");
                builder.AddContent(3, "Skills");
                builder.CloseElement();

                builder.OpenElement(4, "p");
                builder.AddContent(4, "Total Level:" + petToShow.GetTotalLevels());
                builder.CloseElement();

                builder.OpenElement(4, "table");
                builder.AddAttribute(5, "style", "width:100%");
                builder.OpenElement(6, "thead");
                builder.OpenElement(7, "tr");
                builder.OpenElement(8, "th");
                builder.AddAttribute(9, "align", "left");
                builder.AddContent(10, "Skill");
                builder.CloseElement();
                builder.OpenElement(11, "th");
                builder.AddContent(12, "Experience");
                builder.CloseElement();
                builder.OpenElement(13, "th");
                builder.AddAttribute(14, "text-align", "right");
                builder.AddContent(15, "Level");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(16, "tbody");
                foreach (Skill skill in petToShow.skills)
                {
                    builder.OpenElement(17, "tr");
                    builder.AddAttribute(18, "class", "skill-table");
                    builder.OpenElement(19, "td");
                    // The skill cell's tooltip reports GetSkillBoost for this skill, followed by
                    // "x".
                    builder.AddAttribute(19, "title", "Boosts experience gain by " + petToShow.GetSkillBoost(skill) + "x");

                    builder.OpenElement(20, "img");
                    // The icon mirrors IsBlocked. Clicking it flips that flag through
                    // ToggleSkillBlock, which re-renders so the other icon appears.
                    if (skill.IsBlocked)
                    {
                        builder.AddAttribute(21, "src", "/data/ItemIcons/Lock.png");

                    }
                    else
                    {
                        builder.AddAttribute(21, "src", "/data/ItemIcons/Unlock.png");

                    }
                    builder.AddAttribute(22, "style", "height:20px;width:20px;");
                    builder.AddAttribute(22, "onclick", () =>
                    {
                        ToggleSkillBlock(skill);
                    });

                    builder.CloseElement();


                    builder.AddContent(23, skill.SkillName);
                    builder.CloseElement();
                    builder.OpenElement(24, "td");

                    builder.OpenElement(25, "div");
                    builder.AddAttribute(26, "class", "progress");
                    // At level 1, the remaining experience is measured against
                    // GetExperienceRequired(1); otherwise it is measured against the unboosted
                    // level. For example, if that requirement is 100 and SkillExperience is 40,
                    // the tooltip reads "Exp to Next Level: 60".
                    if (skill.GetSkillLevel() == 1)
                    {
                        builder.AddAttribute(27, "title", "Exp to Next Level: " + (Extensions.GetExperienceRequired(1) - skill.SkillExperience).ToString());

                    }
                    else
                    {
                        builder.AddAttribute(27, "title", "Exp to Next Level: " + (Extensions.GetExperienceRequired(skill.GetSkillLevelUnboosted()) - skill.SkillExperience).ToString());

                    }

                    builder.OpenElement(28, "div");
                    builder.AddAttribute(29, "class", "progress-bar bg-success");
                    // Bar width and aria-valuenow both come from GetProgressForLevel called with
                    // GetSkillLevel, while the tooltip above uses GetSkillLevelUnboosted above
                    // level 1.
                    builder.AddAttribute(30, "style", GetWidthString(skill));
                    builder.AddAttribute(31, "role", "progressbar");
                    builder.AddAttribute(32, "aria-valuenow", GetValueString(skill));
                    builder.AddAttribute(33, "aria-valuemin", "0");
                    builder.AddAttribute(34, "aria-valuemax", "100");
                    builder.OpenElement(35, "font");
                    builder.AddAttribute(36, "color", "black");
                    // The text on the bar is the raw experience total, not the percentage.
                    builder.AddContent(37, skill.SkillExperience);
                    builder.CloseElement();

                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();

                    builder.OpenElement(35, "td");
                    // Shows GetSkillLevel, unlike the list view's Highest Level column, which
                    // shows GetSkillLevelUnboosted.
                    builder.AddContent(36, skill.GetSkillLevel());
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            };
        }

        /// <summary>
        /// Turns the progress value into a CSS width, so a progress of 45 gives "width: 45%". The
        /// aria range is declared as 0 to 100 to match this percentage.
        /// </summary>
        string GetWidthString(Skill skill)
        {
            return "width: " + Extensions.GetProgressForLevel(skill.SkillExperience, skill.GetSkillLevel()) + "%";
        }

        /// <summary>
        /// Gives the same progress value as GetWidthString, as plain text for aria-valuenow.
        /// </summary>
        string GetValueString(Skill skill)
        {
            return Extensions.GetProgressForLevel(skill.SkillExperience, skill.GetSkillLevel()).ToString() + "";
        }

        /// <summary>
        /// Stores the sort key and calls GameState.UpdateState rather than StateHasChanged. The new
        /// order is read from sortStyle on this component's next render.
        /// </summary>
        void SetSortStyle(int i)
        {
            sortStyle = i;
            GameState.UpdateState();
            Console.WriteLine("Clicked");
        }

        /// <summary>
        /// Writes the active pet onto the player object, so the choice is kept there and not in
        /// this component. The re-render moves the highlight and the disabled button to the new
        /// row.
        /// </summary>
        void AssignPet(Pet pet)
        {
            GameState.GetPlayer().activePet = pet;
            StateHasChanged();
        }

        /// <summary>
        /// Switching views needs only the field change and a re-render, because BuildRenderTree
        /// reads petToShow on every render.
        /// </summary>
        void ShowPetInfo(Pet pet)
        {
            petToShow = pet;
            StateHasChanged();
        }

        /// <summary>
        /// Clearing the field sends the next render back to the list, with the previous sort key
        /// still applied.
        /// </summary>
        void HidePetInfo()
        {
            petToShow = null;
            StateHasChanged();
        }

        /// <summary>
        /// Flips the flag on the Skill object itself, so the block state is kept with the pet's
        /// skill and stays after the detail view closes.
        /// </summary>
        void ToggleSkillBlock(Skill skill)
        {
            skill.IsBlocked = !skill.IsBlocked;

            StateHasChanged();
        }



        [Inject] MessageManager MessageManager { get; set; }
        [Inject] GameState GameState { get; set; }
        /// <summary>
        /// Subscribes once when the component initializes. From then on, every StateChanged event
        /// re-renders whichever view is active.
        /// </summary>
        protected override void OnInitialized()
        {
            GameState.StateChanged += OnGameStateChanged;
            StateHasChanged();
        }

        /// <summary>
        /// Removes the same handler that OnInitialized added, so the GameState event no longer holds a
        /// reference to this component or calls into it after disposal.
        /// </summary>
        public void Dispose() => GameState.StateChanged -= OnGameStateChanged;

        /// <summary>
        /// Ignores the sender and the arguments: any state change triggers a full re-render.
        /// </summary>
        void OnGameStateChanged(object sender, EventArgs e) => StateHasChanged();
    }
}
