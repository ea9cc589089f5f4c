/*
 * Holds the player's skills, equipped items, known recipes, pets and HP, and applies experience
 * gains. GainExperience sends each gain through the active pet first. The pet scales the gain and
 * keeps a share for its own skill of the same name. AddExperience then raises the player's level,
 * and the message manager set through SetMessageManager reports the level-up. Equipment is tracked
 * both by each item's IsEquipped flag and by the equippedItems list, and attack and gather speed
 * are read from that list. Pets and recipes are rebuilt from save strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quepland
{
    public class Player
    {
        /// <summary>
        /// SetSkills replaces this list as a whole when a save loads. GetSkills hands out this same
        /// list, not a copy made here.
        /// </summary>
        private List<Skill> skills = new List<Skill>();
        private readonly List<GameItem> equippedItems = new List<GameItem>();
        private List<int> knownRecipes = new List<int>();
        // What a pet skill has not yet learnt of the gains, below a whole point of experience.
        private readonly Dictionary<Skill, long> petExperienceLeft = new Dictionary<Skill, long>();
        /// <summary>
        /// Stays null until SetMessageManager is called. Level-up messages are skipped through ?.
        /// while it is null.
        /// </summary>
        internal MessageManager messageManager;

        public int CurrentHP;
        public Follower activeFollower;
        public Pet activePet;
        public List<Pet> Pets = new List<Pet>();
        public House house = new House();
        /// <summary>
        /// Records the skill of the latest level-up unless LastLevelledSkillLocked is true, in
        /// which case the old value is kept.
        /// </summary>
        public string LastLevelledSkill;
        public bool LastLevelledSkillLocked;

        /// <summary>
        /// Uses the unboosted HP level, so food boosts do not raise it. Example: HP level 10 gives
        /// 40 + 100 = 140.
        /// </summary>
        public int MaxHP => 40 + GetSkill("HP").GetSkillLevelUnboosted() * 10;

        public void SetMessageManager(MessageManager messageManager)
        {
            this.messageManager = messageManager;
        }

        public Skill GetSkill(string skillName)
        {
            return skills.Find(skill => skill.SkillName == skillName);
        }

        public List<Skill> GetSkills()
        {
            return skills;
        }

        public void SetSkills(List<Skill> skills)
        {
            this.skills = skills;
        }

        /// <summary>The level with any food boost.</summary>
        public int GetLevel(string skillName)
        {
            Skill skill = GetSkill(skillName);
            // A skill name the player lacks counts as level 0.
            return skill == null ? 0 : skill.GetSkillLevel();
        }

        public int GetTotalLevel()
        {
            // Sums base levels without food boosts.
            return skills.Sum(skill => skill.GetSkillLevelUnboosted());
        }

        public bool HasRequiredLevel(GameItem item)
        {
            // Items with no ActionRequired have no requirement. Otherwise the boosted level is
            // compared, so a food boost can meet a requirement.
            return item.ActionRequired == null || GetLevel(item.ActionRequired) >= item.RequiredLevel;
        }

        /// <summary>Takes experience as "Skill:amount".</summary>
        public void GainExperience(string experience)
        {
            if (string.IsNullOrEmpty(experience))
            {
                return;
            }
            // Only the first two ':' parts are read, so "Fishing:50" gives 50 Fishing experience.
            // A missing amount part or a non-numeric amount throws.
            string[] parts = experience.Split(':');
            GainExperience(parts[0], long.Parse(parts[1]));
        }

        /// <summary>
        /// The active pet multiplies the gain by its boost for the skill and learns a tenth of it
        /// (a fifth in its affinity) unless that skill is blocked.
        /// </summary>
        public void GainExperience(string skillName, long amount)
        {
            Skill skill = GetSkill(skillName);
            if (skill == null)
            {
                return;
            }
            // The pet takes part only if it has a skill with exactly this name.
            Skill petSkill = activePet?.skills.Find(x => x.SkillName == skillName);
            if (petSkill != null)
            {
                // The multiplied amount is truncated toward zero. Both the pet's share and the
                // player's gain use this boosted amount.
                amount = (long)(amount * activePet.GetSkillBoost(petSkill));
                if (!petSkill.IsBlocked)
                {
                    // The remainder below one share is carried to the next gain. Example with
                    // share 10: a gain of 25 gives the pet 2 and keeps 5; a later gain of 7 gives
                    // (7 + 5) / 10 = 1 and keeps 2.
                    int share = activePet.Affinity == skillName ? 5 : 10;
                    petExperienceLeft.TryGetValue(petSkill, out long left);
                    AddExperience(petSkill, (amount + left) / share);
                    petExperienceLeft[petSkill] = (amount + left) % share;
                }
            }
            if (AddExperience(skill, amount))
            {
                messageManager?.AddMessage("Congratulations! Your " + skillName + " level is now " + skill.GetSkillLevelUnboosted() + ".", "green");
                if (!LastLevelledSkillLocked)
                {
                    LastLevelledSkill = skillName;
                }
            }
        }

        /// <summary>Adds the experience and returns whether the skill gained a level.</summary>
        private static bool AddExperience(Skill skill, long amount)
        {
            // Counts up from the current base level while the total experience meets that level's
            // threshold, so one large gain can raise several levels at once. The level is never
            // lowered here.
            int level = skill.GetSkillLevelUnboosted();
            skill.SkillExperience += amount;
            while (skill.SkillExperience >= level.GetExperienceRequired())
            {
                level++;
            }
            if (level == skill.GetSkillLevelUnboosted())
            {
                return false;
            }
            skill.SetSkillLevel(level);
            return true;
        }

        public bool HasPet(Pet pet)
        {
            // Pets count as the same when their Name matches, even if they are different objects.
            return Pets.Exists(x => x.Name == pet.Name);
        }

        /// <summary>0 name, 1 total levels, 2 affinity, 3 highest level, 4 the active pet first.</summary>
        public List<Pet> GetPetsSorted(int sortStyle)
        {
            // Any unknown style falls back to name order. In style 3, a pet with no highest skill
            // counts as level 1. Style 4 puts the active pet first and keeps the others in list
            // order, because LINQ ordering is stable.
            switch (sortStyle)
            {
                case 1:
                    return Pets.OrderByDescending(pet => pet.GetTotalLevels()).ToList();
                case 2:
                    return Pets.OrderBy(pet => pet.Affinity).ToList();
                case 3:
                    return Pets.OrderByDescending(pet => pet.GetHighestSkill()?.GetSkillLevelUnboosted() ?? 1).ToList();
                case 4:
                    return Pets.OrderByDescending(pet => pet == activePet).ToList();
                default:
                    return Pets.OrderBy(pet => pet.Name).ToList();
            }
        }

        /// <summary>Reads pets saved as "identifier>active>skills" joined by '/'.</summary>
        public void LoadPetsFromString(string data)
        {
            // Pets and the active pet are cleared first, so empty data leaves the player with
            // none.
            Pets = new List<Pet>();
            activePet = null;
            foreach (string entry in data.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split('>');
                // The loaded Pet is the object held in the pet manager's list, and its skills are
                // overwritten from the save. Unknown identifiers are skipped.
                Pet pet = Program.petManager.GetPets().Find(x => x.Identifier == parts[0]);
                if (pet != null)
                {
                    pet.skills = Extensions.GetSkillsFromString(parts[2]);
                    Pets.Add(pet);
                    // If several entries are marked true, the last one becomes the active pet.
                    if (bool.Parse(parts[1]))
                    {
                        activePet = pet;
                    }
                }
            }
        }

        public void LoadRecipes(List<string> recipeIDs)
        {
            // Empty entries, such as those from a trailing '/', are dropped. Any other text that
            // is not a number throws.
            knownRecipes = recipeIDs.Where(id => id.Length > 0).Select(int.Parse).ToList();
        }

        public List<int> GetRecipes()
        {
            return knownRecipes;
        }

        public void EquipItem(GameItem item)
        {
            item.IsEquipped = true;
            equippedItems.Add(item);
        }

        public void UnequipItem(GameItem item)
        {
            item.IsEquipped = false;
            equippedItems.Remove(item);
        }

        public void EquipItems(List<int> ids)
        {
            // Iterates over a copy because UnequipItem removes from equippedItems.
            foreach (GameItem item in equippedItems.ToList())
            {
                UnequipItem(item);
            }
            foreach (int id in ids)
            {
                EquipItem(Program.itemDatabase.GetItemByID(id));
            }
        }

        public List<GameItem> GetEquippedItems()
        {
            return equippedItems;
        }

        public int GetWeaponAttackSpeed()
        {
            // Uses the first equipped item with a positive AttackSpeed, or 1000 when there is
            // none.
            return equippedItems.Find(item => item.AttackSpeed > 0)?.AttackSpeed ?? 1000;
        }

        /// <summary>A time multiplier: 1 less the gather speed bonuses of the equipped items for the action.</summary>
        public double GetGatherSpeed(string action)
        {
            // Example: two equipped items that enable the action, with bonuses 0.1 and 0.15, give
            // 0.75, so a 4000 ms gather takes 3000 ms. A null action gives 1.
            return 1 - equippedItems.Where(item => action != null && item.ActionsEnabled != null && item.ActionsEnabled.Contains(action)).Sum(item => item.GatherSpeedBonus);
        }
    }
}
