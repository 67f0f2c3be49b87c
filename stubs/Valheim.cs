// Stand-in for Valheim's own classes that Lumaheim patches or reads, and for the game's two prefabs that its host needs:
// the Settings dialog (Prefabs.OpenSettings) and the game camera of a world (Prefabs.EnterWorld). Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using GUIFramework;
using TMPro;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Valheim.SettingsGui;

namespace GUIFramework
{
    public class GuiButton : Button { }
}

namespace Valheim.SettingsGui
{
    public class GraphicsSettings : MonoBehaviour
    {
        public GameObject m_qualitySliderPrefab;
        public GuiButton m_testResolutionButton;
        public List<Slider> m_dynamicQualitySliders = new();

        public void Initialize()
        {
            foreach (var title in new[] { "Vegetation", "Level of detail" })
            {
                var row = Instantiate(m_qualitySliderPrefab, m_qualitySliderPrefab.transform.parent, false);
                row.transform.Find("Label").GetComponent<TMP_Text>().text = title;
                row.SetActive(true); m_dynamicQualitySliders.Add(row.GetComponent<Slider>());
            }
        }

        public void UpdateNavigation()
        {
            var sliders = m_dynamicQualitySliders;
            for (int i = 0; i < sliders.Count; i++)
            {
                var navigation = sliders[i].navigation;
                navigation.mode = Navigation.Mode.Explicit;
                navigation.selectOnUp = i == 0 ? m_testResolutionButton : sliders[i - 1];
                navigation.selectOnDown = i + 1 < sliders.Count ? sliders[i + 1] : null;
                sliders[i].navigation = navigation;
            }
        }
    }

    public class AccessibilitySettings : MonoBehaviour
    {
        public Toggle m_depthOfFieldToggle;
        public void Initialize() => m_depthOfFieldToggle.isOn = Settings.DepthOfFieldSetting;
        public void OnDepthOfFieldChanged() { }
    }
}

public class Settings : MonoBehaviour
{
    public static bool DepthOfFieldSetting = true;

    public void ApplyAndClose()
    {
        DepthOfFieldSetting = GetComponentInChildren<AccessibilitySettings>(true).m_depthOfFieldToggle.isOn;
        if (GameCamera.instance) GameCamera.instance.GetComponent<DepthOfField>().enabled = DepthOfFieldSetting;
        Destroy(gameObject);
    }

    public void OnBack() => Destroy(gameObject);
    private void OnDestroy() { }
}

public class SettingsTooltip : MonoBehaviour
{
    public string title, text;
    public void SetTexts(string title, string text) { this.title = title; this.text = text; }
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    private void Awake() => instance = this;
    private void OnDestroy() => instance = null;
}

public class CameraEffects : MonoBehaviour
{
    public bool m_dofAutoFocus;
    public float lookDistance = 30f;

    public void UpdateDOF() { if (m_dofAutoFocus) GetComponent<DepthOfField>().focalLength = lookDistance; }
}

public static class Prefabs
{
    private static GameObject Child(Component parent, string name, params Type[] types)
    {
        var child = new GameObject(name, types.Prepend(typeof(RectTransform)).ToArray());
        child.transform.SetParent(parent.transform);
        return child;
    }

    private static TMP_Text Text(Component parent, string name, string text)
    {
        var label = Child(parent, name, typeof(TMP_Text)).GetComponent<TMP_Text>();
        label.text = text;
        return label;
    }

    public static GameObject OpenSettings()
    {
        var settings = new GameObject("Settings", typeof(RectTransform), typeof(Settings)).GetComponent<Settings>();
        var graphics = Child(settings, "Graphics", typeof(GraphicsSettings)).GetComponent<GraphicsSettings>();
        var list = Child(graphics, "List").transform;
        graphics.m_testResolutionButton = Child(list, "TestResolution", typeof(GuiButton)).GetComponent<GuiButton>();
        Text(graphics.m_testResolutionButton, "Text", "Test resolution");
        var template = graphics.m_qualitySliderPrefab = Child(list, "QualitySlider", typeof(Slider), typeof(SettingsTooltip));
        template.SetActive(false);
        Text(template.transform, "Label", "Quality");
        var info = Child(template.transform, "Info").transform;
        Text(info, "Value", "High");
        Child(info, "Warning");
        var accessibility = Child(settings, "Accessibility", typeof(AccessibilitySettings)).GetComponent<AccessibilitySettings>();
        accessibility.m_depthOfFieldToggle = Child(accessibility, "DepthOfField", typeof(Toggle)).GetComponent<Toggle>();
        graphics.Initialize(); accessibility.Initialize(); graphics.UpdateNavigation();
        return settings.gameObject;
    }

    public static GameObject EnterWorld()
    {
        var camera = new GameObject("Main Camera", typeof(Camera), typeof(GameCamera), typeof(CameraEffects), typeof(DepthOfField), typeof(ColorGradingComponent));
        camera.GetComponent<DepthOfField>().enabled = Settings.DepthOfFieldSetting;
        camera.GetComponent<ColorGradingComponent>().Init(new PostProcessingContext { camera = camera.GetComponent<Camera>() }, new ColorGradingModel());
        return camera;
    }
}
