// Stand-in for the one member of HarmonyX (the Harmony fork that BepInEx ships as 0Harmony.dll) that
// src/ uses and Lib.Harmony lacks: Harmony.UnpatchSelf(). The stubs reference the real Lib.Harmony
// 2.4.3 package, whose Harmony class only has UnpatchAll(string id); this extension gives the plug-in's
// `_harmony?.UnpatchSelf()` the same meaning: remove every patch made under this instance's id.
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
