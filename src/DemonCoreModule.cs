using System;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.DemonCore;

public class DemonCoreModule : EverestModule {
    public const string LoggerTag = "DemonCoreModule";

    public static DemonCoreModule Instance { get; private set; }
    public static DemonCoreController demoncorecontroller;

    public override Type SettingsType => typeof(DemonCoreModuleSettings);
    public static DemonCoreModuleSettings Settings => (DemonCoreModuleSettings) (Instance._Settings);

    public override Type SessionType => typeof(DemonCoreModuleSession);
    public static DemonCoreModuleSession Session => (DemonCoreModuleSession) Instance._Session;

    public override Type SaveDataType => typeof(DemonCoreModuleSaveData);
    public static DemonCoreModuleSaveData SaveData => (DemonCoreModuleSaveData) (Instance._SaveData);

    public DemonCoreModule() {
        Instance = this;
#if DEBUG
        // debug builds use verbose logging
        Logger.SetLogLevel(LoggerTag, LogLevel.Verbose);
#else
        // release builds use info logging to reduce spam in log files
        Logger.SetLogLevel(LoggerTag, LogLevel.Info);
#endif
    }

    public override void Load() {
        Everest.Events.LevelLoader.OnLoadingThread += AddDemonCoreController;
    }

    public override void Unload() {
        Everest.Events.LevelLoader.OnLoadingThread -= AddDemonCoreController;
    }

    private static void AddDemonCoreController(Level level) {
        demoncorecontroller = new DemonCoreController();
        level.Add(demoncorecontroller);
    }
}
