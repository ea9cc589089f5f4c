/*
 * Pairs the bank's item store with display tabs of item IDs, and turns the tabs to and from '/'-
 * and ','-separated text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quepland
{
    public class Bank
    {
        private readonly Inventory inventory = new Inventory(0);
        /// <summary>Tabs of item IDs, each in display order.</summary>
        public List<List<int>> tabs = new List<List<int>> { new List<int>() };
        public int currentTab;

        public Inventory GetInventory()
        {
            return inventory;
        }

        public void AddItemsToCurrentTab(List<int> ids)
        {
            tabs[currentTab].AddRange(ids.Where(id => !tabs[currentTab].Contains(id)));
        }

        /// <summary>Reads tabs written by GetTabsString: IDs joined by ',', tabs by '/'.</summary>
        public void LoadTabsFromString(string data)
        {
            // "1,2/5/" gives tabs [1, 2], [5] and an empty third tab; the index returns to 0
            // because the old one may not exist in the new list.
            tabs = data.Split('/').Select(tab => tab.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList()).ToList();
            currentTab = 0;
        }

        public string GetTabsString()
        {
            return string.Join("/", tabs.Select(tab => string.Join(",", tab)));
        }
    }
}
