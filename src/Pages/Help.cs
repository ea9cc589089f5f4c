/*
 * Shows a fixed help page of question-and-answer paragraphs written as raw markup, with no content
 * taken from game data. It still injects GameState and subscribes to StateChanged in OnInitialized, so
 * any state change redraws the page, and it removes the handler in Dispose.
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
    [Route("/Help")]
    public class Help : ComponentBase, IDisposable
    {
        [Inject] private NavigationManager UriHelper { get; set; }

        [Inject] private GameState GameState { get; set; }

        [Inject] private HttpClient Http { get; set; }

        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            // AddMarkupContent inserts each string as HTML rather than escaped text, so the tags
            // inside it render as real elements. The sequence numbers 0 to 11 are fixed and
            // increase in source order, as the render tree diff requires.
            builder.AddMarkupContent(0, "<p>Welcome to the world of Quepland! You probably have many questions. Hopefully some of the info here will answer anything you'd like to know.</p>\r\n\r\n");
            // target="_blank" opens the guide in a new browsing context, so the game page stays in
            // place.
            builder.AddMarkupContent(1, "<p><a href=\"https://guide.example/game-resource-guide\" target=\"_blank\">Game Resource Guide</a></p>\r\n\r\n");
            builder.AddMarkupContent(2, "<p><b>What do I do?</b></p>\r\n");
            builder.AddMarkupContent(3, "<p>You can do whatever you'd like! As you continue on your journey you'll find various roadblocks in your way. Mouse over them and they'll tell you what item or stat you need to pass through them.</p>\r\n\r\n");
            builder.AddMarkupContent(4, "<p><b>How do I Craft?</b></p>\r\n");
            builder.AddMarkupContent(5, "<p>Crafting can be done by using tools on materials. There are a number of items you can craft, but to start out, you'll want something like the Wood Carving Knife, and some logs in your inventory. Witht the right items, the possible options will automatically appear in the crafting menu.</p>\r\n\r\n");
            builder.AddMarkupContent(6, "<p><b>What does x skill do?</b></p>\r\n");
            builder.AddMarkupContent(7, "<p>Every skill in the game is explained in its own skill screen, which can be accessed by clicking on the skill in the skill menu to the right.</p>\r\n\r\n");
            builder.AddMarkupContent(8, "<p><b>How do I find x?</b></p>\r\n");
            builder.AddMarkupContent(9, "<p>There's an incredible Google Sheets resource for finding almost anything in the game located at the link above. Alternatively, the game's chatrooms are usually quite active and players are always happy to help. If I notice certain things are difficult to find for a lot of players I will try my best to make it more clear in game. </p>\r\n\r\n");
            builder.AddMarkupContent(10, "<p><b>I found a bug!</b></p>\r\n");
            // Because this is markup, any change to the text must keep the tags balanced, or the
            // rendered page will nest wrongly.
            builder.AddMarkupContent(11, "<p>If you ever find a bug and want to let me know, just send me a message on Kongregate or Reddit. Be sure to include the version number you're playing on (like 1.017b) as it helps me figure out if it's something I've already fixed.</p>");
        }

        /// <summary>
        /// Navigates to the bank page, the same route the follower page's Return uses.
        /// </summary>
        void Return(){
            UriHelper.NavigateTo($"/Bank/");
        }

        protected override void OnInitialized()
        {
            // Set up a handler for state changes (e.g., from the menus Blazor components)
            GameState.StateChanged += OnGameStateChanged;
            // The handler is attached before the first render, so updates raised while the page is
            // open cause a redraw.
            StateHasChanged();
        }

        void IDisposable.Dispose()
        {
            // Detaching keeps the GameState event from calling StateHasChanged on a component that
            // has left the page.
            GameState.StateChanged -= OnGameStateChanged;
        }

        void OnGameStateChanged(object sender, EventArgs e)
        {
            // Redraws on every state change. The output never varies, so this only keeps the page
            // in step with the layout.
            StateHasChanged();
        }
    }
}
#pragma warning restore 1591
