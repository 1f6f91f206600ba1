/*
 * Checks game rules the mod changes around the daddy: which daddies start eating an Oracle and the
 * sound they play, fondness gained from eating a slugcat's kill, revival from death, corruption
 * letting go of liked players, shelters and saved region population with long-legged creatures,
 * and the fondness mark drawn over the daddy.
 */
using MoreSlugcats;
using RWCustom;
using TameableDLLDP;
using UnityEngine;
using Xunit;

public class GameRuleTests : WithADaddy
{
    [Fact]
    public void DaddyWithAFriendStartsEatingAnOracleOnceWithTheSoundOfItsSize()
    {
        var oracle = new Oracle();
        // Without a friend, the collision starts no eating; with one, a second collision adds no
        // second eat object.
        daddy.Collide(oracle, 0, 0);
        Assert.Empty(daddy.eatObjects);
        scene.Befriend(daddy, player);
        daddy.Collide(oracle, 0, 0);
        daddy.Collide(oracle, 0, 0);
        Assert.Single(daddy.eatObjects, e => e.chunk.owner == oracle);
        DaddyLongLegs small = scene.AddDaddy(CreatureTemplate.Type.BrotherLongLegs);
        scene.Befriend(small, player);
        small.Collide(oracle, 0, 0);
        // Exactly two sounds are expected: one for the large daddy's single start and one for the
        // small daddy, each matching its own size.
        Assert.Equal(new[] { SoundID.Daddy_Digestion_Init, SoundID.Bro_Digestion_Init }, scene.room.playedSounds);
    }

    [Fact]
    public void EatingACreatureKilledByASlugcatRaisesFondnessOfTheKiller()
    {
        // When the daddy eats a kill made by the player, like rises to 0.225; eating a lizard's
        // kill leaves it unchanged.
        daddy.Collide(scene.Kill(CreatureTemplate.Type.LizardTemplate, player), 0, 0);
        Assert.Equal(0.225f, Scene.Fondness(daddy, player).like, 3);
        Creature lizard = scene.Spawn(CreatureTemplate.Type.LizardTemplate, 10).realizedCreature;
        daddy.Collide(scene.Kill(CreatureTemplate.Type.LizardTemplate, lizard), 0, 0);
        Assert.Equal(0.225f, Scene.Fondness(daddy, player).like, 3);
    }

    /// <summary>
    /// Puts the daddy into a dead state with the given health left, which the test below shows
    /// decides whether it can come back.
    /// </summary>
    void Kill(float health)
    {
        daddy.dead = true;
        daddy.State.alive = false;
        (daddy.State as HealthState).health = health;
    }

    [Fact]
    public void DeadDaddyWithHealthLivesAgainOutOfAShortcutOrInAShelter()
    {
        // Health above zero lets a dead daddy revive as it leaves a shortcut, and zero does not;
        // an ordinary update revives it only once its room is a shelter.
        Kill(0.5f);
        daddy.SpitOutOfShortCut(new IntVector2(3, 3), scene.room, false);
        Assert.False(daddy.dead);
        Assert.True(daddy.State.alive);
        Kill(0f);
        daddy.SpitOutOfShortCut(new IntVector2(3, 3), scene.room, false);
        Assert.True(daddy.dead);
        Kill(0.5f);
        daddy.Update(true);
        Assert.True(daddy.dead);
        scene.room.abstractRoom.shelter = true;
        daddy.Update(true);
        Assert.False(daddy.dead);
        Assert.True(daddy.State.alive);
    }

    [Fact]
    public void CorruptionLetsGoOfEveryWellLikedPlayer()
    {
        Player disliked = scene.AddPlayer(6);
        // With the community like raised, the first player is expected to count as well liked and
        // the added player not.
        scene.game.session.creatureCommunities.InfluenceLikeOfPlayer(TameableDLLExt.Daddies, 0, 0, 0.5f, 0f, 0f);
        var corruption = new DaddyCorruption(scene.room, 1, 2);
        Player[] players = { player, disliked };
        for (int k = 0; k < 2; k++)
        {
            // Each player is held by one bulb's leg, in bulbs[0, 0] and bulbs[0, 1].
            corruption.bulbs[0, k] = new() { new DaddyCorruption.Bulb() };
            corruption.bulbs[0, k][0].leg.grabChunk = players[k].mainBodyChunk;
        }
        corruption.Update(true);
        // Only the disliked player stays eaten; the liked player's bulb loses its eat chunk and
        // its leg lets go.
        Assert.Same(disliked, Assert.Single(corruption.eatCreatures).creature);
        Assert.Null(corruption.bulbs[0, 0][0].eatChunk);
        Assert.Null(corruption.bulbs[0, 0][0].leg.grabChunk);
        Assert.NotNull(corruption.bulbs[0, 1][0].leg.grabChunk);
    }

    [Fact]
    public void LongLeggedCreaturesNeverBlockAShelter()
    {
        // The daddy and the Inspector never block the shelter, while a lizard still does.
        Assert.False(ShelterDoor.IsThisBigCreatureForShelter(daddy.abstractCreature));
        Assert.False(ShelterDoor.IsThisBigCreatureForShelter(scene.Spawn(MoreSlugcatsEnums.CreatureTemplateType.Inspector, 9, false)));
        Assert.True(ShelterDoor.IsThisBigCreatureForShelter(scene.Spawn(CreatureTemplate.Type.LizardTemplate, 9, false)));
    }

    [Fact]
    public void RegionStateKeepsTheLongLeggedFamilyButTheInspectorAsItKeepsLizards()
    {
        AbstractCreature small = scene.Spawn(CreatureTemplate.Type.BrotherLongLegs, 9, false);
        scene.Spawn(MoreSlugcatsEnums.CreatureTemplateType.Inspector, 9, false);
        AbstractCreature lizard = scene.Spawn(CreatureTemplate.Type.LizardTemplate, 9, false);
        var regionState = new RegionState();
        regionState.AdaptRegionStateToWorld(new() { scene.room.abstractRoom });
        // The saved order follows the spawn order, with the Inspector left out.
        Assert.Equal(new[] { daddy.abstractCreature, small, lizard }, regionState.savedPopulation);
    }

    [Fact]
    public void FondnessMarkGlowsAboveTheDaddyOnTheForeground()
    {
        var camera = new RoomCamera(scene.room);
        camera.NewObjectInRoom(daddy.graphicsModule);
        RoomCamera.SpriteLeaser sLeaser = camera.spriteLeasers[0];
        daddy.graphicsModule.AddToContainer(sLeaser, camera, null);
        // Five sprites are expected, with the glow at index 3 and the pixel at index 4, both on
        // the Foreground container.
        Assert.Equal(5, sLeaser.sprites.Length);
        FSprite glow = sLeaser.sprites[3], pixel = sLeaser.sprites[4];
        Assert.Equal("FlatLight", glow.shader.name);
        Assert.Equal(7f, pixel.scale);
        Assert.Same(camera.ReturnFContainer("Foreground"), glow.container);
        Assert.Same(camera.ReturnFContainer("Foreground"), pixel.container);

        daddy.mainBodyChunk.pos = daddy.mainBodyChunk.lastPos = new Vector2(100f, 100f);
        camera.DrawUpdate(1f);
        Assert.Equal(0f, glow.alpha);
        // With no fondness the glow is invisible, yet it is already placed 60 above the body at
        // (100, 100).
        Assert.Equal((100f, 160f), (glow.x, glow.y));
        scene.Befriend(daddy, player);
        camera.DrawUpdate(1f);
        // After one gift the glow shows at 0.15 alpha and 1.15 scale in white; a lethal attack
        // turns it red.
        Assert.Equal(0.15f, glow.alpha, 3);
        Assert.Equal(1.15f, glow.scale, 3);
        Assert.Equal((1f, 1f, 1f), (glow.color.r, glow.color.g, glow.color.b));
        ai.SocialEvent(SocialEventRecognizer.EventID.LethalAttack, player, daddy, null);
        camera.DrawUpdate(1f);
        Assert.Equal((1f, 0f, 0f), (glow.color.r, glow.color.g, glow.color.b));
    }
}
