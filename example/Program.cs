// Does the host's part and no more: loads the mod, loads the room of a level file and plays it at
// 60 frames a second with the player walking right on safe ground.
using System.Globalization;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.DemonCore;
using Microsoft.Xna.Framework;
using Monocle;

try {
    Everest.Register(new DemonCoreModule());
    var start = Vector2.Zero;
    var room = new List<EntityData>();
    // One entity a line: ID X Y [WIDTH HEIGHT] [key=value ...]; "player X Y" is where the player starts.
    foreach (var words in File.ReadAllLines(args[0]).Select(line => line.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Where(words => words.Length > 0)) {
        var numbers = words.Skip(1).TakeWhile(word => !word.Contains('=')).Select(word => float.Parse(word, CultureInfo.InvariantCulture)).ToArray();
        if (words[0] == "player") {
            start = new Vector2(numbers[0], numbers[1]);
            continue;
        }
        room.Add(new EntityData {
            Name = words[0], Position = new Vector2(numbers[0], numbers[1]),
            Width = numbers.Length > 3 ? (int) numbers[2] : 0, Height = numbers.Length > 3 ? (int) numbers[3] : 0,
            Values = words.Where(word => word.Contains('=')).Select(word => word.Split('=', 2)).ToDictionary(pair => pair[0], pair => (object) pair[1]),
        });
    }
    var level = new Level(room.ToArray());
    var player = new Player(start) { OnSafeGround = true };
    level.Add(player);
    Engine.Scene = level;
    for (int frame = 1; frame <= 120 * 60; frame++) {
        player.Position.X += 60 * Engine.DeltaTime;
        level.Update();
        level.Render();
        if (Engine.Scene is OverworldLoader) {
            Console.WriteLine($"{frame / 60f:0.00}s: the clock ran out, back to the title screen");
            return 0;
        }
        if (frame % 60 == 0) {
            Console.WriteLine($"{frame / 60}s x={player.Position.X:0} clock={Shows(level.Tracker.GetEntity<DemonCoreTimer>())} "
                + $"followers={player.Leader.Followers.Count} pauseLock={level.PauseLock}");
        }
    }
    return 0;
} catch (Exception e) {
    Console.Error.WriteLine(e.Message);
    return 1;
}

// Reads the clock back from the sheet regions of its minute, tens and ones images.
static string Shows(DemonCoreTimer timer) {
    if (timer == null) { return "none"; }
    var regions = timer.Components.OfType<Image>().Select(image => image.Texture.ClipRect).ToArray();
    bool red = regions[1].Y >= 46;
    int Digit(Rectangle region) => (region.X + (red ? 1 : 0) - 29) / 6 + (region.Y - (red ? 46 : 6)) / 8 * 5;
    return $"{Digit(regions[1])}:{Digit(regions[3])}{Digit(regions[4])} {(red ? "red" : "white")}";
}
