// Stand-in for the game's creatures: abstract creatures with their state and social memory, physical
// objects and their body chunks, the player, the daddy long legs and the Oracle. Plain state that the
// mod reads and writes; each hooked method runs its hooks, then the plain body written here.
using System;
using System.Collections.Generic;
using MonoMod.RuntimeDetour;
using RWCustom;
using UnityEngine;

/// <summary>
/// EntityID here is an empty class, so the SocialMemory dictionary matches two IDs only when they
/// are the same object, and an ID stays tied to the creature that created it. In Rain World,
/// EntityID is a struct with spawner and number fields, so IDs with equal fields match even when
/// they are separate values.
/// </summary>
public class EntityID { }

public class CreatureState
{
    public bool alive = true;
    public bool dead => !alive;
    public SocialMemory socialMemory;
}

public class HealthState : CreatureState
{
    public float health = 1f;
}

public class PlayerState : CreatureState
{
    public int playerNumber;
}

public class SocialMemory
{
    public class Relationship
    {
        public float like, tempLike, know;

        public void InfluenceLike(float amount) => like = Mathf.Clamp(like + amount, -1f, 1f);
        public void InfluenceTempLike(float amount) => tempLike = Mathf.Clamp(tempLike + amount, -1f, 1f);
        public void InfluenceKnow(float amount) => know = Mathf.Clamp(know + amount, 0f, 1f);
    }

    readonly Dictionary<EntityID, Relationship> relationships = new();

    public Relationship GetOrInitiateRelationship(EntityID id)
    {
        if (!relationships.TryGetValue(id, out Relationship rel)) relationships[id] = rel = new Relationship();
        return rel;
    }
}

public class AbstractCreatureAI
{
    public CreatureAI RealAI;
    public WorldCoordinate destination;

    public void SetDestination(WorldCoordinate dest) => destination = dest;
}

public class AbstractCreature
{
    public EntityID ID = new();
    public World world;
    public CreatureTemplate creatureTemplate;
    public CreatureState state;
    public AbstractCreatureAI abstractAI;
    public WorldCoordinate pos;
    public AbstractRoom Room;
    public Creature realizedCreature;
    public PhysicalObject realizedObject => realizedCreature;

    public AbstractCreature(World world, CreatureTemplate creatureTemplate, WorldCoordinate pos)
    {
        this.world = world;
        this.creatureTemplate = creatureTemplate;
        this.pos = pos;
        bool player = creatureTemplate.type == CreatureTemplate.Type.Slugcat;
        state = player ? new PlayerState() : new HealthState();
        if (creatureTemplate.socialMemory) state.socialMemory = new SocialMemory();
        if (!player) abstractAI = new AbstractCreatureAI();
    }

    /// <summary>Puts the creature in room with a body of its kind, and an AI if it has an abstract one.</summary>
    public void Realize(Room room)
    {
        Room = room.abstractRoom;
        pos.room = Room.index;
        Room.creatures.Add(this);
        CreatureTemplate.Type type = creatureTemplate.type;
        realizedCreature = type == CreatureTemplate.Type.Slugcat ? new Player(this)
            : type == CreatureTemplate.Type.DaddyLongLegs || type == CreatureTemplate.Type.BrotherLongLegs ? new DaddyLongLegs(this)
            : new Creature(this);
        realizedCreature.room = room;
        if (abstractAI != null) InitiateAI();
    }

    // The game's body: a daddy's body gets the daddy AI, any other creature the plain one.
    public void InitiateAI() => HookChain.Run("AbstractCreature.InitiateAI", (AbstractCreature self) =>
        self.abstractAI.RealAI = self.realizedCreature is DaddyLongLegs ? new DaddyAI(self, self.world) : new CreatureAI(self, self.world), this);
}

public class BodyChunk
{
    public PhysicalObject owner;
    public Vector2 pos, lastPos, vel;
    public float rad;

    public BodyChunk(PhysicalObject owner, float rad)
    {
        this.owner = owner;
        this.rad = rad;
    }
}

public class PhysicalObject
{
    public BodyChunk[] bodyChunks;
    public GraphicsModule graphicsModule;
    public int collisionLayer = 1;
    public List<Creature.Grasp> grabbedBy = new();

    public PhysicalObject(float rad) => bodyChunks = new[] { new BodyChunk(this, rad) };
}

public class Oracle : PhysicalObject
{
    public Oracle() : base(40f) { }
}

public class Creature : PhysicalObject
{
    public class Grasp
    {
        public Creature grabber;
        public PhysicalObject grabbed;

        public Grasp(Creature grabber, PhysicalObject grabbed)
        {
            this.grabber = grabber;
            this.grabbed = grabbed;
        }
    }

    public AbstractCreature abstractCreature;
    public Room room;
    public AbstractCreature killTag;
    public bool dead;
    public int stun;
    public Grasp[] grasps = new Grasp[2];
    public CreatureState State => abstractCreature.state;
    public BodyChunk mainBodyChunk => bodyChunks[0];

    public Creature(AbstractCreature abstractCreature, float rad = 10f) : base(rad) => this.abstractCreature = abstractCreature;

    public void ReleaseGrasp(int grasp)
    {
        grasps[grasp].grabbed.grabbedBy.Remove(grasps[grasp]);
        grasps[grasp] = null;
    }

    public void Stun(int time) => stun = Math.Max(stun, time);
}

public class PlayerInput
{
    public IntVector2 IntVec;
    public bool jmp;
}

public class Player : Creature
{
    public enum ObjectGrabability { CantGrab, OneHand }

    /// <summary>input[0] is this frame's input.</summary>
    public PlayerInput[] input = { new() };

    public Player(AbstractCreature abstractCreature) : base(abstractCreature) { }

    // The game's body: a living creature can't be grabbed; dead ones and items go in one hand.
    public ObjectGrabability Grabability(PhysicalObject obj) => (ObjectGrabability)HookChain.Run("Player.Grabability",
        (Player self, PhysicalObject o) => o is Creature c && !c.dead ? ObjectGrabability.CantGrab : ObjectGrabability.OneHand, this, obj);
}

public class Tentacle
{
    public BodyChunk grabChunk;
    public Tracker.CreatureRepresentation huntCreature;
    public List<IntVector2> grabPath = new();
}

public class DaddyLongLegs : Creature
{
    public class EatObject
    {
        public BodyChunk chunk;
        public float distance;

        public EatObject(BodyChunk chunk, float distance)
        {
            this.chunk = chunk;
            this.distance = distance;
        }
    }

    public List<EatObject> eatObjects = new();
    public Tentacle[] tentacles = { new(), new(), new(), new() };
    public bool SizeClass, colorClass, squeeze;
    public float eyesClosed;
    public DaddyAI AI => abstractCreature.abstractAI.RealAI as DaddyAI;
    public Vector2 MiddleOfBody => mainBodyChunk.pos;

    public DaddyLongLegs(AbstractCreature abstractCreature) : base(abstractCreature, 20f)
    {
        SizeClass = abstractCreature.creatureTemplate.type == CreatureTemplate.Type.DaddyLongLegs;
        graphicsModule = new DaddyGraphics(this);
    }

    // The game's body: squeezing lasts a frame unless renewed; a stunned or dead daddy does not think.
    public void Update(bool eu) => HookChain.Run("DaddyLongLegs.Update", (DaddyLongLegs self, bool e) =>
    {
        self.squeeze = false;
        if (self.stun > 0) self.stun--;
        else if (!self.dead) self.AI.Update();
    }, this, eu);

    // The game's body: the daddy comes out at pos in newRoom.
    public void SpitOutOfShortCut(IntVector2 pos, Room newRoom, bool spitOutAllSticks) => HookChain.Run("DaddyLongLegs.SpitOutOfShortCut",
        (DaddyLongLegs self, IntVector2 p, Room r, bool s) =>
        {
            self.room = r;
            self.abstractCreature.pos = r.GetWorldCoordinate(p);
        }, this, pos, newRoom, spitOutAllSticks);

    // The game's body: a creature that the daddy touches is eaten.
    public void Collide(PhysicalObject otherObject, int myChunk, int otherChunk) => HookChain.Run("DaddyLongLegs.Collide",
        (DaddyLongLegs self, PhysicalObject other, int mine, int theirs) =>
        {
            if (other is Creature && !self.eatObjects.Exists(e => e.chunk.owner == other))
                self.eatObjects.Add(new EatObject(other.bodyChunks[theirs], Vector2.Distance(self.MiddleOfBody, other.bodyChunks[theirs].pos)));
        }, this, otherObject, myChunk, otherChunk);
}
