/*
 * Renders the fixed heading and lumber-processing description of the page at /Workshop. It
 * subscribes to GameState.StateChanged on init and removes the handler on dispose. While the page
 * is shown, every shared state change therefore requests a re-render, even though the markup never
 * reads that state.
 */
using Microsoft.AspNetCore.Components;
using Quepland.Shared;

namespace Quepland.Pages {
    [Route("/Workshop")]
    [Layout(typeof(MainLayout))]
    public class Workshop : ComponentBase, System.IDisposable {
        [Inject] private GameState GameState { get; set; }
        [Inject] private System.Net.Http.HttpClient Http { get; set; }

        protected override void BuildRenderTree (Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder) {
            builder.AddMarkupContent(0, "<h1>The Workshop</h1>\r\n");
            builder.AddMarkupContent(1, "<p>Inside you find all the tools you need to start processing lumber.</p>");
        }

        #pragma warning disable 1998
        protected override void OnInitialized() {            
            GameState.StateChanged += OnGameStateChanged;            
            StateHasChanged();
        }

        void System.IDisposable.Dispose() {
            GameState.StateChanged -= OnGameStateChanged;
        }

        private void OnGameStateChanged(object sender, System.EventArgs e) {
            StateHasChanged();
        }

    }
}
