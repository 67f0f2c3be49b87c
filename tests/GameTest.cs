/*
 * Acts as the game host for the tests: each test instance points BepInEx's config path at a new
 * temporary directory and sends console output into Log, then loads the plug-in onto a host
 * object, opens the Settings dialog and works its controls by the text they show. Dispose destroys
 * the host, dialog and world, then resets the static depth-of-field setting, the graphics device
 * type and the console. Tests run one at a time because these are shared statics.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using Lumaheim;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Valheim.SettingsGui;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lumaheim.Tests;

// The host's part, as the example does it: the plug-in loaded by AddComponent, the game's prefabs, a player's input.
public abstract class GameTest : IDisposable
{
    private readonly TextWriter console = Console.Out;
    protected readonly StringWriter Log = new();
    protected readonly GameObject Host = new("BepInEx");
    protected Settings Dialog;
    protected GameObject World;

    protected GameTest() { Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName; Console.SetOut(Log); }

    protected void Load() => Host.AddComponent<Plugin>();
    protected void Open() => Dialog = Prefabs.OpenSettings().GetComponent<Settings>();
    /// <summary>
    /// Moves the unscaled clock on by a quarter second, then sends Update to every component under
    /// the dialog, so the dialog's per-frame code runs once.
    /// </summary>
    protected void Frame() { Time.unscaledTime += 0.25f; Dialog.gameObject.BroadcastMessage("Update"); }
    protected GraphicsSettings Tab => Dialog.GetComponentInChildren<GraphicsSettings>(true);
    protected VideoValues Current => Plugin.Session.Current;

    /// <summary>
    /// Takes the first TMP_Text in hierarchy order, inactive ones included.
    /// </summary>
    protected static string Shown(Component control) => control.GetComponentsInChildren<TMP_Text>(true)[0].text;
    /// <summary>
    /// Only active sliders are searched, so the hidden row template is skipped. Single throws if
    /// the title matches no slider or more than one.
    /// </summary>
    protected Slider Slider(string title) => Dialog.GetComponentsInChildren<Slider>(false).Single(slider => Shown(slider) == title);
    protected string Value(string title) => Shown(Slider(title).transform.Find("Info"));
    protected string Set(string title, float value) { Slider(title).value = value; return Value(title); }
    protected string Text(string name) => Dialog.GetComponentsInChildren<TMP_Text>(false).Single(text => text.gameObject.name == name).text;
    /// <summary>
    /// Calls the button's onClick directly, then returns the text of the object named
    /// Lumaheim.Clipboard.
    /// </summary>
    protected string Click(string text)
    {
        Dialog.GetComponentsInChildren<Button>(false).Single(button => Shown(button) == text).onClick.Invoke();
        return Text("Lumaheim.Clipboard");
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(Host);
        if (Dialog) UnityEngine.Object.Destroy(Dialog.gameObject);
        if (World) UnityEngine.Object.Destroy(World);
        Settings.DepthOfFieldSetting = true;
        SystemInfo.graphicsDeviceType = UnityEngine.Rendering.GraphicsDeviceType.Direct3D11;
        Console.SetOut(console);
    }
}
