/*
 * Checks what the plug-in changes at render time on the world camera. Each check compares what a
 * pass used (rendered, preparedModel, preparedGamma) with what the game's own components still
 * hold. Enter loads the plug-in, then creates the world, then opens the dialog, so the camera
 * already exists when sliders move.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityStandardAssets.ImageEffects;
using Xunit;

namespace Lumaheim.Tests;

public sealed class RenderTests : GameTest
{
    private ColorGradingComponent Grading => World.GetComponent<ColorGradingComponent>();
    private DepthOfField Effect => World.GetComponent<DepthOfField>();
    /// <summary>
    /// UpdateDOF runs first, so in auto-focus mode the game's focal length is set before the image
    /// pass records what it used.
    /// </summary>
    private void Render() { World.GetComponent<CameraEffects>().UpdateDOF(); Effect.OnRenderImage(); Grading.Prepare(); }
    private void Enter() { Load(); World = Prefabs.EnterWorld(); Open(); }

    [Fact]
    public void ColourGradingComposesTheGameGradingWithTheValuesForTheFrameOnly()
    {
        Enter();
        var game = Grading.model;
        Set("Gamma", 200); Set("Exposure", 50); Set("Warmth", 20); Set("Contrast", 120); Set("Shadow detail", 100);
        Render();
        var used = Grading.preparedModel.settings;
        Assert.NotSame(game, Grading.preparedModel);
        // Gamma 200 gives a prepared gamma of 0.5. Exposure 50 becomes +0.5 EV and contrast 120
        // becomes 1.2.
        Assert.Equal((0.5f, 20f, 1.2f, 0.5f), (used.basic.postExposure, used.basic.temperature, used.basic.contrast, Grading.preparedGamma.x));
        // With Shadow detail 100, input 0.25 gives 0.25 + 0.9 × 0.25 × 0.25 = 0.30625, checked to
        // three decimals.
        Assert.Equal(0.25f + 0.9f * 0.25f * 0.25f, used.curves.master.Evaluate(0.25f), 3);
        // The game's model and the static gamma stay as they were, so the values apply to the
        // prepared frame only.
        Assert.Same(game, Grading.model);
        Assert.Equal(1f, ColorGradingComponent.GetGammaValue().x);
    }

    [Fact]
    public void NeutralValuesLeaveTheGameModelAndChangesRecompose()
    {
        Enter();
        var game = Grading.model;
        Render();
        // With all values neutral nothing is composed, and the game's own model is used.
        Assert.Same(game, Grading.preparedModel);
        Set("Exposure", 50); Render();
        var composed = Grading.preparedModel;
        // The edit in the composed copy survives a render, so nothing is recomposed while the
        // values and the game model stay the same.
        composed.settings.basic.postExposure = 9f; Render();
        Assert.Equal(9f, composed.settings.basic.postExposure);
        // OnValidate on the game model forces a new composition, which puts back the slider's 0.5.
        game.OnValidate(); Render();
        Assert.Equal(0.5f, composed.settings.basic.postExposure);
        game.settings.basic.postExposure = 1f; Render();
        // The game's exposure of 1 plus the slider's 0.5 gives 1.5, and Exposure 100 then gives 2
        // in the same composed object.
        Assert.Equal(1.5f, composed.settings.basic.postExposure);
        Set("Exposure", 100); Render();
        Assert.Equal(2f, composed.settings.basic.postExposure);
    }

    [Fact]
    public void DisablingTheComponentReleasesTheBakedTable()
    {
        Enter(); Set("Gamma", 150); Render();
        var table = Grading.preparedModel.bakedLut;
        // The table is a Unity object, so it tests true while alive and false once destroyed along
        // with the component.
        Assert.True(table);
        Object.Destroy(Grading);
        Assert.False(table);
    }

    [Fact]
    public void DepthOfFieldFollowsTheModeForTheFrameOnly()
    {
        Enter(); Frame();
        Render();
        // In game mode the game's focal length 10 and medium sample count pass through.
        Assert.Equal((10f, DepthOfField.BlurSampleCount.Medium), (Effect.rendered.focalLength, Effect.rendered.blurSampleCount));
        Set("DOF mode", 1); Render();
        // Mode 1 renders with focal length 30, which is CameraEffects.lookDistance, while the
        // game's own auto-focus flag stays false.
        Assert.Equal((30f, false), (Effect.rendered.focalLength, World.GetComponent<CameraEffects>().m_dofAutoFocus));
        Set("DOF mode", 2); Set("Focus distance", 120); Set("Focus range", 50); Set("Blur strength", 200); Set("Foreground blur", 2); Set("DOF quality", 1);
        Render();
        var used = Effect.rendered;
        // Focus distance 120 gives 120, focus range 50 gives 0.5, and Blur strength 200 with the
        // game's 2 gives 4. Foreground blur 2 turns on near blur, and quality 1 gives Low without
        // high resolution.
        Assert.Equal((120f, 0.5f, 4f, true, DepthOfField.BlurSampleCount.Low, false), (used.focalLength, used.focalSize, used.maxBlurSize, used.nearBlur, used.blurSampleCount, used.highResolution));
        // The component's own fields keep the game's values.
        Assert.Equal((30f, 0.05f, 2f, false, DepthOfField.BlurSampleCount.Medium), (Effect.focalLength, Effect.focalSize, Effect.maxBlurSize, Effect.nearBlur, Effect.blurSampleCount));
    }

    [Fact]
    public void UnloadRemovesThePatchesReleasesTheTableAndDropsThePreview()
    {
        Enter(); Set("Gamma", 150); Set("DOF mode", 2); Render();
        var game = Grading.model; var table = Grading.preparedModel.bakedLut;
        // Destroying the host unloads the plug-in.
        Object.Destroy(Host);
        Assert.False(Harmony.HasAnyPatches(Plugin.Id));
        Assert.False(table);
        Assert.Equal(1f, Plugin.Session.Current.Gamma);
        Render();
        // After unloading, a render uses the game's own focal length, gamma and model again.
        Assert.Equal((10f, 1f), (Effect.rendered.focalLength, Grading.preparedGamma.x));
        Assert.Same(game, Grading.preparedModel);
    }
}
