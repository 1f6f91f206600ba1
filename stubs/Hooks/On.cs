// Stand-in for the game's generated hook classes On.*: a static class per hooked game type; each event
// adds its handler to the game method's hook chain (MonoMod.RuntimeDetour.HookChain), and -= removes it.
using MonoMod.RuntimeDetour;
using RWCustom;
using UnityEngine;

namespace On
{
    /// <summary>
    /// The generated On classes carry an event for each method of the game type; only the hooked
    /// ones are here, and each registers with HookChain under a name string, where the generated
    /// code registers with the game method itself through MonoMod's hook endpoint manager.
    /// </summary>
    public static class RainWorld
    {
        public delegate void orig_OnModsInit(global::RainWorld self);
        public delegate void hook_OnModsInit(orig_OnModsInit orig, global::RainWorld self);
        public static event hook_OnModsInit OnModsInit { add => HookChain.Add("RainWorld.OnModsInit", value); remove => HookChain.Remove("RainWorld.OnModsInit", value); }
    }

    public static class AbstractCreature
    {
        public delegate void orig_InitiateAI(global::AbstractCreature self);
        public delegate void hook_InitiateAI(orig_InitiateAI orig, global::AbstractCreature self);
        public static event hook_InitiateAI InitiateAI { add => HookChain.Add("AbstractCreature.InitiateAI", value); remove => HookChain.Remove("AbstractCreature.InitiateAI", value); }
    }

    public static class FriendTracker
    {
        public delegate void orig_Update(global::FriendTracker self);
        public delegate void hook_Update(orig_Update orig, global::FriendTracker self);
        public static event hook_Update Update { add => HookChain.Add("FriendTracker.Update", value); remove => HookChain.Remove("FriendTracker.Update", value); }
    }

    public static class StaticWorld
    {
        public delegate void orig_InitStaticWorld();
        public delegate void hook_InitStaticWorld(orig_InitStaticWorld orig);
        public static event hook_InitStaticWorld InitStaticWorld { add => HookChain.Add("StaticWorld.InitStaticWorld", value); remove => HookChain.Remove("StaticWorld.InitStaticWorld", value); }
    }

    public static class Player
    {
        public delegate global::Player.ObjectGrabability orig_Grabability(global::Player self, PhysicalObject obj);
        public delegate global::Player.ObjectGrabability hook_Grabability(orig_Grabability orig, global::Player self, PhysicalObject obj);
        public static event hook_Grabability Grabability { add => HookChain.Add("Player.Grabability", value); remove => HookChain.Remove("Player.Grabability", value); }
    }

    public static class DaddyLongLegs
    {
        public delegate void orig_Update(global::DaddyLongLegs self, bool eu);
        public delegate void hook_Update(orig_Update orig, global::DaddyLongLegs self, bool eu);
        public static event hook_Update Update { add => HookChain.Add("DaddyLongLegs.Update", value); remove => HookChain.Remove("DaddyLongLegs.Update", value); }

        public delegate void orig_SpitOutOfShortCut(global::DaddyLongLegs self, IntVector2 pos, global::Room newRoom, bool spitOutAllSticks);
        public delegate void hook_SpitOutOfShortCut(orig_SpitOutOfShortCut orig, global::DaddyLongLegs self, IntVector2 pos, global::Room newRoom, bool spitOutAllSticks);
        public static event hook_SpitOutOfShortCut SpitOutOfShortCut { add => HookChain.Add("DaddyLongLegs.SpitOutOfShortCut", value); remove => HookChain.Remove("DaddyLongLegs.SpitOutOfShortCut", value); }

        public delegate void orig_Collide(global::DaddyLongLegs self, PhysicalObject otherObject, int myChunk, int otherChunk);
        public delegate void hook_Collide(orig_Collide orig, global::DaddyLongLegs self, PhysicalObject otherObject, int myChunk, int otherChunk);
        public static event hook_Collide Collide { add => HookChain.Add("DaddyLongLegs.Collide", value); remove => HookChain.Remove("DaddyLongLegs.Collide", value); }
    }

    public static class DaddyCorruption
    {
        public delegate void orig_Update(global::DaddyCorruption self, bool eu);
        public delegate void hook_Update(orig_Update orig, global::DaddyCorruption self, bool eu);
        public static event hook_Update Update { add => HookChain.Add("DaddyCorruption.Update", value); remove => HookChain.Remove("DaddyCorruption.Update", value); }
    }

    public static class ShelterDoor
    {
        public delegate bool orig_IsThisBigCreatureForShelter(global::AbstractCreature creature);
        public delegate bool hook_IsThisBigCreatureForShelter(orig_IsThisBigCreatureForShelter orig, global::AbstractCreature creature);
        public static event hook_IsThisBigCreatureForShelter IsThisBigCreatureForShelter { add => HookChain.Add("ShelterDoor.IsThisBigCreatureForShelter", value); remove => HookChain.Remove("ShelterDoor.IsThisBigCreatureForShelter", value); }
    }

    public static class DaddyGraphics
    {
        public delegate void orig_ctor(global::DaddyGraphics self, PhysicalObject ow);
        public delegate void hook_ctor(orig_ctor orig, global::DaddyGraphics self, PhysicalObject ow);
        public static event hook_ctor ctor { add => HookChain.Add("DaddyGraphics.ctor", value); remove => HookChain.Remove("DaddyGraphics.ctor", value); }

        public delegate void orig_InitiateSprites(global::DaddyGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam);
        public delegate void hook_InitiateSprites(orig_InitiateSprites orig, global::DaddyGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam);
        public static event hook_InitiateSprites InitiateSprites { add => HookChain.Add("DaddyGraphics.InitiateSprites", value); remove => HookChain.Remove("DaddyGraphics.InitiateSprites", value); }

        public delegate void orig_DrawSprites(global::DaddyGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos);
        public delegate void hook_DrawSprites(orig_DrawSprites orig, global::DaddyGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos);
        public static event hook_DrawSprites DrawSprites { add => HookChain.Add("DaddyGraphics.DrawSprites", value); remove => HookChain.Remove("DaddyGraphics.DrawSprites", value); }

        public delegate void orig_AddToContainer(global::DaddyGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner);
        public delegate void hook_AddToContainer(orig_AddToContainer orig, global::DaddyGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner);
        public static event hook_AddToContainer AddToContainer { add => HookChain.Add("DaddyGraphics.AddToContainer", value); remove => HookChain.Remove("DaddyGraphics.AddToContainer", value); }
    }
}
