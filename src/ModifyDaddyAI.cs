/*
 * Makes a daddy creature tameable: it keeps a friend through a FriendTracker, scores each player's
 * like from personal social memory and the regional community, and follows, guards or is steered
 * by the friend. Gifts and social events call ChangeDaddyLike, which shifts memory, starts a color
 * flash and, on a positive change, lets go of the friend. LikeOfPlayer blends the like values and
 * caches currentLikeOfPlayer, which the graphics mark reads. Above 0.48 like, a player is ignored
 * and its aggression reads as zero. Update picks a behavior before base.Update and restores the
 * custom one after it, while UpdateThreat picks the creature the relationship logic turns on.
 */
using System;
using RWCustom;
using UnityEngine;

namespace TameableDLLDP
{
    public class ModifyDaddyAI : DaddyAI, FriendTracker.IHaveFriendTracker, IReactToSocialEvents
    {
        /// <summary>
        /// When non-null, this player's directional input steers the daddy and can select the carry
        /// behavior.
        /// </summary>
        public Player carryPlayer;
        /// <summary>
        /// Creature currently guarded against. It is dropped when dead, gone, calm toward the
        /// friend or not within DistLess 30 of the friend.
        /// </summary>
        private Tracker.CreatureRepresentation threatRep = null;
        /// <summary>
        /// Set to 200 on any carry input and lowered by 1 each update down to 0. Carry behavior is
        /// chosen only while it is above 0, so for about 200 updates after the last input.
        /// </summary>
        public int noInputCounter = 0;


        

        /// <summary>
        /// True only in updates where the friend branch ran, and reset at the start of each Update.
        /// </summary>
        public bool ChangeRelationShip = false;

        /// <summary>
        /// N key state from the previous update, so the key acts once per press.
        /// </summary>
        public bool lastButton = false;



        /// <summary>
        /// Both flashes are set to 1 by ChangeDaddyLike, decay in Update and tint the mark in the
        /// graphics.
        /// </summary>
        public float flashWhite = 0f;
        public float flashRed = 0f;

        /// <summary>
        /// InverseLerp(0.48, 1, like). It is 0 at or below 0.48 and 1 at 1; for example, like 0.74
        /// gives 0.5.
        /// </summary>
        public float currentLikeOfPlayer = 0f;

        public ModifyDaddyAI(AbstractCreature creature, World world) : base(creature, world)
        {
            AddModule(new FriendTracker(this));
            // Registering the tracker with weight 1 lets it compete with prey, noise and rain
            // modules for the highest utility.
            base.utilityComparer.AddComparedModule(base.friendTracker, null, 1f, 1f);
            Debug.Log(noiseTracker);
        }

        //Handle Gift
        public void GiftRecieved(SocialEventRecognizer.OwnedItemOnGround gift)
        {
            // Only creature gifts count, each adding 0.7 like for the giver.
            if (gift.item is Creature)
            {
                Debug.Log("Change Daddy like");
                ChangeDaddyLike(0.7f, gift.owner.abstractCreature);
            }
            
        }


        /// <summary>
        /// Returns an overriding relationship, or null to keep the default, and the first matching
        /// branch wins. Liked slugcats are ignored. With a friend: the friend is ignored, the
        /// offered gift, current prey and threat are eaten at intensity 1, and creatures calm
        /// toward the friend are ignored.
        /// </summary>
        public CreatureTemplate.Relationship? UpdateDynamicRelationship(RelationshipTracker.DynamicRelationship dRelation)
        {

            if(dRelation.trackerRep.representedCreature.creatureTemplate.type == CreatureTemplate.Type.Slugcat)
            {
                // LikeOfPlayer also refreshes currentLikeOfPlayer as a side effect.
                float likeOfPlayer = this.LikeOfPlayer(dRelation.trackerRep);
                if(likeOfPlayer > 0.48f)
                {
                    return new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Ignores, 0f);
                }
            }

            if(base.friendTracker.friend != null)
            {
                if(dRelation.trackerRep.representedCreature == base.friendTracker.friend.abstractCreature)
                {
                    return new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Ignores, 0f);
                }
                else if(base.friendTracker.giftOfferedToMe != null && base.friendTracker.giftOfferedToMe.item == dRelation.trackerRep.representedCreature.realizedObject)
                {
                    return new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Eats, 1f);
                }
                else if(base.preyTracker.currentPrey != null && base.preyTracker.currentPrey.critRep.representedCreature == dRelation.trackerRep.representedCreature)
                {
                    return new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Eats, 1f);
                }
                else if(threatRep != null && threatRep.representedCreature != null && dRelation.trackerRep.representedCreature == threatRep.representedCreature)
                {
                    return new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Eats, 1f);
                }
                // Other creatures that show little aggression toward the friend are left alone, so
                // the daddy only attacks threats.
                else if(dRelation.trackerRep != null && dRelation.trackerRep.representedCreature != null && dRelation.trackerRep.representedCreature.abstractAI != null && dRelation.trackerRep.representedCreature.abstractAI.RealAI != null && dRelation.trackerRep.representedCreature.abstractAI.RealAI.CurrentPlayerAggression(base.friendTracker.friend.abstractCreature) < 0.2f)
                {
                    return new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Ignores, 0f);
                }
            }

            // A daddy with SizeClass and without colorClass ignores any creature descended from
            // DaddyLongLegs.
            if (base.daddy.SizeClass && !base.daddy.colorClass && dRelation.trackerRep.representedCreature.creatureTemplate.TopAncestor().type == CreatureTemplate.Type.DaddyLongLegs)
            {
                return new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Ignores, 0f);
            }
            return null;
            
        }

        public void SocialEvent(SocialEventRecognizer.EventID ID, Creature subjectCrit, Creature objectCrit, PhysicalObject involvedItem)
        {
            
            // Only events where a player acts on this daddy are handled.
            if (!(subjectCrit is Player) || objectCrit != this.daddy) return;
            var friendTrackRep = tracker.RepresentationForObject(subjectCrit, false);

            if(ID == SocialEventRecognizer.EventID.ItemOffering)
            {
                if (objectCrit == this.daddy)
                {
                    // Offers go to the FriendTracker, which is where the friendship itself forms.
                    base.friendTracker.ItemOffered(friendTrackRep, involvedItem);
                    return;
                }
            }
            else if(ID == SocialEventRecognizer.EventID.LethalAttack || ID == SocialEventRecognizer.EventID.LethalAttackAttempt)
            {
                // A lethal attack or an attempt at one costs 0.4 like and flashes red.
                this.ChangeDaddyLike(-0.4f, subjectCrit.abstractCreature);
            }

            

        }

        /// <summary>
        /// Scales one change into four sinks: tempLike by 1.5, like by 0.75, know by 0.25 of its
        /// magnitude, and the region community by 0.15. Example: 0.7 passes +1.05, +0.525, +0.175
        /// and +0.105, while -0.4 passes -0.6, -0.3, +0.1 and -0.06.
        /// </summary>
        public void ChangeDaddyLike(float change, AbstractCreature player)
        {


            SocialMemory.Relationship rel = this.creature.state.socialMemory.GetOrInitiateRelationship(player.ID);
            // The sign picks the flash, and a zero change starts neither.
            if(change > 0) flashWhite = 1f;
            else if(change < 0) flashRed = 1f;

            rel.InfluenceTempLike(change * 1.5f);
            rel.InfluenceLike(change * 0.75f);
            rel.InfluenceKnow(Mathf.Abs(change) * 0.25f);
            // Precondition: player's state must be a PlayerState, whose playerNumber keys the
            // community entry.
            creature.world.game.session.creatureCommunities.InfluenceLikeOfPlayer(TameableDLLExt.Daddies, this.creature.world.RegionNumber, (player.state as PlayerState).playerNumber, change * 0.15f, 0.1f, 0.1f);


            Debug.Log(string.Format("Like : {0:F2}\nTempLike : {1:F2}\nKnow : {2:F2}\nCommunity : {3:F2}\nLikeOfPlayer : {4:F2}", new object[]
                {
                    rel.like,
                    rel.tempLike,
                    rel.know,
                    creature.world.game.session.creatureCommunities.LikeOfPlayer(TameableDLLExt.Daddies, this.creature.world.RegionNumber, (player.state as PlayerState).playerNumber),
                    LikeOfPlayer(tracker.RepresentationForCreature(player, true))
                }));


            // A positive change frees the friend: its eat objects and grasp are dropped, it leaves
            // the prey list, and tentacles let go of this player. Any exception is swallowed, and
            // the like change above is already applied by then.
            if (change > 0)
            {

                
                try
                {
                    if(daddy.eatObjects != null && daddy.eatObjects.Count > 0)
                    {
                        // Iterating backwards keeps RemoveAt from shifting entries not yet
                        // visited.
                        for(int i = daddy.eatObjects.Count -  1; i >= 0; i--)
                        {
                            if(daddy.eatObjects[i].chunk.owner == base.friendTracker.friend)
                            {
                                daddy.eatObjects.RemoveAt(i);
                            }
                        }
                    }

                    if(daddy.grasps != null && daddy.grasps[0] != null && daddy.grasps[0].grabbed == base.friendTracker.friend)
                    {
                        daddy.ReleaseGrasp(0);
                    }


                    if(base.friendTracker.friend != null)
                    {
                        PreyTracker.TrackedPrey friendPrey = preyTracker.prey.Find((PreyTracker.TrackedPrey x) =>
                        {
                            return x.critRep.representedCreature == friendTracker.friend.abstractCreature;
                        });

                        if (friendPrey != null)
                        {
                            preyTracker.ForgetPrey(friendTracker.friend.abstractCreature);
                        } 
                    }


                    foreach(var tentacle in daddy.tentacles)
                    {
                        // This test uses the player passed in, while the steps above use
                        // friendTracker.friend.
                        if(tentacle.grabChunk != null && tentacle.grabChunk.owner == player.realizedCreature)
                        {
                            tentacle.grabChunk = null;
                        }
                    }
                    
                }
                catch
                {
                    
                }

                    


            }

            // Recomputed so currentLikeOfPlayer reflects the change at once.
            LikeOfPlayer(tracker.RepresentationForCreature(player, true));

        }

        /// <summary>
        /// Starts from the community like for this region and player, then moves toward personal
        /// like by the know fraction. Example: community 0.2, like 0.8 and know 0.5 give 0.5, so
        /// currentLikeOfPlayer is 0.02/0.52, about 0.038. With a null representation it returns 0
        /// and leaves the cache as it was.
        /// </summary>
        public float LikeOfPlayer(Tracker.CreatureRepresentation player)
        {
            float like = 0;
            if(player == null)
            {
                return 0f;
            }

            like = this.creature.world.game.session.creatureCommunities.LikeOfPlayer(TameableDLLExt.Daddies, this.creature.world.RegionNumber, (player.representedCreature.state as PlayerState).playerNumber);
            SocialMemory.Relationship relationship = this.creature.state.socialMemory.GetOrInitiateRelationship(player.representedCreature.ID);

            like = Mathf.Lerp(like, relationship.like, relationship.know);
            currentLikeOfPlayer = Mathf.InverseLerp(0.48f, 1f, like);
            return like;
        }


        public override void Update()
        {

            if (noiseTracker != null)
            {

                // Hearing drops to 0 while the eyes are fully closed and is 2 otherwise.
                if (daddy.eyesClosed >= 1f)
                {
                    noiseTracker.hearingSkill = 0f;
                }
                else noiseTracker.hearingSkill = 2f;
            }


            // Exponential decay: red keeps 95% per update and white 85%, so white goes 1, 0.85,
            // 0.7225.
            if (flashRed > 0f) flashRed = Mathf.Lerp(flashRed, 0f, 0.05f);
            if (flashWhite > 0f) flashWhite = Mathf.Lerp(flashWhite, 0f, 0.15f);


            ChangeRelationShip = false;


            // Idle is the default each update unless a module check below replaces it.
            behavior = DaddyAI.Behavior.Idle;
            int friendBehavior = 0;
            
            AIModule highestUtilityModule = base.utilityComparer.HighestUtilityModule();

            //Modify Behavior
            if (base.utilityComparer.HighestUtility() > 0.01f && highestUtilityModule != null)
                    {
                        // These are separate ifs, so later matches overwrite earlier ones. The
                        // friend check also fires whenever a friend exists, so friend behavior
                        // overrides hunting, sounds and rain in that case.
                        if(highestUtilityModule is PreyTracker)
                        {
                            behavior = DaddyAI.Behavior.Hunt;
                        }
                        if(highestUtilityModule is NoiseTracker)
                        {
                            behavior = DaddyAI.Behavior.ExamineSound;
                        }
                        if(highestUtilityModule is RainTracker)
                        {
                            behavior = DaddyAI.Behavior.EscapeRain;
                        }
                        if(highestUtilityModule is FriendTracker || friendTracker.friend != null)
                        {

                            // With a carrier but no recent input, neither custom behavior is set
                            // and friendBehavior stays 0.
                            if (carryPlayer != null)
                            {

                                if(noInputCounter > 0)
                                {
                                    behavior = TameableDLLExt.carryFriend;
                                    friendBehavior = 1;
                                }
                                
                            }
                            else
                            {
                                behavior = TameableDLLExt.followFriend;
                                friendBehavior = 2;
                            }


                            


                            // The comparer's highestUtilityTracker is cleared whenever friend
                            // behavior is taken.
                            base.utilityComparer.highestUtilityTracker = null;
                            ChangeRelationShip = true;

                        }

                    
            }

            Vector2 input = Vector2.zero;
            if (carryPlayer != null)
            {
                // Only the newest input entry is read, as an integer direction vector.
                input = carryPlayer.input[0].IntVec.ToVector2();
            }



            // This counter updates after the behavior choice, so fresh input selects carry from
            // the next update on.
            if (input != Vector2.zero)
            {
                noInputCounter = 200;
            }
            else
            {
                noInputCounter = Mathf.Clamp(noInputCounter - 1, 0, 200);
            }


            if (behavior == TameableDLLExt.followFriend)
            {
                


                // With no threat, the daddy keeps near friendDest, lets go of the friend, and then
                // searches for a threat.
                if (threatRep == null)
                {



                    // The daddy only moves when it is in another room or more than 3 tiles away by
                    // Manhattan distance, so exactly 3 tiles away it stays put.
                    if (creature.pos.room != friendTracker.friendDest.room || (Custom.ManhattanDistance(creature.pos.Tile, friendTracker.friendDest.Tile) > 3))
                    {

                        creature.abstractAI.SetDestination(friendTracker.friendDest);



                    }

                    //Clear Eat object
                    if (daddy.eatObjects != null && daddy.eatObjects.Count > 0)
                    {
                        for(int i = daddy.eatObjects.Count - 1; i >= 0; i--)
                        {
                            if(daddy.eatObjects[i].chunk.owner == base.friendTracker.friend)
                            {
                                daddy.eatObjects.RemoveAt(i);
                            }
                        }
                    }

                    if (daddy.grasps != null && daddy.grasps[0] != null && daddy.grasps[0].grabbed == base.friendTracker.friend)
                    {
                        daddy.ReleaseGrasp(0);
                    }
                    UpdateThreat();
                } 
                else
                {


                    // Set by any of the steps below that choose a destination, so the later
                    // fallbacks are skipped.
                    bool destinationSet = false;


                    // Spiders, leeches and the offered gift stay the threat whatever aggression
                    // their AI reports.
                    bool alwaysThreat = threatRep.representedCreature != null && (AlwaysHostile(threatRep.representedCreature.creatureTemplate.type) || (base.friendTracker.giftOfferedToMe != null && base.friendTracker.giftOfferedToMe.item == threatRep.representedCreature.realizedObject));

                    //Remove Enemy                    
                    if(threatRep.deleteMeNextFrame || threatRep.representedCreature == null || threatRep.representedCreature.state.dead || threatRep.representedCreature.abstractAI.RealAI == null || (!alwaysThreat && threatRep.representedCreature.abstractAI.RealAI.CurrentPlayerAggression(base.friendTracker.friend.abstractCreature) <= 0.2f) || Custom.DistLess(friendTracker.friend.abstractCreature.pos, threatRep.representedCreature.pos, 30f) == false)
                    {
                        // The threat goes when deleted, gone, dead, without a real AI, calm
                        // (aggression at most 0.2) unless always hostile, or not within DistLess
                        // 30 of the friend.
                        threatRep.Destroy();
                        threatRep = null;


                    }
                    else
                    {
                        if(threatRep.BestGuessForPosition().room != creature.pos.room)
                        {
                            // Across rooms, only the best-guess position is usable.
                            creature.abstractAI.SetDestination(threatRep.BestGuessForPosition());

                        }
                        else
                        {

                            // The loop tries the threat tile and its four neighbors without
                            // breaking, so the last reachable candidate in its order wins.
                            for(int i = 0; i < 5; i++)
                            {

                                if (pathFinder.CoordinateReachableAndGetbackable(threatRep.BestGuessForPosition() + Custom.fourDirectionsAndZero[i]))
                                {
                                    creature.abstractAI.SetDestination(threatRep.BestGuessForPosition() + Custom.fourDirectionsAndZero[i]);
                                    destinationSet = true;
                                    
                                }
                            }

                            // When no tile next to the threat is reachable, the grab path of a
                            // tentacle hunting the threat is used instead, provided that path
                            // starts on a tile this creature can enter.
                            for (int i = 0; i < daddy.tentacles.Length && !destinationSet; i++)
                            {

                                if (daddy.tentacles[i].huntCreature == threatRep)
                                {
                                    if (room.aimap.TileAccessibleToCreature(daddy.tentacles[i].grabPath[0], creature.creatureTemplate))
                                    {




                                        for (int j = 0; j < daddy.tentacles[i].grabPath.Count - 1; j++)
                                        {
                                            bool successPath = false;
                                            for (int k = 0; k < 5; k++)
                                            {
                                                if (pathFinder.CoordinateReachableAndGetbackable(room.GetWorldCoordinate(daddy.tentacles[i].grabPath[j + 1] + Custom.fourDirectionsAndZero[k])))
                                                {
                                                    successPath = true;
                                                    break;
                                                }


                                            }



                                            // The daddy walks to the last path tile before the
                                            // first one whose five surrounding candidates are all
                                            // unreachable.
                                            if (!successPath)
                                            {
                                                creature.abstractAI.SetDestination(room.GetWorldCoordinate(daddy.tentacles[i].grabPath[j]));
                                                destinationSet = true;
                                                break;

                                            }

                                        }
                                    }
                                }

                            }


                            if(destinationSet == false)
                            {
                                // When no other choice applies, the best-guess position is used
                                // directly.
                                creature.abstractAI.SetDestination(threatRep.BestGuessForPosition());
                            }
                        }
                        
                    }

                }

            }
            else if (behavior == TameableDLLExt.carryFriend)
            {
                if(input != Vector2.zero)
                {
                    // Example: input (1, 0) sets the destination one tile right and adds 1 to the
                    // body's x velocity.
                    WorldCoordinate pos = daddy.abstractCreature.pos;
                    pos.x += (int)input.x; pos.y += (int)input.y;

                    creature.abstractAI.SetDestination(pos);
                    daddy.mainBodyChunk.vel += input;


                    
                }


                // carryPlayer is non-null here, because carry behavior is only chosen when it is
                // set.
                if (carryPlayer.input[0].jmp)
                {
                    daddy.squeeze = true;
                }
                
            }
            


            

            // The base update may overwrite behavior, so the custom friend behaviors are restored
            // afterwards from friendBehavior.
            base.Update();



            // The behaviors chosen above are put back in case base.Update replaced them.
            if (friendBehavior == 1)
            {
                behavior = TameableDLLExt.carryFriend;
            }
            else if (friendBehavior == 2)
            {
                behavior = TameableDLLExt.followFriend;
            }

            bool button = Input.GetKey(KeyCode.N);

            // Only the press edge counts, so holding N gives the first player 0.7 like just once.
            if(button && !lastButton)
            {
                ChangeDaddyLike(0.7f, daddy.room.game.Players[0]);
            }
            lastButton = button;
        }

        /// <summary>
        /// Players liked above 0.48 get zero aggression, and all others get the base value;
        /// currentLikeOfPlayer is refreshed as a side effect.
        /// </summary>
        public override float CurrentPlayerAggression(AbstractCreature player)
        {
            float likeOfPlayer = LikeOfPlayer(tracker.RepresentationForCreature(player, true));

            if (likeOfPlayer > 0.48f) return 0f;
            

            return base.CurrentPlayerAggression(player);
        }



        // Spiders and leeches are always treated as hostile, whatever their AI reports.
        private static bool AlwaysHostile(CreatureTemplate.Type type)
        {
            return type == CreatureTemplate.Type.Spider || type == CreatureTemplate.Type.Leech || type == CreatureTemplate.Type.SeaLeech;
        }

        /// <summary>
        /// Scans the room for the creature that most closely endangers the friend, then falls back
        /// to a creature gift. Candidates need friend urgency above 0.2, dangerousToPlayer above 0,
        /// to be alive and realized, and a real AI. Each candidate must show aggression above 0.2
        /// and be within DistLess 30 of the friend.
        /// </summary>
        public void UpdateThreat()
        {
            if(base.friendTracker.friend == null)
            {
                return;
            }

            foreach (AbstractCreature abstractCreature in creature.Room.creatures)
            {
                

                // The daddy itself and the friend are never candidates.
                if (abstractCreature == creature || abstractCreature == friendTracker.friend.abstractCreature)
                {
                    continue;
                }
                else if (friendTracker.Urgency > 0.2f && abstractCreature.creatureTemplate.dangerousToPlayer > 0f && abstractCreature != friendTracker.friend.abstractCreature && abstractCreature.state.alive && abstractCreature.realizedCreature != null && abstractCreature.abstractAI != null && abstractCreature.abstractAI.RealAI != null)
                {
                    float aggression = 0f;

                    try
                    {
                        aggression = abstractCreature.abstractAI.RealAI.CurrentPlayerAggression(friendTracker.friend.abstractCreature);
                    }
                    catch 
                    {
                        // When the aggression query throws, -1 is used so the creature cannot
                        // qualify unless it is always hostile.
                        aggression = -1f;
                    }

                    if(AlwaysHostile(abstractCreature.creatureTemplate.type))
                    {
                        aggression = 1f;
                    }

                    if (aggression > 0.2f && Custom.DistLess(friendTracker.friend.abstractCreature.pos, abstractCreature.pos, 30f))
                    {

                        if (threatRep != null)
                        {

                            // The current threat is kept only if it is strictly closer to the
                            // friend, so ties go to the creature scanned later.
                            if(Custom.ManhattanDistance(threatRep.representedCreature.pos, friendTracker.friend.abstractCreature.pos) < Custom.ManhattanDistance(abstractCreature.pos, friendTracker.friend.abstractCreature.pos))
                            {
                                continue;
                            }
                            
                            
                        }

                        threatRep = tracker.RepresentationForCreature(abstractCreature, true);
                    }
                }
            }

            // A creature offered as a gift becomes the threat and is also added as prey, but only
            // when no real threat was found.
            if(threatRep == null && base.friendTracker.giftOfferedToMe != null)
            {
                if(base.friendTracker.giftOfferedToMe.item is Creature giftCreature)
                {
                    threatRep = tracker.RepresentationForCreature(giftCreature.abstractCreature, true);
                    preyTracker.AddPrey(tracker.RepresentationForCreature(giftCreature.abstractCreature, true));
                }
            }
            
            

        }
    }
}
