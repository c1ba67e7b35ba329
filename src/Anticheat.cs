/*
 * Checks the game's managed assemblies against known SHA-1 hashes. Tampered hashes each file at
 * the top level of the Managed folder and compares the result with the Hashes table. Each unknown
 * or mismatched file is logged as a warning through the running program's logger. The method only returns
 * whether anything was flagged; acting on that result is left to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

namespace Competitive
{
    public static class Anticheat
    {
        public static class Evaluations
        {
            internal static bool WasTriggered = false;
            /// <summary>
            /// Maps a bare file name to its expected SHA-1 digest, written as 40 lowercase hex
            /// characters with no separators. This is the same form that Tampered builds before
            /// comparing.
            /// </summary>
            private static Dictionary<string, string> Hashes = new Dictionary<string, string>
            {
                { "AmplifyBloom.dll", "1736b2fc061ed6c8a02fd320e9626d4e38810044" },
                { "AmplifyMotion.dll", "a41e59df3c89ae0bae082a6426bb13cf6e0902fe" },
                { "Assembly-CSharp-firstpass.dll", "4b5650395b36592fedf178e1899da074a37dfd9f" },
                { "Assembly-CSharp.dll", "347e15a7ca9fdd004567a90b82cc9c4014419dee" },
                { "KDTree.dll", "17e2f59725c04e5174e9705d4dbae4042fd21d5f" },
                { "MilkstoneUnityExtensions.dll", "7c98a3be015dd966ddb4e3d5004d6fc80d24173d" },
                { "Mono.Security.dll", "9f632b5a053100317f095bb2481c1f241c3acda7" },
                { "mscorlib.dll", "c7d11e94c4b10c9cd1531c1c3b4154eb8f68d3c1" },
                { "Pathfinding.ClipperLib.dll", "0db566966943f1639e4f78888fa42d86ea264985" },
                { "Pathfinding.Ionic.Zip.Reduced.dll", "7650b24feee9be0d5227b59c7f2735df6e05f15a" },
                { "Pathfinding.JsonFx.dll", "a863328e48b43f567de60eba8fa4a0d338737739" },
                { "Pathfinding.Poly2Tri.dll", "acc2479a5b56c71e2c95cd7cd2b8a75412f1c908" },
                { "pb_Stl.dll", "ad47705492eb143bf745916b35f982a8ad093907" },
                { "ProBuilderCore-Unity5.dll", "0976bafe6a1a9a474f4869409185a246cfd1e7b9" },
                { "ProBuilderMeshOps-Unity5.dll", "fad8b174d1a8ccce1f45e06efa508568a32c2ab4" },
                { "SDL2-CS.dll", "d02cb2ff294603ec32562b73d4ae411acf41da6d" },
                { "SDL2GamepadInput.dll", "4b7f91c667d3aaf4bd88b794620238a6d17efc8c" },
                { "SteamPlatformInterface.dll", "dce3c79053f6c8413a6c0842917d668f459af990" },
                { "Steamworks.NET.dll", "a2f5c8a5ecb30e524e86d074817b3cd65ee54052" },
                { "System.Core.dll", "7f574a75604c97e4a9a42b6656a5930a753fd4fc" },
                { "System.dll", "7743edfa75ead01d3ebf48b5116b455bc560aa41" },
                { "System.Xml.dll", "d72c142f8bde0a7a7b4edfca5c7b9eebeb28f05a" },
                { "System.Xml.Linq.dll", "04070d1acccfb5028c5ec3a2fbb8e0d589ece3a8" },
                { "Triangle.dll", "2eab6de999249b5def0202d56051f71e74a9d1ea" },
                { "UnityEngine.dll", "4df2809e344fe21ac7113194d5974f6c79140ad7" },
                { "UnityEngine.dll.mdb", "95f849724410c0a93ddac9e6fe0f8e67fc7f00b3" },
                { "UnityEngine.Networking.dll", "93ac6c33859f1156f96536b2208972c0d8681fab" },
                { "UnityEngine.UI.dll", "6fbea260b10bbdc2a73d9060c2af20a565f1c924" }
            };
            private static Vector3[] Survivors = new Vector3[] { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero };
            private static bool[] Teleported = new bool[4];

            internal static SurvivorController[] Movement()
            {
                var flags = new List<SurvivorController>();
                for (int i = 0; i < StageScript.Instance.Survivors.Count; i++)
                {
                    
                }

                return flags.ToArray();
            }

            internal static bool Tampered()
            {
                bool modified = false;
                // The path is built from the process working directory, so the check finds the
                // game files only when the game folder is the current directory.
                string dataFolder = Path.Combine(Directory.GetCurrentDirectory(), "WhiteNoise2_Data");
                // GetFiles lists only the top level of Managed, so files in subfolders are not
                // checked.
                var files = Directory.GetFiles(Path.Combine(dataFolder, "Managed"));
                foreach (var managed in files)
                {
                    // Each file gets its own SHA1 and stream, and both are disposed at the end of
                    // each iteration. A file is flagged when its name is missing from Hashes or
                    // its digest differs. The ContainsKey test short-circuits, so the indexer
                    // never throws on an unknown file. BitConverter yields text like "1A-2B-...",
                    // which becomes "1a2b..." once the dashes are removed and the text is
                    // lowercased.
                    using (var sha = SHA1.Create())
                    using (var stream = File.OpenRead(managed))
                        if (!Hashes.ContainsKey(Path.GetFileName(managed)) || BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").ToLowerInvariant() != Hashes[Path.GetFileName(managed)])
                        {
                            // The loop keeps going after a mismatch, so every altered or unknown
                            // file is logged, not just the first one.
                            modified = true;
                            // Logged through whichever program is running: the BepInEx plugin or the Melon mod.
                            if (Plugin.Instance != null) Plugin.Instance.LoggerInstance.LogWarning("The following assembly has been modified: " + Path.GetFileName(managed));
                            else global::Competitive.Competitive.Instance.LoggerInstance.Warning("The following assembly has been modified: " + Path.GetFileName(managed));
                        }
                }

                // Returns true when at least one file was flagged; an empty Managed folder returns
                // false.
                return modified;
            }
        }
    }
}
