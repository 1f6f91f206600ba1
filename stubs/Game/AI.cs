// Stand-in for the game's creature AI: the AI base and the daddy AI, their modules (tracker, friend,
// prey, noise and rain trackers), the utility comparer, the path finder and the social events. No
// behaviour of their own beyond what the mod reads: modules update each frame, the comparer answers the
// module with the highest utility, the tracker sees the creatures in its room.
using System.Collections.Generic;
using System.Linq;
using MonoMod.RuntimeDetour;

public interface IUseARelationshipTracker
{
    CreatureTemplate.Relationship UpdateDynamicRelationship(RelationshipTracker.DynamicRelationship dRelation);
}

public interface IReactToSocialEvents
{
    void SocialEvent(SocialEventRecognizer.EventID ID, Creature subjectCrit, Creature objectCrit, PhysicalObject involvedItem);
}

public class SocialEventRecognizer
{
    public class EventID : ExtEnum<EventID>
    {
        public EventID(string value, bool register) : base(value, register) { }
        public static readonly EventID ItemOffering = new("ItemOffering", true), LethalAttack = new("LethalAttack", true),
            LethalAttackAttempt = new("LethalAttackAttempt", true);
    }

    public class OwnedItemOnGround
    {
        public PhysicalObject item;
        public Creature owner;
        public bool active = true;

        public OwnedItemOnGround(PhysicalObject item, Creature owner)
        {
            this.item = item;
            this.owner = owner;
        }
    }
}

public class RelationshipTracker
{
    public class DynamicRelationship
    {
        public Tracker.CreatureRepresentation trackerRep;

        public DynamicRelationship(Tracker.CreatureRepresentation trackerRep) => this.trackerRep = trackerRep;
    }
}

public class CreatureAI
{
    public AbstractCreature creature;
    public List<AIModule> modules = new();
    public UtilityComparer utilityComparer = new();
    public Tracker tracker;
    public PathFinder pathFinder;
    public FriendTracker friendTracker;
    public PreyTracker preyTracker;
    public NoiseTracker noiseTracker;
    public Room room => creature.realizedCreature.room;

    public CreatureAI(AbstractCreature creature, World world)
    {
        this.creature = creature;
        pathFinder = new PathFinder(this);
        AddModule(tracker = new Tracker(this));
    }

    public void AddModule(AIModule module)
    {
        modules.Add(module);
        if (module is FriendTracker friends) friendTracker = friends;
    }

    public virtual void Update()
    {
        foreach (AIModule module in modules) module.Update();
    }

    // The game's value: how dangerous this kind of creature is to players.
    public virtual float CurrentPlayerAggression(AbstractCreature player) => creature.creatureTemplate.dangerousToPlayer;
}

public class DaddyAI : CreatureAI, IUseARelationshipTracker
{
    public class Behavior : ExtEnum<Behavior>
    {
        public Behavior(string value, bool register) : base(value, register) { }
        public static readonly Behavior Idle = new("Idle", true), Hunt = new("Hunt", true), ExamineSound = new("ExamineSound", true),
            EscapeRain = new("EscapeRain", true);
    }

    public Behavior behavior = Behavior.Idle;
    public DaddyLongLegs daddy => creature.realizedCreature as DaddyLongLegs;

    public DaddyAI(AbstractCreature creature, World world) : base(creature, world)
    {
        AddModule(preyTracker = new PreyTracker(this));
        AddModule(noiseTracker = new NoiseTracker(this));
        AddModule(new RainTracker(this));
        utilityComparer.AddComparedModule(preyTracker, null, 1f, 1f);
    }

    // The game's answer, its static relationship: a daddy eats whatever it tracks, at middling intensity.
    CreatureTemplate.Relationship IUseARelationshipTracker.UpdateDynamicRelationship(RelationshipTracker.DynamicRelationship dRelation) =>
        (CreatureTemplate.Relationship)HookChain.Run("DaddyAI.IUseARelationshipTracker.UpdateDynamicRelationship",
            (DaddyAI self, RelationshipTracker.DynamicRelationship d) => new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Eats, 0.5f),
            this, dRelation);
}

public class AIModule
{
    public CreatureAI AI;
    public Creature creature => AI.creature.realizedCreature;

    public AIModule(CreatureAI AI) => this.AI = AI;

    public virtual float Utility() => 0f;
    public virtual void Update() { }
}

public class FriendTracker : AIModule
{
    public interface IHaveFriendTracker
    {
        void GiftRecieved(SocialEventRecognizer.OwnedItemOnGround gift);
    }

    public Creature friend;
    public SocialMemory.Relationship friendRel;
    public SocialEventRecognizer.OwnedItemOnGround giftOfferedToMe;
    public WorldCoordinate friendDest;
    public float Urgency => friend != null || giftOfferedToMe != null ? 1f : 0f;

    public FriendTracker(CreatureAI AI) : base(AI) { }

    public override float Utility() => Urgency;

    public void ItemOffered(Tracker.CreatureRepresentation rep, PhysicalObject item) =>
        giftOfferedToMe = new SocialEventRecognizer.OwnedItemOnGround(item, rep.representedCreature.realizedCreature);

    public void GiftRecieved()
    {
        (AI as IHaveFriendTracker)?.GiftRecieved(giftOfferedToMe);
        friend = giftOfferedToMe.owner;
        friendRel = AI.creature.state.socialMemory.GetOrInitiateRelationship(friend.abstractCreature.ID);
        giftOfferedToMe = null;
    }

    // The game's body: the destination follows the friend.
    public override void Update() => HookChain.Run("FriendTracker.Update", (FriendTracker self) =>
    {
        if (self.friend != null) self.friendDest = self.friend.abstractCreature.pos;
    }, this);
}

public class PreyTracker : AIModule
{
    public class TrackedPrey
    {
        public Tracker.CreatureRepresentation critRep;

        public TrackedPrey(Tracker.CreatureRepresentation critRep) => this.critRep = critRep;
    }

    public List<TrackedPrey> prey = new();
    public TrackedPrey currentPrey => prey.FirstOrDefault();

    public PreyTracker(CreatureAI AI) : base(AI) { }

    public override float Utility() => currentPrey != null ? 1f : 0f;

    public void AddPrey(Tracker.CreatureRepresentation rep)
    {
        if (!prey.Exists(p => p.critRep == rep)) prey.Add(new TrackedPrey(rep));
    }

    public void ForgetPrey(AbstractCreature crit) => prey.RemoveAll(p => p.critRep.representedCreature == crit);
}

public class NoiseTracker : AIModule
{
    public float hearingSkill = 1f;

    public NoiseTracker(CreatureAI AI) : base(AI) { }
}

public class RainTracker : AIModule
{
    public RainTracker(CreatureAI AI) : base(AI) { }
}

public class Tracker : AIModule
{
    public class CreatureRepresentation
    {
        public Tracker tracker;
        public AbstractCreature representedCreature;
        public bool deleteMeNextFrame;

        public CreatureRepresentation(Tracker tracker, AbstractCreature representedCreature)
        {
            this.tracker = tracker;
            this.representedCreature = representedCreature;
        }

        /// <summary>
        /// This stub answers with the creature's exact current position; the game's tracker answers
        /// from its last sighting, so a creature out of view can be guessed at the wrong place
        /// there.
        /// </summary>
        public WorldCoordinate BestGuessForPosition() => representedCreature.pos;

        public void Destroy()
        {
            deleteMeNextFrame = true;
            tracker.creatures.Remove(this);
        }
    }

    public List<CreatureRepresentation> creatures = new();

    public Tracker(CreatureAI AI) : base(AI) { }

    // The game's sight, plainly: every other creature in the room is seen.
    public override void Update()
    {
        foreach (AbstractCreature crit in AI.creature.Room.creatures)
            if (crit != AI.creature) RepresentationForCreature(crit, true);
    }

    public CreatureRepresentation RepresentationForCreature(AbstractCreature crit, bool addIfMissing)
    {
        CreatureRepresentation rep = creatures.Find(c => c.representedCreature == crit);
        if (rep == null && addIfMissing) creatures.Add(rep = new CreatureRepresentation(this, crit));
        return rep;
    }

    public CreatureRepresentation RepresentationForObject(PhysicalObject obj, bool addIfMissing) =>
        obj is Creature crit ? RepresentationForCreature(crit.abstractCreature, addIfMissing) : null;
}

public class UtilityComparer
{
    readonly List<(AIModule module, float weight)> compared = new();
    /// <summary>The module that won last.</summary>
    public AIModule highestUtilityTracker;

    /// <summary>
    /// The smoother and exponent are ignored in this stub, unlike the game's comparer, which
    /// smooths each module's utility over frames and raises it to the exponent; here a module
    /// scores its raw utility times its weight, and since OrderByDescending keeps order on ties, a
    /// tie goes to the module added first.
    /// </summary>
    public void AddComparedModule(AIModule module, object smoother, float weight, float exponent) => compared.Add((module, weight));

    public AIModule HighestUtilityModule() =>
        highestUtilityTracker = compared.OrderByDescending(c => c.module.Utility() * c.weight).Select(c => c.module).FirstOrDefault();

    public float HighestUtility() => compared.Count == 0 ? 0f : compared.Max(c => c.module.Utility() * c.weight);
}

public class PathFinder
{
    public CreatureAI AI;

    public PathFinder(CreatureAI AI) => this.AI = AI;

    // Reachable: a tile of the creature's own room that it can stand in.
    public bool CoordinateReachableAndGetbackable(WorldCoordinate coord) =>
        coord.room == AI.creature.pos.room && AI.room.aimap.TileAccessibleToCreature(coord.Tile, AI.creature.creatureTemplate);
}
