/*
 * Base for bUnit tests that run the real game. It registers one GameState and MessageManager,
 * which tests can also read directly, an HttpClient that reads files from disk, and local storage.
 * Time moves only when the test says so: StopTimers pauses every Timer field of GameState, and
 * Tick takes a timer's callback out by reflection and runs it once. Tests in this assembly run one
 * at a time, which matters because Program's managers are static and shared across tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Blazored.LocalStorage;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Quepland.Pages;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quepland.Tests
{
    /// <summary>
    /// Starts the game as the browser does: Index loads the data files from src/wwwroot. Timers
    /// never run on their own here; Tick runs one timer's callback on the renderer's thread.
    /// </summary>
    public abstract class GameTest : BunitContext
    {
        protected readonly GameState GameState = new GameState();
        protected readonly MessageManager MessageManager = new MessageManager();

        protected GameTest()
        {
            // Loose mode makes JS interop calls that no test set up return default values instead
            // of throwing.
            JSInterop.Mode = JSRuntimeMode.Loose;
            Services.AddSingleton(GameState);
            Services.AddSingleton(MessageManager);
            // WwwrootHandler maps only the request path to a file, so the host in this address
            // never matters.
            Services.AddSingleton(new HttpClient(new WwwrootHandler()) { BaseAddress = new Uri("http://localhost/") });
            Services.AddBlazoredLocalStorage();
        }

        protected IRenderedComponent<Pages.Index> StartGame()
        {
            var index = Render<Pages.Index>();
            // Waits for both the loaded flag and at least one player skill, and fails after ten
            // seconds. StopTimers then pauses whatever the load started.
            index.WaitForState(() => GameState.gameDataLoaded && GameState.GetPlayer().GetSkills().Count > 0, TimeSpan.FromSeconds(10));
            StopTimers();
            return index;
        }

        /// <summary>
        /// Single throws unless exactly one item has this name, so a misspelt name fails the test
        /// at once.
        /// </summary>
        protected GameItem Item(string name) => Program.itemDatabase.GetAllItems().Single(item => item.ItemName == name);

        protected Inventory Inventory => GameState.GetPlayerInventory();

        protected Inventory BankInventory => GameState.GetPlayerBank().GetInventory();

        /// <summary>Moves items from the bank to the player's inventory.</summary>
        protected void Withdraw(string name, int amount)
        {
            BankInventory.RemoveItems(Item(name), amount);
            Inventory.AddMultipleOfItem(Item(name), amount);
        }

        protected bool HasMessage(string text) => MessageManager.GetMessages().Any(message => message.Text.Contains(text));

        /// <summary>Runs the timer's callback once, as its due time would, then holds every timer again.</summary>
        protected void Tick(Func<Timer> timer)
        {
            Renderer.Dispatcher.InvokeAsync(() =>
            {
                // Goes through private runtime fields: Timer._timer holds an object whose own
                // _timer field is the queued timer that stores _timerCallback. These are .NET
                // implementation names, so if a runtime uses other names, GetField returns null
                // and this line throws.
                object holder = typeof(Timer).GetField("_timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(timer());
                object queued = holder.GetType().GetField("_timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(holder);
                var callback = (TimerCallback)queued.GetType().GetField("_timerCallback", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(queued);
                // The state argument is null, as StrengthButton's timer is created with.
                callback(null);
                // Callbacks may call Change, as StrengthButton's does, which would re-arm the real
                // timer, so every timer is paused again.
                StopTimers();
            }).Wait();
        }

        /// <summary>Holds every timer of the game, so none fires outside the renderer.</summary>
        protected void StopTimers()
        {
            foreach (Timer timer in GameTimers())
            {
                timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        private IEnumerable<Timer> GameTimers()
        {
            // Finds timers through GameState's public Timer fields, so a new timer field is
            // covered without listing it. Fields still null are skipped.
            return typeof(GameState).GetFields().Where(field => field.FieldType == typeof(Timer)).Select(field => field.GetValue(GameState) as Timer).Where(timer => timer != null);
        }

        /// <summary>
        /// Disposes every timer GameState still holds before bUnit tears down, so none keeps
        /// running after the test.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            foreach (Timer timer in GameTimers())
            {
                timer.Dispose();
            }
            base.Dispose(disposing);
        }

        private class WwwrootHandler : HttpMessageHandler
        {
            private static readonly string root = FindRoot();

            private static string FindRoot()
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                // Climbs from the test binary's folder until one contains src/wwwroot. If none
                // does, dir becomes null and the loop's next check throws.
                while (!Directory.Exists(Path.Combine(dir.FullName, "src", "wwwroot")))
                {
                    dir = dir.Parent;
                }
                return Path.Combine(dir.FullName, "src", "wwwroot");
            }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Every request answers 200 with JSON content: a path /a/b.json reads
                // src/wwwroot/a/b.json. A missing file throws from File.ReadAllText rather than
                // returning 404.
                string text = File.ReadAllText(Path.Combine(root, request.RequestUri.AbsolutePath.TrimStart('/')));
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(text, Encoding.UTF8, "application/json") });
            }
        }
    }
}
