/*
 * Empty settings type registered by DemonCoreModule; it defines no options.
 */
namespace Celeste.Mod.DemonCore;

public class DemonCoreModuleSettings : EverestModuleSettings {
}
