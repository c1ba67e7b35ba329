/*
 * Stand-in for the game's support libraries (Milkstone.*, Logic.*, Pathfinding, the platform and
 * session layer), which no registry serves. Namespaces the mod only imports hold one internal
 * placeholder. Only the members the mod calls; each does plain
 * work: it stores what it is given and hands back what it holds. The session layer keeps its
 * sessions in memory on this machine instead of a matchmaking server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Milkstone.Utils
{
    public class Future<T>
    {
        public T Value;
    }

    public class Future<T, E> : Future<T>
    {
        public E Error;
    }

    public class Future<T, E, L> : Future<T, E>
    {
        public L Progress;
    }

    /// <summary>An int kept between MinValue and MaxValue.</summary>
    public class LimitedInt
    {
        private int value;
        public LimitedInt(int minValue, int maxValue, int value) { MinValue = minValue; MaxValue = maxValue; Value = value; }
        public int MinValue { get; }
        public int MaxValue { get; set; }
        public void MaxOut() => Value = MaxValue;
        public int Value { get => value; set => this.value = Math.Clamp(value, MinValue, MaxValue); }
    }

    public class GameRandom : System.Random
    {
        public float NextFloat(float min, float max) => min + (float)NextDouble() * (max - min);
        public float NextFloat(float max) => NextFloat(0f, max);
    }

    public static class GameMath
    {
        public static GameRandom Random = new GameRandom();
        public static string IntToString(int value) => value.ToString();
        public static Vector2 XZ(Vector3 v) => new Vector2(v.x, v.z);
    }

    public static class SceneUtils
    {
        /// <summary>The first T below root on an object whose name ends with suffix.</summary>
        public static T GetComponentInChildrenWithSuffix<T>(GameObject root, string suffix, bool includeInactive = false) where T : Component
        {
            if ((includeInactive || root.activeSelf) && root.name.EndsWith(suffix) && root.GetComponent<T>() != null)
                return root.GetComponent<T>();
            foreach (Transform child in root.transform.children)
            {
                T found = GetComponentInChildrenWithSuffix<T>(child.gameObject, suffix, includeInactive);
                if (found != null) return found;
            }
            return null;
        }
    }
}

namespace Milkstone.Utils.UI
{
    enum Unused { }
}

namespace Milkstone.UnityExtensions
{
    enum Unused { }
}

namespace Milkstone.Utilities
{
    enum Unused { }
}

namespace Milkstone.Utilities.Extensions
{
    enum Unused { }
}

namespace Milkstone.Local
{
    enum Unused { }
}

namespace MilkstoneUnityExtensions
{
    enum Unused { }
}

namespace Logic.Configurations
{
    /// <summary>How a character is built; the mod names it only in a patch attribute.</summary>
    public class CharacterBuilderConfiguration { }
}

namespace Logic.Items
{
    public class Totem : UnityEngine.MonoBehaviour
    {
        public bool IsDisabled;
        public System.Collections.Generic.List<SurvivorController> DetectedSurvivors = new System.Collections.Generic.List<SurvivorController>();
    }
}

namespace Logic.Perks.Monster
{
    public class IncreaseStatWhenBanished : MonsterPerk
    {
        public int MaxTimes = 10;
        public float Multiplier = 0.01f;
    }
}

namespace Logic.Perks
{
    public class Silent : MonsterPerk
    {
        public float DizzySpeedMultiplier = 0.5f;
    }

    public class Agility : SurvivorPerk
    {
        public float Multiplier = 1.2f;
    }

    public class SurvivorStatModifier : SurvivorPerk
    {
        public float Multiplier = 1f;
    }
}

namespace PlayerInput
{
    enum Unused { }
}

namespace Pro
{
    enum Unused { }
}

namespace Milkstone.Logic.Buffs
{
    public enum BuffTypes { Additive, Multiplier }

    public class BuffFloat
    {
        public BuffFloat(BuffTypes type, float amount) { Type = type; Amount = amount; }
        public BuffTypes Type { get; }
        public float Amount { get; }
    }

    /// <summary>A stat with its base value and its value after buffs.</summary>
    public class BuffedFloat
    {
        public BuffedFloat(float baseValue) { BaseValue = baseValue; Value = baseValue; }
        public float BaseValue;
        public float Value;

        public void AddBuff(BuffFloat buff) => Value = buff.Type == BuffTypes.Multiplier ? Value * buff.Amount : Value + buff.Amount;
        public static implicit operator float(BuffedFloat stat) => stat.Value;
    }
}

namespace Milkstone.GameUtils.Mode
{
    public static class GameManager
    {
        public static object CurrentGame;
        public static object PersistentData;
        public static int? MainPlayerIndex = 0;

        public static bool TryGetCurrentGame<T>(out T game) => Take(CurrentGame, out game);
        public static bool TryGetPersistentData<T>(out T data) => Take(PersistentData, out data);

        /// <summary>Ends the current game and forgets it.</summary>
        public static void Clear()
        {
            (CurrentGame as IDisposable)?.Dispose();
            CurrentGame = null;
        }

        private static bool Take<T>(object held, out T value)
        {
            value = held is T t ? t : default;
            return held is T;
        }
    }
}

namespace Milkstone.Game
{
    public interface ISignedInGamer
    {
        bool AllowOnlineSessions { get; }
    }

    public interface IGamer
    {
        string Gamertag { get; }
    }

    public class SignedInGamer : ISignedInGamer, IGamer
    {
        public string Gamertag { get; set; }
        public bool AllowOnlineSessions { get; set; } = true;
    }

    public class PlatformInterface
    {
        public static PlatformInterface Instance = new PlatformInterface();
        public List<ISignedInGamer> Gamers = new List<ISignedInGamer> { new SignedInGamer() };
        public ISignedInGamer GetGamer(int index) => Gamers[index];
    }
}

namespace Milkstone.Game.Network
{
    using Milkstone.Utils;

    public enum SessionType { Casual }
    public enum SearchRange { Query, LanOnly }
    public enum SessionState { Lobby, Hosting, Playing }
    public enum SessionJoinError { None, Full }

    public class FindCondition
    {
        public enum Conditions { EqualTo }
        public FindCondition(int value, Conditions condition) { Value = value; Condition = condition; }
        public int Value { get; }
        public Conditions Condition { get; }
    }

    public class SessionFindProperties
    {
        internal readonly Dictionary<int, FindCondition> conditions = new Dictionary<int, FindCondition>();
        public FindCondition this[int index] { get => conditions[index]; set => conditions[index] = value; }
    }

    public interface IAvailableSession
    {
        string UniqueId { get; }
        SessionState SessionState { get; }
        IDictionary<int, int?> SessionProperties { get; }
    }

    public interface IAvailableSessionCollection
    {
        int Count { get; }
        IEnumerable<IAvailableSession> Sessions { get; }
    }

    public interface IParty { }

    public interface ISession
    {
        void Leave();
    }

    /// <summary>A session hosted on this machine; its properties are what finders match on.</summary>
    public class AvailableSession : IAvailableSession, ISession
    {
        public string UniqueId { get; set; }
        public SessionState SessionState { get; set; }
        public IDictionary<int, int?> SessionProperties { get; } = new Dictionary<int, int?>();
        public int Members;
        public void Leave() => Members--;
    }

    class SessionCollection : IAvailableSessionCollection
    {
        public List<IAvailableSession> List = new List<IAvailableSession>();
        public int Count => List.Count;
        public IEnumerable<IAvailableSession> Sessions => List;
    }

    public class NetworkInterface
    {
        public static NetworkInterface Instance = new NetworkInterface();
        public bool SupportsSearchRanges;
        public List<AvailableSession> Hosted = new List<AvailableSession>();

        public IEnumerator Find(SessionType type, SearchRange range, List<ISignedInGamer> gamers, SessionFindProperties properties, Future<IAvailableSessionCollection> result, bool open)
        {
            SessionCollection found = new SessionCollection();
            found.List.AddRange(Hosted.Where(s => properties.conditions.All(c => s.SessionProperties.TryGetValue(c.Key, out int? v) && v == c.Value.Value)));
            result.Value = found;
            yield break;
        }

        public IEnumerator FindAsParty(SessionType type, SearchRange range, IParty party, SessionFindProperties properties, Future<IAvailableSessionCollection> result, bool open) =>
            Find(type, range, null, properties, result, open);

        public IEnumerator Join(List<ISignedInGamer> gamers, IAvailableSession session, Future<ISession, SessionJoinError, long> result)
        {
            AvailableSession joined = (AvailableSession)session;
            joined.Members++;
            result.Value = joined;
            yield break;
        }

        public IEnumerator JoinAsParty(IParty party, IAvailableSession session, Future<ISession, SessionJoinError, long> result) => Join(null, session, result);
    }
}

namespace Logic
{
    /// <summary>An int kept XOR-masked in memory.</summary>
    public class EncryptedInt
    {
        private readonly int key = new System.Random().Next();
        private int masked;
        public EncryptedInt(int value) => Value = value;
        public int Value { get => masked ^ key; set => masked = value ^ key; }
    }
}

namespace Logic.Mode
{
    public class WhiteNoiseGameData : IDisposable
    {
        public bool Disposed { get; private set; }
        public void Dispose() => Disposed = true;

        private Scoring lastRoundScore;
        public Scoring LastRoundScore => lastRoundScore;

        /// <summary>Ends a round: keeps its score and updates the local player's rank.</summary>
        public void EndRound(Scoring score, Teams team)
        {
            lastRoundScore = score;
            UpdateRank(team, false, false, false);
        }

        private void UpdateRank(Teams team, bool abandoned, bool disconnected, bool host)
        {
            float result = lastRoundScore.WinnerTeam == null ? 0f : lastRoundScore.WinnerTeam == team ? 1f : -1f;
            PlayerProgressManager.Instance.EndRankedMatch(team, lastRoundScore.GetLocalFullScore().Rank, result, abandoned, disconnected, host);
        }
    }

    public class WhiteNoisePersistentGameData
    {
        private WhiteNoiseNetworkLogic networkLogic;
        public WhiteNoisePersistentGameData(WhiteNoiseNetworkLogic networkLogic) => this.networkLogic = networkLogic;
        public bool IsOnline { get; set; }
        public GameModes GameMode { get; set; }
    }
}

namespace Logic.Perks.Totems
{
    public class TotemPerk : UnityEngine.ScriptableObject
    {
        public string Id;
        public bool AllowInClassicMode = true;
        public TotemPerkInstance CreateInstance(MonsterData monster) => new TotemPerkInstance(this, monster);
    }

    public class IncreaseStatPerTotemsPlaced : TotemPerk
    {
        public int MaxSoftCap, MaxTotems;
        public float MultiplierPerTotem, MultiplierPerTotemOverMax;
        public MonsterData.BuffedStats Stat;
    }

    public class ReduceSurvivorStatPerTotemsPlaced : TotemPerk
    {
        public int MaxSoftCap, MaxTotems;
        public float MultiplierPerTotem, MultiplierPerTotemOverMax;
        public SurvivorData.BuffedStats[] Stats;
    }

    public class ChangeSurvivorStatNearTotem : TotemPerk
    {
        public float Distance, Multiplier;
        public SurvivorData.BuffedStats Stat;
    }

    public class ChangeMonsterStatNearTotem : TotemPerk
    {
        public float Distance, Multiplier;
        public MonsterData.BuffedStats Stat;
    }

    public class MarkSurvivorsOnDetection : TotemPerk
    {
        public float Duration = 8f;
    }
}

namespace Pathfinding
{
    public enum PathCompleteState { NotCalculated, Error, Complete, Partial }

    public class Path
    {
        public PathCompleteState CompleteState;
        public List<Vector3> vectorPath = new List<Vector3>();
        public OnPathDelegate callback;
        public Vector3 endPoint => vectorPath[vectorPath.Count - 1];
    }

    public delegate void OnPathDelegate(Path path);

    public class ABPath : Path
    {
        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null) => new ABPath { vectorPath = { start, end }, callback = callback };
    }

    /// <summary>A path of the given length in units of 1/1000, away from avoid.</summary>
    public class FleePath : Path
    {
        /// <summary>
        /// The library's FleePath searches the graph for a route leading away from the avoided
        /// point. This one is a single straight segment from start, length/1000 units directly
        /// away. When start equals avoid, Normalize gives zero and both points coincide.
        /// </summary>
        public static FleePath Construct(Vector3 start, Vector3 avoid, int length)
        {
            Vector3 away = start - avoid;
            away.Normalize();
            return new FleePath { vectorPath = { start, start + away * (length / 1000f) } };
        }
    }

    public class RandomPath : Path
    {
        /// <summary>
        /// RandomPath here is likewise one straight segment in a random horizontal direction, not a
        /// graph search as in the library.
        /// </summary>
        public static RandomPath Construct(Vector3 start, int length)
        {
            Vector3 direction = Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.up) * Vector3.forward;
            return new RandomPath { vectorPath = { start, start + direction * (length / 1000f) } };
        }
    }

    /// <summary>Calculates a path at once: on this stand-in's open ground the straight line is it.</summary>
    public class Seeker : MonoBehaviour
    {
        private Path prevPath;
        /// <summary>
        /// In the A* Pathfinding Project, StartPath queues the path, and its callback runs on a
        /// later frame once calculation finishes. Here the path is marked Complete and the callback
        /// is called before StartPath returns, so callers get the result on the same frame.
        /// </summary>
        public Path StartPath(Path path)
        {
            path.CompleteState = PathCompleteState.Complete;
            prevPath = path;
            path.callback?.Invoke(path);
            return path;
        }
    }
}
