/*
 * Renders one button that starts or stops weight-lifting, chosen by GameState.isWorkingOut.
 * Starting stores a repeating Timer in GameState.workoutTimer. Each tick grants Strength
 * experience, lengthens the timer's own interval and posts messages. A closure keeps the slowdown
 * factor and tiredness stage for that session. OnInitialized subscribes to GameState.StateChanged and
 * Dispose unsubscribes, so any shared state change redraws the button.
 */
using System.Threading;
using Microsoft.AspNetCore.Components;
using Quepland.Shared;

namespace Quepland.Pages {
    [Layout(typeof(MainLayout))]
    public class StrengthButton : ComponentBase, System.IDisposable {

        [Inject] private MessageManager MessageManager { get; set; }

        [Inject] private GameState GameState { get; set; }
        [Inject] private System.Net.Http.HttpClient Http { get; set; }

        protected override void BuildRenderTree (Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder) {
            builder.OpenElement(0, "p");
            builder.AddContent(1, RenderButton());
            builder.CloseElement();
        }

        /// <summary>
        /// Each branch uses its own sequence numbers, so Blazor's diff treats the start and stop
        /// buttons as different elements.
        /// </summary>
        public Microsoft.AspNetCore.Components.RenderFragment RenderButton() => builder => {
            if(GameState.isWorkingOut == false) {
                builder.OpenElement(0, "button");
                builder.AddAttribute(1, "style", "margin-bottom:10px");
                builder.AddAttribute(2, "class", "btn btn-primary");
                builder.AddAttribute(3, "onclick", new System.Action(() => { TrainStrength(); }));

                // Lifting can't start while gathering, hunting or using is in progress.
                if (GameState.isGathering || GameState.isHunting || GameState.isUsing) {
                  builder.AddAttribute(4, "disabled", true);
                }
                builder.AddContent(5, "Lift Weights");
                builder.CloseElement();
                builder.OpenElement(6, "br");
                builder.CloseElement();                
            } else {
                builder.OpenElement(7, "button");
                builder.AddAttribute(8, "style", "margin-bottom:10px");
                builder.AddAttribute(9, "class", "btn btn-primary");
                builder.AddAttribute(10, "onclick", new System.Action(() => { GameState.StopActions(); }));

                builder.AddContent(11, "Stop Lifting");
                builder.CloseElement();
                builder.OpenElement(12, "br");
                builder.CloseElement();
            }
        };

        public string TrainStrength ()
        {
            // These locals live in the timer's closure, so each new session restarts at a
            // one-second interval and no tiredness.
            double speedMulti = 1;
            int tiredLevel = 0;
            GameState.StopActions();

            MessageManager.AddMessage($"You begin lifting weights.");
            GameState.isWorkingOut = true;

            GameState.workoutTimer = new Timer((_) => {
                GameState.GetPlayer().GainExperience("Strength:6");
                // The interval is set before speedMulti grows, so it lags one tick: at tiredLevel
                // 0 the first two ticks both wait 1000 ms.
                GameState.workoutTimer.Change((int)(1000*speedMulti), (int)(1000*speedMulti));
                // At Strength level 1 and tiredLevel 0 each tick adds 0.0005 × 99 = 0.0495, so
                // after eleven ticks speedMulti is about 1.545 and the first tiredness message
                // fires.
                speedMulti += (0.0005) * System.Math.Max(1, 100 - GameState.GetPlayer().GetLevel("Strength")) * (tiredLevel + 1);
                MessageManager.AddMessage($"You lift weights for a while.");
                if(speedMulti > 1.5 && speedMulti < 1.6 && tiredLevel == 0) {
                  MessageManager.AddMessage($"You begin to feel tired.");
                  tiredLevel = 1;
                } else if (speedMulti > 3.0 && speedMulti < 3.1 && tiredLevel == 1) {
                  MessageManager.AddMessage($"You begin to feel very tired.");
                  tiredLevel = 2;
                } else if (speedMulti > 10 && speedMulti < 10.1 && tiredLevel == 2) {
                  MessageManager.AddMessage($"You begin to feel extremely tired.");
                  tiredLevel = 3;
                }
                GameState.UpdateState();
                StateHasChanged();
            }, null, 1000, 1000);
            GameState.UpdateState();
            StateHasChanged();


            return "";
        }

        protected override void OnInitialized() {            
            GameState.StateChanged += OnGameStateChanged;            
            StateHasChanged();
        }

        /// <summary>
        /// Unsubscribing stops the shared GameState from calling back into a disposed component.
        /// </summary>
        void System.IDisposable.Dispose() {
            GameState.StateChanged -= OnGameStateChanged;
        }

        private void OnGameStateChanged(object sender, System.EventArgs e) {
            StateHasChanged();
        }
    }
}
