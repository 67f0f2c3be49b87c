/*
 * Harmony prefixes on Settings: applying runs Plugin.Save before the original method, while
 * backing out or destroying the screen first cancels any existing Plugin.Session.
 */
using HarmonyLib;

namespace Lumaheim
{
    [HarmonyPatch(typeof(Settings), "ApplyAndClose")]
    static class SavePatch
    {
        static void Prefix() { Plugin.Save(); }
    }

    [HarmonyPatch(typeof(Settings), "OnBack")]
    static class CancelPatch
    {
        static void Prefix() { if (Plugin.Session != null) Plugin.Session.Cancel(); }
    }

    [HarmonyPatch(typeof(Settings), "OnDestroy")]
    static class ClosePatch
    {
        static void Prefix() { if (Plugin.Session != null) Plugin.Session.Cancel(); }
    }
}
