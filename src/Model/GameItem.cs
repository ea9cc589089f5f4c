using System;

namespace Quepland
{
    public class GameItem
    {
        public int Id { get; set; }
        public string ItemName { get; set; }
        public string ItemDescription { get; set; }
        public string Icon { get; set; }
        public int Value { get; set; }
        public bool IsStackable { get; set; }
        public bool IsEquipable { get; set; }
        public bool IsEquipped { get; set; }
        public bool IsLocked { get; set; }
        public bool IsUsable { get; set; }
        public bool IsEdible { get; set; }
        public bool IsUnpackable { get; set; }
        public bool IsArrow { get; set; }
        public bool DestroyOnUse { get; set; }
        /// <summary>The skill this item needs, and whose experience and speed it uses.</summary>
        public string ActionRequired { get; set; }
        /// <summary>The action this item allows while held or equipped, such as "Mining".</summary>
        public string ActionsEnabled { get; set; }
        public int RequiredLevel { get; set; }
        /// <summary>"Skill:amount", granted when the item is gathered or made.</summary>
        public string ExperienceGained { get; set; }
        /// <summary>Milliseconds it takes to gather or make the item.</summary>
        public int GatherSpeed { get; set; }
        public string GatherString { get; set; }
        public double GatherSpeedBonus { get; set; }
        public int Damage { get; set; }
        public int Armor { get; set; }
        public int AttackSpeed { get; set; }
        public int HealAmount { get; set; }
        public string BuffedSkill { get; set; }
        public int BuffAmount { get; set; }
        public int MadeOnCreation { get; set; }
        public int AmountOfIngredientsToCreate { get; set; }
        public int[] IngredientIDs { get; set; }
        /// <summary>Pairs of [source item ID, created item ID] that this tool works on.</summary>
        public int[][] UsableIDs { get; set; }
        public int[] UnpackIDs { get; set; }
        public string UnpackString { get; set; }
        public DateTime LastAddedToInventory { get; set; }
    }
}
