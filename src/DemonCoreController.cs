/*
 * Global entity that checks the session flag KillPlayer every frame and, once DemonCoreTimer has
 * set it, loads the title screen.
 */
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;

namespace Celeste.Mod.DemonCore;

[CustomEntity("DemonCore/DemonCoreController")]
public class DemonCoreController : Entity {
    public DemonCoreController() {
        Tag |= Tags.Global;
    }
	public override void Update() {
        base.Update();
        if (SceneAs<Level>().Session.GetFlag("KillPlayer")) {
            Engine.Scene = new OverworldLoader(Overworld.StartMode.Titlescreen);
        }
    }
}
