// Stand-in for the game's drawing: drawables, graphics modules, the daddy's graphics, the room camera
// with its sprite leasers and layers, and the Futile sprite classes FSprite and FContainer. Nothing is
// rendered; sprites hold the values set on them.
using System.Collections.Generic;
using MonoMod.RuntimeDetour;
using UnityEngine;

/// <summary>
/// The game's IDrawable also declares ApplyPalette, which runs once a drawable's sprites are made;
/// this stub has no palette step, so no colour set in such a step is ever applied here.
/// </summary>
public interface IDrawable
{
    void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam);
    void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner);
    void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos);
}

public abstract class GraphicsModule : IDrawable
{
    public PhysicalObject owner;
    public List<IDrawable> internalContainerObjects = new();

    public GraphicsModule(PhysicalObject owner) => this.owner = owner;

    public void AddObjectToInternalContainer(IDrawable obj, int index) => internalContainerObjects.Insert(index, obj);

    public abstract void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam);
    public abstract void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner);
    public abstract void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos);
}

public class DaddyGraphics : GraphicsModule
{
    public DaddyLongLegs daddy;
    public Color EffectColor;

    public DaddyGraphics(PhysicalObject ow) : base(ow) => HookChain.Run("DaddyGraphics.ctor", (DaddyGraphics self, PhysicalObject o) =>
    {
        self.daddy = (DaddyLongLegs)o;
        self.EffectColor = new Color(0f, 0f, 1f);
    }, this, ow);

    // The game's body: a body and two legs.
    public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) => HookChain.Run("DaddyGraphics.InitiateSprites",
        (DaddyGraphics self, RoomCamera.SpriteLeaser s, RoomCamera c) => s.sprites = new[] { new FSprite("Futile_White", true), new FSprite("pixel", true), new FSprite("pixel", true) },
        this, sLeaser, rCam);

    // The game's body: every sprite goes to the given container, or to the middle layer.
    public override void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner) => HookChain.Run("DaddyGraphics.AddToContainer",
        (DaddyGraphics self, RoomCamera.SpriteLeaser s, RoomCamera c, FContainer container) =>
        {
            foreach (FSprite sprite in s.sprites) (container ?? c.ReturnFContainer("Midground")).AddChild(sprite);
        }, this, sLeaser, rCam, newContatiner);

    // The game's body: the body sprite sits on the main body chunk.
    public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos) => HookChain.Run("DaddyGraphics.DrawSprites",
        (DaddyGraphics self, RoomCamera.SpriteLeaser s, RoomCamera c, float t, Vector2 cam) =>
            s.sprites[0].SetPosition(Vector2.Lerp(self.daddy.mainBodyChunk.lastPos, self.daddy.mainBodyChunk.pos, t) - cam),
        this, sLeaser, rCam, timeStacker, camPos);
}

public class RoomCamera
{
    public class SpriteLeaser
    {
        public IDrawable drawableObject;
        public FSprite[] sprites;

        public SpriteLeaser(IDrawable drawableObject) => this.drawableObject = drawableObject;
    }

    public Room room;
    public Vector2 pos;
    public List<SpriteLeaser> spriteLeasers = new();
    readonly Dictionary<string, FContainer> layers = new();

    public RoomCamera(Room room) => this.room = room;

    public FContainer ReturnFContainer(string layerName)
    {
        if (!layers.TryGetValue(layerName, out FContainer layer)) layers[layerName] = layer = new FContainer();
        return layer;
    }

    /// <summary>A new drawable gets its sprite leaser: its sprites are made, then put in their containers.</summary>
    public void NewObjectInRoom(IDrawable obj)
    {
        var sLeaser = new SpriteLeaser(obj);
        obj.InitiateSprites(sLeaser, this);
        obj.AddToContainer(sLeaser, this, null);
        spriteLeasers.Add(sLeaser);
    }

    public void DrawUpdate(float timeStacker)
    {
        foreach (SpriteLeaser sLeaser in spriteLeasers) sLeaser.drawableObject.DrawSprites(sLeaser, this, timeStacker, pos);
    }
}

public class FShader
{
    public string name;

    public FShader(string name) => this.name = name;
}

public class FSprite
{
    public string element;
    public float scale = 1f, alpha = 1f, x, y;
    public FShader shader;
    public Color color = Color.white;
    public FContainer container;

    /// <summary>
    /// Here the element name is only stored and quadType is ignored; Futile looks the name up in
    /// its atlas manager and throws for an element it does not know.
    /// </summary>
    public FSprite(string elementName, bool quadType) => element = elementName;

    public void SetPosition(Vector2 pos)
    {
        x = pos.x;
        y = pos.y;
    }

    public void RemoveFromContainer()
    {
        container?.children.Remove(this);
        container = null;
    }
}

public class FContainer
{
    public List<FSprite> children = new();

    public void AddChild(FSprite node)
    {
        node.RemoveFromContainer();
        children.Add(node);
        node.container = this;
    }
}
