/*
 * Checks how a befriended daddy treats its friend and other creatures: the relationship its AI
 * works out for each creature, where its abstract AI is sent when it follows, guards or carries
 * the friend, and whether the player may pick it up. The tests build friendship with Befriend and
 * PressN and place creatures by spawning them or setting their positions. They then advance the
 * scene with Step or Update before reading the results.
 */
using RWCustom;
using TameableDLLDP;
using Xunit;
using Relationship = CreatureTemplate.Relationship;

public class FriendTests : WithADaddy
{
    /// <summary>
    /// Asks the AI's UpdateDynamicRelationship about a new tracked relationship each time, so the
    /// answer follows the current like, friend and prey state rather than a kept value.
    /// </summary>
    static Relationship RelationshipOf(DaddyLongLegs daddy, AbstractCreature crit) => ((IUseARelationshipTracker)daddy.AI)
        .UpdateDynamicRelationship(new RelationshipTracker.DynamicRelationship(daddy.AI.tracker.RepresentationForCreature(crit, true)));

    static void AssertRelationship(Relationship.Type type, float intensity, Relationship relationship)
    {
        Assert.Equal(type, relationship.type);
        Assert.Equal(intensity, relationship.intensity);
    }

    [Fact]
    public void WellLikedSlugcatsAndOtherDaddiesOfALargeDaddyAreIgnored()
    {
        AssertRelationship(Relationship.Type.Eats, 0.5f, RelationshipOf(daddy, player.abstractCreature));
        // Three presses make the player liked enough that the large daddy stops hunting it.
        for (int i = 0; i < 3; i++) Scene.PressN(daddy);
        AssertRelationship(Relationship.Type.Ignores, 0f, RelationshipOf(daddy, player.abstractCreature));

        DaddyLongLegs small = scene.AddDaddy(CreatureTemplate.Type.BrotherLongLegs);
        AssertRelationship(Relationship.Type.Ignores, 0f, RelationshipOf(daddy, small.abstractCreature));
        AssertRelationship(Relationship.Type.Eats, 0.5f, RelationshipOf(small, daddy.abstractCreature));
        // With colorClass set, the large daddy no longer spares the small one.
        daddy.colorClass = true;
        AssertRelationship(Relationship.Type.Eats, 0.5f, RelationshipOf(daddy, small.abstractCreature));
    }

    [Fact]
    public void WithAFriendTheHarmlessAreIgnoredAndTheGiftPreyAndThreatEaten()
    {
        scene.Befriend(daddy, player);
        AssertRelationship(Relationship.Type.Ignores, 0f, RelationshipOf(daddy, player.abstractCreature));
        AssertRelationship(Relationship.Type.Ignores, 0f, RelationshipOf(daddy, scene.Spawn(CreatureTemplate.Type.Spider, 50)));
        AbstractCreature gift = scene.Spawn(CreatureTemplate.Type.LizardTemplate, 60);
        AssertRelationship(Relationship.Type.Eats, 0.5f, RelationshipOf(daddy, gift));
        ai.SocialEvent(SocialEventRecognizer.EventID.ItemOffering, player, daddy, gift.realizedCreature);
        // Once the lizard has been offered, it is wanted at full intensity, going from 0.5 to 1.
        AssertRelationship(Relationship.Type.Eats, 1f, RelationshipOf(daddy, gift));
        AbstractCreature prey = scene.Spawn(CreatureTemplate.Type.Spider, 70);
        ai.preyTracker.AddPrey(ai.tracker.RepresentationForCreature(prey, true));
        AssertRelationship(Relationship.Type.Eats, 1f, RelationshipOf(daddy, prey));
        // A lizard spawned close to the friend is checked after an update and is eaten at full
        // intensity as a threat.
        AbstractCreature threat = scene.Spawn(CreatureTemplate.Type.LizardTemplate, 10);
        daddy.Update(true);
        AssertRelationship(Relationship.Type.Eats, 1f, RelationshipOf(daddy, threat));
    }

    [Fact]
    public void FriendIsFollowedWhenFarOrInAnotherRoomAndLetGo()
    {
        scene.Befriend(daddy, player);
        // The daddy starts out eating and holding its friend. Following must drop the eat object
        // and the grasp, and must clear the player's record of being grabbed.
        daddy.eatObjects.Add(new DaddyLongLegs.EatObject(player.mainBodyChunk, 0f));
        daddy.grasps[0] = new Creature.Grasp(daddy, player);
        player.grabbedBy.Add(daddy.grasps[0]);
        Step(2);
        Assert.Equal(TameableDLLExt.followFriend, ai.behavior);
        Assert.Equal(new WorldCoordinate(0, 5, 5), daddy.abstractCreature.abstractAI.destination);
        Assert.Empty(daddy.eatObjects);
        Assert.Null(daddy.grasps[0]);
        Assert.Empty(player.grabbedBy);

        // A move within room 0 leaves the destination at (0, 5, 5); only the move to room 1 sends
        // the daddy to the friend's position.
        player.abstractCreature.pos = new WorldCoordinate(0, 22, 5);
        Step(2);
        Assert.Equal(new WorldCoordinate(0, 5, 5), daddy.abstractCreature.abstractAI.destination);
        player.abstractCreature.pos = new WorldCoordinate(1, 22, 5);
        Step(2);
        Assert.Equal(player.abstractCreature.pos, daddy.abstractCreature.abstractAI.destination);
    }

    [Fact]
    public void NearestDangerToTheFriendIsTheThreatUntilItDiesOrGoesFar()
    {
        scene.Befriend(daddy, player);
        AbstractCreature far = scene.Spawn(CreatureTemplate.Type.LizardTemplate, 30);
        AbstractCreature near = scene.Spawn(CreatureTemplate.Type.LizardTemplate, 12);
        Step(2);
        Assert.Equal(near.pos, daddy.abstractCreature.abstractAI.destination);

        // Once the nearer lizard is dead, the farther one becomes the destination. Moved out to
        // (0, 40, 5), it no longer counts, and the daddy goes back to its friend.
        near.state.alive = false;
        Step(3);
        Assert.Equal(far.pos, daddy.abstractCreature.abstractAI.destination);

        far.pos = new WorldCoordinate(0, 40, 5);
        Step(2);
        Assert.Equal(player.abstractCreature.pos, daddy.abstractCreature.abstractAI.destination);
    }

    [Fact]
    public void WithNoThreatAnOfferedCreatureBecomesPreyButASpiderIsAlwaysAThreat()
    {
        scene.Befriend(daddy, player);
        // The nearby spider is the threat, so the offered lizard only becomes prey after the
        // spider is moved away to (0, 60, 5).
        AbstractCreature spider = scene.Spawn(CreatureTemplate.Type.Spider, 8);
        Creature gift = scene.Kill(CreatureTemplate.Type.LizardTemplate, player);
        ai.SocialEvent(SocialEventRecognizer.EventID.ItemOffering, player, daddy, gift);
        Step(3);
        Assert.Null(ai.preyTracker.currentPrey);
        Assert.Equal(spider.pos, daddy.abstractCreature.abstractAI.destination);
        spider.pos = new WorldCoordinate(0, 60, 5);
        Step(2);
        Assert.Same(gift.abstractCreature, ai.preyTracker.currentPrey.critRep.representedCreature);
    }

    [Fact]
    public void BefriendedDaddyGoesInOneHandButNotWhileTheAirlockCloses()
    {
        Assert.Equal(Player.ObjectGrabability.CantGrab, player.Grabability(daddy));
        scene.Befriend(daddy, player);
        for (int i = 0; i < 2; i++) Scene.PressN(daddy);
        Assert.Equal(Player.ObjectGrabability.OneHand, player.Grabability(daddy));
        // A gate room whose airlock is closing blocks the pick-up again.
        scene.room.abstractRoom.gate = true;
        scene.room.regionGate = new RegionGate { mode = RegionGate.Mode.ClosingAirLock };
        Assert.Equal(Player.ObjectGrabability.CantGrab, player.Grabability(daddy));
    }

    [Fact]
    public void CarriedByAWellLikedFriendTheDaddyFollowsItsInput()
    {
        scene.Befriend(daddy, player);
        var grasp = new Creature.Grasp(player, daddy);
        player.grasps[0] = grasp;
        daddy.grabbedBy.Add(grasp);
        daddy.Update(true);
        // With only the one gift's like, the daddy is not treated as carried; one more press is
        // needed.
        Assert.Null(ai.carryPlayer);

        Scene.PressN(daddy);
        (int layer, int grasps) during = (-1, -1);
        // Records the player's collision layer and the daddy's grasp count while
        // FriendTracker.Update runs, before calling orig. The test expects (0, 0) inside the
        // update and the grasp and layer 1 back afterwards.
        On.FriendTracker.hook_Update probe = (orig, self) => { during = (player.collisionLayer, daddy.grabbedBy.Count); orig(self); };
        On.FriendTracker.Update += probe;
        daddy.Update(true);
        On.FriendTracker.Update -= probe;
        Assert.Equal((0, 0), during);
        Assert.Same(player, ai.carryPlayer);
        Assert.Equal(new[] { grasp }, daddy.grabbedBy);
        Assert.Equal(1, player.collisionLayer);

        // Holding right steers the carried daddy to (0, 21, 5) at a sideways speed of 1; adding
        // jump raises that to 4 and stuns the daddy for 12.
        player.input[0].IntVec = new IntVector2(1, 0);
        Step(2);
        Assert.Equal(TameableDLLExt.carryFriend, ai.behavior);
        Assert.Equal(new WorldCoordinate(0, 21, 5), daddy.abstractCreature.abstractAI.destination);
        Assert.Equal(1f, daddy.mainBodyChunk.vel.x);

        player.input[0].jmp = true;
        daddy.Update(true);
        Assert.Equal(4f, daddy.mainBodyChunk.vel.x);
        Assert.Equal(12, daddy.stun);
    }
}
