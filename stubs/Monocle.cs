// Stand-in for the game's engine: a plain scene of entities and components, no renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle;

public static class Engine {
    public static Scene Scene;
    /// <summary>
    /// Fixed at 1/60 here; in Monocle it follows the real frame time scaled by the time rate.
    /// </summary>
    public static float DeltaTime => 1 / 60f;
}

public class TrackedAttribute : Attribute { }

public class Scene {
    public readonly List<Entity> Entities = new();
    public Tracker Tracker => new(this);

    public void Add(Entity entity) {
        // The entity is added and Added is called at once, whereas Monocle queues it until the
        // scene next updates its lists.
        Entities.Add(entity);
        entity.Added(this);
    }

    public void Update() {
        foreach (var entity in Entities.ToArray()) {
            if (entity.Scene == this) { entity.Update(); }
        }
    }

    public void Render() {
        foreach (var entity in Entities.ToArray()) {
            if (entity.Scene == this) { entity.Render(); }
        }
    }
}

public record Tracker(Scene Scene) {
    public T GetEntity<T>() where T : Entity => Scene.Entities.OfType<T>().FirstOrDefault();
}

public class Entity {
    public Vector2 Position;
    public Scene Scene;
    public int Tag;
    public int Depth;
    public Hitbox Collider;
    public readonly List<Component> Components = new();

    public Entity(Vector2 position = default) {
        Position = position;
    }

    public virtual void Added(Scene scene) {
        Scene = scene;
    }

    public virtual void Update() {
        foreach (var component in Components.ToArray()) {
            if (component.Entity == this) { component.Update(); }
        }
    }

    public virtual void Render() {
        foreach (var component in Components.ToArray()) {
            if (component.Entity == this) { component.Render(); }
        }
    }

    public void Add(Component component) {
        Components.Add(component);
        component.Entity = this;
    }

    public void RemoveSelf() {
        // Removal happens at once and no Removed is called, unlike Monocle, which defers removal
        // to the next list update.
        Scene?.Entities.Remove(this);
        Scene = null;
    }

    public T SceneAs<T>() where T : Scene => Scene as T;

    public bool CollideCheck(Entity other) => Collider != null && other.Collider != null
        && Collider.Overlaps(Position, other.Collider, other.Position);
}

/// <summary>A box placed relative to its entity's position.</summary>
public record Hitbox(float Width, float Height, float X = 0, float Y = 0) {
    public bool Overlaps(Vector2 at, Hitbox other, Vector2 otherAt) =>
        at.X + X < otherAt.X + other.X + other.Width && otherAt.X + other.X < at.X + X + Width
        && at.Y + Y < otherAt.Y + other.Y + other.Height && otherAt.Y + other.Y < at.Y + Y + Height;
}

public class Component {
    public Entity Entity;

    public virtual void Update() { }

    public virtual void Render() { }

    public void RemoveSelf() {
        Entity?.Components.Remove(this);
        Entity = null;
    }
}

/// <summary>Runs a routine a step a frame; a yielded float waits that many seconds.</summary>
public class Coroutine(IEnumerator routine, bool removeOnComplete = true) : Component {
    private float wait;

    public override void Update() {
        if ((wait -= Engine.DeltaTime) > 0) { return; }
        if (!routine.MoveNext()) {
            if (removeOnComplete) { RemoveSelf(); }
        } else if (routine.Current is float seconds) {
            wait = seconds;
        }
    }
}

public record MTexture(string Name, Rectangle ClipRect) {
    public int Width => ClipRect.Width;
    public int Height => ClipRect.Height;

    public MTexture GetSubtexture(int x, int y, int width, int height) =>
        new(Name, new Rectangle(ClipRect.X + x, ClipRect.Y + y, width, height));

    public MTexture GetSubtexture(Rectangle rect) => GetSubtexture(rect.X, rect.Y, rect.Width, rect.Height);
}

/// <summary>Looks textures up as Graphics/Atlases/NAME/TEXTURE.png beside the running program.</summary>
public class Atlas(string name) {
    public MTexture this[string texture] {
        get {
            var png = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Graphics", "Atlases", name, texture + ".png"));
            int BigEndian(int at) => png[at] << 24 | png[at + 1] << 16 | png[at + 2] << 8 | png[at + 3];
            return new(texture, new Rectangle(0, 0, BigEndian(16), BigEndian(20)));
        }
    }
}

public class Image(MTexture texture) : Component {
    public MTexture Texture = texture;
    public float X, Y;
    public Vector2 Origin;
    public Vector2 Scale = Vector2.One;

    public Image CenterOrigin() => JustifyOrigin(new Vector2(0.5f, 0.5f));

    public Image JustifyOrigin(Vector2 at) {
        Origin = new Vector2(Texture.Width * at.X, Texture.Height * at.Y);
        return this;
    }
}
