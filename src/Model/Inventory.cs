/*
 * Counts items per GameItem object and enforces a space limit: a stack of a stackable item takes
 * one space, and each unit of any other item takes one; a bank skips the limit. The checked adds
 * refuse when space runs out, while the Unlimited adds and the removals always apply. Keys compare
 * by object, so two GameItem instances with one ID are counted apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quepland
{
    public class Inventory
    {
        private Dictionary<GameItem, int> items = new Dictionary<GameItem, int>();
        private readonly int maxSize;
        /// <summary>A bank has no space limit.</summary>
        public bool isBank;

        public Inventory(int maxSize)
        {
            this.maxSize = maxSize;
        }

        public Dictionary<GameItem, int> GetItems()
        {
            return items;
        }

        /// <summary>A stack of a stackable item takes one space; each unit of another item takes one.</summary>
        public int GetAvailableSpaces()
        {
            if (isBank)
            {
                return int.MaxValue;
            }
            // Example: 30 spaces holding 500 coins and 4 unstackable swords uses 1 + 4 = 5,
            // leaving 25. The floor of 0 matters once Unlimited adds have overfilled it.
            return Math.Max(0, maxSize - items.Sum(pair => pair.Key.IsStackable ? 1 : pair.Value));
        }

        public bool HasItem(GameItem item)
        {
            return items.ContainsKey(item);
        }

        public bool HasItem(int id)
        {
            return items.Keys.Any(item => item.Id == id);
        }

        public int GetAmountOfItem(GameItem item)
        {
            return items.TryGetValue(item, out int amount) ? amount : 0;
        }

        public int GetCoins()
        {
            return items.Where(pair => pair.Key.Id == 0).Sum(pair => pair.Value);
        }

        public bool AddItem(GameItem item)
        {
            return AddMultipleOfItem(item, 1);
        }

        /// <summary>Adds nothing and returns false when there is no room for all of them.</summary>
        public bool AddMultipleOfItem(GameItem item, int amount)
        {
            // A stackable already held needs no new space, so adding to its stack always succeeds.
            // Adding 3 unstackable items with 2 spaces free adds none.
            int spacesNeeded = item.IsStackable ? (HasItem(item) ? 0 : 1) : amount;
            if (spacesNeeded > GetAvailableSpaces())
            {
                return false;
            }
            AddMultipleOfItemUnlimited(item, amount);
            return true;
        }

        public void AddMultipleOfItemUnlimited(GameItem item, int amount)
        {
            // Zero or negative amounts do nothing, so this never lowers a count.
            if (amount <= 0)
            {
                return;
            }
            items[item] = GetAmountOfItem(item) + amount;
            // The stamp is on the GameItem object, so every inventory holding that object sees it.
            item.LastAddedToInventory = DateTime.Now;
        }

        public void AddOneOfMultipleItemsUnlimited(List<GameItem> itemsToAdd)
        {
            foreach (GameItem item in itemsToAdd)
            {
                AddMultipleOfItemUnlimited(item, 1);
            }
        }

        public void RemoveItems(GameItem item, int amount)
        {
            // Removing the held amount or more drops the entry, so no zero or negative count
            // remains.
            int left = GetAmountOfItem(item) - amount;
            if (left > 0)
            {
                items[item] = left;
            }
            else
            {
                items.Remove(item);
            }
        }

        public bool RemoveOneOfItem(GameItem item)
        {
            if (!HasItem(item))
            {
                return false;
            }
            RemoveItems(item, 1);
            return true;
        }

        public void LoadItems(Dictionary<GameItem, int> newItems)
        {
            items = new Dictionary<GameItem, int>(newItems);
        }

        /// <summary>
        /// True when an equipped item enables the action, or with fromAnyItem any item held.
        /// </summary>
        public bool ActionIsEnabled(string action, bool fromAnyItem = false)
        {
            // ActionsEnabled is matched as a substring, so a longer text that contains the action
            // also counts.
            return items.Keys.Any(item => (fromAnyItem || item.IsEquipped) && item.ActionsEnabled != null && item.ActionsEnabled.Contains(action));
        }
    }
}
