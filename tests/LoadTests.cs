/*
 * Checks that loading the mod through a Scene registers its extended behaviour and community
 * values exactly once. It also checks that the AI, graphics and region hooks are installed and
 * that social memory is set per creature template. Each test builds its own Scene, whose
 * constructor already runs OnModsInit.
 */
using MoreSlugcats;
using TameableDLLDP;
using Xunit;

public class LoadTests
{
    [Fact]
    public void ModsInitRegistersTheHooksAndValuesOnce()
    {
        var scene = new Scene();
        // This is a second init on top of the one in Scene's constructor, so the Single checks
        // below fail if values are added twice.
        scene.rainWorld.OnModsInit();
        Assert.Single(DaddyAI.Behavior.values, v => v == "FollowFriend");
        Assert.Single(DaddyAI.Behavior.values, v => v == "CarryFriend");
        Assert.Single(CreatureCommunities.CommunityID.values, v => v == "Daddies");
        DaddyLongLegs daddy = scene.AddDaddy();
        Assert.IsType<ModifyDaddyAI>(daddy.AI);
        Assert.True(DaddyGraphicsPatch.modules.TryGetValue((DaddyGraphics)daddy.graphicsModule, out _));
        Assert.NotNull(IL.RegionState.edited);
    }

    [Fact]
    public void LongLeggedCreaturesButTheInspectorGetTheTameableAI()
    {
        var scene = new Scene();
        foreach (CreatureTemplate.Type type in new[] { CreatureTemplate.Type.DaddyLongLegs, CreatureTemplate.Type.BrotherLongLegs })
            Assert.NotNull(Assert.IsType<ModifyDaddyAI>(scene.Spawn(type, 20).abstractAI.RealAI).friendTracker);
        foreach (CreatureTemplate.Type type in new[] { MoreSlugcatsEnums.CreatureTemplateType.Inspector, CreatureTemplate.Type.LizardTemplate })
            Assert.IsType<CreatureAI>(scene.Spawn(type, 20).abstractAI.RealAI);
    }

    [Fact]
    public void SocialMemoryIsOnForTheDaddyAndItsDescendantsButTheInspector()
    {
        // The scene is built only for its side effect of initialising StaticWorld.
        new Scene();
        Assert.True(StaticWorld.GetCreatureTemplate(CreatureTemplate.Type.DaddyLongLegs).socialMemory);
        Assert.True(StaticWorld.GetCreatureTemplate(CreatureTemplate.Type.BrotherLongLegs).socialMemory);
        Assert.False(StaticWorld.GetCreatureTemplate(MoreSlugcatsEnums.CreatureTemplateType.Inspector).socialMemory);
        Assert.False(StaticWorld.GetCreatureTemplate(CreatureTemplate.Type.LizardTemplate).socialMemory);
    }

    [Fact]
    public void ExtendedValuesRegisterAgainAfterBeingUnregistered()
    {
        new Scene();
        // Unregistering must clear both the static field and the enum value lists before
        // registering restores them.
        TameableDLLExt.UnregisterValues();
        Assert.Null(TameableDLLExt.followFriend);
        Assert.DoesNotContain("FollowFriend", DaddyAI.Behavior.values);
        Assert.DoesNotContain("Daddies", CreatureCommunities.CommunityID.values);
        TameableDLLExt.RegisterValues();
        Assert.Equal("FollowFriend", TameableDLLExt.followFriend.value);
        Assert.Equal("CarryFriend", TameableDLLExt.carryFriend.value);
        Assert.Single(CreatureCommunities.CommunityID.values, v => v == "Daddies");
    }
}
