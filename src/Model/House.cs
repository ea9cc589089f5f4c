/*
 * Loads room and furniture definitions from their JSON files, looks rooms up by ID, and lets a
 * house collect rooms.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Quepland
{
    public class Room
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    public class RoomManager
    {
        private List<Room> rooms = new List<Room>();

        public async Task LoadRooms(HttpClient Http)
        {
            rooms = await Http.GetFromJsonAsync<List<Room>>("data/rooms.json");
        }

        public Room GetRoomByID(int id)
        {
            // Returns null when no room has the ID.
            return rooms.Find(room => room.ID == id);
        }
    }

    public class House
    {
        private readonly List<Room> rooms = new List<Room>();

        public void AddRoom(Room room)
        {
            // Rooms are kept in a plain list, so adding the same room twice stores it twice.
            rooms.Add(room);
        }
    }

    public class Furniture
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    public class FurnitureManager
    {
        private List<Furniture> furniture = new List<Furniture>();

        public async Task LoadFurniture(HttpClient Http)
        {
            furniture = await Http.GetFromJsonAsync<List<Furniture>>("data/furniture.json");
        }
    }
}
