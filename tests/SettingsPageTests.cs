/*
 * Uses the plug-in's Graphics page as a player would, through the stub dialog. Covered are loading
 * from a config file, the rows added to the game's list, slider previews, copying and pasting
 * codes, reset, and OK, Back and close. The depth-of-field status text and keyboard navigation are
 * covered too. Each test starts from GameTest's fresh config directory and empty log.
 */
using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Lumaheim.Tests;

public sealed class SettingsPageTests : GameTest
{
    [Fact]
    public void LoadStartsFromTheSavedValuesInRangeAndPatchesTheGame()
    {
        // The config is written before loading, with an out-of-range gamma and a NaN exposure, so
        // loading must sanitize them.
        File.WriteAllText(Path.Combine(Paths.ConfigPath, "com.tordeno.lumaheim.cfg"), "[Video]\nGamma = 9\nExposure = NaN\nDofMode = 2\n");
        Load();
        Assert.Equal((2.5f, 0f, 2), (Current.Gamma, Current.Exposure, Current.DofMode));
        Assert.Contains("Lumaheim 0.2.0: native Graphics controls ready.", Log.ToString());
        Assert.True(Harmony.HasAnyPatches(Plugin.Id));
    }

    [Fact]
    public void LoadWithoutAGraphicsDeviceDoesNothing()
    {
        // With no graphics device, the plug-in must neither patch the game nor log anything.
        SystemInfo.graphicsDeviceType = UnityEngine.Rendering.GraphicsDeviceType.Null;
        Load();
        Assert.False(Harmony.HasAnyPatches(Plugin.Id));
        Assert.Equal("", Log.ToString());
    }

    [Fact]
    public void OpeningSettingsAddsThePageAfterTheTemplateAndItsSlidersFirst()
    {
        Load(); Open();
        var list = Tab.m_qualitySliderPrefab.transform.parent;
        // Reads the first word of each active row. The inactive template is skipped.
        var rows = Enumerable.Range(0, list.childCount).Select(list.GetChild).Where(row => row.gameObject.activeSelf).Select(row => Shown(row).Split(' ', '\n')[0]);
        // The plug-in's rows sit between Test resolution and the game's Vegetation and Level of
        // detail rows.
        Assert.Equal("Test Lumaheim Tune Share Copy Paste Copy Gamma Exposure Contrast Saturation Warmth Tint Shadow Highlight Depth Enter DOF Focus Focus Blur Foreground DOF Reset Vegetation Level", string.Join(" ", rows));
        // The plug-in's sliders come first in the dynamic slider list, ahead of the game's two.
        Assert.Equal("Gamma Exposure Contrast Saturation Warmth Tint Shadow Highlight DOF Focus Focus Blur Foreground DOF Vegetation Level", string.Join(" ", Tab.m_dynamicQualitySliders.Select(slider => Shown(slider).Split(' ')[0])));
    }

    [Fact]
    public void ATabWithoutItsTemplatesGetsNoPageAndAnError()
    {
        Load(); Open();
        // Removes the page and the test-resolution template, then runs Initialize again. The page
        // must not come back, and the error is logged instead of being thrown.
        Object.Destroy(Tab.GetComponent<GraphicsPage>());
        Tab.m_testResolutionButton = null;
        Tab.Initialize();
        Assert.False(Tab.GetComponent<GraphicsPage>());
        Assert.Contains("[Error: Lumaheim] System.InvalidOperationException: Lumaheim: native graphics templates unavailable.", Log.ToString());
    }

    [Fact]
    public void MovingASliderPreviewsAndShowsItsValue()
    {
        Load(); Open();
        // Shown formats: gamma 150 as 1.50, exposure 50 as +0.50 EV, contrast 120 as 120%, mode 2
        // as Manual, foreground 1 as Off and quality 4 as High res.
        Assert.Equal(new[] { "1.50", "+0.50 EV", "120%", "+20", "Manual", "120 m", "Off", "High res" }, new[] {
            Set("Gamma", 150), Set("Exposure", 50), Set("Contrast", 120), Set("Warmth", 20),
            Set("DOF mode", 2), Set("Focus distance", 120), Set("Foreground blur", 1), Set("DOF quality", 4) });
        // Gamma, exposure and contrast are stored as slider value / 100; the other values are
        // stored as set.
        Assert.Equal((1.5f, 0.5f, 1.2f, 20f, 2, 120f, 1, 4), (Current.Gamma, Current.Exposure, Current.Contrast, Current.Warmth,
            Current.DofMode, Current.FocusDistance, Current.Foreground, Current.Quality));
    }

    [Fact]
    public void ACopiedCodePastesBackAndAnythingElseIsRefused()
    {
        Load(); Open(); Set("Gamma", 150); Set("Shadow detail", 40);
        Assert.Equal("Settings code copied. Paste it into your forum post.", Click("Copy settings code"));
        var code = GUIUtility.systemCopyBuffer;
        // The code goes to the system clipboard and starts with the format prefix and gamma 1.5.
        Assert.StartsWith("LUMA2:1.5;", code);
        Set("Gamma", 100); Set("Shadow detail", 0);
        Click("Paste settings code");
        Assert.Equal(("1.50", "+40", 1.5f), (Value("Gamma"), Value("Shadow detail"), Current.Gamma));
        // An unknown prefix, free text and an empty clipboard are all refused, and the values
        // still encode to the copied code.
        foreach (var wrong in new[] { "LUMA3:1", "hello", "" })
        {
            GUIUtility.systemCopyBuffer = wrong;
            Assert.Equal("Invalid or unsupported Lumaheim code. Nothing changed.", Click("Paste settings code"));
            Assert.Equal(code, SettingsCode.Encode(Current));
        }
    }

    [Fact]
    public void ResetPreviewsTheDefaults()
    {
        Load(); Open(); Set("Gamma", 150); Set("DOF mode", 2);
        Click("Reset Lumaheim");
        Assert.Equal(VideoValues.Default, Current);
        Assert.Equal(("1.00", "Game"), (Value("Gamma"), Value("DOF mode")));
    }

    [Fact]
    public void OkSavesForTheNextLoadAndBackOrClosingRestores()
    {
        Load(); Open(); Set("Gamma", 150);
        Dialog.ApplyAndClose();
        Assert.Contains("Gamma = 1.5", File.ReadAllText(Path.Combine(Paths.ConfigPath, "com.tordeno.lumaheim.cfg")));
        // Removing and re-adding the plug-in reloads the values saved by OK.
        Object.Destroy(Host.GetComponent<Plugin>()); Load(); Open();
        Assert.Equal("1.50", Value("Gamma"));
        // Back and a plain destroy both drop the preview of 2 and return to the saved 1.5.
        Set("Gamma", 200); Dialog.OnBack();
        Assert.Equal(1.5f, Current.Gamma);
        Open(); Set("Gamma", 200); Object.Destroy(Dialog.gameObject);
        Assert.Equal(1.5f, Current.Gamma);
    }

    [Fact]
    public void DofStatusAndSlidersFollowTheToggleAndTheGame()
    {
        Settings.DepthOfFieldSetting = false;
        Load(); Open();
        // With no camera yet, the status asks the player to enter a world.
        Assert.StartsWith("Enter a world", Text("Lumaheim.DOF"));
        World = Prefabs.EnterWorld(); Frame();
        // With a world and the game's DOF off, one frame shows the off status and disables the
        // mode slider.
        Assert.StartsWith("Depth of Field is OFF or unavailable", Text("Lumaheim.DOF"));
        Assert.False(Slider("DOF mode").interactable);
        var accessibility = Dialog.GetComponentInChildren<Valheim.SettingsGui.AccessibilitySettings>(true);
        // The status changes as soon as the toggle handler runs, before OK stores the setting.
        accessibility.m_depthOfFieldToggle.isOn = true; accessibility.OnDepthOfFieldChanged();
        Assert.StartsWith("Depth of Field is ON in Accessibility.\nClick OK", Text("Lumaheim.DOF"));
        Dialog.ApplyAndClose(); Open();
        Assert.StartsWith("Game mode", Text("Lumaheim.DOF"));
        // In game mode only the mode slider is enabled. Automatic mode enables focus range, and
        // manual mode also enables focus distance, shown at the default 50 m.
        Assert.Equal((true, false), (Slider("DOF mode").interactable, Slider("Focus range").interactable));
        Set("DOF mode", 1);
        Assert.StartsWith("DOF active: Automatic focus.", Text("Lumaheim.DOF"));
        Assert.Equal((true, false), (Slider("Focus range").interactable, Slider("Focus distance").interactable));
        Set("DOF mode", 2);
        Assert.StartsWith("DOF active: Manual focus at 50 m.", Text("Lumaheim.DOF"));
        Assert.True(Slider("Focus distance").interactable);
    }

    [Fact]
    public void NavigationRunsThroughTheEnabledControlsAndFocusLeavesADisabledSlider()
    {
        // An EventSystem is needed so that a control can be selected.
        var events = new GameObject("EventSystem").AddComponent<EventSystem>();
        Load(); Open(); World = Prefabs.EnterWorld(); Frame(); Set("DOF mode", 2);
        var chain = new System.Collections.Generic.List<string>();
        // Follows selectOnDown from Test resolution until it reaches null.
        for (Selectable next = Tab.m_testResolutionButton; next; next = next.navigation.selectOnDown) chain.Add(Shown(next));
        Assert.Equal("Test resolution > Copy settings code > Paste settings code > Gamma > Exposure > Contrast > Saturation > Warmth > Tint > "
            + "Shadow detail > Highlight detail > DOF mode > Focus distance > Focus range > Blur strength > Foreground blur > DOF quality > "
            + "Reset Lumaheim > Vegetation > Level of detail", string.Join(" > ", chain));
        // Vegetation, the second-last dynamic slider, leads up to Reset Lumaheim.
        Assert.Equal("Reset Lumaheim", Shown(Tab.m_dynamicQualitySliders[^2].navigation.selectOnUp));
        // Three steps up from Gamma go through Paste and Copy to Test resolution.
        Assert.Same(Tab.m_testResolutionButton, Slider("Gamma").navigation.selectOnUp.navigation.selectOnUp.navigation.selectOnUp);
        events.SetSelectedGameObject(Slider("Focus distance").gameObject);
        Set("DOF mode", 1);
        // Once automatic mode disables Focus distance, the selection moves to Reset Lumaheim.
        Assert.Equal("Reset Lumaheim", Shown(events.currentSelectedGameObject.transform));
        Object.Destroy(events.gameObject);
    }
}
