/*
 * Stores a skill's name, experience and base level. The food Boost is added only in GetSkillLevel.
 * The base level starts at 1 and changes only through SetSkillLevel.
 */
namespace Quepland
{
    public class Skill
    {
        private int level = 1;

        public string SkillName { get; set; }
        public long SkillExperience { get; set; }
        /// <summary>Levels added by food while its buff lasts.</summary>
        public int Boost { get; set; }
        public bool IsBlocked { get; set; }

        public int GetSkillLevel()
        {
            return level + Boost;
        }

        public int GetSkillLevelUnboosted()
        {
            return level;
        }

        public void SetSkillLevel(int level)
        {
            this.level = level;
        }
    }
}
