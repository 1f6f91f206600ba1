/*
 * Makes daddy long legs creatures tameable in Rain World through a BepInEx plugin, with Inspectors
 * left out. The hooks are installed once, from the game's mod-init callback. InitiateAI gives
 * every non-Inspector daddy a ModifyDaddyAI, and the other hooks cast the creature's AI to that
 * type to read its friend tracker and player like. Those hooks let a well-liked player carry a
 * daddy, stop daddy corruption from eating such players, and let friends get eaten or revived.
 * TameableDLLExt holds the shared static behavior and community values that RegisterValues creates
 * during that same init.
 */
using System;
using System.Linq;
using System.Security.Permissions;
using System.Reflection;
using UnityEngine;
using MoreSlugcats;

using BepInEx;
using RWCustom;
using MonoMod.RuntimeDetour;
using MonoMod.Cil;
using Mono.Cecil.Cil;
using System.Runtime.CompilerServices;

namespace TameableDLLDP{
    /// <summary>
    /// The attribute reuses the id constant, so the plugin's identity and version come from this
    /// one declaration.
    /// </summary>
    [BepInPlugin(id, "TameableDLL", "1.0.0")]
    public class TameableDLL : BaseUnityPlugin{
        public const string id = "dordedor.tameabledll";

        /// <summary>
        /// Only the mod-init hook is added here; every other hook waits until the game has loaded
        /// its mods.
        /// </summary>
        public void OnEnable(){
            On.RainWorld.OnModsInit += RainWorld_OnModsInit;
        }
        #region mod init
        // Hook called when game loads mods
        public static Hook hook;
        /// <summary>
        /// Set only after every hook and RegisterValues have succeeded, so a later OnModsInit call
        /// skips the block instead of adding the hooks twice.
        /// </summary>
        public static bool inited;
        private void RainWorld_OnModsInit(On.RainWorld.orig_OnModsInit orig, RainWorld self)
        {
            // The game's own init runs first, so creature types and other mods are set up before
            // these hooks attach.
            orig(self);
            try {
                if (inited) return;
                On.AbstractCreature.InitiateAI += AbstractCreature_InitiateAI;
                On.FriendTracker.Update += FriendTracker_Update;
                On.StaticWorld.InitStaticWorld += StaticWorld_InitStaticWorld;
                On.Player.Grabability += Player_Grabability;
                // hook of update each frame
                On.DaddyLongLegs.Update += DaddyLongLegs_Update;
                On.DaddyLongLegs.SpitOutOfShortCut += DaddyLongLegs_SpitOutOfShortCut;
                On.DaddyLongLegs.Collide += DaddyLongLegs_Collide;
                // An explicit interface method is compiled as a non-public method named with its
                // interface prefix, so it is looked up by that full name with NonPublic flags; the
                // replacement's parameters must line up with orig_UpdateDynamicRelationship.
                hook = new Hook(typeof(DaddyAI).GetMethod("IUseARelationshipTracker.UpdateDynamicRelationship",
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                    typeof(TameableDLL).GetMethod("TameableDLL_UpdateDynamicRelationship",
                    BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public));
                DaddyGraphicsPatch.HookOn();
                On.DaddyCorruption.Update += DaddyCorruption_Update;
                IL.RegionState.AdaptRegionStateToWorld += RegionState_AdaptRegionStateToWorld;
                On.ShelterDoor.IsThisBigCreatureForShelter += ShelterDoor_IsThisBigCreatureForShelter;
                TameableDLLExt.RegisterValues();
                inited = true;
            }
            catch (Exception e) {
                UnityEngine.Debug.LogException(e);
            }
        }

        /// <summary>
        /// Any creature whose top ancestor is DaddyLongLegs, Inspector included, no longer counts
        /// as a big creature for shelter purposes, whatever the original returns.
        /// </summary>
        private bool ShelterDoor_IsThisBigCreatureForShelter(On.ShelterDoor.orig_IsThisBigCreatureForShelter orig, AbstractCreature creature)
        {
            return orig(creature) && creature.creatureTemplate.TopAncestor().type != CreatureTemplate.Type.DaddyLongLegs;
        }

        /// <summary>
        /// Finds the comparison of a creature's top ancestor type with LizardTemplate and widens
        /// it, so daddies other than Inspectors take the same branch as lizards. If the pattern is
        /// not found, nothing is emitted and the method runs unchanged.
        /// </summary>
        private void RegionState_AdaptRegionStateToWorld(ILContext il) {
            try {
                ILCursor c = new(il);
                if (c.TryGotoNext(MoveType.After,
                        i => i.Match(OpCodes.Ldloc_S),
                        i => i.Match(OpCodes.Ldfld),
                        i => i.MatchCallvirt<CreatureTemplate>("TopAncestor"),
                        i => i.Match(OpCodes.Ldfld),
                        i => i.MatchLdsfld<CreatureTemplate.Type>("LizardTemplate"),
                        i => i.Match(OpCodes.Call)))
                {
                    // After the matched call the stack holds the comparison's bool; local 6 is
                    // pushed as the creature, and the delegate takes both and leaves the combined
                    // bool in their place. The index must follow any change to the method's
                    // locals.
                    c.Emit(OpCodes.Ldloc, 6);
                    c.EmitDelegate((bool orig, AbstractCreature crit) => orig || (crit.creatureTemplate.TopAncestor().type == CreatureTemplate.Type.DaddyLongLegs && crit.creatureTemplate.type != MoreSlugcatsEnums.CreatureTemplateType.Inspector) //is leggs
                        );
                }
            }
            catch (Exception e) {
                UnityEngine.Debug.LogException(e);
            }
        }

        /// <summary>
        /// Runs after the templates are built, then switches on social memory so relationships
        /// toward individual players are remembered.
        /// </summary>
        private void StaticWorld_InitStaticWorld(On.StaticWorld.orig_InitStaticWorld orig) {
            orig();
            CreatureTemplate leggsT = StaticWorld.GetCreatureTemplate(CreatureTemplate.Type.DaddyLongLegs);
            CreatureTemplate inspcT = StaticWorld.GetCreatureTemplate(MoreSlugcatsEnums.CreatureTemplateType.Inspector);
            // The loop below matches direct children of the daddy template only, so the template
            // itself is set separately and grandchildren are not changed.
            leggsT.socialMemory = true;
            foreach (CreatureTemplate creature in StaticWorld.creatureTemplates) {
                if (creature.ancestor == leggsT && creature != inspcT) {
                    creature.socialMemory = true;
                }
            }
        }

        /// <summary>
        /// After the normal update, players whose community like in this region is at least 0.48
        /// are freed from the corruption. With a like of 0.5 the player is released; with 0.3 the
        /// player stays in the list.
        /// </summary>
        private void DaddyCorruption_Update(On.DaddyCorruption.orig_Update orig, DaddyCorruption self, bool eu) {
            orig(self, eu);
            if (self.eatCreatures != null && self.eatCreatures.Count > 0) {
                // The loop runs backwards because matching entries are removed with RemoveAt as it
                // goes.
                for (int i = self.eatCreatures.Count - 1; i >= 0; i--) {
                    if (self.eatCreatures[i].creature != null && self.eatCreatures[i].creature is Player) {
                        // A player below a community like of 0.48 is skipped and stays eaten.
                        if (self.room.world.game.session.creatureCommunities.LikeOfPlayer(TameableDLLExt.Daddies,
                                self.room.world.RegionNumber,
                                (self.eatCreatures[i].creature.State as PlayerState).playerNumber) < 0.48f) {
                            continue;
                        }
                        // Each bulb that is eating the player, or whose leg holds one of the
                        // player's chunks, drops that reference, so no bulb keeps pulling once the
                        // entry is gone.
                        if (self.bulbs != null) {
                            for (int j = 0; j < self.bulbs.GetLength(0); j++) {
                                for (int k = 0; k < self.bulbs.GetLength(1); k++) {
                                    if (self.bulbs[j, k] != null) {
                                        for (int l = 0; l < self.bulbs[j, k].Count; l++) {
                                            if (self.bulbs[j, k][l].eatChunk != null &&
                                                self.bulbs[j, k][l].eatChunk.owner == self.eatCreatures[i].creature) {
                                                self.bulbs[j, k][l].eatChunk = null;
                                            }
                                            if (self.bulbs[j, k][l].leg != null &&
                                                self.bulbs[j, k][l].leg.grabChunk != null &&
                                                self.bulbs[j, k][l].leg.grabChunk.owner == self.eatCreatures[i].creature) {
                                                self.bulbs[j, k][l].leg.grabChunk = null;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        self.eatCreatures.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Detour target for the daddy relationship update: a ModifyDaddyAI may decide the
        /// relationship itself, and when it returns null the original logic decides it.
        /// </summary>
        private static CreatureTemplate.Relationship TameableDLL_UpdateDynamicRelationship(orig_UpdateDynamicRelationship orig,
            DaddyAI self,
            RelationshipTracker.DynamicRelationship dRelation) {
            if (self is ModifyDaddyAI ai) {
                CreatureTemplate.Relationship? relationship = ai.UpdateDynamicRelationship(dRelation);
                if (relationship.HasValue) {
                    return relationship.Value;
                }
            }
            return orig(self, dRelation);
        }

        /// <summary>
        /// The instance is passed as the first parameter, which the detour needs in order to call
        /// the original method.
        /// </summary>
        private delegate CreatureTemplate.Relationship orig_UpdateDynamicRelationship(DaddyAI self, RelationshipTracker.DynamicRelationship dRelation);

        /// <summary>
        /// When a befriended daddy touches an Oracle, the Oracle is added to its eat list unless
        /// one of its chunks is already there. After the original collision, each eat entry owned
        /// by the collided creature raises the daddy's like of the creature's Slugcat killer by
        /// 0.3, and this repeats on every such collision.
        /// </summary>
        private void DaddyLongLegs_Collide(On.DaddyLongLegs.orig_Collide orig, DaddyLongLegs self, PhysicalObject otherObject, int myChunk, int otherChunk) {
            if (otherObject is Oracle) {
                if ((self.AI as ModifyDaddyAI).friendTracker.friend != null) {
                    bool alreadyEating = false;
                    for (int i = 0; i < self.eatObjects.Count; i++) {
                        if (self.eatObjects[i].chunk.owner == otherObject) {
                            alreadyEating = true;
                            break;
                        }
                    }
                    if (!alreadyEating) {
                        // Moving the prey's drawing into the daddy's internal container at layer 0
                        // draws it inside the daddy's body.
                        if (self.graphicsModule != null) {
                            if (otherObject is IDrawable drawable) {
                                self.graphicsModule.AddObjectToInternalContainer(drawable, 0);
                            }
                            else if (otherObject.graphicsModule != null) {
                                self.graphicsModule.AddObjectToInternalContainer(otherObject.graphicsModule, 0);
                            }
                        }
                        // The starting distance from the daddy's middle to the touched chunk is
                        // stored with the entry.
                        self.eatObjects.Add(new DaddyLongLegs.EatObject(otherObject.bodyChunks[otherChunk], Vector2.Distance(self.MiddleOfBody, otherObject.bodyChunks[otherChunk].pos)));
                        // SizeClass picks the larger daddy's digestion sound or the smaller one's.
                        self.room.PlaySound(self.SizeClass ? SoundID.Daddy_Digestion_Init : SoundID.Bro_Digestion_Init,
                            self.bodyChunks[myChunk]);
                    }
                }
            }
            orig(self, otherObject, myChunk, otherChunk);
            if (self.eatObjects.Count > 0) {
                for (int i = 0; i < self.eatObjects.Count; i++) {
                    if (self.eatObjects[i].chunk.owner == otherObject) {
                        if (self.eatObjects[i].chunk.owner is Creature creature) {
                            if (creature.killTag != null && creature.killTag.creatureTemplate.type == CreatureTemplate.Type.Slugcat) {
                                (self.AI as ModifyDaddyAI).ChangeDaddyLike(0.3f, creature.killTag);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A daddy marked dead but with health left is revived before it leaves the shortcut, so it
        /// comes out alive.
        /// </summary>
        private void DaddyLongLegs_SpitOutOfShortCut(On.DaddyLongLegs.orig_SpitOutOfShortCut orig, DaddyLongLegs self, IntVector2 pos, Room newRoom, bool spitOutAllSticks) {
            if ((self.dead || self.State.dead) && (self.State as HealthState).health > 0f) {
                self.dead = false;
                self.State.alive = true;
            }
            orig(self, pos, newRoom, spitOutAllSticks);
        }

        /// <summary>
        /// Runs before the original update and restores some state after it. While a friend whose
        /// like is above 0.8 holds the daddy, the grasp is taken away for that update, so the
        /// original update does not react to being held.
        /// </summary>
        private void DaddyLongLegs_Update(On.DaddyLongLegs.orig_Update orig, DaddyLongLegs self, bool eu) {
            // A daddy in a shelter room is revived when its health is still above zero, even if it
            // was marked dead.
            if (self.abstractCreature.Room.shelter) {
                if ((self.dead || self.State.dead) && (self.State as HealthState).health > 0f) {
                    self.dead = false;
                    self.State.alive = true;
                }
            }

            ModifyDaddyAI ai = self.AI as ModifyDaddyAI;
            Creature.Grasp tempGrasp = null;
            int collisionLayer = 0;
            // Only the first grasp is checked; if it belongs to a player, that player becomes the
            // carrier.
            if (self.State.alive && self.grabbedBy.Count > 0 && self.grabbedBy[0].grabber is Player &&
                ai.friendTracker.friend != null && ai.friendTracker.friendRel.like > 0.8f) {
                tempGrasp = self.grabbedBy[0];
                collisionLayer = tempGrasp.grabber.collisionLayer;
                // The grabber's collision layer is set to 0 for the update and put back
                // afterwards, which keeps the carrier from colliding with the daddy during that
                // update.
                tempGrasp.grabber.collisionLayer = 0;
                self.grabbedBy.RemoveAt(0);
            }
            orig(self, eu);
            if (tempGrasp != null) {
                self.grabbedBy.Add(tempGrasp);
                tempGrasp.grabber.collisionLayer = collisionLayer;
                // carryPlayer is set again on every update and cleared when no carry applies, so
                // it only names a player during an active carry.
                ai.carryPlayer = tempGrasp.grabber as Player;
            }
            else {
                ai.carryPlayer = null;
            }
            // When the daddy is squeezing while carrying a friend, the player's input steers it.
            // Holding right gives IntVec (1,0), which adds (2,0) to the velocity, and then a
            // 12-tick stun follows. This expects carryPlayer to be set whenever the behavior is
            // carryFriend.
            if (ai.behavior == TameableDLLExt.carryFriend && self.squeeze) {
                self.mainBodyChunk.vel += ai.carryPlayer.input[0].IntVec.ToVector2() * 2f;
                self.Stun(12);
            }
        }

        /// <summary>
        /// Changes how a player may grab a daddy after the original answer is known.
        /// </summary>
        private Player.ObjectGrabability Player_Grabability(On.Player.orig_Grabability orig, Player self, PhysicalObject obj) {
            Player.ObjectGrabability ret = orig(self, obj);
            if (obj is DaddyLongLegs daddy) {
                ModifyDaddyAI ai = daddy.AI as ModifyDaddyAI;
                //in a tight spot, unnattach from player
                if (self.room.abstractRoom.gate && self.room.regionGate.mode == RegionGate.Mode.ClosingAirLock) {
                    ret = Player.ObjectGrabability.CantGrab;
                }
                // Otherwise any befriended creature with positive like can be picked up with one hand.
                else if (ai.friendTracker.friend != null && ai.currentLikeOfPlayer > 0.0f) {
                    ret = Player.ObjectGrabability.OneHand;
                }
            }
            return ret;
        }

        /// <summary>
        /// Handles gifts offered to a ModifyDaddyAI: a gift that is no longer active is dropped,
        /// and one held by any daddy tentacle counts as received.
        /// </summary>
        private void FriendTracker_Update(On.FriendTracker.orig_Update orig, FriendTracker self) {
            orig(self);
            if (self.giftOfferedToMe != null) {
                if (self.AI is ModifyDaddyAI) {
                    if (!self.giftOfferedToMe.active) {
                        self.giftOfferedToMe = null;
                        Debug.Log("gift stolen");
                        return;
                    }
                    else if (self.creature != null && self.creature.room != null) {
                        DaddyLongLegs leggs = (self.AI as ModifyDaddyAI).daddy;
                        for (int i = 0; i < leggs.tentacles.Length; i++) {
                            if (leggs.tentacles[i].grabChunk != null && leggs.tentacles[i].grabChunk.owner == self.giftOfferedToMe.item) {
                                // The loop stops at the first tentacle holding the item, so the
                                // gift is received only once per update.
                                self.GiftRecieved();
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every creature whose top ancestor is DaddyLongLegs, except the Inspector, gets a
        /// ModifyDaddyAI instead of the AI the original would build; the original is skipped for
        /// them.
        /// </summary>
        private void AbstractCreature_InitiateAI(On.AbstractCreature.orig_InitiateAI orig, AbstractCreature self) {
            if (self.creatureTemplate.TopAncestor().type == CreatureTemplate.Type.DaddyLongLegs &&
                self.creatureTemplate.type != MoreSlugcatsEnums.CreatureTemplateType.Inspector) {
                self.abstractAI.RealAI = new ModifyDaddyAI(self, self.world);
            }
            else {
                orig(self);
            }
        }
        #endregion
    }
    /// <summary>
    /// Holds the custom behaviors and the community ID shared by the hooks and the AI.
    /// </summary>
    public class TameableDLLExt {
        public static DaddyAI.Behavior followFriend;
        public static DaddyAI.Behavior carryFriend;
        public static CreatureCommunities.CommunityID Daddies;

        public static bool registed;

        /// <summary>
        /// The registed flag makes repeat calls do nothing. Passing true to each constructor
        /// registers the new value with its extensible enum.
        /// </summary>
        public static void RegisterValues() {
            if (registed) return;
            followFriend = new DaddyAI.Behavior("FollowFriend", true);
            carryFriend = new DaddyAI.Behavior("CarryFriend", true);
            Daddies = new CreatureCommunities.CommunityID("Daddies", true);
            registed = true;
        }
        /// <summary>
        /// The flag is cleared here, so a later RegisterValues registers the values again.
        /// </summary>
        public static void UnregisterValues() {
            if (registed) {
                registed = false;
                followFriend.Unregister();
                followFriend = null;
                carryFriend.Unregister();
                carryFriend = null;
                Daddies.Unregister();
                Daddies = null;
            }
        }
    }
}
