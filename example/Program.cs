// The start: plays the loader's part (create the plug-in, call OnEnable) and the game's part (mods
// initialised, the static world built, a room with a player and a daddy, a camera drawing the daddy,
// frames stepped) in one short scene, and prints what the mod changes at each step.
using TameableDLLDP;

var plugin = new TameableDLL();
plugin.OnEnable();
var rainWorld = new RainWorld();
rainWorld.OnModsInit();
StaticWorld.InitStaticWorld();

var game = new Game(rainWorld);
var world = new World(game, 0);
var room = new Room(world, new AbstractRoom(0));
AbstractCreature Spawn(CreatureTemplate.Type type, int x)
{
    var creature = new AbstractCreature(world, StaticWorld.GetCreatureTemplate(type), new WorldCoordinate(0, x, 5));
    creature.Realize(room);
    return creature;
}
AbstractCreature player = Spawn(CreatureTemplate.Type.Slugcat, 5);
game.Players.Add(player);
var daddy = (DaddyLongLegs)Spawn(CreatureTemplate.Type.DaddyLongLegs, 20).realizedCreature;
var camera = new RoomCamera(room);
camera.NewObjectInRoom(daddy.graphicsModule);

var ai = (ModifyDaddyAI)daddy.AI;
SocialMemory.Relationship fondness = daddy.abstractCreature.state.socialMemory.GetOrInitiateRelationship(player.ID);
DaddyGraphicsPatch.modules.TryGetValue((DaddyGraphics)daddy.graphicsModule, out DaddyGraphicsPatch.DaddyGraphicsModule mark);
void Step(string what, int frames = 1)
{
    for (int i = 0; i < frames; i++)
    {
        daddy.Update(true);
        camera.DrawUpdate(1f);
    }
    Console.WriteLine($"== {what}: like {fondness.like:F3}, tempLike {fondness.tempLike:F3}, know {fondness.know:F3}, " +
        $"behavior {ai.behavior}, mark alpha {mark.alpha:F3}, heading for {daddy.abstractCreature.abstractAI.destination}");
}

Step("the daddy looks around");
AbstractCreature prey = Spawn(CreatureTemplate.Type.LizardTemplate, 7);
prey.realizedCreature.dead = true;
prey.state.alive = false;
prey.realizedCreature.killTag = player;
ai.SocialEvent(SocialEventRecognizer.EventID.ItemOffering, player.realizedCreature, daddy, prey.realizedCreature);
Step("the player offers a lizard it killed");
daddy.tentacles[0].grabChunk = prey.realizedCreature.bodyChunks[0];
Step("a tentacle takes the gift");
Step("frames pass", 10);
for (int gift = 0; gift < 2; gift++)
{
    UnityEngine.Input.held.Add(UnityEngine.KeyCode.N);
    Step("the test key N counts as a gift");
    UnityEngine.Input.held.Remove(UnityEngine.KeyCode.N);
    Step("the mark settles", 20);
}
player.pos = new WorldCoordinate(0, 40, 5);
Step("the player walks off", 2);
