/*
 * Shows a table of the unlocked companions from the shared follower list and lets the player pick
 * which one follows them. Each row shows the companion's name, description, assisting skill and
 * level. The row whose follower is the player's current activeFollower is highlighted and offers
 * Unfollow; every other unlocked row offers Assign. Both buttons write activeFollower through the
 * injected GameState and then call UpdateState, whose StateChanged event this page subscribes to
 * in OnInitialized, so the table redraws with the new highlight. The handler is removed again in Dispose.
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
    [Layout(typeof(Quepland.Shared.MainLayout))]
    [Route("/Followers")]
    public class Followers : ComponentBase, IDisposable
    {
        /// <summary>
        /// Used only by Return, which sends the player to the bank page.
        /// </summary>
        [Inject] private NavigationManager UriHelper { get; set; }

        [Inject] private GameState GameState { get; set; }

        [Inject] private HttpClient Http { get; set; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "btn btn-primary");
            builder.AddAttribute(2, "onclick", () => Return());
            builder.AddContent(3, "Return");
            builder.CloseElement();
            builder.AddMarkupContent(4, "\r\n");
            builder.AddMarkupContent(5, "<h1>Followers</h1>\r\n<br>\r\n");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "table table-hover");
            builder.AddMarkupContent(8, "\r\n    ");
            builder.OpenElement(9, "table");
            builder.AddAttribute(10, "style", "width:100%");
            builder.AddMarkupContent(11, "\r\n        ");
            builder.AddMarkupContent(12, "<thead>\r\n            <tr>\r\n                <th align=\"left\">Follower</th>\r\n                <th>Description</th>\r\n                <th>Assisting Stat</th>\r\n                <th>Level</th>\r\n                <th style=\"text-align:right\">Follow?</th>\r\n            </tr>\r\n        </thead>\r\n        ");
            builder.OpenElement(13, "tbody");
            builder.AddMarkupContent(14, "\r\n");
            // Locked followers produce no row at all. For each unlocked one, the comparison with
            // the player's activeFollower picks one of two row layouts, and when activeFollower is
            // null every unlocked follower falls into the Assign branch.
            foreach(Follower follower in Program.followerManager.GetFollowers()){
                if (follower.IsUnlocked) {
                    if (GameState.GetPlayer().activeFollower != follower) {
            // Sequence numbers 15 to 36 repeat for every follower in the loop, and Blazor's
            // diffing matches elements between renders by these fixed literals, so they must stay
            // constant rather than be computed.
            builder.AddContent(15, "                        ");
            builder.OpenElement(16, "tr");
            builder.AddMarkupContent(17, "\r\n                            ");
            builder.OpenElement(18, "td");
            builder.AddContent(19, follower.Name);
            builder.CloseElement();
            builder.AddMarkupContent(20, "\r\n                            ");
            builder.OpenElement(21, "td");
            builder.AddContent(22, follower.Description);
            builder.CloseElement();
            builder.AddMarkupContent(23, "\r\n                            ");
            builder.OpenElement(24, "td");
            builder.AddContent(25, follower.AutoCollectSkill);
            builder.CloseElement();
            builder.AddMarkupContent(26, "\r\n                            ");
            builder.OpenElement(27, "td");
            builder.AddContent(28, follower.AutoCollectLevel);
            builder.CloseElement();
            builder.AddMarkupContent(29, "\r\n\r\n                            ");
            builder.OpenElement(30, "td");
            builder.OpenElement(31, "button");
            builder.AddAttribute(32, "class", "btn btn-primary");
            // The lambda captures the foreach variable, which C# gives a fresh copy on each pass,
            // so each Assign button hands over its own row's follower.
            builder.AddAttribute(33, "onclick", () => Assign(follower));
            builder.AddContent(34, "Assign");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(35, "\r\n                        ");
            builder.CloseElement();
            builder.AddMarkupContent(36, "\r\n");
                    } else {
            // This is the highlighted row for the follower that is currently following. It uses
            // its own sequence range, 37 to 59, so the diff treats the two row shapes as different
            // elements.
            builder.AddContent(37, "                        ");
            builder.OpenElement(38, "tr");
            builder.AddAttribute(39, "style", "background-color:aquamarine");
            builder.AddMarkupContent(40, "\r\n                            ");
            builder.OpenElement(41, "td");
            builder.AddContent(42, follower.Name);
            builder.CloseElement();
            builder.AddMarkupContent(43, "\r\n                            ");
            builder.OpenElement(44, "td");
            builder.AddContent(45, follower.Description);
            builder.CloseElement();
            builder.AddMarkupContent(46, "\r\n                            ");
            builder.OpenElement(47, "td");
            builder.AddContent(48, follower.AutoCollectSkill);
            builder.CloseElement();
            builder.AddMarkupContent(49, "\r\n                            ");
            builder.OpenElement(50, "td");
            builder.AddContent(51, follower.AutoCollectLevel);
            builder.CloseElement();
            builder.AddMarkupContent(52, "\r\n\r\n                            ");
            builder.OpenElement(53, "td");
            builder.OpenElement(54, "button");
            builder.AddAttribute(55, "class", "btn btn-primary");
            // Unassign takes no argument because only the active follower's row shows this button,
            // and clearing the single activeFollower is enough.
            builder.AddAttribute(56, "onclick", () => Unassign());
            builder.AddContent(57, "Unfollow");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(58, "\r\n                        ");
            builder.CloseElement();
            builder.AddMarkupContent(59, "\r\n");
                    }
                }
               }

            // The three CloseElement calls below close tbody, table and the outer div, matching
            // the opens at sequences 13, 9 and 6. Dropping one leaves the render tree
            // unbalanced.
            builder.AddMarkupContent(60, "\r\n        ");
            builder.CloseElement();
            builder.AddMarkupContent(61, "\r\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(62, "\r\n");
            builder.CloseElement();
        }

        void Return(){
            UriHelper.NavigateTo($"/Bank/");
        }

        void Assign(Follower follower){
            // Setting the field replaces any previous follower, so at most one follower is active
            // at a time. UpdateState then notifies this page and every other subscribed component.
            GameState.GetPlayer().activeFollower = follower;
            GameState.UpdateState();
        }

        void Unassign(){
            // Null means no follower. The mining page checks activeFollower for null before it
            // tries any auto-collection.
            GameState.GetPlayer().activeFollower = null;
            GameState.UpdateState();
        }

        protected override void OnInitialized()
        {
            // Set up a handler for state changes (e.g., from the menus Blazor components)
            GameState.StateChanged += OnGameStateChanged;
            // The handler is attached before the first render, so a change made while the page is
            // open always causes a redraw.
            StateHasChanged();
        }

        void IDisposable.Dispose()
        {
            // Without this, later StateChanged events would keep calling StateHasChanged on a
            // component that has already left the page.
            GameState.StateChanged -= OnGameStateChanged;
        }

        void OnGameStateChanged(object sender, EventArgs e)
        {
            // Every state change causes a redraw, whatever the sender.
            StateHasChanged();
        }
    }
}
#pragma warning restore 1591
