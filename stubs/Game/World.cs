// Stand-in for the game's world: extensible enums, creature templates, the world, its rooms and
// communities, the region state, the shelter door and the daddy corruption. Plain state that the mod
// reads and writes; each hooked method runs its hooks, then the plain body written here.
using System;
using System.Collections.Generic;
using MonoMod.RuntimeDetour;
using RWCustom;
using UnityEngine;

/// <summary>The game's extensible enums: a value is a name, registered in its type's list of values.</summary>
public class ExtEnum<T> where T : ExtEnum<T>
{
    public static readonly List<string> values = new();
    public readonly string value;

    public ExtEnum(string value, bool register)
    {
        this.value = value;
        if (register) values.Add(value);
    }

    public void Unregister() => values.Remove(value);
    public static bool operator ==(ExtEnum<T> a, ExtEnum<T> b) => a?.value == b?.value;
    public static bool operator !=(ExtEnum<T> a, ExtEnum<T> b) => !(a == b);
    public override string ToString() => value;
}

public class SoundID : ExtEnum<SoundID>
{
    public SoundID(string value, bool register) : base(value, register) { }
    public static readonly SoundID Daddy_Digestion_Init = new("Daddy_Digestion_Init", true), Bro_Digestion_Init = new("Bro_Digestion_Init", true);
}

public class CreatureTemplate
{
    public class Type : ExtEnum<Type>
    {
        public Type(string value, bool register) : base(value, register) { }
        public static readonly Type Slugcat = new("Slugcat", true), LizardTemplate = new("LizardTemplate", true),
            DaddyLongLegs = new("DaddyLongLegs", true), BrotherLongLegs = new("BrotherLongLegs", true),
            Spider = new("Spider", true), Leech = new("Leech", true), SeaLeech = new("SeaLeech", true);
    }

    public struct Relationship
    {
        public enum Type { Ignores, Eats }
        public Type type;
        public float intensity;

        public Relationship(Type type, float intensity)
        {
            this.type = type;
            this.intensity = intensity;
        }
    }

    public Type type;
    public CreatureTemplate ancestor;
    public bool socialMemory;
    public float dangerousToPlayer;

    public CreatureTemplate(Type type, CreatureTemplate ancestor, float dangerousToPlayer)
    {
        this.type = type;
        this.ancestor = ancestor;
        this.dangerousToPlayer = dangerousToPlayer;
    }

    public CreatureTemplate TopAncestor() => ancestor == null ? this : ancestor.TopAncestor();
}

namespace MoreSlugcats
{
    public static class MoreSlugcatsEnums
    {
        public static class CreatureTemplateType
        {
            public static readonly CreatureTemplate.Type Inspector = new("Inspector", true);
        }
    }
}

public static class StaticWorld
{
    public static CreatureTemplate[] creatureTemplates;

    public static void InitStaticWorld() => HookChain.Run("StaticWorld.InitStaticWorld", (Action)MakeTemplates);

    static void MakeTemplates()
    {
        var daddy = new CreatureTemplate(CreatureTemplate.Type.DaddyLongLegs, null, 1f);
        creatureTemplates = new[] {
            new CreatureTemplate(CreatureTemplate.Type.Slugcat, null, 0f), new(CreatureTemplate.Type.LizardTemplate, null, 1f),
            daddy, new(CreatureTemplate.Type.BrotherLongLegs, daddy, 1f), new(MoreSlugcats.MoreSlugcatsEnums.CreatureTemplateType.Inspector, daddy, 1f),
            new(CreatureTemplate.Type.Spider, null, 0.1f), new(CreatureTemplate.Type.Leech, null, 0.1f), new(CreatureTemplate.Type.SeaLeech, null, 0.1f),
        };
    }

    public static CreatureTemplate GetCreatureTemplate(CreatureTemplate.Type type) => Array.Find(creatureTemplates, t => t.type == type);
}

public class RainWorld
{
    public Dictionary<string, FShader> Shaders = new() { ["FlatLight"] = new FShader("FlatLight") };

    public void OnModsInit() => HookChain.Run("RainWorld.OnModsInit", (RainWorld self) => { }, this);
}

public class Game
{
    public RainWorld rainWorld;
    public Session session = new();
    public List<AbstractCreature> Players = new();

    public Game(RainWorld rainWorld) => this.rainWorld = rainWorld;
}

public class Session
{
    public CreatureCommunities creatureCommunities = new();
}

/// <summary>Keeps a like per community, region and player.</summary>
public class CreatureCommunities
{
    public class CommunityID : ExtEnum<CommunityID>
    {
        public CommunityID(string value, bool register) : base(value, register) { }
    }

    readonly Dictionary<(string, int, int), float> likes = new();

    public float LikeOfPlayer(CommunityID commID, int region, int playerNumber) =>
        likes.TryGetValue((commID.value, region, playerNumber), out float like) ? like : 0f;

    /// <summary>
    /// Both bleed arguments are ignored and the sum is not clamped in this stub; the game's version
    /// also passes a share of the influence to the player's like in other regions and communities
    /// and keeps each like within -1 to 1. Here, a like of 0.9 plus an influence of 0.3 is stored
    /// as 1.2.
    /// </summary>
    public void InfluenceLikeOfPlayer(CommunityID commID, int region, int playerNumber, float influence, float interRegionBleed, float interCommunityBleed) =>
        likes[(commID.value, region, playerNumber)] = LikeOfPlayer(commID, region, playerNumber) + influence;
}

public class World
{
    public Game game;
    public int RegionNumber;

    public World(Game game, int regionNumber)
    {
        this.game = game;
        RegionNumber = regionNumber;
    }
}

public class AbstractRoom
{
    public int index;
    public bool shelter, gate;
    public List<AbstractCreature> creatures = new();

    public AbstractRoom(int index) => this.index = index;
}

public class Room
{
    public Game game;
    public World world;
    public AbstractRoom abstractRoom;
    public AImap aimap = new();
    public RegionGate regionGate;
    public List<SoundID> playedSounds = new();

    public Room(World world, AbstractRoom abstractRoom)
    {
        this.world = world;
        game = world.game;
        this.abstractRoom = abstractRoom;
    }

    public WorldCoordinate GetWorldCoordinate(IntVector2 pos) => new(abstractRoom.index, pos.x, pos.y);

    /// <summary>
    /// The game's PlaySound plays the sound and returns a sound emitter; this stub returns nothing
    /// and only records the ID in playedSounds.
    /// </summary>
    public void PlaySound(SoundID id, BodyChunk chunk) => playedSounds.Add(id);
}

public class AImap
{
    public HashSet<IntVector2> solid = new();

    /// <summary>
    /// The creature template is ignored in this stub: any tile not listed in solid counts as
    /// accessible, even one outside the room, whereas the game's AI map checks the tile's terrain
    /// against what the given creature can move through.
    /// </summary>
    public bool TileAccessibleToCreature(IntVector2 pos, CreatureTemplate crit) => !solid.Contains(pos);
}

public class RegionGate
{
    public class Mode : ExtEnum<Mode>
    {
        public Mode(string value, bool register) : base(value, register) { }
        public static readonly Mode ClosingAirLock = new("ClosingAirLock", true);
    }

    public Mode mode;
}

public struct WorldCoordinate
{
    public int room, x, y;

    public WorldCoordinate(int room, int x, int y)
    {
        this.room = room;
        this.x = x;
        this.y = y;
    }

    public IntVector2 Tile => new(x, y);
    public static WorldCoordinate operator +(WorldCoordinate c, IntVector2 d) => new(c.room, c.x + d.x, c.y + d.y);
    public override string ToString() => $"room {room} ({x}, {y})";
}

namespace RWCustom
{
    public struct IntVector2
    {
        public int x, y;

        public IntVector2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        public Vector2 ToVector2() => new(x, y);
        public static IntVector2 operator +(IntVector2 a, IntVector2 b) => new(a.x + b.x, a.y + b.y);
    }

    public static class Custom
    {
        public static readonly IntVector2[] fourDirectionsAndZero = { new(0, 1), new(1, 0), new(0, -1), new(-1, 0), new(0, 0) };

        public static int ManhattanDistance(IntVector2 a, IntVector2 b) => Math.Abs(a.x - b.x) + Math.Abs(a.y - b.y);
        public static int ManhattanDistance(WorldCoordinate a, WorldCoordinate b) => ManhattanDistance(a.Tile, b.Tile);
        public static bool DistLess(WorldCoordinate a, WorldCoordinate b, float dist) =>
            a.room == b.room && Vector2.Distance(a.Tile.ToVector2(), b.Tile.ToVector2()) < dist;
    }
}

public class ShelterDoor
{
    /// <summary>
    /// Every kind but a slugcat counts as big in this stub, small ones such as spiders and leeches
    /// included; the game's check names only certain large kinds.
    /// </summary>
    public static bool IsThisBigCreatureForShelter(AbstractCreature creature) => (bool)HookChain.Run("ShelterDoor.IsThisBigCreatureForShelter",
        (AbstractCreature c) => c.creatureTemplate.type != CreatureTemplate.Type.Slugcat, creature);
}

/// <summary>What a region remembers between cycles: the creatures it keeps.</summary>
public class RegionState
{
    public List<AbstractCreature> savedPopulation = new();

    public void AdaptRegionStateToWorld(List<AbstractRoom> rooms)
    {
        if (IL.RegionState.edited != null) IL.RegionState.edited.Invoke(null, new object[] { this, rooms });
        else orig_AdaptRegionStateToWorld(rooms);
    }

    // The game's own body, which IL hooks edit: it keeps the creatures that count as lizards. It holds
    // no try block, and the creature under check is local 6.
    void orig_AdaptRegionStateToWorld(List<AbstractRoom> rooms)
    {
        savedPopulation.Clear();
        int kept = 0, left = 0;
        for (int r = 0; r < rooms.Count; r++)
        {
            AbstractRoom room = rooms[r];
            List<AbstractCreature> creatures = room.creatures;
            for (int i = 0; i < creatures.Count; i++)
            {
                AbstractCreature crit = creatures[i];
                if (crit.creatureTemplate.TopAncestor().type == CreatureTemplate.Type.LizardTemplate)
                {
                    savedPopulation.Add(crit);
                    kept++;
                }
                else left++;
            }
        }
        Debug.Log($"Region state: {kept} kept, {left} left");
    }
}

public class DaddyCorruption
{
    public class EatCreature
    {
        public Creature creature;
        public EatCreature(Creature creature) => this.creature = creature;
    }

    public class Bulb
    {
        public BodyChunk eatChunk;
        public Tentacle leg = new();
    }

    public Room room;
    public List<EatCreature> eatCreatures = new();
    public List<Bulb>[,] bulbs;

    public DaddyCorruption(Room room, int width, int height)
    {
        this.room = room;
        bulbs = new List<Bulb>[width, height];
    }

    // The game's body: a bulb whose leg holds a creature's chunk starts eating that creature.
    public void Update(bool eu) => HookChain.Run("DaddyCorruption.Update", (DaddyCorruption self, bool e) =>
    {
        foreach (List<Bulb> list in self.bulbs)
        {
            foreach (Bulb bulb in list ?? new List<Bulb>())
            {
                if (bulb.leg.grabChunk?.owner is not Creature creature) continue;
                bulb.eatChunk = bulb.leg.grabChunk;
                if (!self.eatCreatures.Exists(c => c.creature == creature)) self.eatCreatures.Add(new EatCreature(creature));
            }
        }
    }, this, eu);
}
