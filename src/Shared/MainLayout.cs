/*
 * Lays out every page in three Bootstrap columns. The first holds navigation links, the second the
 * routed page body with the message log under it, and the third the experience and furniture cards
 * plus one or two side menus picked from GameState.sideMenus. Split view swaps the middle and side
 * widths between col-4 and col-6, so the row still adds up to twelve. Before game data has loaded,
 * only the root page shows its body, and OnParametersSet sends other routes back to "/". Any
 * GameState.StateChanged or MessageManager.MessageAdded event redraws the whole layout.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Quepland.Shared
{
    public class MainLayout : LayoutComponentBase, IDisposable
    {
        [Inject] private GameState GameState { get; set; }
        [Inject] private MessageManager MessageManager { get; set; }
        [Inject] private NavigationManager UriHelper { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "row");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "col-2");
            builder.AddContent(4, Link("/", "Home"));
            builder.AddContent(5, Link("/Bank/", "Bank"));
            // Only unlocked areas get a link, at "/" + URL + "/". Every one reuses sequence number
            // 6 inside the loop, so Blazor's diff matches these links by their order.
            foreach (Area area in Program.areaManager.GetAreas())
            {
                if (area.IsUnlocked)
                {
                    builder.AddContent(6, Link("/" + area.URL + "/", area.Name));
                }
            }
            builder.AddContent(7, Link("/PetStore", "Pet Store"));
            builder.AddContent(8, Link("/Workshop", "Workshop"));
            builder.AddContent(9, Link("/Followers", "Followers"));
            builder.AddContent(10, Link("/Help", "Help"));
            builder.AddContent(11, Link("/OldUpdates", "Old Updates"));
            builder.AddContent(12, Link("/PetUpdate", "Pets update"));
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", GameState.isSplitView ? "col-4" : "col-6");
            // An empty base-relative path is the root page, which always renders. Any other page
            // body stays hidden until gameDataLoaded is true, matching the redirect in
            // OnParametersSet.
            if (GameState.gameDataLoaded || UriHelper.ToBaseRelativePath(UriHelper.Uri) == "")
            {
                builder.AddContent(15, Body);
            }
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "style", "margin-top:20px");
            // Messages appear in the order GetMessages returns them. Each Colour string goes
            // straight into the style attribute, so it must be a valid CSS colour.
            foreach (var message in MessageManager.GetMessages())
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "style", "color:" + message.Colour);
                builder.AddContent(20, message.Text);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", GameState.isSplitView ? "col-6" : "col-4");
            builder.AddAttribute(23, "style", "position:relative");
            builder.OpenComponent<ExperienceCard>(24);
            builder.CloseComponent();
            builder.OpenComponent<FurnitureCard>(25);
            builder.CloseComponent();
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "row");
            // Panel 0 always shows, and panel 1 only in split view. Each panel reads its own slot
            // of GameState.sideMenus, so once split view is on, sideMenus needs at least two
            // entries.
            builder.AddContent(28, SidePanel(0));
            if (GameState.isSplitView)
            {
                builder.AddContent(29, SidePanel(1));
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        private RenderFragment Link(string href, string text) => builder =>
        {
            builder.OpenElement(0, "p");
            builder.OpenElement(1, "a");
            builder.AddAttribute(2, "href", href);
            builder.AddContent(3, text);
            builder.CloseElement();
            builder.CloseElement();
        };

        /// <summary>
        /// Any menu name other than Crafting, Pets or Followers, Inventory included, falls to the
        /// default: the menu buttons plus the inventory. The position is passed down as
        /// splitViewPosition so the child menu writes back to the same slot.
        /// </summary>
        private RenderFragment SidePanel(int position) => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col");
            switch (GameState.sideMenus[position])
            {
                case "Crafting":
                    builder.OpenComponent<CraftingMenu>(2);
                    builder.AddAttribute(3, "splitViewPosition", position);
                    builder.CloseComponent();
                    break;
                case "Pets":
                    builder.OpenComponent<PetMenu>(4);
                    builder.AddAttribute(5, "splitViewPosition", position);
                    builder.CloseComponent();
                    break;
                case "Followers":
                    builder.OpenComponent<FollowersMenu>(6);
                    builder.AddAttribute(7, "splitViewPosition", position);
                    builder.CloseComponent();
                    break;
                default:
                    builder.OpenComponent<MenuButtons>(8);
                    builder.AddAttribute(9, "splitViewPosition", position);
                    builder.CloseComponent();
                    builder.OpenComponent<Inventory2>(10);
                    builder.CloseComponent();
                    break;
            }
            builder.CloseElement();
        };

        /// <summary>
        /// Runs on each parameter set, including every navigation. If data isn't loaded and the
        /// route isn't the root, it navigates to "/".
        /// </summary>
        protected override void OnParametersSet()
        {
            if (!GameState.gameDataLoaded && UriHelper.ToBaseRelativePath(UriHelper.Uri) != "")
            {
                UriHelper.NavigateTo("/");
            }
        }

        /// <summary>
        /// One handler serves both events.
        /// </summary>
        protected override void OnInitialized()
        {
            GameState.StateChanged += OnStateChanged;
            MessageManager.MessageAdded += OnStateChanged;
        }

        /// <summary>
        /// Removes the handler from both events. The layout's handler would otherwise stay attached
        /// to the two shared singletons after the layout is gone.
        /// </summary>
        public void Dispose()
        {
            GameState.StateChanged -= OnStateChanged;
            MessageManager.MessageAdded -= OnStateChanged;
        }

        private void OnStateChanged(object sender, EventArgs e) => StateHasChanged();
    }
}
