/*
 * Starts the Blazor WebAssembly app. It mounts App on the #app element and registers services: one
 * HttpClient rooted at the host's base address, single MessageManager and GameState instances, and
 * Blazored local storage. The game's managers are not injected. They are static fields of Program,
 * created with the type, so every component and test in the process reaches the same instances
 * through Program.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace Quepland
{
    public class Program
    {
        public static ItemDatabase itemDatabase = new ItemDatabase();
        public static AreaManager areaManager = new AreaManager();
        public static FollowerManager followerManager = new FollowerManager();
        public static NPCManager npcManager = new NPCManager();
        public static BuildingManager buildingManager = new BuildingManager();
        public static BattleManager battleManager = new BattleManager();
        public static RoomManager roomManager = new RoomManager();
        public static FurnitureManager furnitureManager = new FurnitureManager();
        public static PetManager petManager = new PetManager();
        public static PlayfabManager playfabManager = new PlayfabManager();
        public static GatherManager gatherManager = new GatherManager();
        public static HuntingManager huntingManager = new HuntingManager();

        public static async Task Main(string[] args)
        {
            var builder = WebAssemblyHostBuilder.CreateDefault(args);
            builder.RootComponents.Add<App>("#app");
            // The HttpClient is registered as one ready-made instance, so every component that
            // injects it shares it, and relative request paths resolve against the app's base
            // address.
            builder.Services.AddSingleton(new HttpClient { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });
            builder.Services.AddSingleton<MessageManager>();
            builder.Services.AddSingleton<GameState>();
            builder.Services.AddBlazoredLocalStorage();
            await builder.Build().RunAsync();
        }
    }
}
