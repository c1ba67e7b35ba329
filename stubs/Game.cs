/*
 * Stand-in for the game's own assembly (Assembly-CSharp), which is not rebuilt: the stage, its
 * characters and their data, the lobby, menus, network manager and progress manager, with the
 * members the mod calls, patches by name or reads by reflection. Methods do plain work on the
 * state they hold; where the mod patches a method, the method exists here with that signature and
 * visibility so Harmony finds it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Logic;
using Logic.Items;
using Logic.Perks.Totems;
using Milkstone.Game.Network;
using Milkstone.Logic.Buffs;
using Milkstone.Utils;
using Pathfinding;
using UnityEngine;
using UnityEngine.Networking;

public enum Teams { Survivors = 0, Survivor = 0, SURVIVOR = 0, Investigations = 0, Monster = 1, Monsters = 1, Creature = 1, MONSTER = 1 }
public enum GameModes { WhiteNoise2, CLASSIC, Ranked, GotvFun, ClassicFun, WeekendStory, THEHUNTED, RANKED = Ranked, Competitive = Ranked }
public enum AIDifficulties { Easy, Normal, Hard, Nightmare }
public enum ConsumibleItems { None, AirStrike, Barricade, Battery, Flashbang, Gadget, Medkit, RocketLauncher, KEY, KEYCARD, FUEL, INJURYSPRAY, TORNIQUET, FUSEBOX, LORECODE, BANDAGE = Medkit }
public enum MonsterPowers { NONE, LIGHT_SPEED }
public enum MonsterPowerIndices { First, Second }
public enum LightstickColors { None }
public enum ContextualTypes { GoalFound, Tape, NotificationClue }
public enum ConnectionError { None, Timeout }

/// <summary>A stat's rating on the game's scale.</summary>
public enum SurvivorStatValues { NORMAL = 5, Ten = 10 }

public interface IEntityController { }

public enum SurvivorStats
{
    Bravery, Endurance, Exploration, Flashlight, Speed, Stealth, Vitality, SpeedMultiplier, BaseImmortalityReactionTime,
    BurningDamageMaxInterval, ImmortalityIdleDurationMax,
    BRAVERY = Bravery, ENDURANCE = Endurance, EXPLORATION = Exploration, FLASHLIGHT = Flashlight, SPEED = Speed, STEALTH = Stealth, VITALITY = Vitality
}

public enum MonsterStats
{
    Horror, Instinct, Power, Resistance, Speed, Strength, Totems, AbilityDurationMultiplier, BaseSpeedMultiplier, FearBoostCooldown,
    RespawnDurationMultiplier, SpeedMultiplierWhenChasing
}

public static class GameModesHelper
{
    public static bool IsClassic(this GameModes mode) => mode == GameModes.CLASSIC || mode == GameModes.ClassicFun;
}

/// <summary>The game's balancing formulas, by survivor count or item.</summary>
public static class GameGlobals
{
    public static int ConsumibleSpawnCountByType(ConsumibleItems item) => item == ConsumibleItems.None ? 0 : 3;
    public static int FinaleSpawnCount(int survivors) => survivors + 2;
    public static int FinalePickCount(int survivors) => survivors + 1;
    public static int Goals_BookSpawnCount(int survivors) => survivors;
    public static int Goals_RitualItemsRequired(int survivors) => survivors;
    public static int Goals_RitualItemsSpawnCount(int survivors) => survivors + 1;

    public static int GoalSpawnCount(int survivors, GameModes mode, ref int books, ref int rituals)
    {
        books = survivors / 2;
        rituals = 1;
        return 8;
    }

    public static float MonsterBaseEndurance(int survivors) => 2f + survivors * 0.5f;
    public static float MonsterEnduranceGainOnFlashAmount(int survivors) => 0.1f * survivors;
    public static float MonsterSkillCooldownFactor(int numberOfSurvivors) => 1f;
    public static float SurvivorUseConsumibleItemDuration(ConsumibleItems item) => 2f;
    public static float MonsterSpeedMultiplier(SurvivorStatValues speed) => 0.8f + (int)speed * 0.04f;
    public static float SurvivorSpeedMultiplier(SurvivorStatValues speed) => 0.8f + (int)speed * 0.04f;
    public static float SurvivorWoundedSpeed(LimitedInt wounds, float baseSpeed) => baseSpeed * (1f - 0.1f * (wounds.MaxValue - wounds.Value));
    public static int GetExperienceToNextLevel(int level) => 1000 + level * 100;
}

public class Localization
{
    public static string[] knownLanguages = { "English" };
    public static Dictionary<string, string[]> dictionary = new Dictionary<string, string[]>();
    public static int language;

    public static string Get(string key) => dictionary.TryGetValue(key, out string[] texts) && texts[language] != null ? texts[language] : key;
}

// ---- Definitions --------------------------------------------------------------------------------

public class CharacterDefinition
{
    public string Id;
    public Teams Team;
    public Vector3 Scale = new Vector3(1f, 1f, 1f);
    public float Height = 1.8f;
}

/// <summary>What a clothing or flashlight loads to show in the world.</summary>
public class ClothingResources
{
    public GameObject Prefab;
}

public class FlashlightResources : ClothingResources
{
    public List<Color> ColorVariations = new List<Color>();
}

public class Perk
{
    public string Id;
    public bool AllowInClassicMode = true;
}

public class SurvivorPerk : Perk
{
    public SurvivorPerkInstance CreateInstance(SurvivorData survivor) => new SurvivorPerkInstance { Perk = this };
}

public class SurvivorPerkInstance
{
    public SurvivorPerk Perk;
}

public class SurvivorDefinition : CharacterDefinition
{
    public bool IsWoman;
    public List<SurvivorPerk> Perks = new List<SurvivorPerk>();
    public SurvivorStatValues Bravery, Endurance, Exploration, Flashlight, Speed, Stealth, Vitality;

    public SurvivorStatValues GetBaseStat(SurvivorStats stat) => stat switch
    {
        SurvivorStats.Bravery => Bravery,
        SurvivorStats.Endurance => Endurance,
        SurvivorStats.Exploration => Exploration,
        SurvivorStats.Flashlight => Flashlight,
        SurvivorStats.Speed => Speed,
        SurvivorStats.Stealth => Stealth,
        SurvivorStats.Vitality => Vitality,
        _ => SurvivorStatValues.NORMAL
    };

    public SurvivorStatValues GetStat(SurvivorStats stat, SurvivorClothingDefinition clothing) =>
        GetBaseStat(stat) + (clothing.BoostedStat == stat ? 1 : 0) - (clothing.NerfedStat == stat ? 1 : 0);
}

public class MonsterPerk : Perk
{
    public MonsterPerkInstance CreateInstance(MonsterData monster) => new MonsterPerkInstance { Perk = this };
}

public class MonsterPerkInstance
{
    public MonsterPerk Perk;
}

public class TotemPerkInstance
{
    public TotemPerkInstance(TotemPerk perk, MonsterData monster) { Perk = perk; Monster = monster; }
    public TotemPerk Perk { get; }
    public MonsterData Monster { get; }
}

public class MonsterDefinition : CharacterDefinition
{
    public List<MonsterPerk> Perks = new List<MonsterPerk>();
    public MonsterPowers[] Powers = { MonsterPowers.NONE, MonsterPowers.NONE };
    public MonsterPowers GetPower(MonsterPowerIndices index) => Powers[(int)index];
    public SurvivorStatValues Totems, Speed, Instinct, Resistance, Power, Strength, Horror;

    public SurvivorStatValues GetBaseStat(MonsterStats stat) => stat switch
    {
        MonsterStats.Totems => Totems,
        MonsterStats.Speed => Speed,
        MonsterStats.Instinct => Instinct,
        MonsterStats.Resistance => Resistance,
        MonsterStats.Power => Power,
        MonsterStats.Strength => Strength,
        MonsterStats.Horror => Horror,
        _ => SurvivorStatValues.NORMAL
    };

    public SurvivorStatValues GetStat(MonsterStats stat, MonsterClothingDefinition clothing) =>
        GetBaseStat(stat) + (clothing.BoostedStat == stat ? 1 : 0) - (clothing.NerfedStat == stat ? 1 : 0);
}

public class ClothingDefinition
{
    public string Id;
    public Teams? Team;
    public CharacterDefinition Character;
    public string CharacterId => Character?.Id;
    public ClothingResources Resources = new ClothingResources();
}

public class MonsterClothingDefinition : ClothingDefinition
{
    public MonsterStats? BoostedStat, NerfedStat;
}

public class SurvivorClothingDefinition : ClothingDefinition
{
    public SurvivorStats? BoostedStat, NerfedStat;
}

public class TotemDefinition
{
    public string Id;
    public List<TotemPerk> Perks = new List<TotemPerk>();
    public int ColorVariations = 1;
}

public class FlashlightDefinition
{
    public string Id;
    public FlashlightResources Resources = new FlashlightResources();
    public int ColorVariations = 1;
    public SurvivorStatValues Speed, Endurance, Stealth, Exploration;

    public SurvivorStatValues GetStat(SurvivorStats stat) => stat switch
    {
        SurvivorStats.Speed => Speed,
        SurvivorStats.Endurance => Endurance,
        SurvivorStats.Stealth => Stealth,
        SurvivorStats.Exploration => Exploration,
        _ => SurvivorStatValues.NORMAL
    };
}

public class LevelDefinition
{
    public string Id;
}

public static class LevelDefinitionManager
{
    public static List<LevelDefinition> Levels = new List<LevelDefinition>();
    public static LevelDefinition RandomLevel => Levels.Count == 0 ? null : Levels[GameMath.Random.Next(Levels.Count)];
}

public static class CharacterManager
{
    public static List<ClothingDefinition> Clothings = new List<ClothingDefinition>();
    public static List<TotemDefinition> Totems = new List<TotemDefinition>();
    public static List<CharacterDefinition> Characters = new List<CharacterDefinition>();
    public static List<FlashlightDefinition> Flashlights = new List<FlashlightDefinition>();

    private static T Pick<T>(List<T> list) where T : class => list.Count == 0 ? null : list[GameMath.Random.Next(list.Count)];

    public static CharacterDefinition GetRandomCharacter(Teams team, List<CharacterDefinition> taken, int chance) =>
        Pick(Characters.Where(c => c.Team == team && !taken.Contains(c)).ToList());

    public static ClothingDefinition GetRandomClothing(CharacterDefinition character, int chance) => Pick(Clothings.Where(c => c.Character == character).ToList());
    public static FlashlightDefinition RandomFlashlight() => Pick(Flashlights);
    public static CharacterDefinition GetCharacter(string id) => Characters.FirstOrDefault(c => c.Id == id);
    public static SurvivorDefinition GetSurvivor(string id) => GetCharacter(id) as SurvivorDefinition;
    public static ClothingResources LoadClothingResources(ClothingDefinition clothing) => clothing.Resources;
    public static FlashlightResources LoadFlashlightResources(FlashlightDefinition flashlight) => flashlight.Resources;

    /// <summary>A random monster clothing; chance is the percentage of picks that may be any one.</summary>
    public static ClothingDefinition RandomMonsterClothing(int chance)
    {
        List<ClothingDefinition> monster = Clothings.Where(c => c.Team == Teams.Monster).ToList();
        return monster.Count == 0 ? null : monster[GameMath.Random.Next(monster.Count)];
    }

    public static TotemDefinition RandomTotem(int chance) => Totems.Count == 0 ? null : Totems[GameMath.Random.Next(Totems.Count)];
}

// ---- Stage and characters -----------------------------------------------------------------------

public class Cooldown
{
    private float start = Time.time;
    public float Interval;
    public Cooldown(float interval) => Interval = interval;
    public bool IsMaxedOut => Time.time - start >= Interval;
    public void Reset() => start = Time.time;
}

public class MilkFirstPersonController
{
    public float BackwardsMultiplier = 1f, RunningSpeed = 4f, WalkingSpeed = 3f;
    public bool EnableSprint = true;
}

public class EntityMovement : MonoBehaviour
{
    private EntityController controller;
    private MilkFirstPersonController fpController = new MilkFirstPersonController();

    public MilkFirstPersonController FirstPerson => fpController;

    protected virtual void Start()
    {
        controller = GetComponent<EntityController>();
        InitMovement();
    }

    private void Update() => UpdateMovement();

    private void InitMovement() => fpController.EnableSprint = controller is SurvivorController;

    private void UpdateMovement()
    {
        if (controller is SurvivorController survivor) fpController.WalkingSpeed = 3f * survivor.Data.Speed;
        else if (controller is MonsterController monster) fpController.WalkingSpeed = 3f * monster.Data.Speed;
    }
}

public static class CharacterBody
{
    /// <summary>The object a flashlight hangs from: the model's hand, or the model itself.</summary>
    public static GameObject GetFlashlightRoot(GameObject model, SurvivorDefinition survivor) =>
        model.transform.children.Select(c => c.gameObject).FirstOrDefault(c => c.name == "Hand") ?? model;
}

public class FlashlightScript : MonoBehaviour
{
    public int Grip;
    public Color Skin { get; private set; }
    public void SetSkin(Color color) => Skin = color;
}

public class CharacterAnimation : MonoBehaviour
{
    public enum BodyStates { Standing, Sitting }
    public static int ParamGripState, ParamBodyState;

    public static void Init()
    {
        ParamGripState = 1;
        ParamBodyState = 2;
    }

    public BodyStates DefaultAnimation { get; private set; }
    public void SetDefaultAnimation(BodyStates state) => DefaultAnimation = state;
}

public class Special : MonoBehaviour { }
public class Decoy : Special { }
public class PickableConsumible : MonoBehaviour { }
public class RitualItemInstance : GoalInstance { }

public class CombinationLockButtonInstance : GoalInstance { }
public class TotemSpawn : MonoBehaviour { }

/// <summary>What a survivor's body is touching.</summary>
public class SurvivorBody
{
    public GameObject InteractableObject;
    public void ClearInteractableObject() => InteractableObject = null;
}

public interface IGalleryHandler
{
    public class CharacterStatData
    {
        public CharacterStatData(string name, SurvivorStatValues value, SurvivorStats? stat) { Name = name; Value = value; Stat = stat; }
        public string Name { get; }
        public SurvivorStatValues Value { get; }
        public SurvivorStats? Stat { get; }
    }
}

public class GameCompass : MonoBehaviour
{
    public int Slices = 4;
    public float Spread = 0.25f;
    public float PingLifetime = 5f;
    private void Start() => Spread = 1f / Slices;
}

public class PlayerTag : MonoBehaviour
{
    public UIWidget LevelProgress;
    private void updateLocalLevel() => LevelProgress?.gameObject.SetActive(true);
    private void Update() => updateLocalLevel();
}

public class EntityController : MonoBehaviour
{
    public bool IsBot;
    public byte PlayerSlot;
    public EntityMovement Movement;
    public bool IsMonster => this is MonsterController;
    public bool IsSurvivor => this is SurvivorController;
}

public class SurvivorController : EntityController
{
    public SurvivorData Data;
    public SurvivorBody Body = new SurvivorBody();
    public int Shouts, CompassUses;
    public void Shout() => Shouts++;
    public void UsedCompass() => CompassUses++;
    public event Action OnInteract;

    /// <summary>The nearest object within reach that the survivor faces.</summary>
    private GameObject CheckInteractableObject(bool includeBots)
    {
        GameObject nearest = StageScript.Instance.GetNearestSurvivorInteractable(transform.position, out float sqrMagnitude);
        return sqrMagnitude <= 4f ? nearest : null;
    }

    private void Interact()
    {
        OnInteract?.Invoke();
        GoalInstance goal = Body.InteractableObject?.GetComponent<GoalInstance>();
        if (goal != null && !goal.IsCleared) StageScript.Instance.Clear(this, goal);
        Body.ClearInteractableObject();
    }

    public void Crazy() => Data.Crazed = true;
}

public class MonsterController : EntityController
{
    public MonsterData Data;
    public List<MonsterData.TeleportReason> Teleports = new List<MonsterData.TeleportReason>();
    public void ForceTeleport(MonsterData.TeleportReason reason) => Teleports.Add(reason);
}

public class SurvivorData
{
    public enum BuffedStats { Speed, PowerCharge, NoisePenalty, NoiseMadnessRecovery, SightRange, MovementSpeed, Strength, Resistance, StressRemoval }
    public enum SurvivorStates { Normal, Healing, Caught, Dead, ESCAPING, TOTEM_DISABLED }

    public event Action<ConsumibleItems> OnUseConsumibleItem;
    public event Action<Totem> OnDisableTotem;
    private ConsumibleItems? currentConsumibleItem;
    private SurvivorStates state = SurvivorStates.Normal;
    private int usedConsumibleItems;
    private LimitedInt lives = new LimitedInt(0, 3, 3);
    private bool autoBalanceBoost;
    private SurvivorDefinition characterDefinition;
    private List<SurvivorPerkInstance> perks = new List<SurvivorPerkInstance>();
    private int disabledTotems;
    private Totem totemBeingDisabled;
    private bool shoutPenalty;

    public SurvivorData(SurvivorController controller, SurvivorClothingDefinition clothing, FlashlightDefinition flashlight)
    {
        Controller = controller;
        CharacterDefinition = clothing.Character;
        characterDefinition = clothing.Character as SurvivorDefinition;
        Flashlight = flashlight;
        if (characterDefinition != null) CreatePerks(StageScript.Instance.GameMode.IsClassic());
    }

    public SurvivorController Controller { get; }
    public CharacterDefinition CharacterDefinition { get; }
    public FlashlightDefinition Flashlight { get; }
    public List<SurvivorPerkInstance> Perks => perks;
    public Cooldown CompassCooldown = new Cooldown(90f);
    public float Hearing = 1f, Speed = 1f, FlashlightBattery = 1f, BackwardsMultiplier = 0.6f;
    public BuffedFloat Exploration = new BuffedFloat(1f);
    public BuffedFloat Stealth = new BuffedFloat(1f);
    public BuffedFloat ConsumibleItemEffectiveness = new BuffedFloat(1f);
    public int CompassSlices = 4;
    public float CurrentMonsterVisibility;
    public bool Crazed, IsGhost, FlashlightOn = true, FlashlightOffSlowdown, CanRun = true, CanInteract = true, CanShout = true, CanUseCompass = true, IsMarked;
    public FinaleKeyInstance FinaleKeyBeingOpened;
    public PickableConsumible ConsumibleBeingPicked;
    public SurvivorDefinition Definition => characterDefinition;

    public LimitedInt Lives => lives;
    public int LivesLeft => lives.Value;
    public bool IsAlive => lives.Value > 0;
    public bool IsAliveAndIdle => IsAlive && state == SurvivorStates.Normal;
    public bool IsGhostAndIdle => IsGhost && state == SurvivorStates.Normal;
    public bool CanBeCaught => IsAlive && state != SurvivorStates.Caught;
    public SurvivorStates State => state;
    public ConsumibleItems? CurrentConsumibleItem { get => currentConsumibleItem; set => currentConsumibleItem = value; }
    public int UsedConsumibleItems => usedConsumibleItems;
    public int DisabledTotems => disabledTotems;
    public bool ShoutPenalty { get => shoutPenalty; set => shoutPenalty = value; }
    public bool AutoBalanceBoost => autoBalanceBoost;
    public float CompassUseInterval => CompassCooldown.Interval;
    public float GhostLightInterval => 20f;
    public float LightstickInterval => 40f / FlashlightBattery;
    public float ShoutInterval => shoutPenalty ? 30f : 5f;

    private void CreatePerks(bool isClassicMode)
    {
        foreach (SurvivorPerk perk in characterDefinition.Perks)
            if (!isClassicMode || perk.AllowInClassicMode) perks.Add(perk.CreateInstance(this));
    }

    public void Catch()
    {
        if (!CanBeCaught) return;
        lives.Value--;
        ChangeState(IsAlive ? SurvivorStates.Normal : SurvivorStates.Dead);
    }

    public void SetAutoBalanceBoost(bool value) => autoBalanceBoost = value;

    public void UsedConsumibleItem(ConsumibleItems item)
    {
        usedConsumibleItems++;
        OnUseConsumibleItem?.Invoke(item);
        currentConsumibleItem = null;
        if (item == ConsumibleItems.Medkit)
        {
            lives.Value += (int)ConsumibleItemEffectiveness.Value;
            ChangeState(SurvivorStates.Healing);
        }
    }

    /// <summary>Starts disabling a totem; only an idle survivor can.</summary>
    public bool DisableTotem(Totem totem)
    {
        if (state != SurvivorStates.Normal) return false;
        StartDisableTotem(totem);
        return true;
    }

    public void StartDisableTotem(Totem totem)
    {
        totemBeingDisabled = totem;
        ChangeState(SurvivorStates.ESCAPING);
    }

    public void DisabledTotem()
    {
        totemBeingDisabled.IsDisabled = true;
        OnDisableTotem?.Invoke(totemBeingDisabled);
        totemBeingDisabled = null;
        disabledTotems++;
        ChangeState(SurvivorStates.Normal);
    }

    private void ChangeState(SurvivorStates value) => state = value;
}

public class MonsterData
{
    public enum BuffedStats { MovementSpeed, Invisibility, TerrorSpeedBonus, PowerUsedPerSkullMultiplier, PowerBarRestorePerSkullMultiplier, Instinct, TotemCooldownMultiplier }

    private readonly Dictionary<BuffedStats, BuffedFloat> buffed = new Dictionary<BuffedStats, BuffedFloat>();
    public BuffedFloat GetBuffedStat(BuffedStats stat) => buffed.TryGetValue(stat, out BuffedFloat value) ? value : buffed[stat] = new BuffedFloat(1f);
    public bool EmitRoamingSounds = true, HighlightingDisabled;
    public enum TeleportReason { Stuck, FlareGun, Teleport, CatchOrShift, ShiftAbility }
    public enum MonsterStates { Normal, Grab, Caught, Win, Pounce, SEARCH, SHATTER, CONFUSE }

    private MonsterDefinition characterDefinition;
    private TotemDefinition totemDefinition;
    private List<MonsterPerkInstance> perks = new List<MonsterPerkInstance>();
    private List<TotemPerkInstance> totemPerks = new List<TotemPerkInstance>();
    private bool autoBalanceBoost;

    public MonsterData(MonsterController controller, MonsterClothingDefinition clothing, TotemDefinition totem)
    {
        Controller = controller;
        characterDefinition = clothing.Character as MonsterDefinition;
        totemDefinition = totem;
        CreatePerks(StageScript.Instance.GameMode.IsClassic());
    }

    public MonsterController Controller { get; }
    public List<TotemPerkInstance> TotemPerks => totemPerks;
    public List<MonsterPerkInstance> Perks => perks;
    public bool AutoBalanceBoost => autoBalanceBoost;
    public MonsterStates State;
    public SurvivorData CaughtSurvivor;
    public bool IsInvisible, IsFlashed, IsLosingEndurance, IsTerror, IsDizzy, UnderDirectLight, TotemBeingPlaced;
    public bool SpeedBoost, IsLightSpeedUp, HasDizzyImmunity, ImmuneToLight, IsInvulnerable, IsCatchingOrTeleporting;
    public float FlashlightVisibility, Speed = 1f, SprintSpeed = 1f, Instinct = 1f;
    public LimitedInt Endurance = new LimitedInt(0, 3, 3);
    public List<SurvivorController> FlashedBy = new List<SurvivorController>();
    public List<TeleportReason> Teleports = new List<TeleportReason>();
    public int TotemsPlaced;

    public void StartFlashed(SurvivorData survivor) => FlashbangHit(survivor?.Controller);

    public void Teleport(Vector3? position, TeleportReason reason)
    {
        if (position != null) Controller.transform.position = position.Value;
        Teleported(reason);
    }

    public void Teleported(TeleportReason reason) => Teleports.Add(reason);

    public void StartPlaceTotem()
    {
        TotemBeingPlaced = true;
        TotemsPlaced++;
    }

    private void CreatePerks(bool isClassicMode)
    {
        foreach (MonsterPerk perk in characterDefinition.Perks)
            if (!isClassicMode || perk.AllowInClassicMode) perks.Add(perk.CreateInstance(this));
        foreach (TotemPerk perk in totemDefinition.Perks)
            if (!isClassicMode || perk.AllowInClassicMode) totemPerks.Add(perk.CreateInstance(this));
    }

    public void SetAutoBalanceBoost(bool value) => autoBalanceBoost = value;

    public void FlashbangHit(SurvivorController survivor)
    {
        IsFlashed = true;
        FlashedBy.Add(survivor);
    }
}

public class GoalInstance : MonoBehaviour
{
    public bool IsCleared;
    public bool IsInteractable = true;
    public bool IsValidBotGoal = true;
}

public class EggInstance : GoalInstance { }
public class BookInstance : GoalInstance { }
public class CombinationLockInstance : GoalInstance
{
    public bool Unlocked;
}
public class RitualPentagramInstance : GoalInstance { }
public class TapeInstance : GoalInstance { }

public class FinaleKeyInstance : MonoBehaviour
{
    public bool IsPicked;
}

public class BatteryInstance : MonoBehaviour
{
    public bool IsPicked;
}

public class BaseStageScript : MonoBehaviour
{
    public static bool HasInstance => StageScript.Instance != null;
}

public class StageScript : BaseStageScript
{
    public enum StageState { Loading, Playing, Ended, InGame = Playing, Stage = Playing }
    public enum EndStageReasons { EscapedMonster, AllDead }

    public static StageScript Instance { get; private set; }

    private AIDifficulties difficulty = AIDifficulties.Normal;
    private int clearedGoalsCount;
    public event Action<SurvivorController, GoalInstance, bool> OnClearGoal;

    public StageState State { get; private set; }
    public EndStageReasons? EndReason { get; private set; }
    public GameModes GameMode;
    public MonsterController Monster;
    public List<SurvivorController> Survivors = new List<SurvivorController>();
    public EntityController LocalCharacter;
    public List<GoalInstance> Goals = new List<GoalInstance>();
    public List<FinaleKeyInstance> FinaleKeys = new List<FinaleKeyInstance>();
    public List<BatteryInstance> Batteries = new List<BatteryInstance>();
    public List<string> Chat = new List<string>();
    public List<Totem> Totems = new List<Totem>();
    public List<Special> Specials = new List<Special>();
    public int CurrentSurvivorCount => Survivors.Count(s => s != null);
    public GameObject FinalePortal;
    public int AliveSurvivorsCount => Survivors.Count(s => s.Data.IsAlive);
    public int InitialSurvivorCount;
    public bool IsFinale { get; private set; }
    public int ClearedGoals => clearedGoalsCount;
    public int OpenedFinaleKeys => FinaleKeys.Count(k => k.IsPicked);
    public AIDifficulties Difficulty => difficulty;

    private void Awake() => Instance = this;

    private void Update() { }

    public void StartGame()
    {
        InitialSurvivorCount = Survivors.Count;
        State = StageState.Playing;
    }

    /// <summary>A survivor finished a goal: it is marked cleared here, before the step a mod may replace.</summary>
    public void Clear(SurvivorController survivor, GoalInstance goal)
    {
        if (goal.IsCleared) return;
        goal.IsCleared = true;
        ClearGoal(survivor, goal);
    }

    private void ClearGoal(SurvivorController survivor, GoalInstance goal)
    {
        clearedGoalsCount++;
        OnClearGoal?.Invoke(survivor, goal, false);
        if (clearedGoalsCount >= 8)
        {
            if (GameMode.IsClassic()) EndStage(EndStageReasons.EscapedMonster);
            else BeginFinale(survivor);
        }
    }

    public void BeginFinale(SurvivorController survivor) => IsFinale = true;

    public void EndStage(EndStageReasons reason)
    {
        EndReason = reason;
        State = StageState.Ended;
    }

    public GameObject GetNearestSurvivorInteractable(Vector3 position, out float sqrMagnitude)
    {
        GoalInstance nearest = Goals.Where(g => !g.IsCleared).OrderBy(g => Vector3.SqrMagnitude(g.transform.position - position)).FirstOrDefault();
        sqrMagnitude = nearest == null ? float.MaxValue : Vector3.SqrMagnitude(nearest.transform.position - position);
        return nearest?.gameObject;
    }

    public EntityController GetCharacterFromSlot(int slot) =>
        Survivors.Cast<EntityController>().Append(Monster).FirstOrDefault(c => c != null && c.PlayerSlot == slot);

    public void QuickChatReceived(int slot, int message, int target) => Chat.Add($"{slot}: quick {message}");

    public void ContextualChatReceived(int slot, ContextualTypes type, int a, int b, int c) => Chat.Add($"{slot}: {type}");
    public void ContextualChatReceived(int slot, int type, int a, int b, int c) => ContextualChatReceived(slot, (ContextualTypes)type, a, b, c);
}

public class BotEntityMovement : EntityMovement
{
    private Path currentPath;
    private Path lastAssignedPath;
    private Seeker seeker;
    private Vector3? targetPosition;

    protected virtual void Awake() => seeker = gameObject.GetComponent<Seeker>() ?? gameObject.AddComponent<Seeker>();

    public Path LastAssignedPath => lastAssignedPath;
    public Vector3? TargetPosition => targetPosition;
}

public class SurvivorBotEntityMovement : BotEntityMovement
{
    public enum SurvivorStates { Idle, PathingGoal, PathingOther, PathingSavior, Fleeing, Grouping, NONE, IDLE, SEARCH, BREAK, SPECIAL_ESCAPE, UID, Goal, GoalProcess, RandomDirection, Running, FollowLeader }

    private bool sprint;
    private SurvivorStates state;
    private float stateStartTime;
    private bool stopPath;
    private GameObject targetGoal;

    public SurvivorController Controller => GetComponent<SurvivorController>();
    public SurvivorStates State => state;
    public bool Sprint => sprint;

    private void Start() => StartCoroutine(SurvivorPathLogic());

    /// <summary>The game's own bot: walks to the nearest goal that is not cleared.</summary>
    private IEnumerator SurvivorPathLogic()
    {
        for (;;)
        {
            GoalInstance goal = StageScript.Instance.Goals.Where(g => !g.IsCleared)
                .OrderBy(g => Vector3.Distance(g.transform.position, transform.position)).FirstOrDefault();
            if (goal != null) targetGoal = goal.gameObject;
            yield return null;
        }
    }
}

public class MonsterBotEntityMovement : BotEntityMovement
{
    public enum MonsterStates { Idle, FollowSurvivor, Teleport, Wander, FollowSound, Hunt }
    public MonsterController Controller => GetComponent<MonsterController>();

    public AIDifficulties StartedAt { get; private set; }
    public SurvivorController Following { get; private set; }
    private void StartFollowSurvivor(SurvivorController survivor) => Following = survivor;
    private void Start() => StartedAt = StageScript.Instance.Difficulty;
}

public class Flashbang : MonoBehaviour
{
    private float startTime;
    public SurvivorController survivor;
    public GameObject ExplosionPrefab;

    private void Start()
    {
        startTime = Time.time;
        StartCoroutine(Explode());
    }

    private IEnumerator Explode()
    {
        yield return new WaitForSeconds(2f);
        MonsterController monster = StageScript.Instance.Monster;
        if (Vector3.Distance(monster.transform.position, transform.position) < 8f) monster.Data.FlashbangHit(survivor);
        Destroy(gameObject);
    }
}

// ---- Scoring and progress -----------------------------------------------------------------------

public class Scoring
{
    public class EntityScore
    {
        public bool IsLocal;
        public int Rank;
    }

    public class SurvivorScore : EntityScore
    {
        public int LightsticksThrown, CompassActivations, Shouts;
        public bool Survived;
        public int PickedTapesScore, SpecialGoalsScore, BrokenSigilsScore, PickedBatteriesScore, UsedConsumiblesScore,
            MonsterFlashesScore, PartnersSavedScore, DisabledTotemScore;

        public int GetTeamPickedTapesScore(Scoring scoring) => scoring.Survivors.Where(s => s != this).Sum(s => s.PickedTapesScore);
        public int GetTeamSpecialGoalsScore(Scoring scoring) => scoring.Survivors.Where(s => s != this).Sum(s => s.SpecialGoalsScore);
        public int GetTeamBrokenSigilsScore(Scoring scoring) => scoring.Survivors.Where(s => s != this).Sum(s => s.BrokenSigilsScore);
    }

    public class MonsterScore : EntityScore
    {
        public int TotemsScore, SurvivorsKilledScore, SurvivorsKilledFirstAttemptScore, SurvivorsCaughtScore, SurvivorsCrazedScore, TrapsSetOffScore;
        public int SurvivorsKilled;
    }

    public GameModes GameMode;
    public Teams? WinnerTeam;
    public MonsterScore Monster = new MonsterScore();
    public List<SurvivorScore> Survivors = new List<SurvivorScore>();
    public bool EveryoneSurvived => Survivors.All(s => s.Survived);

    public EntityScore GetLocalFullScore() => Survivors.Cast<EntityScore>().Prepend(Monster).FirstOrDefault(s => s.IsLocal);
}

public class PlayerProgressManager
{
    private static PlayerProgressManager instance;
    public static PlayerProgressManager Instance { get => instance ??= new PlayerProgressManager(); set => instance = value; }

    private EncryptedInt monsterRank = new EncryptedInt(1000);
    private EncryptedInt survivorRank = new EncryptedInt(1000);
    private EncryptedInt monsterMatches = new EncryptedInt(0);
    private EncryptedInt survivorMatches = new EncryptedInt(0);
    private int lastMonsterRankVariation;
    private int lastSurvivorRankVariation;
    private int matchRankVariation;

    public int MonsterRank => monsterRank.Value;
    public int SurvivorRank => survivorRank.Value;
    public int MonsterMatches => monsterMatches.Value;
    public int SurvivorMatches => survivorMatches.Value;
    public int LastMonsterRankVariation => lastMonsterRankVariation;
    public int LastSurvivorRankVariation => lastSurvivorRankVariation;
    private int level = 1, levelProgress, previousLevel = 1, previousLevelProgress;
    public int PlayerLevel => level;
    public int PreviousPlayerLevel => previousLevel;
    public int LevelProgress => levelProgress;
    public int PreviousLevelProgress => previousLevelProgress;

    /// <summary>Adds experience; true when the player reaches a new level.</summary>
    public bool IncExperience(int amount)
    {
        previousLevel = level;
        previousLevelProgress = levelProgress;
        levelProgress += amount;
        while (levelProgress >= GameGlobals.GetExperienceToNextLevel(level))
        {
            levelProgress -= GameGlobals.GetExperienceToNextLevel(level);
            level++;
        }
        return level > previousLevel;
    }
    public HashSet<string> Unlocked = new HashSet<string>();

    public bool IsUnlocked(CharacterDefinition character) => Unlocked.Contains(character.Id);
    public bool IsUnlocked(ClothingDefinition clothing) => Unlocked.Contains(clothing.Id);
    public bool IsUnlocked(TotemDefinition totem) => Unlocked.Contains(totem.Id);

    public void StartRankedMatch(Teams team)
    {
        matchRankVariation = 0;
        AddMatchPlayed(team == Teams.Monster ? monsterMatches : survivorMatches);
    }

    public void EndRankedMatch(Teams team, int rank, float result, bool abandoned, bool disconnected, bool host)
    {
        EncryptedInt matches = team == Teams.Monster ? monsterMatches : survivorMatches;
        matchRankVariation = UpdateRank(team == Teams.Monster ? monsterRank.Value : survivorRank.Value, team, matches.Value, result);
    }

    private void AddMatchPlayed(EncryptedInt matches) => matches.Value++;

    /// <summary>The game's own rating step: result is +1 for a win and -1 for a loss.</summary>
    private int UpdateRank(int starting, Teams team, int matchCount, float result)
    {
        int variation = (int)(result * 25f);
        if (team == Teams.Monster) { lastMonsterRankVariation = variation; monsterRank.Value = starting + variation; }
        else { lastSurvivorRankVariation = variation; survivorRank.Value = starting + variation; }
        return variation;
    }
}

// ---- Menus, HUD and UI --------------------------------------------------------------------------

public class UIWidget : MonoBehaviour
{
    public float alpha = 1f;
}

public class UILabel : UIWidget
{
    public string text = "";
    public Color color;
    public int width;
}

public class UIButton : MonoBehaviour { }
public class MilkUIButtonController : MonoBehaviour { }

/// <summary>Outlines an object: on in a colour, or off after a fade.</summary>
public class HighlighterHelper : MonoBehaviour
{
    public Color? Outline { get; private set; }
    public void ConstantOn(Color color, float fade) => Outline = color;
    public void Off(float fade) => Outline = null;
}

public class PlayerCameraEffects : MonoBehaviour
{
    public void Update() { }
}

public class MonsterCameraEffects : MonoBehaviour
{
    private void Update() { }
}

public class PanelManager
{
    public enum EndFadeOptions { None, FORCE_CLOSE }

    private static PanelManager instance;
    public static PanelManager Instance { get => instance ??= new PanelManager(); set => instance = value; }

    public List<object> Panels = new List<object>();
    public List<string> Messages = new List<string>();
    public object Current => Panels.LastOrDefault();

    public void Push(string panel, bool fade = true) => Panels.Add(panel);
    public void Push(object panel, bool fade = true, bool keep = false) => Panels.Add(panel);
    public void Pop(bool fade) { if (Panels.Count > 0) Panels.RemoveAt(Panels.Count - 1); }

    public void Switch(string panel, bool fade, bool clear)
    {
        if (clear) Panels.Clear();
        Panels.Add(panel);
    }

    public void ShowMessageBox(string title, string message, bool wrapContent) => Messages.Add(title + ": " + message);
    public object CreatePanel(string panel) { Panels.Add(panel); return panel; }
    public void EndFade(EndFadeOptions options) { }
}

public class GalleryListMenu
{
    public object Handler { get; private set; }
    public static GalleryListMenu CreateGalleryList(object handler) => new GalleryListMenu { Handler = handler };
}

public class GalleryItemHandler<T>
{
    protected List<T> items = new List<T>();
    public List<T> Items => items;
    public T Locked { get; private set; }
    protected void ShowItemLocked(T item) => Locked = item;
}

public class GalleryCharacterHandler : GalleryItemHandler<CharacterDefinition>
{
    public Teams Team;
    public CharacterDefinition Saved { get; private set; }

    /// <summary>The stats shown for the character in the given slot.</summary>
    public List<IGalleryHandler.CharacterStatData> GetSelectedStats(int index) => items[index] is SurvivorDefinition survivor
        ? new List<IGalleryHandler.CharacterStatData> { new IGalleryHandler.CharacterStatData("Speed", survivor.Speed, SurvivorStats.Speed) }
        : new List<IGalleryHandler.CharacterStatData> { new IGalleryHandler.CharacterStatData("Horror", ((MonsterDefinition)items[index]).Horror, null) };
    private void SaveDefaultCharacter(CharacterDefinition character) => Saved = character;
    protected void Choose(CharacterDefinition character) => SaveDefaultCharacter(character);
}

public class LobbyGalleryHandler : GalleryCharacterHandler
{
    public void OnSelect(int index)
    {
        if (index == 0) { Choose(null); return; }
        CharacterDefinition character = items[index - 1];
        if (!PlayerProgressManager.Instance.IsUnlocked(character)) { ShowItemLocked(character); return; }
        Choose(character);
        PanelManager.Instance.Push(GalleryListMenu.CreateGalleryList(new LobbySkinGalleryHandler(character)), true, false);
    }
}

public class GalleryCharacterSkinHandler : GalleryItemHandler<ClothingDefinition>
{
    public ClothingDefinition Saved { get; private set; }
    public ClothingDefinition Quoted { get; private set; }

    public List<Perk> GetCharacterPerks(CharacterDefinition character) => character is SurvivorDefinition survivor
        ? survivor.Perks.Cast<Perk>().ToList()
        : ((MonsterDefinition)character).Perks.Cast<Perk>().ToList();
    private void PlayQuote(ClothingDefinition clothing) => Quoted = clothing;
    private void SaveDefaultClothing(ClothingDefinition clothing) => Saved = clothing;
    protected void Choose(ClothingDefinition clothing) { PlayQuote(clothing); SaveDefaultClothing(clothing); }
}

public class LobbySkinGalleryHandler : GalleryCharacterSkinHandler
{
    public LobbySkinGalleryHandler(CharacterDefinition character) => Character = character;
    public CharacterDefinition Character { get; }

    public void OnSelect(int index)
    {
        ClothingDefinition clothing = items[index];
        if (!PlayerProgressManager.Instance.IsUnlocked(clothing)) { ShowItemLocked(clothing); return; }
        Choose(clothing);
        PanelManager.Instance.Switch("UI/Menu/MatchLobby", true, true);
    }
}

public class GalleryTotemHandler : GalleryItemHandler<TotemDefinition>
{
    public TotemDefinition Saved { get; private set; }
    public int SavedSkin { get; private set; }
    private void SaveDefaultTotem(TotemDefinition totem, int skin) { Saved = totem; SavedSkin = skin; }
    protected void Choose(TotemDefinition totem, int skin) => SaveDefaultTotem(totem, skin);
}

public class LobbyTotemHandler : GalleryTotemHandler
{
    public void OnSelect(int index, int skin)
    {
        TotemDefinition totem = index == 0 ? null : items[index - 1];
        if (totem != null && !PlayerProgressManager.Instance.IsUnlocked(totem)) { ShowItemLocked(totem); return; }
        Choose(totem, skin);
        PanelManager.Instance.Switch("UI/Menu/MatchLobby", true, true);
    }
}

public class MainMenu : MonoBehaviour
{
    public void PlayButtonClick() => PanelManager.Instance.Push("UI/Menu/PlayMenu", true);
    public void Back() => ExitButtonClick();
    public void ExitButtonClick() => PanelManager.Instance.Push("UI/Menu/ExitConfirm", true);
}

public class PlayMenu : MonoBehaviour
{
    public void CustomGameButtonClick() => PanelManager.Instance.Push("UI/Menu/CustomGame", true);
    public void FindGamesButtonClick() => PanelManager.Instance.Push("UI/Menu/FindGames", true);
    public void QuickPlayButtonClick() => PanelManager.Instance.Push("UI/Menu/QuickPlay", true);
    public void RankedButtonClick() => PanelManager.Instance.Push("UI/Menu/Ranked", true);
    public void StartSoloGameButtonClick() => PanelManager.Instance.Push("UI/Menu/SoloGame", true);
}

public class RankedResult : MonoBehaviour
{
    public void Click() => Continue();
    private void Continue() => PanelManager.Instance.Switch("UI/Menu/RankedMenu", true, true);
}

public class RankedButtonInfo : MonoBehaviour
{
    private void OnEnable()
    {
        UILabel survivor = SceneUtils.GetComponentInChildrenWithSuffix<UILabel>(gameObject, "RankedSurvivor", false);
        UILabel monster = SceneUtils.GetComponentInChildrenWithSuffix<UILabel>(gameObject, "RankedMonster", false);
        if (survivor != null) survivor.text = PlayerProgressManager.Instance.SurvivorRank.ToString();
        if (monster != null) monster.text = PlayerProgressManager.Instance.MonsterRank.ToString();
    }
}

public class EndGameProgress : MonoBehaviour
{
    private bool finishedEvents;
    public UILabel EventsLabel;
    public int[] Level { get; private set; }
    public bool FinishedEvents => finishedEvents;

    private void Start()
    {
        StartCoroutine(updateLevel(PlayerProgressManager.Instance.PreviousPlayerLevel, PlayerProgressManager.Instance.PreviousLevelProgress, PlayerProgressManager.Instance.PlayerLevel, PlayerProgressManager.Instance.LevelProgress));
        finishedEvents = true;
    }

    public void Continue() => PanelManager.Instance.Switch("UI/Menu/MainMenu", true, true);

    private string getEventString(string key, int score) => $"{Localization.Get(key)} +{score}";

    private IEnumerator updateEvents(List<string> events)
    {
        foreach (string line in events)
        {
            EventsLabel.text += line + "\n";
            yield return new WaitForSeconds(0.25f);
        }
        finishedEvents = true;
    }

    private IEnumerator updateLevel(int fromLevel, int fromProgress, int toLevel, int toProgress)
    {
        Level = new[] { fromLevel, toLevel };
        yield break;
    }
}

public class TapeHud : MonoBehaviour
{
    private UIWidget widget;
    public UILabel ValueLabel;
    public UILabel TextLabel;

    private void Awake() => widget = GetComponent<UIWidget>();

    private void updateLabels()
    {
        ValueLabel.text = StageScript.Instance.ClearedGoals.ToString();
        TextLabel.text = Localization.Get("FindClues");
    }

    private void Update() => updateLabels();
}

public class JukeboxScript : MonoBehaviour
{
    public static JukeboxScript Instance { get; private set; }
    public string Playing { get; private set; }
    private void Awake() => Instance = this;
    public void Play(string track) => Playing = track;
    public void Stop() => Playing = null;
}

public class GameAmbienceClassic : MonoBehaviour
{
    public string[] AmbienceProgression = new string[0];
    private void updateAmbience() => JukeboxScript.Instance.Play(AmbienceProgression[Math.Min(StageScript.Instance.ClearedGoals, AmbienceProgression.Length - 1)]);
    private void Update() => updateAmbience();
}

public class CameraEffects : MonoBehaviour
{
    private class QualityOptions { }
    private void ApplySettings(QualityOptions options) { }
}

public class LobbyCountdown : MonoBehaviour
{
    private static LobbyCountdown instance;
    private MatchLobby matchLobby;
    private void Awake()
    {
        instance = this;
        matchLobby = UnityEngine.Object.FindObjectOfType<MatchLobby>();
    }
}

public class LookAtIK : MonoBehaviour
{
    public Vector3 LookAtWeights;
}

public class LobbyPlayerPreview : MonoBehaviour
{
    private GameObject detailsTargetTransform, nameTargetTransform, placeholder, previewInstance, spotLight;
    private int index;
    private ClothingDefinition lastClothing;
    private FlashlightDefinition lastFlashlight;
    private UILabel lobbyPlayerDetailsLabel, lobbyPlayerNameLabel;
    private Teams team;
    private bool wasAssigned;

    private void Update() { }

    public string Details { get; private set; }

    private void UpdateDetails(SurvivorClothingDefinition clothing, SurvivorDefinition survivor, FlashlightDefinition flashlight) =>
        Details = $"{survivor?.Id} {clothing?.Id} {flashlight?.Id}";

    private void UpdateDetailsLabel() => lobbyPlayerDetailsLabel.text = Details;
}

public class LobbyPlayerTag : MonoBehaviour
{
    private static Color DeadColor = new Color(0.5f, 0f, 0f);
    private StringBuilder iconBuilder = new StringBuilder();
    private float lastAlpha;
    private MilkUIButtonController mbc;
    private UIWidget widget;
    public UILabel PingLabel, IconLabel, Gamertag, Level;
    public bool InStage;
    private MilkNetworkPlayerBehaviour pb;
    public bool Online { get; private set; }
    public string Icons => iconBuilder.ToString();

    private void Awake()
    {
        widget = GetComponent<UIWidget>();
        pb = GetComponent<MilkNetworkPlayerBehaviour>();
    }

    private void Update()
    {
        iconBuilder.Length = 0;
        iconBuilder.Append(Online ? "online" : "offline");
        widget.alpha = 1f;
        updateOnline();
        lastAlpha = widget.alpha;
    }

    private void updateOnline() => Online = MilkNetworkManager.singleton != null;
}

public class MatchLobby : MonoBehaviour
{
    private UIButton selectCreatureButton;
    public string SelectCreatureButtonTag = "SelectCreature";
    public string SelectLevelButtonTag = "SelectLevel";
    public string StartGameButtonTag = "StartGame";
    public string SetAsReadyButtonTag = "SetAsReady";
    public bool CountingDown { get; private set; }

    public void StartCountdown() => CountingDown = true;
    public void SelectCharacter() => PanelManager.Instance.Push("UI/Menu/LobbySelectCharacter", true);
    private void SetAsReady() => MilkNetworkManager.singleton.LocalPlayer?.SendReadyToBeginMessage(true);

    private void UpdateHostButtons()
    {
        UIButton level = SceneUtils.GetComponentInChildrenWithSuffix<UIButton>(gameObject, SelectLevelButtonTag, true);
        level?.gameObject.SetActive(MilkNetworkManager.singleton.IsHost);
    }
}

// ---- Network ------------------------------------------------------------------------------------

public class MilkParty
{
    public static MilkParty Instance { get; set; } = new MilkParty();
    public static bool HasParty => Instance.Party != null;
    public IParty Party { get; set; }
}

public class MilkNetworkPlayerBehaviour : NetworkBehaviour
{
    public bool readyToBegin;
    public Milkstone.Game.IGamer Gamer;
    public void SendReadyToBeginMessage(bool ready) => readyToBegin = ready;
    public byte slot;
    public int Muted;
    public bool IsTalking;
    public bool IsHost;
    public float ServerRTT;
}

public class PlayerSpawnData
{
    private byte slot;
    private int rank;
    private ClothingDefinition clothing;
    private TotemDefinition totem;
    private int totemSkin;
    private Teams team;
    private byte spawnPoint;

    public PlayerSpawnData(byte slot, int rank, ClothingDefinition clothing, TotemDefinition totem, int totemSkin, Teams team, int spawnPoint)
    {
        this.slot = slot; this.rank = rank; this.clothing = clothing; this.totem = totem; this.totemSkin = totemSkin; this.team = team; this.spawnPoint = (byte)spawnPoint;
    }

    public PlayerSpawnData(byte slot, int rank, ClothingDefinition clothing, FlashlightDefinition flashlight, int flashlightSkin, Teams team, LightstickColors lightsticks, int spawnPoint)
    {
        this.slot = slot; this.rank = rank; this.clothing = clothing; this.flashlight = flashlight; this.team = team; this.spawnPoint = (byte)spawnPoint;
    }

    private FlashlightDefinition flashlight;
    public FlashlightDefinition Flashlight => flashlight;
    public Teams Team => team;
    public byte SpawnPoint => spawnPoint;

    public byte Slot => slot;
    public ClothingDefinition Clothing => clothing;
    public TotemDefinition Totem => totem;
    public int TotemSkin => totemSkin;
}

public class StartGameMessage
{
    private List<PlayerSpawnData> spawnList = new List<PlayerSpawnData>();
    public List<PlayerSpawnData> SpawnList => spawnList;
}

public class MilkNetworkManager : MonoBehaviour
{
    public static MilkNetworkManager singleton { get; private set; }
    public bool IsHost;
    public List<MilkNetworkPlayerBehaviour> PlayerList = new List<MilkNetworkPlayerBehaviour>();
    public MilkNetworkPlayerBehaviour LocalPlayer;
    public Component ServerBehaviour;
    public StartGameMessage Started { get; private set; }
    public List<MilkNetworkPlayerBehaviour> Slots => PlayerList;
    private bool readyToBegin;
    public bool ReadyToBegin => readyToBegin;

    /// <summary>The game's own check: everyone in a slot is ready.</summary>
    public bool CheckReadyToBegin()
    {
        readyToBegin = Slots.Count > 0 && Slots.All(p => p.readyToBegin);
        return readyToBegin;
    }
    public bool VoiceStarted { get; private set; }

    private void Awake() => singleton = this;
    private void OnDestroy() => singleton = null;
    public void StartGame(StartGameMessage message) => Started = message;
    public void InitVoice() => VoiceStarted = true;
}

public class WhiteNoiseNetworkPlayerBehaviour : NetworkBehaviour
{
    private Teams? selectedTeam;
    private int level = 1;
    private CharacterDefinition selectedCharacter;
    private ClothingDefinition selectedClothing;
    private FlashlightDefinition selectedFlashlight;
    private int selectedFlashlightSkin;
    public Teams? SelectedTeam => selectedTeam;
    public int Level => level;
    public CharacterDefinition SelectedCharacter => selectedCharacter;

    public void AutoSelectTeam(Action<Teams, bool> done)
    {
        bool monsterTaken = MilkNetworkManager.singleton.PlayerList
            .Select(p => p.GetComponent<WhiteNoiseNetworkPlayerBehaviour>()).Any(b => b != null && b.selectedTeam == Teams.Monster);
        SelectTeam(monsterTaken ? Teams.Survivors : Teams.Monster, done);
    }

    public void ClearTeam() => selectedTeam = null;
    public int GetRank(Teams team) => team == Teams.Monster ? PlayerProgressManager.Instance.MonsterRank : PlayerProgressManager.Instance.SurvivorRank;

    public void SelectTeam(Teams team, Action<Teams, bool> done)
    {
        CallCmdSelectTeam(team);
        done?.Invoke(team, true);
    }

    public void CallCmdSelectTeam(Teams team) => selectedTeam = team;
}

public class WhiteNoiseNetworkServerBehaviour : MonoBehaviour
{
    private ClothingDefinition coopMonsterClothing;
    private TotemDefinition coopTotem;
    private int coopTotemSkin;
    public LevelDefinition Level { get; private set; }

    public void SetLevel(LevelDefinition level) => Level = level;

    public void SetRandomLevel() =>
        Level = LevelDefinitionManager.Levels.Count == 0 ? null : LevelDefinitionManager.Levels[GameMath.Random.Next(LevelDefinitionManager.Levels.Count)];

    public void SelectCoopMonsterClothing(ClothingDefinition clothing) => coopMonsterClothing = clothing;

    public void SelectCoopTotem(TotemDefinition totem, int skin)
    {
        coopTotem = totem;
        coopTotemSkin = skin;
    }
}

public class WhiteNoiseNetworkLogic
{
    public enum ChatMsgTypes { GeneralChat, CharacterChat, SysMessage, CHAT }

    public List<string> Entries = new List<string>();

    public void AddChatEntry(ChatMsgTypes type, MilkNetworkPlayerBehaviour player, string text) => Entries.Add($"{player.slot}: {text}");

    public void AddChatEntry(ChatMsgTypes type, string name, bool own, string text, bool alive, bool team, bool bot) => Entries.Add($"{name}: {text}");
}

public class QuickJoinScript : MonoBehaviour
{
    private Future<bool> cancel = new Future<bool>();
    private AIDifficulties difficulty;
    private UILabel label;
    public Teams? Selected { get; private set; }

    private void Awake() => label = GetComponent<UILabel>();

    public void Join(Teams? team, GameModes mode) => StartCoroutine(QuickJoin(team, mode));

    /// <summary>The game's own quick join: the first open session with the same game mode.</summary>
    private IEnumerator QuickJoin(Teams? team, GameModes mode)
    {
        label.text = Localization.Get("FindGames");
        SessionFindProperties find = new SessionFindProperties();
        find[6] = new FindCondition((int)mode, FindCondition.Conditions.EqualTo);
        Future<IAvailableSessionCollection> found = new Future<IAvailableSessionCollection>();
        yield return NetworkInterface.Instance.Find(SessionType.Casual, SearchRange.Query, null, find, found, true);
        IAvailableSession session = found.Value.Sessions.FirstOrDefault();
        if (session == null) yield break;
        Future<ISession, SessionJoinError, long> claimed = new Future<ISession, SessionJoinError, long>();
        yield return NetworkInterface.Instance.Join(null, session, claimed);
        yield return JoinServer(claimed.Value, new Future<MilkNetworkManager, ConnectionError>());
        if (team != null) OnTeamSelected(team.Value, true);
    }

    private int CompareSessions(IAvailableSession a, IAvailableSession b) => string.CompareOrdinal(a.UniqueId, b.UniqueId);

    private IEnumerator CreateInvisibleSession() { yield break; }

    private IEnumerator JoinServer(ISession session, Future<MilkNetworkManager, ConnectionError> result)
    {
        result.Value = MilkNetworkManager.singleton;
        yield break;
    }

    private void OnTeamSelected(Teams team, bool success) => Selected = success ? team : (Teams?)null;

    private void SetupServer() { }
}
