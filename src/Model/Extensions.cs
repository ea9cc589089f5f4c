/*
 * Collects shared helpers: level and experience math, random draws from one shared Random, array
 * reshaping, and the parsers and writers for several parts of the save text. The parsers split on
 * the same separators their writers join with, so a format change needs both sides.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Quepland
{
    public static class Extensions
    {
        private static readonly Random rand = new Random();

        /// <summary>The total experience at which level + 1 begins: 83 at level 1.</summary>
        public static long GetExperienceRequired(this int level)
        {
            // Sums floor(l + 300 · 2^(l/7)) over levels 1 to level and divides by 4. Level 1 adds
            // floor(1 + 331.2) = 332, giving 83; level 0 or less gives 0.
            double points = 0;
            for (int l = 1; l <= level; l++)
            {
                points += Math.Floor(l + 300 * Math.Pow(2, l / 7.0));
            }
            return (long)Math.Floor(points / 4);
        }

        /// <summary>How far, in percent from 0 to 100, the experience is through the level.</summary>
        public static int GetProgressForLevel(long experience, int level)
        {
            // Example: 40 experience at level 1 runs from 0 to 83, so 40 · 100 / 83 = 48. The
            // clamp keeps experience outside the level within 0 to 100.
            long start = level <= 1 ? 0 : (level - 1).GetExperienceRequired();
            long end = level.GetExperienceRequired();
            return (int)Math.Clamp((experience - start) * 100 / (end - start), 0, 100);
        }

        public static int GetGaussianRandomInt(int mean, int stdDev)
        {
            // This is the Box–Muller transform. u1 comes from 1 - NextDouble, so it lies in (0, 1]
            // and Log never sees 0.
            double u1 = 1.0 - rand.NextDouble();
            double u2 = rand.NextDouble();
            double normal = Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Sin(2.0 * Math.PI * u2);
            return (int)(mean + stdDev * normal);
        }

        public static T[,] To2DArray<T>(this T[][] source)
        {
            // The width is the longest row, so cells past a shorter row's end keep default(T).
            int columns = source.Max(row => row.Length);
            T[,] result = new T[source.Length, columns];
            for (int i = 0; i < source.Length; i++)
            {
                for (int j = 0; j < source[i].Length; j++)
                {
                    result[i, j] = source[i][j];
                }
            }
            return result;
        }

        public static bool FollowerCanAutoCollect(this Follower follower, string skill, int level)
        {
            return follower.AutoCollectSkill == skill && follower.AutoCollectLevel >= level;
        }

        /// <summary>Draws one of the reward's item IDs by weight.</summary>
        public static int GetRandomReward(this Reward reward)
        {
            // Weights [3, 1] sum to 4. Rolls 0 to 2 drop below zero at the first weight and give
            // the first ID, and roll 3 gives the second.
            int roll = rand.Next(reward.Weights.Sum());
            for (int i = 0; i < reward.ItemIDs.Length; i++)
            {
                roll -= reward.Weights[i];
                if (roll < 0)
                {
                    return reward.ItemIDs[i];
                }
            }
            return reward.ItemIDs[reward.ItemIDs.Length - 1];
        }

        /// <summary>Reads items saved as "id,amount" joined by '/'.</summary>
        public static Dictionary<GameItem, int> GetItemDicFromString(string data, ItemDatabase itemDatabase)
        {
            Dictionary<GameItem, int> items = new Dictionary<GameItem, int>();
            // Blank entries are dropped, IDs missing from the database are skipped, and a repeated
            // ID keeps its last amount.
            foreach (string entry in data.Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                string[] parts = entry.Split(',');
                GameItem item = itemDatabase.GetItemByID(int.Parse(parts[0]));
                if (item != null)
                {
                    items[item] = int.Parse(parts[1]);
                }
            }
            return items;
        }

        /// <summary>Reads skills saved as "name:experience:level:blocked" joined by ','.</summary>
        public static List<Skill> GetSkillsFromString(string data)
        {
            List<Skill> skills = new List<Skill>();
            foreach (string entry in data.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split(':');
                Skill skill = new Skill { SkillName = parts[0], SkillExperience = long.Parse(parts[1]), IsBlocked = bool.Parse(parts[3]) };
                // "Mining:500:3:False" gives level 3; bool.Parse reads the True or False that
                // GetSkillsString writes.
                skill.SetSkillLevel(int.Parse(parts[2]));
                skills.Add(skill);
            }
            return skills;
        }

        public static string GetSkillsString(List<Skill> skills)
        {
            return string.Join(",", skills.Select(skill => skill.SkillName + ":" + skill.SkillExperience + ":" + skill.GetSkillLevelUnboosted() + ":" + skill.IsBlocked));
        }

        /// <summary>Reads IDs joined by '/', as the save keeps what is unlocked.</summary>
        public static List<int> GetIDsFromString(string data)
        {
            // Empty input gives an empty list.
            return data.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
        }
    }
}
