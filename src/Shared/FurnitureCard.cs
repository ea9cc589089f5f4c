/*
 * Renders two empty nested divs while the player has a LastLevelledSkill, and nothing otherwise,
 * redrawing on every GameState.StateChanged event.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;

namespace Quepland.Shared
{
    public class FurnitureCard : ComponentBase, IDisposable
    {
        [Inject]
        private GameState GameState { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddContent(0, LoadFurniture());
        }
        private RenderFragment LoadFurniture() => builder =>
        {
            // The same LastLevelledSkill check as ExperienceCard decides whether this markup
            // appears.
            if (GameState.GetPlayer().LastLevelledSkill != null)
            {
                builder.OpenElement(0, "div");
                builder.OpenElement(1, "div");
                builder.CloseElement();
                builder.CloseElement();
            }
        };
        protected override void OnInitialized()
        {
            // This lets the card appear or disappear as LastLevelledSkill changes; Dispose removes
            // the handler.
            GameState.StateChanged += OnGameStateChanged;
            StateHasChanged();
        }

        public void Dispose()
        {

            GameState.StateChanged -= OnGameStateChanged;
        }

        private void OnGameStateChanged(object sender, EventArgs e) => StateHasChanged();
    }
}
