/*
 * Trigger that, on the player's first entry after it is added to a scene, starts a new
 * DemonCoreTimer with its map time, defaulting to 10 seconds, and blocks the pause menu.
 */
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.DemonCore;

[CustomEntity("DemonCore/DemonCoreTimerTrigger")]
public class DemonCoreTimerTrigger : Trigger
{

	private float startTime;
	private bool used = false;

	public DemonCoreTimerTrigger(EntityData data, Vector2 offset) : base(data, offset)
	{

		startTime = data.Float("time", 10);

	}

	public override void OnEnter(Player player) {
		base.OnEnter(player);

		if (used) { return; }

		Level level = SceneAs<Level>();

		level.PauseLock = true;

		used = !used;

		Scene.Add(new DemonCoreTimer(startTime));
	}
	
	public override void Added(Scene scene)
	{
		base.Added(scene);
		// Clearing used here lets the trigger fire again once the room is added back to the scene.
		used = false;
	}

}
