/*
 * Countdown clock that follows the player and, on reaching zero, sets the KillPlayer session flag
 * and removes itself. The constructor cuts background, comma and digit subtextures from the clock
 * sheet into a lookup keyed by digit or part plus a colour name, then places four Image components
 * around the entity origin. Each Update moves the entity onto the player and subtracts frame time
 * while running. Each Render recomputes minutes, tens and ones from timeRemaining, then swaps
 * textures, flashing red under ten seconds. Being tracked lets triggers and berries find it
 * through the level tracker to pause, remove or extend it.
 */
using System;
using Celeste;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;

namespace Celeste.Mod.DemonCore;

[CustomEntity("DemonCore/DemonCoreTimer")]
[Tracked]
public class DemonCoreTimer : Entity
{
    /// <summary>
    /// Seconds left; Update clamps it to zero when it runs out.
    /// </summary>
    private float timeRemaining;
    private bool running;

    /// <summary>
    /// Keys are "background", "commaWhite"/"commaRed" and "0White" through "9Red".
    /// </summary>
    Dictionary<string, MTexture> clockSheetComponents = new Dictionary<string, MTexture>();

    Dictionary<string, Image> clockDictionary = new Dictionary<string, Image>();

    MTexture clockSheet;

    int minutes;
    int tens;
    int ones;

    /// <summary>
    /// Map entities default to 10 seconds when no time is set.
    /// </summary>
    public DemonCoreTimer(EntityData data, Vector2 offset) : this(data.Float("time", 10))
    {
    }

    public DemonCoreTimer(float startTime)
    {

        timeRemaining = startTime;

        running = true;

        // Global so the countdown survives room transitions and respawns.
        Tag |= Tags.Global;

        clockSheet = GFX.Game["clock"];
        
        //sets background
        clockSheetComponents.Add("background", clockSheet.GetSubtexture(new Rectangle(2, 15, 20, 7)));

        //sets comma
        clockSheetComponents.Add("commaWhite", clockSheet.GetSubtexture(new Rectangle(63, 12, 1, 3)));
        clockSheetComponents.Add("commaRed", clockSheet.GetSubtexture(new Rectangle(63, 52, 1, 3)));

        //sets numbers (WHITE AND RED SEPERATE)
        for (int i = 0; i <= 4; i ++)
        {

            // The sheet holds 0–4 on a row at y 6 and 5–9 at y 14, with 6-pixel spacing, so i 2
            // reads x 41.
            clockSheetComponents.Add($"{i}White", clockSheet.GetSubtexture(29 + (i*6), 6, 4, 5));

            clockSheetComponents.Add($"{i+5}White", clockSheet.GetSubtexture(29 + (i*6), 14, 4, 5));

            
            // Red digits sit on rows 46 and 54, one pixel further left than the white ones.
            clockSheetComponents.Add($"{i}Red", clockSheet.GetSubtexture(((29 + (i*6)) - 1), 46, 4, 5));

            clockSheetComponents.Add($"{i+5}Red", clockSheet.GetSubtexture(((29 + (i*6)) - 1), 54, 4, 5));
        }

        //sets background
        clockDictionary.Add("background", new Image(clockSheetComponents["background"]));
        // CenterOrigin returns the same image, so the reassignment keeps the component that gets
        // added.
        clockDictionary["background"] = clockDictionary["background"].CenterOrigin();
        clockDictionary["background"].Y -= 21;
        Add(clockDictionary["background"]);

        //Updates timer values!!!

        string color = updateTimerValues(timeRemaining);

        //sets minutes
        clockDictionary.Add("minute", new Image(clockSheetComponents[$"{minutes}" + color]));
        clockDictionary["minute"] = clockDictionary["minute"].CenterOrigin();
        clockDictionary["minute"].Y -= 21;
        // Offsets of -6, -2, +1 and +6 lay the parts out as minute, comma, tens, ones, all 21
        // pixels above the player.
        clockDictionary["minute"].X -= 6;
        Add(clockDictionary["minute"]);

        //Sets comma
        clockDictionary.Add("comma", new Image(clockSheetComponents["comma" + color]));
        clockDictionary["comma"] = clockDictionary["comma"].CenterOrigin();
        clockDictionary["comma"].Y -= 21;
        clockDictionary["comma"].X -= 2;
        Add(clockDictionary["comma"]);

        //sets tens
        clockDictionary.Add("tens", new Image(clockSheetComponents[$"{tens}" + color]));
        clockDictionary["tens"] = clockDictionary["tens"].CenterOrigin();
        clockDictionary["tens"].Y -= 21;
        clockDictionary["tens"].X += 1;
        Add(clockDictionary["tens"]);

        //sets ones
        clockDictionary.Add("ones", new Image(clockSheetComponents[$"{ones}" + color]));
        clockDictionary["ones"] = clockDictionary["ones"].CenterOrigin();
        clockDictionary["ones"].Y -= 21;
        clockDictionary["ones"].X += 6;
        Add(clockDictionary["ones"]);

    }


    public void addTime(float time) {
        // Running is left unchanged, so a paused timer stays paused after time is added.
        timeRemaining += time;
    }

    public void setTimerState(bool paused = false)
    {
        // Called with no argument it resumes.
        running = !paused;
    }

    public override void Update()
    {
        base.Update();

        Player player = SceneAs<Level>().Tracker.GetEntity<Player>();

        if (player == null)
        {
            // With no player the clock is moved far off screen and the countdown holds.
            Position = Vector2.One * 1000000f;
        }
        else
        {
            Position = player.Position;

            if (running && timeRemaining > 0f)
            {
                timeRemaining -= Engine.DeltaTime;
                // Clamping and clearing running ensure TimerFinished runs once.
                if (timeRemaining <= 0f)
                {
                    timeRemaining = 0f;
                    running = false;

                    TimerFinished();
                }
            }
        }
    }

    public override void Render()
    {
        base.Render();

        // A depth this low draws the clock over most other entities.
        Depth = -1000000;
        //draw time...
        string color = updateTimerValues(timeRemaining);

        clockDictionary["minute"].Texture = clockSheetComponents[$"{minutes}" + color];
        clockDictionary["tens"].Texture = clockSheetComponents[$"{tens}" + color];
        clockDictionary["ones"].Texture = clockSheetComponents[$"{ones}" + color];
        clockDictionary["comma"].Texture = clockSheetComponents["comma" + color];
        
        
    }

    private string updateTimerValues(float time)
    {

        // The argument is ignored; the fields always come from timeRemaining. 75.4 gives minutes
        // 1, tens 1, ones 5. The sheet has one minute digit, so ten minutes and over show 9.
        minutes = Math.Min((int)(timeRemaining / 60), 9);

        int secondTime = ((int)timeRemaining % 60);

        tens = (secondTime / 10);
        ones = (secondTime % 10);

        // Hundredths of the current second, e.g. 7.30 gives 30.
        int flashValue = (int)((timeRemaining - (int)timeRemaining) * 100);

        if (timeRemaining >= 10)
        {

            return "White";

        }
        else
        {

            // The sine completes a cycle every 50 hundredths; floor plus one is zero only where it
            // is negative. At 7.30, sin(1.2π) ≈ -0.59 floors to -1, giving red; at 7.10, sin(0.4π)
            // ≈ 0.95 floors to 0, giving white.
            if (MathF.Floor(MathF.Sin((flashValue * MathF.PI) / 25)) + 1 == 0)
            {
                return "Red";
            }
            else
            {
                return "White";
            }

        }

    }

    private void TimerFinished() {

        // DemonCoreController reads this flag on its next Update and loads the title screen.
        SceneAs<Level>().Session.SetFlag("KillPlayer", true);
        RemoveSelf();
    }
}
