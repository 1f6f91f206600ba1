/*
 * Checks how a daddy's fondness for the player moves. Gifts, the N test key and attacks are sent
 * to the fixture's daddy and its AI, and the tests read back the daddy's relationship to the
 * player, the daddy community's like and the white or red flash. Fondness is looked up again on
 * every read, so each assert sees the figures left by the calls before it.
 */
using TameableDLLDP;
using UnityEngine;
using Xunit;

public class FondnessTests : WithADaddy
{
    SocialMemory.Relationship Fondness => Scene.Fondness(daddy, player);

    [Fact]
    public void CreatureGiftRaisesFondnessAndMakesTheGiverAFriend()
    {
        scene.Befriend(daddy, player);
        Assert.Equal(1f, Fondness.tempLike, 3);
        Assert.Equal(0.525f, Fondness.like, 3);
        Assert.Equal(0.175f, Fondness.know, 3);
        Assert.Equal(0.105f, scene.game.session.creatureCommunities.LikeOfPlayer(TameableDLLExt.Daddies, 0, 0), 3);
        Assert.Equal(1f, ai.flashWhite);
        Assert.Same(player, ai.friendTracker.friend);
    }

    [Fact]
    public void GiftsThatAreNoCreatureOrNoLongerActiveChangeNoFondness()
    {
        Scene.Offer(daddy, player, new PhysicalObject(5f));
        Creature lizard = scene.Kill(CreatureTemplate.Type.LizardTemplate, player);
        ai.SocialEvent(SocialEventRecognizer.EventID.ItemOffering, player, daddy, lizard);
        // The gift is marked inactive before the daddy's tentacle takes it, so the update is
        // expected to drop the offer without counting it.
        ai.friendTracker.giftOfferedToMe.active = false;
        daddy.tentacles[0].grabChunk = lizard.mainBodyChunk;
        daddy.Update(true);
        Assert.Null(ai.friendTracker.giftOfferedToMe);
        Assert.Equal(0f, Fondness.like);
        Assert.Equal(0f, ai.flashWhite);
    }

    [Fact]
    public void PlayerAttacksLowerFondnessAndFlashRed()
    {
        ai.SocialEvent(SocialEventRecognizer.EventID.LethalAttack, player, daddy, null);
        Assert.Equal(-0.3f, Fondness.like, 3);
        Assert.Equal(-0.6f, Fondness.tempLike, 3);
        Assert.Equal(0.1f, Fondness.know, 3);
        Assert.Equal(1f, ai.flashRed);
        // An attempt counts as much as an attack here: like falls a further 0.3, from −0.3 to
        // −0.6.
        ai.SocialEvent(SocialEventRecognizer.EventID.LethalAttackAttempt, player, daddy, null);
        Assert.Equal(-0.6f, Fondness.like, 3);
    }

    [Fact]
    public void AttacksByOthersOrOnOthersChangeNothing()
    {
        Creature lizard = scene.Spawn(CreatureTemplate.Type.LizardTemplate, 10).realizedCreature;
        // The first event has a lizard as the actor and the second has a new daddy as the victim,
        // so neither may touch this daddy's view of the player.
        ai.SocialEvent(SocialEventRecognizer.EventID.LethalAttack, lizard, daddy, null);
        ai.SocialEvent(SocialEventRecognizer.EventID.LethalAttack, player, scene.AddDaddy(), null);
        Assert.Equal(0f, Fondness.like);
        Assert.Equal(0f, ai.flashRed);
    }

    [Fact]
    public void TestKeyCountsAsAGiftOncePerPress()
    {
        Input.held.Add(KeyCode.N);
        // Holding N over two steps counts as one press, and like ends at 0.525, as after one gift.
        Step(2);
        Assert.Equal(0.525f, Fondness.like, 3);
        Input.held.Remove(KeyCode.N);
        // An update with N released has to come before PressN so that the next press is seen as
        // new; that second press lifts like to 1.
        daddy.Update(true);
        Scene.PressN(daddy);
        Assert.Equal(1f, Fondness.like, 3);
    }

    [Fact]
    public void LikeBlendsCommunityTowardOwnLikeAndAboveTheMarkAggressionEnds()
    {
        Scene.PressN(daddy);
        Tracker.CreatureRepresentation rep = ai.tracker.RepresentationForCreature(player.abstractCreature, true);
        // The blend is community + (own − community) × know: 0.105 + (0.525 − 0.105) × 0.175 ≈
        // 0.179, which is still too low for any current like, so aggression stays full.
        Assert.Equal(0.105f + (0.525f - 0.105f) * 0.175f, ai.LikeOfPlayer(rep), 3);
        Assert.Equal(0f, ai.currentLikeOfPlayer);
        Assert.Equal(1f, ai.CurrentPlayerAggression(player.abstractCreature));
        Scene.PressN(daddy);
        Scene.PressN(daddy);
        // After three presses: 0.315 + (1 − 0.315) × 0.525 ≈ 0.675. That is above the 0.48 mark,
        // so current like is (0.675 − 0.48) / 0.52 ≈ 0.375 and aggression ends.
        float like = 0.315f + (1f - 0.315f) * 0.525f;
        Assert.Equal(like, ai.LikeOfPlayer(rep), 3);
        Assert.Equal((like - 0.48f) / 0.52f, ai.currentLikeOfPlayer, 3);
        Assert.Equal(0f, ai.CurrentPlayerAggression(player.abstractCreature));
    }
}
