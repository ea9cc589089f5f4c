/*
 * Renders the followers table, with one row for each unlocked follower from
 * Program.followerManager showing its name, assisting skill and level. The active follower's row
 * is highlighted and offers Unfollow, while every other unlocked row offers Assign. Both actions
 * change the player's activeFollower, stop current actions through GameState.StopActions, and
 * raise UpdateState so other components redraw.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Quepland.Shared;
using System;
using System.Net.Http;


namespace Quepland.Shared
{
    public class FollowersMenu : ComponentBase, IDisposable
    {
        [Inject]
        private NavigationManager UriHelper { get; set; }
        [Inject]
        private GameState GameState { get; set; }
        [Inject]
        private HttpClient Http { get; set; }

        /// <summary>
        /// Passed on to MenuButtons; the table itself does not use it.
        /// </summary>
        [Parameter]
        public int splitViewPosition { get; set; }
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "p");
            builder.OpenComponent<MenuButtons>(1);
            builder.AddAttribute(2, "splitViewPosition", splitViewPosition);
            builder.CloseComponent();
            builder.CloseElement();
            // These whitespace-only markup strings just format the produced HTML; removing them
            // changes nothing that is shown.
            builder.AddMarkupContent(3, "\r\n");
            builder.AddMarkupContent(4, "<h1>Followers</h1>\r\n<br>\r\n");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "table table-hover");
            builder.AddMarkupContent(7, "\r\n    ");

            builder.OpenElement(8, "table");
            builder.AddAttribute(9, "style", "width:100%");
            builder.AddMarkupContent(10, "\r\n        ");

            // The fixed header has four columns, matching the four cells each follower row adds.
            builder.AddMarkupContent(11, "<thead>\r\n            <tr>\r\n                <th align=\"left\">Follower</th>\r\n                <th>Assisting Stat</th>\r\n                <th>Level</th>\r\n                <th style=\"text-align:right\">Follow?</th>\r\n            </tr>\r\n        </thead>\r\n        ");

            builder.OpenElement(12, "tbody");
            builder.AddMarkupContent(13, "\r\n");

            foreach (Follower follower in Program.followerManager.GetFollowers())
            {
                // Locked followers are skipped entirely and get no row.
                if (follower.IsUnlocked)
                {
                    // Both branches build the same four cells and differ only in the highlight
                    // style and in which button the last cell holds. Each branch uses its own
                    // sequence numbers so the renderer can tell the two row shapes apart.
                    if (GameState.GetPlayer().activeFollower != follower)
                    {
                        builder.AddContent(14, "                        ");
                        builder.OpenElement(15, "tr");

                        builder.AddMarkupContent(16, "\r\n                            ");

                        builder.OpenElement(17, "td");
                        builder.AddContent(18, follower.Name);
                        builder.CloseElement();
                        builder.AddMarkupContent(19, "\r\n                            ");

                        builder.OpenElement(20, "td");
                        builder.AddContent(21, follower.AutoCollectSkill);
                        builder.CloseElement();
                        builder.AddMarkupContent(22, "\r\n                            ");

                        builder.OpenElement(23, "td");
                        builder.AddContent(24, follower.AutoCollectLevel);
                        builder.CloseElement();
                        builder.AddMarkupContent(25, "\r\n\r\n                            ");

                        builder.OpenElement(26, "td");
                        builder.OpenElement(27, "button");
                        builder.AddAttribute(28, "class", "btn btn-primary");
                        // The lambda captures this iteration's follower, so each button assigns
                        // its own row's follower.
                        builder.AddAttribute(29, "onclick", new Action(() => Assign(follower)));
                        builder.AddContent(30, "Assign");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(31, "\r\n                        ");

                        builder.CloseElement();
                        builder.AddMarkupContent(32, "\r\n");
                    }
                    else
                    {

                        builder.AddContent(33, "                        ");
                        builder.OpenElement(34, "tr");

                        builder.AddAttribute(35, "style", "background-color:aquamarine");
                        builder.AddMarkupContent(36, "\r\n                            ");

                        builder.OpenElement(37, "td");
                        builder.AddContent(38, follower.Name);
                        builder.CloseElement();
                        builder.AddMarkupContent(39, "\r\n                            ");

                        builder.OpenElement(40, "td");
                        builder.AddContent(41, follower.AutoCollectSkill);
                        builder.CloseElement();
                        builder.AddMarkupContent(42, "\r\n                            ");

                        builder.OpenElement(43, "td");
                        builder.AddContent(44, follower.AutoCollectLevel);
                        builder.CloseElement();
                        builder.AddMarkupContent(45, "\r\n\r\n                            ");

                        builder.OpenElement(46, "td");
                        builder.OpenElement(47, "button");
                        builder.AddAttribute(48, "class", "btn btn-primary");
                        // Unassign takes no argument because only the active follower's row shows
                        // this button.
                        builder.AddAttribute(49, "onclick", new Action(() => Unassign()));
                        builder.AddContent(50, "Unfollow");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(51, "\r\n                        ");

                        builder.CloseElement();
                        builder.AddMarkupContent(52, "\r\n");
                    }
                }
            }
            builder.AddMarkupContent(53, "\r\n        ");

            builder.CloseElement();
            builder.AddMarkupContent(54, "\r\n    ");

            builder.CloseElement();
            builder.AddMarkupContent(55, "\r\n");

            builder.CloseElement();
        }


        /// <summary>
        /// Makes the follower active, then stops whatever the player was doing before raising
        /// UpdateState and redrawing.
        /// </summary>
        private void Assign(Follower follower)
        {
            GameState.GetPlayer().activeFollower = follower;
            GameState.StopActions();
            GameState.UpdateState();
            StateHasChanged();

        }

        /// <summary>
        /// Clears the active follower, with the same stop, update and redraw steps as Assign.
        /// </summary>
        private void Unassign()
        {
            GameState.GetPlayer().activeFollower = null;
            GameState.StopActions();
            GameState.UpdateState();
            StateHasChanged();

        }


        protected override void OnInitialized()
        {
            GameState.StateChanged += OnGameStateChanged;
            StateHasChanged();
        }

        /// <summary>
        /// Explicit IDisposable implementation that removes the StateChanged handler added in
        /// OnInitialized, so a removed component is not redrawn.
        /// </summary>
        void IDisposable.Dispose()
        {
            GameState.StateChanged -= OnGameStateChanged;
        }

        void OnGameStateChanged(object sender, EventArgs e) => StateHasChanged();
    }
}
