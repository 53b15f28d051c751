/*
 * Collectible that extends the countdown. Touching it makes it follow the player. Once it is the
 * first berry among the player's followers and its follow delay has elapsed, the player must stand
 * on safe ground for more than 0.15 seconds. OnCollect then detaches it and starts a coroutine
 * that plays a sound and steps through eight shrink frames while dimming its bloom. The coroutine
 * adds 10 or 20 seconds to the tracked DemonCoreTimer and removes the berry. While unclaimed it
 * bobs around its spawn height, and Render cycles seven idle frames every 0.1 seconds.
 */
using System;
using Celeste;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;
using System.Collections;
using System.Collections.Generic;

namespace Celeste.Mod.DemonCore;

[CustomEntity("DemonCore/TimeBerry")]
public class TimeBerry : Entity {

    private bool small;
    private Follower FollowerInstance;

    private MTexture quantumberrySheet;
    private MTexture collectQuantumberrySheet;

    private List<MTexture> collectQuantumberryTextures = new List<MTexture>();
    private List<MTexture> quantumberryTextures = new List<MTexture>();

    private float animationTimer = 0f;
    private int currentTextureIndex = 0;

    private Image berryImage;

    private Vector2 initialPosition;

    private float collectTimer = 0f;
    private bool collected;

    private BloomPoint glow = new BloomPoint(1f, 20f);

    private float floatTimer = 0f;

    public TimeBerry(EntityData data, Vector2 offset)
        : base(data.Position + offset) {

        small = data.Bool("small", false);
            
        Depth = -101;
        initialPosition = Position;

        if (small)
        {
            // Hitboxes extend upward from the position because the image is bottom-justified; 8x10
            // roughly matches the full 10x13 scaled by 0.75.
            Collider = new Hitbox(8f, 10f, -4f, -10f);
        }
        else
        {
            Collider = new Hitbox(10f, 13f, -5f, -13f);
        }

        Add(new PlayerCollider(OnCollide));
        FollowerInstance = new Follower();
        // Update will not begin collection until the follower's DelayTimer has counted down to
        // zero.
        FollowerInstance.FollowDelay = 0.3f;
        Add(FollowerInstance);

        quantumberrySheet = GFX.Game["quantumberrySheet"];
        collectQuantumberrySheet = GFX.Game["collectQuantumberrySheet"];

        // Seven 10x13 idle frames stacked vertically at a 16-pixel stride.
        for (int index = 0; index < 7; ++index) {
            quantumberryTextures.Add(quantumberrySheet.GetSubtexture(4, 1 + index * 16, 10, 13));
        }

        // Collect frames differ in size, so the coroutine recentres the origin on each one.
        collectQuantumberryTextures.Add(collectQuantumberrySheet.GetSubtexture(2, 81, 14, 15));
        collectQuantumberryTextures.Add(collectQuantumberrySheet.GetSubtexture(1, 97, 16, 16));
        collectQuantumberryTextures.Add(collectQuantumberrySheet.GetSubtexture(0, 114, 17, 15));
        collectQuantumberryTextures.Add(collectQuantumberrySheet.GetSubtexture(4, 184, 10, 4));
        collectQuantumberryTextures.Add(collectQuantumberrySheet.GetSubtexture(6, 200, 6, 4));
        collectQuantumberryTextures.Add(collectQuantumberrySheet.GetSubtexture(2, 211, 14, 14));
        collectQuantumberryTextures.Add(collectQuantumberrySheet.GetSubtexture(4, 229, 10, 10));
        collectQuantumberryTextures.Add(collectQuantumberrySheet.GetSubtexture(6, 247, 6, 6));

        berryImage = new Image(quantumberryTextures[currentTextureIndex]);

        berryImage.JustifyOrigin(new Vector2(0.5f, 1f));
        if (small)
        {
            berryImage.Scale *= 0.75f;
        }
        Add(berryImage);
        Add(glow);

    }

    private void OnCollide(Player player)
    {
        // Touches are ignored while following or after collection, so the follower is never gained
        // twice.
        if (FollowerInstance.Leader != null || collected) { return; }
        player.Leader.GainFollower(FollowerInstance);
    }

    public override void Update()
    {
        base.Update();

        animationTimer += Engine.DeltaTime;

        if (collected) { return; }


        if (FollowerInstance.Leader == null)
        {
            floatTimer += Engine.DeltaTime * 3f; // Adjust speed of hovering
            // Wrapping keeps the phase within one cycle; at 3 radians per second a bob lasts about
            // 2.1 seconds.
            if (floatTimer > 2*MathF.PI) floatTimer -= 2*MathF.PI;
            // Bobbing applies only while free; once following, the Follower moves the berry.
            Position.Y = initialPosition.Y + (float)Math.Sin(floatTimer) * 1f; // Adjust hovering range
        }

        if (FollowerInstance.Leader != null && FollowerInstance.DelayTimer <= 0f && StrawberryRegistry.IsFirstStrawberry(this))
        {
            Player followerLeader = FollowerInstance.Leader.Entity as Player;

            bool canCollect = false;

            // Any failed condition resets collectTimer, so the 0.15 seconds on safe ground must be
            // continuous.
            if (followerLeader != null && followerLeader.Scene != null && !followerLeader.StrawberriesBlocked)
            {
                if (followerLeader.OnSafeGround && followerLeader.StateMachine.State != Player.StIntroJump)
                {
                    canCollect = true;
                }
            }

            if (canCollect)
            {
                collectTimer += Engine.DeltaTime;
                if (collectTimer > 0.15f)
                {
                    OnCollect();
                }
            }
            else
            {
                collectTimer = 0f;
            }
        }
    }

    private void OnCollect()
    {

        DemonCoreTimer timer = SceneAs<Level>().Tracker.GetEntity<DemonCoreTimer>();


        // With no timer the berry keeps following, and the call repeats each frame while the
        // conditions hold.
        if (timer == null || collected) { return; }

        FollowerInstance.Leader.LoseFollower(FollowerInstance);

        // This stops Update logic, Render's idle animation and further touches.
        collected = true;

        // The true argument removes the coroutine when it completes.
        Add(new Coroutine(OnCollectRoutine(), true));
    }

    private IEnumerator OnCollectRoutine() {

        DemonCoreTimer Timer = SceneAs<Level>().Tracker.GetEntity<DemonCoreTimer>();

        if (Timer == null) { yield break; }

        Audio.Play("event:/new_content/game/10_farewell/bird_relocate", Position);

        yield return 0.1f;

        for (int i = 0; i < collectQuantumberryTextures.Count; i++) {

            berryImage.Texture = collectQuantumberryTextures[i];
            berryImage.CenterOrigin();
            // Each step removes an eighth of the current radius, so 20 falls to about 6.9 after
            // eight steps.
            glow.Radius -= glow.Radius / collectQuantumberryTextures.Count;
            yield return 0.05f;

        }

        berryImage.RemoveSelf();
        yield return 0.1f;

        // Counting every wait, the time is added 0.6 seconds after collection begins.
        Timer.addTime(small? 10 : 20);

        RemoveSelf();

    }

    public override void Render()
    {

        base.Render();

        if (collected) { return; }

        // Idle frames advance in Render, so seven frames loop about every 0.7 seconds.
        if (animationTimer > 0.1) {

            animationTimer = 0f;

            currentTextureIndex += 1;

            if (currentTextureIndex > quantumberryTextures.Count -1) {
                currentTextureIndex = 0;
            }

            berryImage.Texture = quantumberryTextures[currentTextureIndex];

        }

        
    
        
    }

}
