/*
 * Displays a fixed page of text about pets being added to the game together with in-app purchases.
 * It explains that pets earn experience at one-tenth the player's rate and that their levels give
 * the player bonus experience. It also covers how affinities and specialization roles add further
 * boosts. All content is static markup; the only behavior is a GameState.StateChanged
 * subscription, added on initialization and removed on disposal, which triggers re-renders.
 */
using System;
using System.Linq;
using System.Net.Http;
using Microsoft.AspNetCore.Components;

namespace Quepland.Pages
{
    [Layout(typeof(Quepland.Shared.MainLayout))]
    [Route("/PetUpdate")]
    public class PetUpdate : ComponentBase, IDisposable
    {
        [Inject]
        private NavigationManager UriHelper { get; set; }
        [Inject]
        private GameState GameState { get; set; }
        [Inject]
        private HttpClient Http { get; set; }

        /// <summary>
        /// Each call emits one block of static markup. Nothing here reads component or game state,
        /// so every re-render produces the same output.
        /// </summary>
        protected override void BuildRenderTree (Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.AddMarkupContent(0, "<p>With pets now in the game, Quepland has its first in-app purchases included with the update. I realize microtransactions are a very contentious issue, so I thought it might be good to explain my view on them here.</p>\r\n\r\n\r\n");
            __builder.AddMarkupContent(1, "<p>I spent a good amount of time thinking about what kind of monetization I wanted to add to Quepland. While leaving everything completely free would be nice, \r\n    I currently would be making more money working a part time minimum wage job one day a week than what I'm earning with Quepland.\r\n    I really like the way the game is turning out and I would love to continue to develop it for a long time, but with the\r\n    way things are going I am going to have to start working on other projects. With that in mind, I am adding some small microtransactions to the game\r\n    to see if it is a viable source of income, or if I need to make multiple games in order to get by on Kongregate.</p>\r\n\r\n");
            __builder.AddMarkupContent(2, "<p>The structure of Quepland made me shy away from items or boosts that increase gathering speed or the like. I find microtransactions that make the game\r\n    shorter in that way to be counterproductive. The game becomes less fun for the purchaser more quickly, and the creator keeps their paying player base for\r\n    a shorter amount of time. Nothing in Quepland really lent itself well to paid items, so I decided to add a new feature that would work better with them.</p>\r\n\r\n");
            __builder.AddMarkupContent(3, "<p>Pets are creatures that follow the player around and earn experience just like players do, at one-tenth the rate. For every level a pet has gained in a stat, the player\r\n    gains bonus experience when training that stat. Every pet has an affinity, which is a stat that they gain experience for more quickly in, and help players gain more\r\n    experience more quickly in return. In addition to affinities, pets also have a specialization role, which is based on the average of their combat, gathering, and crafting stats. The\r\n    highest of those three groups also gets a boost.</p>\r\n\r\n");
            __builder.AddMarkupContent(4, "<p>Right now, pets are mainly an experience gaining mechanism, but I have a lot of ideas for them in the future, including pet competitions and tasks similar to slayer tasks in Runescape.\r\n    They also serve the purpose of making it more possible to attain levels greater than 100, which Construction and Magic will also help with. </p>\r\n\r\n");
            __builder.AddMarkupContent(5, "<p>So these are pets. I realize this is a ton of text, but I figure if a few people read it the information can disseminate to the less interested players.</p>");
        }

        /// <summary>
        /// Subscribes so the page redraws whenever GameState raises StateChanged.
        /// </summary>
        protected override void OnInitialized()
        {
            GameState.StateChanged += OnGameStateChanged;
            StateHasChanged();
        }

        /// <summary>
        /// Removes the handler added in OnInitialized, so GameState no longer holds a reference to
        /// this disposed page.
        /// </summary>
        void IDisposable.Dispose()
        {
            GameState.StateChanged -= OnGameStateChanged;
        }

        /// <summary>
        /// Handler for GameState.StateChanged that asks the framework to re-render this page.
        /// </summary>
        private void OnGameStateChanged(object sender, EventArgs e)
        {
            StateHasChanged();
        }
    }
}
