// Plays the loader and the game for a test: the plug-in created and enabled, the mods initialised, the
// static world built, and one room in region 0 where creatures are placed.
using TameableDLLDP;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

public class Scene
{
    public readonly RainWorld rainWorld = new();
    public readonly Game game;
    public readonly World world;
    public readonly Room room;

    public Scene()
    {
        new TameableDLL().OnEnable();
        rainWorld.OnModsInit();
        StaticWorld.InitStaticWorld();
        Input.held.Clear();
        game = new Game(rainWorld);
        world = new World(game, 0);
        room = new Room(world, new AbstractRoom(0));
    }

    public AbstractCreature Spawn(CreatureTemplate.Type type, int x, bool realize = true)
    {
        var creature = new AbstractCreature(world, StaticWorld.GetCreatureTemplate(type), new WorldCoordinate(0, x, 5));
        if (realize) creature.Realize(room);
        else room.abstractRoom.creatures.Add(creature);
        return creature;
    }

    public Player AddPlayer(int x = 5)
    {
        AbstractCreature player = Spawn(CreatureTemplate.Type.Slugcat, x);
        (player.state as PlayerState).playerNumber = game.Players.Count;
        game.Players.Add(player);
        return (Player)player.realizedCreature;
    }

    public DaddyLongLegs AddDaddy(CreatureTemplate.Type type = null) =>
        (DaddyLongLegs)Spawn(type ?? CreatureTemplate.Type.DaddyLongLegs, 20).realizedCreature;

    public Creature Kill(CreatureTemplate.Type type, Creature killer)
    {
        Creature creature = Spawn(type, 8).realizedCreature;
        creature.dead = true;
        creature.State.alive = false;
        creature.killTag = killer.abstractCreature;
        return creature;
    }

    public static ModifyDaddyAI AI(DaddyLongLegs daddy) => (ModifyDaddyAI)daddy.AI;

    public static SocialMemory.Relationship Fondness(DaddyLongLegs daddy, Creature player) =>
        daddy.abstractCreature.state.socialMemory.GetOrInitiateRelationship(player.abstractCreature.ID);

    /// <summary>The player offers item; once the daddy has seen the player, a tentacle takes the item.</summary>
    public static void Offer(DaddyLongLegs daddy, Player player, PhysicalObject item)
    {
        daddy.Update(true);
        AI(daddy).SocialEvent(SocialEventRecognizer.EventID.ItemOffering, player, daddy, item);
        daddy.tentacles[0].grabChunk = item.bodyChunks[0];
        daddy.Update(true);
    }

    public void Befriend(DaddyLongLegs daddy, Player player) => Offer(daddy, player, Kill(CreatureTemplate.Type.LizardTemplate, player));

    /// <summary>The test key: N pressed for one update, then let go for one.</summary>
    public static void PressN(DaddyLongLegs daddy)
    {
        Input.held.Add(KeyCode.N);
        daddy.Update(true);
        Input.held.Remove(KeyCode.N);
        daddy.Update(true);
    }
}

/// <summary>Tests in a scene with a player and a daddy.</summary>
public abstract class WithADaddy
{
    protected readonly Scene scene = new();
    protected readonly Player player;
    protected readonly DaddyLongLegs daddy;
    protected ModifyDaddyAI ai => Scene.AI(daddy);

    protected WithADaddy()
    {
        player = scene.AddPlayer();
        daddy = scene.AddDaddy();
    }

    /// <summary>Steps the daddy through frames updates.</summary>
    protected void Step(int frames)
    {
        for (int i = 0; i < frames; i++) daddy.Update(true);
    }
}
