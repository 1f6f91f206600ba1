/*
 * Draws a two-sprite mark above each daddy creature's body whose color and opacity follow how much
 * its ModifyDaddyAI likes the player. The constructor hook creates one DaddyGraphicsModule per
 * graphics object and stores it in a weak table keyed by that object. The InitiateSprites hook
 * appends two sprites to the leaser and then moves them to the Foreground container. The
 * AddToContainer hook keeps them in Foreground after every re-parenting, and the DrawSprites hook
 * positions and tints them each frame. Graphics objects built before HookOn runs have no module,
 * and every other hook then skips them.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace TameableDLLDP
{
    public class DaddyGraphicsPatch
    {
        /// <summary>
        /// Entries do not keep their DaddyGraphics key alive, so a module goes away with its
        /// graphics object without any explicit removal.
        /// </summary>
        public static ConditionalWeakTable<DaddyGraphics, DaddyGraphicsModule> modules = new ConditionalWeakTable<DaddyGraphics, DaddyGraphicsModule>();

        /// <summary>
        /// Must run before any DaddyGraphics is constructed, since only the constructor hook adds
        /// modules to the table.
        /// </summary>
        public static void HookOn()
        {
            On.DaddyGraphics.ctor += DaddyGraphics_ctor;
            On.DaddyGraphics.InitiateSprites += DaddyGraphics_InitiateSprites;
            On.DaddyGraphics.DrawSprites += DaddyGraphics_DrawSprites;
            
            On.DaddyGraphics.AddToContainer += DaddyGraphics_AddToContainer;
        }


        private static void DaddyGraphics_AddToContainer(On.DaddyGraphics.orig_AddToContainer orig, DaddyGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
        {
            // The original runs first, so the module's move to Foreground comes after the game's
            // own placement and is not undone by it.
            orig(self, sLeaser, rCam, newContatiner);
            if(modules.TryGetValue(self, out DaddyGraphicsModule module))
            {
                module.AddToContainer(self, sLeaser, rCam, newContatiner);
            }
        }

        private static void DaddyGraphics_DrawSprites(On.DaddyGraphics.orig_DrawSprites orig, DaddyGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
        {
            orig(self, sLeaser, rCam, timeStacker, camPos);
            
            if(modules.TryGetValue(self, out DaddyGraphicsModule module))
            {
                module.DrawSprites(self, sLeaser, rCam, timeStacker, camPos);
            }
        }

        private static void DaddyGraphics_InitiateSprites(On.DaddyGraphics.orig_InitiateSprites orig, DaddyGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
        {
            
            // Resetting to -1 makes any AddToContainer call made while orig runs return early,
            // before the two mark slots of the new array exist.
            if(modules.TryGetValue(self, out DaddyGraphicsModule module))
            {
                module.markStartIndex = -1;
            }

            orig(self, sLeaser, rCam);

            // When TryGetValue fails, module is left null and no mark sprites are added.
            if (module != null)
            {
                module.InitiateSprites(self, sLeaser, rCam);
            }

            
        }

        private static void DaddyGraphics_ctor(On.DaddyGraphics.orig_ctor orig, DaddyGraphics self, PhysicalObject ow)
        {
            orig(self, ow);
            // The constructor runs once per object, so the key is new here and Add does not hit a
            // duplicate.
            modules.Add(self, new DaddyGraphicsModule(self));
            
            
        }

        public class DaddyGraphicsModule
        {
            public WeakReference<DaddyGraphics> graphicRef;

            /// <summary>
            /// Smoothed opacity in the range 0 to 1, eased toward its target on every DrawSprites
            /// call.
            /// </summary>
            public float alpha;

            /// <summary>
            /// Index of the first appended sprite: the glow sits at markStartIndex and the square
            /// at markStartIndex + 1. A value of -1 means the sprites are not yet in the array.
            /// </summary>
            public int markStartIndex = -1;

            public DaddyGraphicsModule(DaddyGraphics daddyGraphics)
            {
                
                this.graphicRef = new WeakReference<DaddyGraphics>(daddyGraphics);
            }


            public void InitiateSprites(DaddyGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
            {

                // Example: a leaser holding 20 sprites gives markStartIndex 20 and grows to 22,
                // with the glow at 20 and the square at 21.
                markStartIndex = sLeaser.sprites.Length;
                Array.Resize(ref sLeaser.sprites, sLeaser.sprites.Length + 2);

                sLeaser.sprites[markStartIndex + 1] = new FSprite("pixel", true);
                sLeaser.sprites[markStartIndex + 1].scale = 7f;

                sLeaser.sprites[markStartIndex] = new FSprite("Futile_White", true);
                sLeaser.sprites[markStartIndex].shader = rCam.room.game.rainWorld.Shaders["FlatLight"];


                // The null container does no harm, because AddToContainer always places the mark
                // in Foreground whatever container it is given.
                AddToContainer(self, sLeaser, rCam, null);


            }

            public void AddToContainer(DaddyGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
            {
                if (markStartIndex == -1) return;
                for (int i = markStartIndex; i < markStartIndex + 2; i++)
                {
                    Debug.Log("Add mark to container");
                    // Each sprite is detached first so it never has two parents, which keeps this
                    // call repeatable on every re-parenting.
                    sLeaser.sprites[i].RemoveFromContainer();
                    rCam.ReturnFContainer("Foreground").AddChild(sLeaser.sprites[i]);
                }
            }

            public void DrawSprites(DaddyGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
            {

                DaddyLongLegs daddy = self.daddy;
                // Precondition: the daddy's AI must be a ModifyDaddyAI. Otherwise the as-cast
                // gives null and the next lines dereference it.
                ModifyDaddyAI ai = self.daddy.AI as ModifyDaddyAI;
                Color color = self.EffectColor;
                Color glowColor = Color.Lerp(color, Color.white, ai.flashWhite);
                // Red is blended after white, so it wins when both flashes are active.
                glowColor = Color.Lerp(glowColor, Color.red, ai.flashRed);

                Color squareColor = Color.Lerp(glowColor, Color.white, 0.3f);



                // Target is like plus white flash, clamped to 0..1, and alpha moves 15% of the way
                // each frame. Example: from 0 toward 1 it reads 0.15, then 0.2775.
                alpha = Mathf.Lerp(this.alpha, Mathf.Clamp(ai.currentLikeOfPlayer + ai.flashWhite,0f,1f), 0.15f);

                


                // Interpolating lastPos to pos by timeStacker smooths motion between physics
                // ticks, and subtracting camPos converts to screen space; the mark then sits three
                // body radii above the center.
                Vector2 markPos = Vector2.Lerp(daddy.mainBodyChunk.lastPos, daddy.mainBodyChunk.pos, timeStacker) - camPos;
                markPos += Vector2.up * 3f * daddy.mainBodyChunk.rad;
                


                sLeaser.sprites[markStartIndex + 1].SetPosition(markPos);
                sLeaser.sprites[markStartIndex + 1].color = squareColor;
                sLeaser.sprites[markStartIndex + 1].alpha = this.alpha;


                sLeaser.sprites[markStartIndex].SetPosition(markPos);
                sLeaser.sprites[markStartIndex].color = glowColor;
                sLeaser.sprites[markStartIndex].alpha = this.alpha;
                // The glow grows from scale 1 to 2 as alpha rises from 0 to 1.
                sLeaser.sprites[markStartIndex].scale = 1f + this.alpha;

                
            }
        }
    }
}
