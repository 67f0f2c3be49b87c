// The host's part: loads Lumaheim as BepInEx does in the game, then lets a person act on Settings and the camera, one command a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lumaheim;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Valheim.SettingsGui;

// Builds a scene with an event system and the Lumaheim plug-in, then reads commands from standard
// input until end of input or quit, opening the Settings dialog or a game world only when asked.
// Rows are read back from the dialog's control list, and each command drives the same controls,
// handlers or frame steps a player and the game would, then prints what changed. With -nographics
// the engine reports a Null graphics device, so SupportsRenderTextureFormat returns false.
if (args.Contains("-nographics")) SystemInfo.graphicsDeviceType = UnityEngine.Rendering.GraphicsDeviceType.Null;
// Created first: its OnEnable sets EventSystem.current, which set and Show use.
new GameObject("EventSystem").AddComponent<EventSystem>();
var host = new GameObject("BepInEx_Manager");
// The BaseUnityPlugin constructor loads the config named after the plug-in's GUID, and
// AddComponent then sends Awake and OnEnable straight away.
host.AddComponent<Plugin>();
// Both stay null until open or world; a destroyed object also tests false, so the checks use
// !dialog rather than a null test.
Settings dialog = null;
GameObject world = null;

// The first TMP_Text under the control, inactive ones included; indexing throws if there is none.
string Text(Component control) => control.GetComponentsInChildren<TMP_Text>(true)[0].text;
// A slider row prints as its first text, a colon and its Info child's text, e.g. Brightness: 50
// [disabled] when not interactable; a button row prints as [text]; any other row prints its first
// text.
string Row(GameObject row) => row.GetComponent<Slider>() is { } slider
    ? $"{Text(slider)}: {Text(row.transform.Find("Info"))}{(slider.interactable ? "" : " [disabled]")}"
    : row.GetComponent<Button>() ? $"[{Text(row.transform)}]" : Text(row.transform);
// The rows are siblings of the quality slider prefab, so its parent is the list.
Transform List() => dialog.GetComponentInChildren<GraphicsSettings>(true).m_qualitySliderPrefab.transform.parent;
IEnumerable<GameObject> Rows() { var list = List(); return Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).gameObject).Where(row => row.activeSelf); }
// The first shown row whose first text equals the title exactly, or null.
GameObject Find(string text) => Rows().FirstOrDefault(row => Text(row.transform) == text);
string Dof(DepthOfField d) => string.Format(CultureInfo.InvariantCulture, "focal length {0:0.##}, focus range {1:0.###}, max blur {2:0.##}, foreground blur {3}, samples {4}, high resolution {5}",
    d.focalLength, d.focalSize, d.maxBlurSize, d.nearBlur, d.blurSampleCount, d.highResolution);
void Show()
{
    foreach (var row in Rows()) Console.WriteLine(Row(row));
    var chain = new List<Selectable>();
    // Follows selectOnDown from the test-resolution button until it reaches null or a repeat, so a
    // loop A to B to A prints as A > B.
    for (Selectable next = dialog.GetComponentInChildren<GraphicsSettings>(true).m_testResolutionButton; next && !chain.Contains(next); next = next.navigation.selectOnDown) chain.Add(next);
    Console.WriteLine("navigation: " + string.Join(" > ", chain.Select(Text)));
    var focus = EventSystem.current.currentSelectedGameObject;
    if (focus) Console.WriteLine("focus: " + Text(focus.transform));
}

// Stops when ReadLine gives null at end of input, or on quit; lines are trimmed, so a blank line
// reaches the empty case.
for (string line; (line = Console.ReadLine()?.Trim()) != null && line != "quit";)
{
    // Splits only at the first space, so the argument keeps its inner spaces.
    var words = line.Split(' ', 2);
    var argument = words.Length > 1 ? words[1] : "";
    if (!dialog && words[0] is "show" or "set" or "click" or "dof" or "ok" or "back") { Console.WriteLine("Settings is not open: type open."); continue; }
    switch (words[0])
    {
        case "open":
            // A dialog is built only when none exists or the last one was destroyed.
            if (!dialog) dialog = Prefabs.OpenSettings().GetComponent<Settings>();
            Show(); break;
        case "show": Show(); break;
        case "set":
            // Splits at the last space so titles may contain spaces: set Render scale 0.5 gives
            // the title Render scale and 0.5; at > 0 requires a title.
            var at = argument.LastIndexOf(' ');
            var slider = at > 0 ? Find(argument[..at])?.GetComponent<Slider>() : null;
            if (!slider || !float.TryParse(argument[(at + 1)..], NumberStyles.Float, CultureInfo.InvariantCulture, out var number)) { Console.WriteLine("Usage: set TITLE N, where TITLE is a slider's label"); break; }
            // A disabled slider is only printed; selection comes first, so the slider has focus
            // when onValueChanged runs.
            if (slider.interactable) { EventSystem.current.SetSelectedGameObject(slider.gameObject); slider.value = number; }
            Console.WriteLine(Row(slider.gameObject)); break;
        case "click":
            var button = Find(argument)?.GetComponent<Button>();
            if (!button) { Console.WriteLine("No button " + argument); break; }
            button.onClick.Invoke();
            // After the click, prints the text of the list's Lumaheim.Clipboard child.
            Console.WriteLine(Text(List().Find("Lumaheim.Clipboard"))); break;
        case "clip":
            // With no argument the clipboard is only read.
            if (argument != "") GUIUtility.systemCopyBuffer = argument;
            Console.WriteLine("clipboard: " + GUIUtility.systemCopyBuffer); break;
        case "dof":
            var accessibility = dialog.GetComponentInChildren<AccessibilitySettings>(true);
            // Only on turns it on; off, anything else or nothing turns it off.
            accessibility.m_depthOfFieldToggle.isOn = argument == "on";
            // The toggle raises no event here, so the handler is called directly.
            accessibility.OnDepthOfFieldChanged(); break;
        case "ok": dialog.ApplyAndClose(); break;
        case "back": dialog.OnBack(); break;
        case "world":
            if (!world) world = Prefabs.EnterWorld();
            Console.WriteLine("In a world: the game camera is ready."); break;
        case "render":
            if (!world) { Console.WriteLine("No world: type world."); break; }
            // Each render moves unscaled time on by a quarter second, so code timed by it sees
            // time pass.
            Time.unscaledTime += 0.25f;
            // BroadcastMessage reaches only the dialog's active, enabled behaviours.
            if (dialog) dialog.gameObject.BroadcastMessage("Update");
            var effect = world.GetComponent<DepthOfField>();
            var grading = world.GetComponent<ColorGradingComponent>();
            // The order matters: depth of field is updated first, then OnRenderImage copies it
            // into rendered, then grading records its model and gamma.
            world.GetComponent<CameraEffects>().UpdateDOF();
            if (effect.isActiveAndEnabled) effect.OnRenderImage();
            grading.Prepare();
            Console.WriteLine("depth of field: " + (effect.isActiveAndEnabled ? Dof(effect.rendered) : "off"));
            // With the default master curve, which is the identity, the two samples print 0.25 and
            // 0.75.
            var basic = grading.preparedModel.settings.basic; var curve = grading.preparedModel.settings.curves.master;
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "colour grading: exposure {0:0.##}, temperature {1:0.##}, tint {2:0.##}, contrast {3:0.##}, saturation {4:0.##}, curve at 0.25 {5:0.###}, at 0.75 {6:0.###}, gamma {7:0.###}",
                basic.postExposure, basic.temperature, basic.tint, basic.contrast, basic.saturation, curve.Evaluate(0.25f), curve.Evaluate(0.75f), grading.preparedGamma.x));
            // The live fields after the frame print next to the copy taken during it, so a change
            // made between the two shows as a difference.
            Console.WriteLine("after the frame: " + Dof(effect)); break;
        case "": break;
        default: Console.WriteLine("Commands: open, show, set TITLE N, click TEXT, clip [TEXT], dof on|off, ok, back, world, render, quit"); break;
    }
}
// Destroy acts at once here, sending OnDisable and OnDestroy to the plug-in before the program
// ends.
UnityEngine.Object.Destroy(host);
