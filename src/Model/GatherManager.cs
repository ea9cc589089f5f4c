namespace Quepland
{
    public class GatherManager
    {
        private GameState gameState;

        public void SetGameState(GameState gameState)
        {
            this.gameState = gameState;
        }

        /// <summary>Adds the item to the player's inventory; false when it is full.</summary>
        public bool Gather(GameItem item)
        {
            return gameState.GetPlayerInventory().AddItem(item);
        }
    }
}
