/*
 * Adds a block of extra video controls to the native Graphics settings tab by cloning the tab's
 * own slider row, heading label and button, and keeps them in step with Plugin.Session. Harmony
 * postfixes attach the page after GraphicsSettings.Initialize, re-splice keyboard and gamepad
 * navigation after UpdateNavigation, and pass in the Accessibility depth-of-field toggle. Each
 * slider edit, paste or reset previews a whole VideoValues through the session, and Refresh then
 * rewrites every slider and value label from Session.Current, so the session holds the real state.
 * Every cloned object is tracked so Cleanup can remove it and restore the list's
 * ContentSizeFitter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GUIFramework;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Valheim.SettingsGui;
using UnityStandardAssets.ImageEffects;

namespace Lumaheim;

public sealed class GraphicsPage : MonoBehaviour
{
    /// <summary>
    /// Indexed by setting number, which is also the position in VideoValues.ToArray(); Hints, the
    /// min and max arrays in Build, and the sliders and values lists all share this indexing.
    /// </summary>
    private static readonly string[] Titles = {
        "Gamma",
        "Exposure",
        "Contrast",
        "Saturation",
        "Warmth",
        "Tint",
        "DOF mode",
        "Focus distance",
        "Focus range",
        "Blur strength",
        "Foreground blur",
        "DOF quality",
        "Shadow detail",
        "Highlight detail"
    };

    // DisplayOrder is a permutation of the settings above.
    // Top controls: global visual comfort. Lower controls: optional DOF.
    private static readonly int[] DisplayOrder = {
        0,  // Gamma
        1,  // Exposure
        2,  // Contrast
        3,  // Saturation
        4,  // Warmth
        5,  // Tint
        12, // Shadow detail
        13, // Highlight detail
        6,  // DOF mode
        7,  // Focus distance
        8,  // Focus range
        9,  // Blur strength
        10, // Foreground blur
        11  // DOF quality
    };

    /// <summary>
    /// Tooltip bodies in the same setting-number order as Titles, so both arrays must keep the same
    /// length and order.
    /// </summary>
    private static readonly string[] Hints = {
        "Brighten shadows and midtones. Default: 1.00",
        "Overall brightness in stops. +1 doubles exposure. Default: 0.00 EV",
        "Difference between light and dark. Default: 100%",
        "Colour intensity. 0% is monochrome. Default: 100%",
        "Cool blue to warm yellow. 0 preserves the current environment colour balance.",
        "Green to magenta correction. 0 preserves the current environment tint.",
        "Game leaves depth of field unchanged. Automatic uses native autofocus. Manual uses a fixed distance. Enable Depth of Field in Settings > Accessibility first.",
        "Manual focus distance from the camera, in metres. Only used in Manual mode.",
        "Width of the focused region in the game's effect units, not metres. Wider keeps more scenery sharp.",
        "Maximum blur relative to the game's camera setting. 100% preserves its blur radius; capped for the beta.",
        "Game preserves the camera's foreground blur. Off keeps near scenery free of foreground blur.",
        "Game preserves quality. High resolution costs more GPU time. Rendering backend is unchanged.",
        "Lift dark tones with positive values; deepen them with negative values. 0 is unchanged. Does not recover clipped detail.",
        "Soften bright tones with positive values; brighten them with negative values. 0 is unchanged. Does not recover clipped detail."
    };

    /// <summary>
    /// Every object cloned through Clone, including headings and status labels, so Cleanup can
    /// destroy them all.
    /// </summary>
    private readonly List<GameObject> created = new();
    /// <summary>
    /// Indexed by setting number rather than display position; Build fills it with nulls first so
    /// rows can be stored out of order.
    /// </summary>
    private readonly List<Slider> sliders = new();
    private readonly List<TMP_Text> values = new();
    /// <summary>
    /// The share buttons plus the reset button; RebuildNavigation and IsOwnControl use it to
    /// recognise this page's controls.
    /// </summary>
    private readonly List<Button> actions = new();
    /// <summary>
    /// The native dynamic slider list our sliders were inserted into, kept so Cleanup can take them
    /// out again.
    /// </summary>
    private List<Slider> navigationSliders;
    private Button reset;
    /// <summary>
    /// The native selectables just above and below this block, which the navigation chain links
    /// back to.
    /// </summary>
    private Selectable beforeControls, afterControls;
    private TMP_Text status, dofStatus;
    private Toggle accessibilityDof;
    /// <summary>
    /// Unscaled time at which Update next refreshes the DOF status, giving a 0.2 second throttle.
    /// </summary>
    private float nextDofStatus;
    /// <summary>
    /// True while Refresh writes slider values, so value-change listeners ignore those writes.
    /// </summary>
    private bool updating;
    private ContentSizeFitter listFitter;
    /// <summary>
    /// Whether Build added the fitter itself (and must destroy it), plus the enabled state to
    /// restore.
    /// </summary>
    private bool ownsListFitter, previousFitterEnabled;
    private ContentSizeFitter.FitMode previousVerticalFit;

    /// <summary>
    /// Returns the page already on the tab if there is one, so repeated Initialize calls do not
    /// build a second block. If Build throws, the partial rows are removed and the component
    /// destroyed before the exception is rethrown to the caller.
    /// </summary>
    public static GraphicsPage Attach(GraphicsSettings tab, GameObject template, Button buttonTemplate, List<Slider> nativeSliders)
    {
        var existing = tab.GetComponent<GraphicsPage>();
        if (existing) return existing;
        var page = tab.gameObject.AddComponent<GraphicsPage>();
        try { page.Build(template, buttonTemplate, nativeSliders); }
        catch { page.Cleanup(); Destroy(page); throw; }
        return page;
    }

    /// <summary>
    /// Clones start inactive so they do not appear before they are configured, and are placed at
    /// the given sibling index in the list.
    /// </summary>
    private GameObject Clone(GameObject template, Transform parent, int index, string name)
    {
        var clone = Instantiate(template, parent, false);
        created.Add(clone);
        clone.name = name;
        clone.SetActive(false);
        clone.transform.SetSiblingIndex(index);
        return clone;
    }

    /// <summary>
    /// Inserts all rows directly after the template in its parent list, in this order: title,
    /// intro, share heading, two share buttons, clipboard status, the colour sliders, the DOF
    /// heading and status, the DOF sliders, then the reset button.
    /// </summary>
    private void Build(GameObject template, Button buttonTemplate, List<Slider> nativeSliders)
    {
        if (!template || !buttonTemplate || nativeSliders == null) throw new InvalidOperationException("Lumaheim: native graphics templates unavailable.");
        navigationSliders = nativeSliders;
        Plugin.Session.Begin();
        var list = template.transform.parent;
        // Each added row takes the next sibling index, so rows keep their insertion order below
        // the template.
        int next = template.transform.GetSiblingIndex() + 1;
        listFitter = list.GetComponent<ContentSizeFitter>();
        // Forces the list to size to its preferred height, remembering the earlier fit mode and
        // enabled state so Cleanup can restore them.
        ownsListFitter = !listFitter;
        if (ownsListFitter) listFitter = list.gameObject.AddComponent<ContentSizeFitter>();
        previousVerticalFit = listFitter.verticalFit;
        previousFitterEnabled = listFitter.enabled;
        listFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        listFitter.enabled = true;
        var heading = template.transform.Find("Label").GetComponent<TMP_Text>();
        AddText(heading, list, next++, "Lumaheim", 26f, heading.fontSize + 2f);
        AddText(heading, list, next++, "Tune your view. Preview live; OK saves, Back restores.", 22f, heading.fontSize);

        AddText(heading, list, next++, "Share settings", 26f, heading.fontSize);
        AddAction(buttonTemplate, list, next++, "Copy settings code", CopyCode);
        AddAction(buttonTemplate, list, next++, "Paste settings code", PasteCode);
        AddText(heading, list, next++, "Clipboard status", 60f, heading.fontSize);
        // created[^1] is the label AddText just cloned, kept so CopyCode and PasteCode can write
        // messages into it.
        status = created[^1].GetComponent<TMP_Text>();
        status.text = "Copy your current settings to share. Copy a received code, then choose Paste settings code here.";

        // VideoValues order is unchanged; DisplayOrder only changes the visible order.
        float[] min = { 50f, -200f, 50f, 0f, -100f, -100f, 0f, 1f, 1f, 10f, 0f, 0f, -100f, -100f };
        // Limits are in slider units, which are the stored value times Scale(setting): gamma
        // 50..250 means 0.50..2.50, while focus distance 1..1000 is metres with no scaling.
        float[] max = { 250f, 200f, 150f, 200f, 100f, 100f, 2f, 1000f, 200f, 400f, 2f, 4f, 100f, 100f };
        for (int i = 0; i < Titles.Length; i++) { sliders.Add(null); values.Add(null); }
        foreach (int setting in DisplayOrder)
        {
            // Setting 6 is the first DOF row in DisplayOrder, so the DOF heading and its status
            // label land just above it.
            if (setting == 6) { AddText(heading, list, next++, "Depth of field", 26f, heading.fontSize); AddText(heading, list, next++, "DOF status", 66f, heading.fontSize); dofStatus = created[^1].GetComponent<TMP_Text>(); }
            int captured = setting;
            var row = Clone(template, list, next++, "Lumaheim." + Titles[setting]);
            var slider = row.GetComponent<Slider>();
            // A fresh event drops any listeners copied from the native template, so moving this
            // slider only runs Changed.
            slider.onValueChanged = new Slider.SliderEvent();
            // Whole numbers keep scaled values on 0.01 steps, for example gamma slider 125 gives
            // 1.25.
            slider.wholeNumbers = true;
            slider.minValue = min[setting]; slider.maxValue = max[setting];
            slider.interactable = true;
            var navigation = slider.navigation;
            // Explicit mode with empty targets until RebuildNavigation wires the chain.
            navigation.mode = Navigation.Mode.Explicit;
            slider.navigation = navigation;
            row.transform.Find("Label").GetComponent<TMP_Text>().text = Titles[setting];
            var info = row.transform.Find("Info");
            var value = info.Find("Value").GetComponent<TMP_Text>();
            // The native warning icon is hidden on these rows.
            info.Find("Warning").gameObject.SetActive(false);
            foreach (var tip in row.GetComponentsInChildren<SettingsTooltip>(true)) tip.SetTexts(Titles[setting], Hints[setting]);
            sliders[setting] = slider; values[setting] = value;
            slider.onValueChanged.AddListener(_ => { if (!updating) Changed(captured); });
            row.SetActive(true);
        }

        // The reset button is cloned from the same native button and added to actions, but
        // RebuildNavigation always places it last.
        var resetObject = Clone(buttonTemplate.gameObject, list, next++, "Lumaheim.Reset");
        reset = resetObject.GetComponent<Button>();
        reset.onClick = new Button.ButtonClickedEvent();
        reset.interactable = true;
        foreach (var text in resetObject.GetComponentsInChildren<TMP_Text>(true)) text.text = "Reset Lumaheim";
        foreach (var tip in resetObject.GetComponentsInChildren<SettingsTooltip>(true)) tip.SetTexts("Reset Lumaheim", "Restore neutral colour settings and Game depth of field. OK saves; Back cancels.");
        var resetLayout = resetObject.GetComponent<LayoutElement>() ?? resetObject.AddComponent<LayoutElement>();
        resetLayout.minHeight = resetLayout.preferredHeight = 36f;
        var resetRect = (RectTransform)resetObject.transform;
        resetRect.anchorMin = resetRect.anchorMax = Vector2.zero; resetRect.sizeDelta = new Vector2(300f, 36f);
        reset.onClick.AddListener(ResetValues); resetObject.SetActive(true); actions.Add(reset);
        // Do this last: native height probing must not see rows that can still
        // fail.
        var ours = new List<Slider>();
        foreach (int setting in DisplayOrder) ours.Add(sliders[setting]);
        // Our sliders go to the front of the native list, and only after every row has been built
        // without throwing.
        nativeSliders.InsertRange(0, ours);
        var settings = GetComponentInParent<Settings>();
        // Reads the Accessibility page's private depth-of-field toggle by reflection; if it is
        // missing, AccessibilityInitializePatch can still supply it later.
        if (settings) { var accessibility = settings.GetComponentInChildren<AccessibilitySettings>(true); if (accessibility) accessibilityDof = AccessTools.Field(typeof(AccessibilitySettings), "m_depthOfFieldToggle").GetValue(accessibility) as Toggle; }
        Refresh();
        // Queues a layout pass so the list height takes in the new rows.
        LayoutRebuilder.MarkLayoutForRebuild((RectTransform)list);
    }

    private void AddText(TMP_Text template, Transform parent, int index, string text, float height, float size)
    {
        // The object name uses the first word of the text, for example "Lumaheim.Share" for "Share
        // settings".
        var copy = Clone(template.gameObject, parent, index, "Lumaheim." + text.Split(' ')[0]);
        var label = copy.GetComponent<TMP_Text>();
        label.text = text; label.fontSize = size; label.enableAutoSizing = false;
        label.alignment = TextAlignmentOptions.Left; label.raycastTarget = false;
        var fitter = copy.GetComponent<ContentSizeFitter>();
        // A cloned fitter is disabled so the fixed height set below through LayoutElement decides
        // the row size.
        if (fitter) fitter.enabled = false;
        var rect = (RectTransform)copy.transform;
        rect.anchorMin = rect.anchorMax = Vector2.zero; rect.pivot = new Vector2(0f, .5f); rect.sizeDelta = new Vector2(540f, height);
        var layout = copy.GetComponent<LayoutElement>() ?? copy.AddComponent<LayoutElement>();
        layout.minHeight = layout.preferredHeight = height;
        copy.SetActive(true);
    }

    private void AddAction(Button template, Transform parent, int index, string title, UnityAction action)
    {
        var copy = Clone(template.gameObject, parent, index, "Lumaheim." + title);
        var button = copy.GetComponent<Button>();
        button.onClick = new Button.ButtonClickedEvent();
        button.onClick.AddListener(action); button.interactable = true;
        foreach (var text in copy.GetComponentsInChildren<TMP_Text>(true)) text.text = title;
        foreach (var tip in copy.GetComponentsInChildren<SettingsTooltip>(true)) tip.SetTexts(title, "Share visual settings using your clipboard. Pasted values preview only; OK saves, Back restores.");
        var rect = (RectTransform)copy.transform;
        rect.anchorMin = rect.anchorMax = Vector2.zero; rect.sizeDelta = new Vector2(300f, 36f);
        var layout = copy.GetComponent<LayoutElement>() ?? copy.AddComponent<LayoutElement>();
        layout.minHeight = layout.preferredHeight = 36f;
        actions.Add(button); copy.SetActive(true);
    }

    public void CopyCode()
    {
        // The status label reports the outcome; on failure the exception is logged through
        // Plugin.Report and the session is left unchanged.
        try { GUIUtility.systemCopyBuffer = SettingsCode.Encode(Plugin.Session.Current); status.text = "Settings code copied. Paste it into your forum post."; }
        catch (Exception exception) { status.text = "Clipboard unavailable. Your settings are unchanged."; Plugin.Report(exception); }
    }

    public void PasteCode()
    {
        try
        {
            // An undecodable clipboard code leaves the session untouched.
            if (!SettingsCode.TryDecode(GUIUtility.systemCopyBuffer, out var values)) { status.text = "Invalid or unsupported Lumaheim code. Nothing changed."; return; }
            // The pasted values are only previewed; they become saved only when Plugin.Save
            // commits the session.
            Plugin.Session.Preview(values); Refresh(); status.text = "Code previewed. OK saves; Back restores. Native DOF toggle unchanged.";
        }
        catch (Exception exception) { status.text = "Clipboard unavailable. Your settings are unchanged."; Plugin.Report(exception); }
    }

    /// <summary>
    /// Settings 0 to 3, 8 and 9 are stored as fractions and shown on the slider times 100; all
    /// others map one to one.
    /// </summary>
    private static float Scale(int i) => i < 4 || i == 8 || i == 9 ? 100f : 1f;
    private void Changed(int setting)
    {
        // Copies the whole current value set, replaces one entry with the slider value divided by
        // its scale (slider 150 for contrast gives 1.5), and previews the new set.
        var array = Plugin.Session.Current.ToArray();
        array[setting] = sliders[setting].value / Scale(setting);
        Plugin.Session.Preview(VideoValues.FromArray(array));
        Refresh();
    }

    public void ResetValues()
    {
        Plugin.Session.Preview(VideoValues.Default);
        Refresh();
    }

    private void Refresh()
    {
        updating = true;
        // Writes every slider without raising change events, then formats its value label from the
        // same array.
        var v = Plugin.Session.Current; var a = v.ToArray();
        for (int i = 0; i < sliders.Count; i++)
        {
            sliders[i].SetValueWithoutNotify(a[i] * Scale(i));
            // Mode, foreground and quality values are used as indexes into fixed label arrays.
            if (i == 6) values[i].text = new[] { "Game", "Automatic", "Manual" }[v.DofMode];
            else if (i == 10) values[i].text = new[] { "Game", "Off", "On" }[v.Foreground];
            else if (i == 11) values[i].text = new[] { "Game", "Low", "Medium", "High", "High res" }[v.Quality];
            else if (i == 7) values[i].text = a[i].ToString("0", CultureInfo.InvariantCulture) + " m";
            else if (i == 0 || i == 8) values[i].text = a[i].ToString("0.00", CultureInfo.InvariantCulture);
            else if (i == 1) values[i].text = a[i].ToString("+0.00;-0.00;0.00", CultureInfo.InvariantCulture) + " EV";
            else if (i == 4 || i == 5 || i >= 12) values[i].text = a[i].ToString("+0;-0;0", CultureInfo.InvariantCulture);
            else values[i].text = (a[i] * 100f).ToString("0", CultureInfo.InvariantCulture) + "%";
        }
        // The DOF status is refreshed last because it can change which sliders are interactable.
        updating = false; RefreshDofStatus();
    }

    /// <summary>
    /// Called by the Accessibility patches whenever that page initialises or its toggle changes.
    /// </summary>
    internal void BindAccessibility(Toggle toggle) { accessibilityDof = toggle; RefreshDofStatus(); }

    private void OnEnable() => RefreshDofStatus();

    private void Update()
    {
        // Keep the visible native/Lumaheim state current while Settings is open.
        if (Time.unscaledTime < nextDofStatus) return;
        // Uses unscaled time so the status keeps updating even when game time is stopped.
        nextDofStatus = Time.unscaledTime + 0.2f;
        RefreshDofStatus();
    }

    private void RefreshDofStatus()
    {
        // Does nothing before Build has created the status label or if the plugin set up no
        // session.
        if (!dofStatus || Plugin.Session == null) return;
        var camera = GameCamera.instance;
        var effect = camera ? camera.GetComponent<DepthOfField>() : null;
        var values = Plugin.Session.Current;
        // While the session is open and the Accessibility toggle is known, its current state is
        // trusted even if it has not been applied yet; otherwise the live camera effect decides.
        bool preview = accessibilityDof && Plugin.Session.IsOpen;
        bool nativeEnabled = preview ? accessibilityDof.isOn : effect && effect.isActiveAndEnabled;
        // DOF controls also need a camera effect that is active in the hierarchy and RHalf render
        // texture support.
        bool supported = effect && effect.gameObject.activeInHierarchy && nativeEnabled && SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.RHalf);
        // Among settings 6 to 11, mode is enabled whenever DOF is supported, the rest only when
        // mode is not Game, and focus distance only in Manual mode.
        for (int i = 6; i < 12; i++) sliders[i].interactable = supported && (i == 6 || (values.DofMode != 0 && (i != 7 || values.DofMode == 2)));
        // Navigation is rebuilt so disabled sliders drop out of the chain.
        RebuildNavigation();
        if (!effect) dofStatus.text = "Enter a world to adjust gameplay depth of field.\nIts on/off toggle is in Settings > Accessibility.";
        else if (!supported) dofStatus.text = "Depth of Field is OFF or unavailable in Valheim.\nEnable Depth of Field in Settings > Accessibility. Saved slider values are retained.";
        else if (preview && !effect.isActiveAndEnabled) dofStatus.text = "Depth of Field is ON in Accessibility.\nClick OK to apply the native effect; adjustments are retained.";
        else if (values.DofMode == 0) dofStatus.text = "Game mode: custom DOF adjustments are inactive.\nSelect Automatic or Manual to preview the settings below.";
        else if (values.DofMode == 1) dofStatus.text = "DOF active: Automatic focus. Native transition speed.\nFocus distance below is used only in Manual mode.";
        else dofStatus.text = "DOF active: Manual focus at " + values.FocusDistance.ToString("0", CultureInfo.InvariantCulture) + " m.\nBlur is visible on scenery outside the focused region.";
    }

    public void ConnectReset()
    {
        // Returns when the reset button is missing or the slider lists were cleared by Cleanup.
        if (!reset || sliders.Count != Titles.Length) return;
        // Gamma is the first row and DOF quality the last in DisplayOrder, so their outer links
        // identify the neighbouring native controls.
        var before = sliders[0].navigation.selectOnUp;
        var after = sliders[11].navigation.selectOnDown;
        // Links pointing at our own controls are ignored, so repeated calls never treat the block
        // as its own neighbour.
        if (!IsOwnControl(before)) beforeControls = before;
        if (!IsOwnControl(after)) afterControls = after;
        RebuildNavigation();
    }

    private bool IsOwnControl(Selectable control) => control && (sliders.Contains(control as Slider) || actions.Contains(control as Button));

    private void RebuildNavigation()
    {
        if (!reset) return;
        var ordered = new List<Selectable>();
        // Chain order: share buttons, interactable sliders in display order, and reset at the end.
        foreach (var action in actions) if (action != reset) ordered.Add(action);
        foreach (int setting in DisplayOrder) if (sliders[setting].interactable) ordered.Add(sliders[setting]);
        ordered.Add(reset);
        for (int i = 0; i < ordered.Count; i++)
        {
            var nav = ordered[i].navigation;
            nav.mode = Navigation.Mode.Explicit;
            // The ends of the chain connect to the native neighbours; left and right are cleared.
            nav.selectOnUp = i == 0 ? beforeControls : ordered[i - 1];
            nav.selectOnDown = i == ordered.Count - 1 ? afterControls : ordered[i + 1];
            nav.selectOnLeft = nav.selectOnRight = null;
            ordered[i].navigation = nav;
        }
        // The native neighbours are pointed back at the ends of this chain, so moving up or down
        // crosses into and out of the block.
        if (beforeControls) { var nav = beforeControls.navigation; nav.selectOnDown = ordered[0]; beforeControls.navigation = nav; }
        if (afterControls) { var nav = afterControls.navigation; nav.selectOnUp = reset; afterControls.navigation = nav; }
        var selected = EventSystem.current;
        if (selected && selected.currentSelectedGameObject)
        {
            var focusedSlider = selected.currentSelectedGameObject.GetComponent<Slider>();
            // If the focused slider has just become non-interactable, focus moves to reset so it
            // is not stranded.
            if (focusedSlider && sliders.Contains(focusedSlider) && !focusedSlider.interactable) selected.SetSelectedGameObject(reset.gameObject);
        }
    }

    private void Cleanup()
    {
        // Takes our sliders out of the native list before destroying their objects.
        if (navigationSliders != null) foreach (var slider in sliders) navigationSliders.Remove(slider);
        // Objects are deactivated first because Destroy takes effect only at the end of the frame.
        foreach (var item in created) if (item) { item.SetActive(false); Destroy(item); }
        created.Clear(); sliders.Clear(); values.Clear();
        // Restores the fitter's earlier fit mode and enabled state, and removes the fitter if
        // Build added it.
        if (listFitter) { listFitter.verticalFit = previousVerticalFit; listFitter.enabled = previousFitterEnabled; if (ownsListFitter) Destroy(listFitter); }
    }

    private void OnDestroy() => Cleanup();
}

/// <summary>
/// After AccessibilitySettings.Initialize, passes its depth-of-field toggle to every GraphicsPage
/// under the same Settings object, or under the scene root if there is none; inactive pages are
/// included.
/// </summary>
[HarmonyPatch(typeof(AccessibilitySettings), "Initialize")]
internal static class AccessibilityInitializePatch
{
    internal static void Notify(AccessibilitySettings source, Toggle toggle)
    {
        var settings = source.GetComponentInParent<Settings>();
        var root = settings ? settings.transform : source.transform.root;
        foreach (var page in root.GetComponentsInChildren<GraphicsPage>(true)) page.BindAccessibility(toggle);
    }

    private static void Postfix(AccessibilitySettings __instance, Toggle ___m_depthOfFieldToggle) => Notify(__instance, ___m_depthOfFieldToggle);
}

/// <summary>
/// Rebinds on each toggle change so the DOF status and slider states update at once.
/// </summary>
[HarmonyPatch(typeof(AccessibilitySettings), "OnDepthOfFieldChanged")]
internal static class AccessibilityDofChangedPatch
{
    private static void Postfix(AccessibilitySettings __instance, Toggle ___m_depthOfFieldToggle) => AccessibilityInitializePatch.Notify(__instance, ___m_depthOfFieldToggle);
}

[HarmonyPatch(typeof(GraphicsSettings), "Initialize")]
internal static class PagePatch
{
    private static void Postfix(GraphicsSettings __instance, GameObject ___m_qualitySliderPrefab,
        GuiButton ___m_testResolutionButton, List<Slider> ___m_dynamicQualitySliders)
    {
        // Errors are logged and not rethrown, so a failed attach does not break the native
        // Initialize.
        try { GraphicsPage.Attach(__instance, ___m_qualitySliderPrefab, ___m_testResolutionButton, ___m_dynamicQualitySliders); }
        catch (Exception e) { Plugin.Report(e); }
    }
}

/// <summary>
/// Runs after the native tab rebuilds navigation, then splices this block back into it.
/// </summary>
[HarmonyPatch(typeof(GraphicsSettings), "UpdateNavigation")]
internal static class NavigationPatch
{
    private static void Postfix(GraphicsSettings __instance)
    {
        var page = __instance.GetComponent<GraphicsPage>();
        if (page) page.ConnectReset();
    }
}
