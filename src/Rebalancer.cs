/*
 * Static registries of integer stat deltas, keyed by id and then by stat, for monsters, survivors,
 * their clothing and flashlights. The SurvivorDefinition patches read the survivor and survivor
 * clothing tables. The tables are shared mutable statics, so registrations should be made before
 * stats are queried.
 */
using System.Collections.Generic;

namespace Competitive {
    public static class Rebalancer {
        public static class Monsters {
            public static Dictionary<string, Dictionary<MonsterStats, int>> Differences = new Dictionary<string, Dictionary<MonsterStats, int>>();
            /// <summary>
            /// The first value registered for an id and stat wins. A later call with the same pair
            /// is ignored rather than overwriting or adding, and the same rule holds in every
            /// Rebalance below.
            /// </summary>
            public static void Rebalance(string monster, MonsterStats stat, int difference) {
                if (!Differences.ContainsKey(monster)) Differences.Add(monster, new Dictionary<MonsterStats, int>());
                if (!Differences[monster].ContainsKey(stat)) Differences[monster].Add(stat, difference);
            }
            public static class Clothing {
                public static Dictionary<string, Dictionary<MonsterStats, int>> Differences = new Dictionary<string, Dictionary<MonsterStats, int>>();
                public static void Rebalance(string clothing, MonsterStats stat, int difference) {
                    if (!Differences.ContainsKey(clothing)) Differences.Add(clothing, new Dictionary<MonsterStats, int>());
                    if (!Differences[clothing].ContainsKey(stat)) Differences[clothing].Add(stat, difference);
                }
            }
        }
        public static class Survivors {
            public static Dictionary<string, Dictionary<SurvivorStats, int>> Differences = new Dictionary<string, Dictionary<SurvivorStats, int>>();
            public static void Rebalance(string survivor, SurvivorStats stat, int difference) {
                if (!Differences.ContainsKey(survivor)) Differences.Add(survivor, new Dictionary<SurvivorStats, int>());
                if (!Differences[survivor].ContainsKey(stat)) Differences[survivor].Add(stat, difference);
            }
            public static class Clothing {
                public static Dictionary<string, Dictionary<SurvivorStats, int>> Differences = new Dictionary<string, Dictionary<SurvivorStats, int>>();
                public static void Rebalance(string clothing, SurvivorStats stat, int difference) {
                    if (!Differences.ContainsKey(clothing)) Differences.Add(clothing, new Dictionary<SurvivorStats, int>());
                    if (!Differences[clothing].ContainsKey(stat)) Differences[clothing].Add(stat, difference);
                }
            }
        }
        public static class Flashlights {
            public static Dictionary<string, Dictionary<SurvivorStats, int>> Differences = new Dictionary<string, Dictionary<SurvivorStats, int>>();
            public static void Rebalance(string flashlight, SurvivorStats stat, int difference) {
                if (!Differences.ContainsKey(flashlight)) Differences.Add(flashlight, new Dictionary<SurvivorStats, int>());
                if (!Differences[flashlight].ContainsKey(stat)) Differences[flashlight].Add(stat, difference);
            }
        }
    }
}
