/*
 * Describes pets and computes each pet's total level, its best skill and the experience boost a
 * pet skill gives. PetManager loads the pets, then fetches data/skills.json once per pet, so each
 * pet gets its own Skill objects to level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Quepland
{
    public class Pet
    {
        public string Name { get; set; }
        public string Nickname { get; set; }
        public string Description { get; set; }
        /// <summary>The skill the pet learns, and helps with, the most.</summary>
        public string Affinity { get; set; }
        public int Cost { get; set; }
        public int MinLevel { get; set; }
        public string Identifier { get; set; }
        public List<Skill> skills = new List<Skill>();

        public int GetTotalLevels()
        {
            return skills.Sum(skill => skill.GetSkillLevelUnboosted());
        }

        /// <summary>Null while no skill is above level 1.</summary>
        public Skill GetHighestSkill()
        {
            Skill highest = skills.OrderByDescending(skill => skill.GetSkillLevelUnboosted()).FirstOrDefault();
            // Ties go to the first skill in list order, because OrderByDescending is stable.
            return highest != null && highest.GetSkillLevelUnboosted() > 1 ? highest : null;
        }

        /// <summary>One percent more experience for the player per level gained, two in the affinity.</summary>
        public double GetSkillBoost(Skill skill)
        {
            // Example: level 11 in the affinity gives 1 + 10 · 0.02 = 1.2, and level 11 in another
            // skill gives 1.1; level 1 gives 1.0.
            return Math.Round(1 + (skill.GetSkillLevelUnboosted() - 1) * (skill.SkillName == Affinity ? 0.02 : 0.01), 2);
        }
    }

    public class PetManager
    {
        private List<Pet> pets = new List<Pet>();

        public async Task LoadPets(HttpClient Http)
        {
            pets = await Http.GetFromJsonAsync<List<Pet>>("data/pets.json");
            foreach (Pet pet in pets)
            {
                pet.skills = await Http.GetFromJsonAsync<List<Skill>>("data/skills.json");
            }
        }

        public List<Pet> GetPets()
        {
            return pets;
        }
    }
}
