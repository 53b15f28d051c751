/*
 * Exercises the DemonCore mod through the host classes. The constructor registers the module, Room
 * builds a level from EntityData and adds a player far to the left, and Frames steps the level by
 * calling Update and then Render. MoveTo places the player and runs one frame, which is how
 * triggers get entered. Clock state is read back from the sheet regions of the timer's images. The
 * tests share static state such as Engine.Scene, the module instance and Audio.LastPlayed, so
 * Dispose unloads the module and clears the scene, and parallel test runs are turned off.
 */
using System;
using System.Linq;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.DemonCore;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DemonCore.Tests;

/// <summary>
/// Each test loads the mod as the host does, plays a room through the stand-in host, and unloads
/// the mod after.
/// </summary>
public class DemonCoreTests : IDisposable {
    private readonly DemonCoreModule module = new();
    private Level level;
    private Player player;

    public DemonCoreTests() => Everest.Register(module);

    public void Dispose() {
        module.Unload();
        Engine.Scene = null;
    }

    /// <summary>
    /// Every entity is placed at y -8 with a 16 by 16 box, so one placed at x spans x to x+16. The
    /// player's hitbox spans x-4 to x+4 and y -11 to 0, so the two overlap exactly while the
    /// player's x is above x-4 and below x+20: MoveTo(4) enters a box placed at 0, and MoveTo(-100)
    /// leaves it.
    /// </summary>
    private static EntityData Data(string id, float x, params (string Key, object Value)[] values) => new() {
        Name = id, Position = new Vector2(x, -8), Width = 16, Height = 16,
        Values = values.ToDictionary(value => value.Key, value => value.Value),
    };

    private void Room(params EntityData[] room) {
        Engine.Scene = level = new Level(room);
        // At x -100 the player's hitbox overlaps nothing the tests place, since every entity sits
        // at x 0 or more, until a MoveTo.
        level.Add(player = new Player(new Vector2(-100, 0)));
    }

    /// <summary>
    /// Render runs after each Update because the tests read the clock from its images, which the
    /// direct timer.Render calls show are refreshed on render.
    /// </summary>
    private void Frames(int count) {
        for (int i = 0; i < count; i++) {
            level.Update();
            level.Render();
        }
    }

    /// <summary>
    /// The one frame lets Player.Update compare the new overlap with each trigger's PlayerIsInside,
    /// so a trigger fires only on the frame the player crosses into it.
    /// </summary>
    private void MoveTo(float x) {
        player.Position.X = x;
        Frames(1);
    }

    private DemonCoreTimer Timer => level.Tracker.GetEntity<DemonCoreTimer>();

    /// <summary>Reads the clock back from the sheet regions of its minute, tens and ones images.</summary>
    private static string Shows(DemonCoreTimer timer) {
        var regions = timer.Components.OfType<Image>().Select(image => image.Texture.ClipRect).ToArray();
        // A minute image whose region starts at sheet row 46 or below marks the red palette, and
        // that flag then picks the red or the white origin for every digit.
        bool red = regions[1].Y >= 46;
        // Digits sit five to a row, 6 pixels apart and 8 rows down, from x 29 and y 6 in white and
        // from x 28 and y 46 in red: a white region at (41, 14) gives (41-29)/6 + (14-6)/8*5 = 2 +
        // 5 = 7.
        int Digit(Rectangle region) => (region.X + (red ? 1 : 0) - 29) / 6 + (region.Y - (red ? 46 : 6)) / 8 * 5;
        // Images 1, 3 and 4 are read as the minute, tens and ones digits, and the others are
        // skipped.
        return $"{Digit(regions[1])}:{Digit(regions[3])}{Digit(regions[4])} {(red ? "red" : "white")}";
    }

    /// <summary>
    /// Register must have set Instance and the typed Settings, Session and SaveData to the very
    /// objects it created. The controller comes only from the level-loader event, so after Unload a
    /// new Level is empty.
    /// </summary>
    [Fact]
    public void LoadingTheModGivesEachLevelOneGlobalControllerUntilUnload() {
        Assert.Same(module, DemonCoreModule.Instance);
        Assert.Same(module._Settings, Assert.IsType<DemonCoreModuleSettings>(DemonCoreModule.Settings));
        Assert.Same(module._Session, Assert.IsType<DemonCoreModuleSession>(DemonCoreModule.Session));
        Assert.Same(module._SaveData, Assert.IsType<DemonCoreModuleSaveData>(DemonCoreModule.SaveData));

        var controller = Assert.Single(new Level().Entities.OfType<DemonCoreController>());
        Assert.Equal(Tags.Global, controller.Tag & Tags.Global);

        module.Unload();
        Assert.Empty(new Level().Entities);
    }

    [Fact]
    public void KillPlayerFlagSendsTheGameToTheTitleScreen() {
        Room();
        Frames(1);
        Assert.Same(level, Engine.Scene);

        level.Session.SetFlag("KillPlayer", true);
        Frames(1);
        Assert.Equal(Overworld.StartMode.Titlescreen, Assert.IsType<OverworldLoader>(Engine.Scene).StartMode);
    }

    [Fact]
    public void EnteringTheClockTriggerLocksPauseAndStartsItsClock() {
        Room(Data("DemonCore/DemonCoreTimerTrigger", 0, ("time", 30f)));
        MoveTo(4);

        Assert.True(level.PauseLock);
        Assert.Equal("0:30 white", Shows(Assert.Single(level.Entities.OfType<DemonCoreTimer>())));
        Assert.Equal(Tags.Global, Timer.Tag & Tags.Global);
    }

    [Fact]
    public void ClockTriggerDefaultsToTenSecondsAndFiresOncePerRoomLoad() {
        Room(Data("DemonCore/DemonCoreTimerTrigger", 0));
        MoveTo(4);
        Assert.Equal("0:10 white", Shows(Timer));

        // Leaving and entering again without calling Added must not add a second clock.
        MoveTo(-100);
        MoveTo(4);
        Assert.Single(level.Entities.OfType<DemonCoreTimer>());

        // Calling Added again rearms the trigger, so the next entry makes a second clock beside
        // the first.
        level.Entities.OfType<DemonCoreTimerTrigger>().Single().Added(level);
        MoveTo(-100);
        MoveTo(4);
        Assert.Equal(2, level.Entities.OfType<DemonCoreTimer>().Count());
    }

    [Fact]
    public void ClockSitsAboveThePlayerAndCountsDown() {
        Room();
        player.Position = new Vector2(40, 0);
        // 75.4 s reads 1:15, and 60 frames of 1/60 s take it to 74.4 s, which reads 1:14.
        var timer = new DemonCoreTimer(75.4f);
        level.Add(timer);
        Frames(1);
        Assert.Equal(player.Position, timer.Position);
        Assert.All(timer.Components.OfType<Image>(), image => Assert.Equal(-21, image.Y));
        Assert.Equal("1:15 white", Shows(timer));

        Frames(60);
        Assert.Equal("1:14 white", Shows(timer));

        // While paused, 120 frames leave it at 74.4 s. After resuming and adding 60 s, 60 more
        // frames give 133.4 s, which reads 2:13.
        timer.setTimerState(true);
        Frames(120);
        Assert.Equal("1:14 white", Shows(timer));

        timer.setTimerState();
        timer.addTime(60);
        Frames(60);
        Assert.Equal("2:13 white", Shows(timer));

        // With no player the clock moves to (1000000, 1000000) and stops counting down.
        player.RemoveSelf();
        Frames(120);
        Assert.Equal(Vector2.One * 1000000f, timer.Position);
        Assert.Equal("2:13 white", Shows(timer));

        // 133.4 + 480 = 613.4 s would be 10:13, but the single minute digit reads 9.
        timer.addTime(480);
        timer.Render();
        Assert.Equal("9:13 white", Shows(timer));
    }

    [Fact]
    public void ClockStopsAtZeroSetsKillPlayerAndRemovesItself() {
        Room();
        // Six frames make 0.1 s, short of 0.11 s. The seventh passes it, so the timer removes
        // itself and sets the flag.
        var timer = new DemonCoreTimer(0.11f);
        level.Add(timer);
        Frames(6);
        Assert.Same(level, timer.Scene);
        Assert.False(level.Session.GetFlag("KillPlayer"));

        Frames(1);
        Assert.Null(timer.Scene);
        Assert.True(level.Session.GetFlag("KillPlayer"));
    }

    [Fact]
    public void ClockIsWhiteFromTenSecondsAndRedInTheSecondAndFourthQuarterBelow() {
        // Below ten seconds the colour follows the fraction: .12 and .62, in the first and third
        // quarters, stay white, while .37 and .87 turn red.
        foreach (var (time, shows) in new[] {
            (10f, "0:10 white"), (9.12f, "0:09 white"), (9.37f, "0:09 red"), (9.62f, "0:09 white"), (9.87f, "0:09 red"),
        }) {
            var timer = new DemonCoreTimer(time);
            timer.Render();
            Assert.Equal(shows, Shows(timer));
        }
    }

    [Fact]
    public void RoomCanPlaceAClockWithItsTime() {
        // The time arrives as the string "30", the way Program.cs stores room values, and 60
        // frames take one second off it.
        Room(Data("DemonCore/DemonCoreTimer", 0, ("time", "30")));
        Frames(60);
        Assert.Equal("0:29 white", Shows(Timer));
    }

    [Fact]
    public void PauseAndResumeTriggersHoldAndReleaseTheClock() {
        Room(Data("DemonCore/DemonCoreTimerTrigger", 0, ("time", 30f)),
            Data("DemonCore/SetTimerState", 100, ("Paused", true)),
            Data("DemonCore/SetTimerState", 200, ("Paused", false)));
        MoveTo(4);
        // The pause trigger at 104 is entered in the frame after the clock starts, so it holds at
        // 30 s. After the resume trigger at 204, 61 running frames, just over a second, bring it
        // under 29, so it reads 0:28.
        MoveTo(104);
        Frames(60);
        Assert.Equal("0:30 white", Shows(Timer));

        MoveTo(204);
        Frames(60);
        Assert.Equal("0:28 white", Shows(Timer));
    }

    [Fact]
    public void SetTimerStateWaitsForAClockAppliesOnceAndCanRemoveIt() {
        Room(Data("DemonCore/SetTimerState", 100, ("Paused", true)),
            Data("DemonCore/SetTimerState", 200, ("RemoveTimer", true)));
        // The pause trigger is first entered with no clock in the level. Entering it again after a
        // clock exists must still pause that clock.
        MoveTo(104);
        MoveTo(0);
        var timer = new DemonCoreTimer(30);
        level.Add(timer);
        MoveTo(104);
        Frames(60);
        Assert.Equal("0:30 white", Shows(timer));

        // Resumed by hand, the clock runs through the 62 frames of leaving, re-entering and
        // waiting, so the trigger did not pause it a second time.
        timer.setTimerState();
        MoveTo(0);
        MoveTo(104);
        Frames(60);
        Assert.Equal("0:28 white", Shows(timer));

        MoveTo(204);
        Assert.Null(Timer);
    }

    [Fact]
    public void TimeBerryHoversFollowsThePlayerAndAddsTwentySeconds() {
        Room(Data("DemonCore/TimeBerry", 100));
        var berry = level.Entities.OfType<TimeBerry>().Single();
        var timer = new DemonCoreTimer(30);
        level.Add(timer);
        timer.setTimerState(true);
        player.OnSafeGround = true;
        // Thirty frames of hovering move the berry off its placed y of -8 by less than a pixel and
        // change its image's sheet row.
        Frames(30);
        Assert.InRange(berry.Position.Y, -9, -7);
        Assert.NotEqual(-8, berry.Position.Y);
        Assert.NotEqual(1, berry.Components.OfType<Image>().Single().Texture.ClipRect.Y);

        // Walking onto the berry at x 100 makes it the player's only follower, even though the
        // clock is paused.
        MoveTo(100);
        Assert.Single(player.Leader.Followers);

        // Within 90 frames on safe ground the berry is spent. It leaves the line and the level,
        // plays its sound and takes the clock from 30 to 50 s.
        Frames(90);
        Assert.Empty(player.Leader.Followers);
        Assert.Null(berry.Scene);
        Assert.Equal("event:/new_content/game/10_farewell/bird_relocate", Audio.LastPlayed.Path);
        Assert.InRange(berry.Components.OfType<BloomPoint>().Single().Radius, 6.8f, 6.9f);
        Assert.Equal("0:50 white", Shows(timer));
    }

    [Fact]
    public void SmallBerryWaitsForSafeGroundAndAClockThenAddsTenSeconds() {
        Room(Data("DemonCore/TimeBerry", 100, ("small", true)));
        // A small berry stays a follower without safe ground, and also with safe ground alone.
        // Only once a clock exists does it add 10 s.
        MoveTo(100);
        Frames(60);
        Assert.Single(player.Leader.Followers);

        player.OnSafeGround = true;
        Frames(60);
        Assert.Single(player.Leader.Followers);

        var timer = new DemonCoreTimer(30);
        level.Add(timer);
        timer.setTimerState(true);
        Frames(60);
        Assert.Empty(player.Leader.Followers);
        Assert.Equal("0:40 white", Shows(timer));
    }

    [Fact]
    public void DecorationShowsItsTextureWithACyanLight() {
        // The texture and the cyan VertexLight come from the room data alone, with no frames run.
        Room(Data("DemonCore/DemonCoreEntity", 0));
        var decoration = level.Entities.OfType<DemonCoreEntity>().Single();
        Assert.Equal("demoncoreOpen", decoration.Components.OfType<Image>().Single().Texture.Name);
        Assert.Equal(Color.Cyan, decoration.Components.OfType<VertexLight>().Single().Color);
    }
}
