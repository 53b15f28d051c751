/*
 * Empty session data type that DemonCoreModule registers with Everest.
 */
namespace Celeste.Mod.DemonCore;

public class DemonCoreModuleSession : EverestModuleSession {
}
