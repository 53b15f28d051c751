/*
 * Stationary prop that draws the demoncoreOpen texture at its map position and adds a cyan light
 * offset 4.5 pixels right and down.
 */
using Celeste;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.DemonCore;

[CustomEntity("DemonCore/DemonCoreEntity")]
public class DemonCoreEntity : Entity {

    private Image image;

    public DemonCoreEntity(EntityData data, Vector2 offset) : base(data.Position + offset) {

        image = new Image(GFX.Game["demoncoreOpen"]);
        Add(image);

        Add(new VertexLight(new Vector2(4.5f, 4.5f), Color.Cyan, 10f, 20, 25));
        
    }

    public override void Update()
    {
        base.Update();
    }

}
