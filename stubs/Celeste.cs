// Stand-in for the game: a room, its player, triggers and followers, done plainly.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public static class GFX {
    public static readonly Atlas Game = new("Gameplay");
}

public static class Tags {
    public const int Global = 1;
}

/// <summary>One entity of a room: its id, place, size and values.</summary>
public class EntityData {
    public string Name;
    public Vector2 Position;
    public int Width, Height;
    public Dictionary<string, object> Values = new();

    public float Float(string key, float defaultValue = 0) =>
        Values.TryGetValue(key, out var value) ? Convert.ToSingle(value, CultureInfo.InvariantCulture) : defaultValue;

    public bool Bool(string key, bool defaultValue = false) =>
        Values.TryGetValue(key, out var value) ? Convert.ToBoolean(value, CultureInfo.InvariantCulture) : defaultValue;
}

public class Session {
    private readonly HashSet<string> flags = new();

    public bool GetFlag(string flag) => flags.Contains(flag);

    public void SetFlag(string flag, bool setTo = true) {
        if (setTo) { flags.Add(flag); } else { flags.Remove(flag); }
    }
}

public class Level : Scene {
    public Session Session = new();
    public bool PauseLock;

    /// <summary>Loads a room: raises the loader's event, then creates each entity by its [CustomEntity] id.</summary>
    public Level(params EntityData[] room) {
        Everest.Events.LevelLoader.Raise(this);
        var types = AppDomain.CurrentDomain.GetAssemblies()
            .Where(assembly => assembly.GetReferencedAssemblies().Any(name => name.Name == "Celeste"))
            .SelectMany(assembly => assembly.GetTypes()).ToArray();
        foreach (var data in room) {
            var type = types.FirstOrDefault(type => type.GetCustomAttribute<CustomEntityAttribute>()?.IDs.Contains(data.Name) == true)
                ?? throw new ArgumentException($"Unknown entity id {data.Name}");
            var constructor = type.GetConstructor([typeof(EntityData), typeof(Vector2)]);
            Add((Entity) (constructor != null ? constructor.Invoke([data, Vector2.Zero]) : Activator.CreateInstance(type)));
        }
    }
}

public class OverworldLoader(Overworld.StartMode startMode) : Scene {
    public readonly Overworld.StartMode StartMode = startMode;
}

public class Overworld {
    public enum StartMode { Titlescreen }
}

public class StateMachine {
    public int State;
}

[Tracked]
public class Player : Entity {
    public const int StIntroJump = 1;
    public readonly Leader Leader = new();
    public readonly StateMachine StateMachine = new();
    public bool OnSafeGround;
    public bool StrawberriesBlocked;

    public Player(Vector2 position) : base(position) {
        Collider = new Hitbox(8, 11, -4, -11);
        Add(Leader);
    }

    /// <summary>Calls OnEnter on each trigger the player's hitbox has come to overlap.</summary>
    public override void Update() {
        base.Update();
        // This trigger check is all the player's Update does here; Celeste's Player also moves,
        // collides and runs its states.
        foreach (var trigger in Scene.Entities.OfType<Trigger>().ToArray()) {
            bool inside = CollideCheck(trigger);
            if (inside && !trigger.PlayerIsInside) { trigger.OnEnter(this); }
            trigger.PlayerIsInside = inside;
        }
    }
}

public class Trigger : Entity {
    public bool PlayerIsInside;

    public Trigger(EntityData data, Vector2 offset) : base(data.Position + offset) {
        Collider = new Hitbox(data.Width, data.Height);
    }

    /// <summary>
    /// Only OnEnter exists here; Celeste's Trigger also calls OnStay while the player is inside and
    /// OnLeave when it exits.
    /// </summary>
    public virtual void OnEnter(Player player) { }
}

/// <summary>Calls its action while the player overlaps its entity.</summary>
public class PlayerCollider(Action<Player> onCollide) : Component {
    public override void Update() {
        var player = Entity.Scene.Tracker.GetEntity<Player>();
        if (player != null && Entity.CollideCheck(player)) { onCollide(player); }
    }
}

public class Leader : Component {
    public readonly List<Follower> Followers = new();

    public void GainFollower(Follower follower) {
        Followers.Add(follower);
        follower.Leader = this;
        follower.DelayTimer = follower.FollowDelay;
    }

    public void LoseFollower(Follower follower) {
        Followers.Remove(follower);
        follower.Leader = null;
    }
}

/// <summary>Trails its leader's entity, a step further back for each place in line.</summary>
public class Follower : Component {
    public Leader Leader;
    public float FollowDelay;
    public float DelayTimer;

    public int FollowIndex => Leader?.Followers.IndexOf(this) ?? -1;

    public override void Update() {
        if (Leader == null) { return; }
        // Here a follower sits at a fixed offset for its place in line, while Celeste's followers
        // trail along the leader's past positions.
        Entity.Position = Leader.Entity.Position + new Vector2(-12 * (FollowIndex + 1), -8);
        DelayTimer = Math.Max(0, DelayTimer - Engine.DeltaTime);
    }
}

public static class StrawberryRegistry {
    public static bool IsFirstStrawberry(Entity entity) => entity.Components.OfType<Follower>().All(follower => follower.FollowIndex <= 0);
}

public static class Audio {
    public static (string Path, Vector2 Position) LastPlayed;

    /// <summary>
    /// Only records the last call and plays nothing, unlike Celeste's Audio.Play, which starts an
    /// FMOD event.
    /// </summary>
    public static void Play(string path, Vector2 position) => LastPlayed = (path, position);
}

public class VertexLight(Vector2 position, Color color, float alpha, int startFade, int endFade) : Component {
    public Vector2 Position = position;
    public Color Color = color;
    public float Alpha = alpha;
    public int StartFade = startFade, EndFade = endFade;
}

public class BloomPoint(float alpha, float radius) : Component {
    public float Alpha = alpha;
    public float Radius = radius;
}
