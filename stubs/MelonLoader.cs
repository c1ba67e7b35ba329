/*
 * Stand-in for the MelonLoader mod loader, which no registry serves: the mod base class, its
 * logger, the assembly attributes that name a mod and its game, and Melon<T>.Instance. A host
 * starts a mod as MelonLoader does: it creates it, calls OnInitializeMelon, then
 * OnLateInitializeMelon, and OnLateUpdate once per frame.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace MelonLoader
{
    public class MelonLogger
    {
        public class Instance
        {
            public Instance(string name) => Name = name;
            public string Name { get; }

            /// <summary>Raised for every line logged; the console writer below is one listener.</summary>
            public event Action<string, object> Logged = (level, text) => Console.WriteLine($"[{level}] {text}");

            public void Msg(object text) => Logged?.Invoke("Msg", text);
            public void Warning(object text) => Logged?.Invoke("Warning", text);
            public void Error(object text) => Logged?.Invoke("Error", text);
        }

        public static void Msg(object text) => Console.WriteLine($"[Msg] {text}");
    }

    /// <summary>The mod's assembly file; Hash is its SHA-256 in hex.</summary>
    public class MelonAssembly
    {
        public MelonAssembly(string location) => Location = location;
        public string Location { get; }
        public string Hash => Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(Location))).ToLowerInvariant();
    }

    public abstract class MelonBase
    {
        protected MelonBase()
        {
            LoggerInstance = new MelonLogger.Instance(GetType().Name);
            MelonAssembly = new MelonAssembly(GetType().Assembly.Location);
            HarmonyInstance = new HarmonyLib.Harmony(GetType().Assembly.FullName);
        }

        public MelonLogger.Instance LoggerInstance { get; }
        public MelonAssembly MelonAssembly { get; }
        public HarmonyLib.Harmony HarmonyInstance { get; }
        public virtual void OnInitializeMelon() { }
        public virtual void OnLateInitializeMelon() { }
    }

    public abstract class MelonMod : MelonBase
    {
        public virtual void OnLateUpdate() { }
    }

    public static class Melon<T> where T : MelonBase
    {
        public static T Instance { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type; Name = name; Version = version; Author = author;
        }

        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonGameAttribute : Attribute
    {
        public MelonGameAttribute(string developer = null, string name = null) { Developer = developer; Name = name; }
        public string Developer { get; }
        public string Name { get; }
    }
}
