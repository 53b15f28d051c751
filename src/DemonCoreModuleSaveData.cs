/*
 * Empty per-save data type that DemonCoreModule registers with Everest.
 */
namespace Celeste.Mod.DemonCore;

public class DemonCoreModuleSaveData : EverestModuleSaveData {
}
