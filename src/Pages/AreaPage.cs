/*
 * Routed page for one area, found by its URL segment. OnParametersSet looks up the area and turns
 * on GameState.canSell when the area has a Shop action. Dispose turns it off again, so selling is
 * possible only while this page is shown. The render lists the area's actions as link buttons or
 * embedded components, and shows a notice when no area matches the URL.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Quepland.Shared;

namespace Quepland.Pages
{
    [Layout(typeof(MainLayout))]
    [Route("/{thisArea}/")]
    public class AreaPage : ComponentBase, IDisposable
    {
        [Inject] private GameState GameState { get; set; }

        [Parameter] public string thisArea { get; set; }

        private Area area;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // OnParametersSet runs before rendering, so a null area here means the URL matched no
            // area.
            if (area == null)
            {
                builder.AddMarkupContent(0, "<p>Sorry, there's nothing at this address.</p>");
                return;
            }
            builder.OpenElement(1, "h1");
            builder.AddContent(2, area.Name);
            builder.CloseElement();
            // Actions not named in the switch render nothing on this page.
            foreach (string action in area.Actions)
            {
                switch (action)
                {
                    case "BaitFishing":
                    case "GemMining":
                        builder.OpenElement(3, "p");
                        builder.OpenElement(4, "a");
                        builder.AddAttribute(5, "class", "btn btn-primary");
                        // Builds /{area URL}/{action}/, which BaitFishingMenu's route matches for
                        // bait fishing.
                        builder.AddAttribute(6, "href", "/" + area.URL + "/" + action + "/");
                        builder.AddContent(7, action == "BaitFishing" ? "Bait Fishing" : "Gem Mining");
                        builder.CloseElement();
                        builder.CloseElement();
                        break;
                    case "LiftWeights":
                        builder.OpenComponent<Quepland.Pages.StrengthButton>(8);
                        builder.CloseComponent();
                        break;
                    case "PetForgetter":
                        builder.OpenComponent<Quepland.Pages.PetForgetter>(9);
                        builder.CloseComponent();
                        break;
                    case "Shop":
                        builder.AddMarkupContent(10, "<p>There is a shop here. Sell your items from your inventory.</p>");
                        break;
                }
            }
        }

        protected override void OnParametersSet()
        {
            area = Program.areaManager.GetAreaByURL(thisArea);
            // Runs on every parameter change, so moving from one area to another updates canSell
            // without Dispose being called in between.
            GameState.canSell = area != null && area.Actions.Contains("Shop");
            GameState.UpdateState();
        }

        public void Dispose()
        {
            GameState.canSell = false;
            GameState.UpdateState();
        }
    }
}
