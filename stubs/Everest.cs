// Stand-in for the game's mod loader: registers a module and raises its level loading event.
using System;
using System.Collections.Generic;

namespace Celeste.Mod {

    public enum LogLevel { Verbose, Info }

    public static class Logger {
        public static readonly Dictionary<string, LogLevel> Levels = new();

        public static void SetLogLevel(string tag, LogLevel level) => Levels[tag] = level;
    }

    public class EverestModuleSettings { }

    public class EverestModuleSession { }

    public class EverestModuleSaveData { }

    public abstract class EverestModule {
        public EverestModuleSettings _Settings;
        public EverestModuleSession _Session;
        public EverestModuleSaveData _SaveData;

        public abstract Type SettingsType { get; }
        public abstract Type SessionType { get; }
        public abstract Type SaveDataType { get; }

        public abstract void Load();
        public abstract void Unload();
    }

    public static class Everest {
        /// <summary>Loads a mod's module as the game does: fills its data from their types, then calls Load.</summary>
        public static void Register(EverestModule module) {
            module._Settings = (EverestModuleSettings) Activator.CreateInstance(module.SettingsType);
            module._Session = (EverestModuleSession) Activator.CreateInstance(module.SessionType);
            module._SaveData = (EverestModuleSaveData) Activator.CreateInstance(module.SaveDataType);
            module.Load();
        }

        public static class Events {
            public static class LevelLoader {
                public static event Action<Level> OnLoadingThread;

                /// <summary>
                /// Raised at once from the Level constructor on the calling thread; Everest raises
                /// OnLoadingThread on the level loader's background thread.
                /// </summary>
                internal static void Raise(Level level) => OnLoadingThread?.Invoke(level);
            }
        }
    }
}

namespace Celeste.Mod.Entities {

    public class CustomEntityAttribute(params string[] ids) : Attribute {
        public readonly string[] IDs = ids;
    }
}
