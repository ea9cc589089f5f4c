/*
 * Describes buildings from data/buildings.json, each with salt and tannery slots, and turns a
 * tanning slot to and from comma-separated text with its finish time in ticks.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Quepland
{
    public class Building
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int Salt { get; set; }
        public List<TanningSlot> TanneryItems { get; set; } = new List<TanningSlot>();
    }

    /// <summary>An item being tanned, how many, and when it is done.</summary>
    public class TanningSlot
    {
        public int ItemID { get; set; }
        public int Amount { get; set; }
        public DateTime TimeDone { get; set; }

        /// <summary>Reads "itemID,amount,ticks", as GetDataString writes it.</summary>
        public void SetDataFromString(string data)
        {
            // Exactly three comma fields are expected; fewer raise IndexOutOfRangeException and a
            // non-number raises FormatException.
            string[] parts = data.Split(',');
            ItemID = int.Parse(parts[0]);
            Amount = int.Parse(parts[1]);
            // Ticks keep the finish time exact with no culture formatting, but the Kind is not
            // stored, so the restored time is Unspecified.
            TimeDone = new DateTime(long.Parse(parts[2]));
        }

        public string GetDataString()
        {
            return ItemID + "," + Amount + "," + TimeDone.Ticks;
        }
    }

    public class BuildingManager
    {
        private List<Building> buildings = new List<Building>();

        public async Task LoadBuildings(HttpClient Http)
        {
            buildings = await Http.GetFromJsonAsync<List<Building>>("data/buildings.json");
        }

        public List<Building> GetBuildings()
        {
            return buildings;
        }

        public Building GetBuildingByID(int id)
        {
            return buildings.Find(building => building.ID == id);
        }
    }
}
