/*
 * Plugin entry point: it binds saved video settings in the "Video" config section, builds the
 * starting VideoValues from them, creates the shared VideoSession and applies the assembly's
 * Harmony patches. Save copies the session's current values back into the config entries and
 * commits the session, and OnDestroy undoes the patches and cancels the session.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace Lumaheim;

[BepInPlugin(Id, "Lumaheim", Version)]
[BepInProcess("valheim.exe")]
public sealed class Plugin : BaseUnityPlugin
{
    public const string Id = "com.tordeno.lumaheim";
    public const string Version = "0.2.0";
    internal static Plugin Instance;
    public static VideoSession Session;
    private ConfigEntry<float> gamma, exposure, contrast, saturation;
    private ConfigEntry<float>[] advanced;
    private Harmony harmony;

    private void Awake()
    {
        // With a Null graphics device nothing is set up, so Instance and Session stay null.
        if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null) return;
        // Auto-save is off so Save can assign every entry and then write the file once.
        Instance = this; Config.SaveOnConfigSet = false;
        gamma = Bind("Gamma", 1f, .5f, 2.5f, "Midtone brightness. Higher values brighten shadows and midtones. 1 is unchanged.");
        exposure = Bind("Exposure", 0f, -2f, 2f, "Exposure compensation in stops. +1 doubles exposure; 0 is unchanged.");
        contrast = Bind("Contrast", 1f, .5f, 1.5f, "Contrast multiplier. 1 preserves the game's contrast.");
        saturation = Bind("Saturation", 1f, 0f, 2f, "Colour intensity multiplier. 0 is monochrome; 1 preserves the game.");
        var defaults = VideoValues.Default.ToArray();
        // Entry i maps to VideoValues index i + 4, for example DofMode at i = 2 is setting 6.
        var names = new[] { "Warmth", "Tint", "DofMode", "FocusDistance", "FocusRange", "BlurStrength", "Foreground", "Quality", "ShadowDetail", "HighlightDetail" };
        advanced = new ConfigEntry<float>[names.Length];
        var current = VideoValues.Default.ToArray();
        current[0] = gamma.Value; current[1] = exposure.Value; current[2] = contrast.Value; current[3] = saturation.Value;
        for (int i = 0; i < names.Length; i++)
        {
            // Ranges come from VideoValues.Minimum and Maximum at the same shifted index.
            advanced[i] = Bind(names[i], defaults[i + 4], VideoValues.Minimum[i + 4], VideoValues.Maximum[i + 4], "Beta visual setting. DOF mode: 0=Game, 1=Automatic, 2=Manual. Native DOF toggle remains authoritative.");
            current[i + 4] = advanced[i].Value;
        }
        Session = new VideoSession(VideoValues.FromArray(current));
        harmony = new Harmony(Id);
        try
        {
            harmony.PatchAll(typeof(Plugin).Assembly);
            Logger.LogInfo($"Lumaheim {Version}: native Graphics controls ready.");
        }
        catch (Exception exception)
        {
            // Removes whatever patches were applied before the failure.
            harmony.UnpatchAll(Id);
            Logger.LogError($"Lumaheim could not attach to this Valheim version: {exception}");
        }
    }

    private ConfigEntry<float> Bind(string name, float value, float min, float max, string description)
        => Config.Bind("Video", name, value, new ConfigDescription(description, new AcceptableValueRange<float>(min, max)));

    internal static void Save()
    {
        // Only acts while a session is open.
        if (Session == null || !Session.IsOpen) return;
        var v = Session.Current;
        if (Instance)
        {
            try
            {
                Instance.gamma.Value = v.Gamma; Instance.exposure.Value = v.Exposure;
                Instance.contrast.Value = v.Contrast; Instance.saturation.Value = v.Saturation;
                var all = v.ToArray();
                for (int i = 0; i < Instance.advanced.Length; i++) Instance.advanced[i].Value = all[i + 4];
                Instance.Config.Save();
            }
            catch (Exception exception) { Instance.Logger.LogError($"Could not save Lumaheim settings: {exception}"); }
        }
        Session.Commit();
    }

    internal static void Report(Exception e) { if (Instance) Instance.Logger.LogError(e); }

    private void OnDestroy()
    {
        // Unpatches, releases the Grading resources and cancels any open session.
        harmony?.UnpatchAll(Id); Grading.ReleaseAll(); Session?.Cancel(); Instance = null;
    }
}
