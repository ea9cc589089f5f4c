/*
 * Draws the menu switcher for one side panel. It shows a button for each name in menus,
 * primary-styled when it matches this panel's slot in GameState.sideMenus, plus a button that
 * toggles split view. Clicks write straight into GameState and then call UpdateState, and the
 * StateChanged event redraws this component and the layout.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Quepland.Shared
{
    public class MenuButtons : ComponentBase, IDisposable
    {
        [Inject] private GameState GameState { get; set; }

        [Parameter] public int splitViewPosition { get; set; }

        /// <summary>
        /// These names must match the cases in MainLayout.SidePanel; Inventory has no case there
        /// and so gets the default panel.
        /// </summary>
        private static readonly string[] menus = { "Inventory", "Crafting", "Pets", "Followers" };

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "margin-bottom:10px");
            foreach (string menu in menus)
            {
                builder.OpenElement(2, "button");
                // splitViewPosition indexes sideMenus directly, so it must be a valid slot, as the
                // 0 or 1 MainLayout passes.
                builder.AddAttribute(3, "class", GameState.sideMenus[splitViewPosition] == menu ? "btn btn-primary" : "btn btn-secondary");
                builder.AddAttribute(4, "style", "margin:2px");
                // Each loop pass has its own menu variable, so every button's lambda shows its own
                // menu.
                builder.AddAttribute(5, "onclick", new Action(() => ShowMenu(menu)));
                builder.AddContent(6, menu);
                builder.CloseElement();
            }
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "class", "btn btn-secondary");
            builder.AddAttribute(9, "style", "margin:2px");
            builder.AddAttribute(10, "onclick", new Action(() => ToggleSplitView()));
            builder.AddContent(11, GameState.isSplitView ? "Single View" : "Split View");
            builder.CloseElement();
            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            GameState.StateChanged += OnGameStateChanged;
        }

        public void Dispose()
        {
            GameState.StateChanged -= OnGameStateChanged;
        }

        private void OnGameStateChanged(object sender, EventArgs e) => StateHasChanged();

        private void ShowMenu(string menu)
        {
            GameState.sideMenus[splitViewPosition] = menu;
            GameState.UpdateState();
        }

        private void ToggleSplitView()
        {
            GameState.isSplitView = !GameState.isSplitView;
            GameState.UpdateState();
        }
    }
}
