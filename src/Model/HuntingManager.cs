/*
 * Resumes a saved hunt with a one-shot timer. When the end time arrives, the timer clears the
 * hunting flag, posts a message and notifies the UI.
 */
using System;
using System.Threading;

namespace Quepland
{
    public class HuntingManager
    {
        private GameState gameState;
        private Timer huntTimer;

        public void SetGameState(GameState gameState)
        {
            this.gameState = gameState;
        }

        /// <summary>Resumes a saved hunt: hunting stays on until end, then ends.</summary>
        public void LoadHunt(DateTime start, DateTime end)
        {
            huntTimer?.Dispose();
            huntTimer = new Timer(_ =>
            {
                huntTimer.Dispose();
                gameState.isHunting = false;
                gameState.GetPlayer().messageManager?.AddMessage("You return from your hunt.");
                gameState.UpdateState();
            }, null, (long)Math.Max(0, (end - DateTime.Now).TotalMilliseconds), Timeout.Infinite);
        }
    }
}
