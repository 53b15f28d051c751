/*
 * Trigger that finds the tracked DemonCoreTimer when the player enters and either removes it or
 * pauses or resumes it based on the Paused map option. Pausing or resuming sets used, which Added
 * clears.
 */
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.DemonCore;

[CustomEntity("DemonCore/SetTimerState")]
public class SetTimerState : Trigger
{
	
	private bool used = false;
	private bool Paused;
	private bool RemoveTimer;

	private DemonCoreTimer Timer;

	public SetTimerState(EntityData data, Vector2 offset) : base(data, offset)
	{
		Paused = data.Bool("Paused", false);
		RemoveTimer = data.Bool("RemoveTimer", false);
	}

	public override void OnEnter(Player player)
	{
		base.OnEnter(player);

		if (used) { return; }

		Level level = SceneAs<Level>();

		Timer = level.Tracker.GetEntity<DemonCoreTimer>();

		// With no timer present, used stays false and a later entry can still act.
		if (Timer == null) { return; }

		// Removal returns before used is set, so the trigger stays armed.
		if (RemoveTimer) { Timer.RemoveSelf(); return; }

		Timer.setTimerState(Paused);

		used = !used;

	}

	public override void Added(Scene scene)
	{
		base.Added(scene);
		used = false;
	}

}
