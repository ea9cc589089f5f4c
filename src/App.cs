/*
 * Builds the root render tree by hand. A Router scans this assembly for routable components and
 * shows a matched route through RouteView, with MainLayout as the default layout. An unmatched
 * address gets a short message inside the same layout.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Quepland.Shared;

namespace Quepland
{
    public class App : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers restart at 0 inside each nested fragment because every fragment has
            // its own builder.
            builder.OpenComponent<Router>(0);
            builder.AddAttribute(1, "AppAssembly", typeof(App).Assembly);
            builder.AddAttribute(2, "Found", (RenderFragment<RouteData>)(routeData => b =>
            {
                b.OpenComponent<RouteView>(0);
                b.AddAttribute(1, "RouteData", routeData);
                b.AddAttribute(2, "DefaultLayout", typeof(MainLayout));
                b.CloseComponent();
            }));
            builder.AddAttribute(3, "NotFound", (RenderFragment)(b =>
            {
                b.OpenComponent<LayoutView>(0);
                b.AddAttribute(1, "Layout", typeof(MainLayout));
                b.AddAttribute(2, "ChildContent", (RenderFragment)(c => c.AddMarkupContent(0, "<p>Sorry, there's nothing at this address.</p>")));
                b.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
