/*
 * Receives JavaScript callbacks that end a pet purchase or restore and applies them to the shared
 * GameState. A completed purchase adds the pending petToBuy to the player's pets and clears it. A
 * failure only clears it. A restore looks the pet up in buyablePets. Each callback ends with
 * UpdateState so pages redraw.
 */
using Microsoft.JSInterop;

namespace Quepland
{
    /// <summary>Handed to the Kongregate glue, which calls back when a Kreds purchase or a restore ends.</summary>
    public class PetPurchase
    {
        private readonly GameState gameState;

        public PetPurchase(GameState gameState)
        {
            this.gameState = gameState;
        }

        [JSInvokable]
        public void PurchaseComplete()
        {
            gameState.GetPlayer().Pets.Add(gameState.petToBuy);
            gameState.petToBuy = null;
            gameState.UpdateState();
        }

        [JSInvokable]
        public void PurchaseFailed()
        {
            gameState.petToBuy = null;
            gameState.UpdateState();
        }

        [JSInvokable]
        public void RestorePet(string identifier)
        {
            Pet pet = gameState.buyablePets.Find(x => x.Identifier == identifier);
            // Unknown identifiers and pets the player already has are ignored, so repeating a
            // restore does not add a pet twice. HasPet matches pets by name.
            if (pet != null && !gameState.GetPlayer().HasPet(pet))
            {
                gameState.GetPlayer().Pets.Add(pet);
            }
            gameState.UpdateState();
        }
    }
}
