/*
 * Adjusts the depth-of-field and color grading camera effects during rendering, using the values
 * in Plugin.Session.Current, and then puts each effect back. Harmony prefixes swap in altered
 * focus and blur settings, a forced autofocus flag, or a recomposed color grading model, and pass
 * the old values to the matching finalizers as Harmony state. Those finalizers restore the old
 * values even when the patched method throws. Grading caches one composed model per component and
 * rebuilds it only when its inputs change. It also holds a static gamma divisor that GammaPatch
 * applies to every GetGammaValue result.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityStandardAssets.ImageEffects;

namespace Lumaheim
{
    [HarmonyPatch(typeof(DepthOfField), "OnRenderImage")]
    internal static class DepthRenderPatch
    {
        private static void Prefix(DepthOfField __instance, out DepthOfFieldControls.Scope __state)
        {
            // A default Scope has Changed false, so End leaves the effect untouched when the
            // session is missing or the camera does not qualify.
            __state = new DepthOfFieldControls.Scope();
            if (Plugin.Session != null && DepthOfFieldControls.Applies(__instance))
                __state = DepthOfFieldControls.Begin(__instance, Plugin.Session.Current);
        }
        private static void Finalizer(DepthOfField __instance, DepthOfFieldControls.Scope __state)
        {
            DepthOfFieldControls.End(__instance, __state);
        }
    }

    [HarmonyPatch(typeof(CameraEffects), "UpdateDOF")]
    internal static class AutofocusPatch
    {
        /// <summary>
        /// The original flag travels to the finalizer as Harmony state, so mode 1 forces autofocus
        /// only for the duration of one UpdateDOF call.
        /// </summary>
        private static void Prefix(CameraEffects __instance, out bool __state)
        {
            __state = __instance.m_dofAutoFocus;
            if (Plugin.Session != null && DepthOfFieldControls.Applies(__instance) &&
                Plugin.Session.Current.DofMode == 1)
                __instance.m_dofAutoFocus = true;
        }
        private static void Finalizer(CameraEffects __instance, bool __state)
        {
            // Unity's overloaded bool check skips the restore when the component has already been
            // destroyed.
            if (__instance) __instance.m_dofAutoFocus = __state;
        }
    }

    public static class DepthOfFieldControls
    {
        /// <summary>
        /// Qualifies only a component whose GameObject also carries both a GameCamera and a
        /// CameraEffects. A destroyed or null component fails the first check.
        /// </summary>
        public static bool Applies(Component component)
        {
            return component && component.GetComponent<GameCamera>() &&
                component.GetComponent<CameraEffects>();
        }

        /// <summary>
        /// Snapshot of every DepthOfField field that Begin may overwrite. End copies the snapshot
        /// back only when Changed is set.
        /// </summary>
        public struct Scope
        {
            public bool Changed;
            public bool Near;
            public bool High;
            public float Distance;
            public float Range;
            public float Blur;
            public Transform Target;
            public DepthOfField.BlurSampleCount Samples;
        }

        /// <summary>
        /// DofMode 0 changes nothing. Modes 1 and 2 apply the focus range, blur strength,
        /// foreground and quality overrides. Only mode 2 also drops the focal transform and uses a
        /// fixed focus distance.
        /// </summary>
        public static Scope Begin(DepthOfField effect, VideoValues values)
        {
            var state = new Scope();
            if (values.DofMode == 0) return state;
            state.Changed = true;
            state.Distance = effect.focalLength;
            state.Range = effect.focalSize;
            state.Blur = effect.maxBlurSize;
            state.Near = effect.nearBlur;
            state.High = effect.highResolution;
            state.Samples = effect.blurSampleCount;
            // The snapshot is taken before any override, so End returns exactly the values the
            // effect had, whichever overrides follow.
            state.Target = effect.focalTransform;
            if (values.DofMode == 2)
            {
                effect.focalTransform = null;
                effect.focalLength = values.FocusDistance;
            }
            effect.focalSize = values.FocusRange;
            // BlurStrength scales the existing maximum blur rather than replacing it. For example,
            // 4 × 3 = 12 is clamped to 10.
            effect.maxBlurSize = Mathf.Clamp(state.Blur * values.BlurStrength, 0.1f, 10f);
            // Foreground 0 keeps the effect's own setting. Foreground 2 turns near blur on, and
            // any other nonzero value turns it off.
            if (values.Foreground != 0) effect.nearBlur = values.Foreground == 2;
            if (values.Quality != 0)
            {
                // Quality 1, 2 and 3 map to sample-count values 0, 1 and 2. Quality 4 also maps to
                // 2 and additionally enables high resolution.
                effect.blurSampleCount = (DepthOfField.BlurSampleCount)Mathf.Min(
                    values.Quality - 1, 2);
                effect.highResolution = values.Quality == 4;
            }
            return state;
        }

        public static void End(DepthOfField effect, Scope state)
        {
            if (!effect || !state.Changed) return;
            effect.focalLength = state.Distance;
            effect.focalSize = state.Range;
            effect.maxBlurSize = state.Blur;
            effect.nearBlur = state.Near;
            effect.highResolution = state.High;
            effect.blurSampleCount = state.Samples;
            effect.focalTransform = state.Target;
        }
    }

    [HarmonyPatch(typeof(ColorGradingComponent), "Prepare")]
    internal static class PreparePatch
    {
        private static void Prefix(ColorGradingComponent __instance, out Grading.Scope __state)
        {
            __state = new Grading.Scope();
            // Grading applies only when the post-processing context's camera also carries
            // CameraEffects. Otherwise the default scope, with a null Original, makes End a no-op.
            if (Plugin.Session == null || __instance.context == null ||
                !__instance.context.camera ||
                !__instance.context.camera.GetComponent<CameraEffects>())
                return;
            __state = Grading.Begin(__instance, Plugin.Session.Current);
        }
        private static void Finalizer(ColorGradingComponent __instance, Grading.Scope __state)
        {
            Grading.End(__instance, __state);
        }
    }

    [HarmonyPatch(typeof(ColorGradingComponent), "GetGammaValue")]
    internal static class GammaPatch
    {
        private static void Postfix(ref Vector3 __result)
        {
            // ActiveGamma stays 1 outside a Begin/End pair, so the division changes nothing there.
            __result /= Grading.ActiveGamma;
        }
    }

    [HarmonyPatch(typeof(ColorGradingModel), "OnValidate")]
    internal static class ValidatePatch
    {
        private static void Postfix(ColorGradingModel __instance)
        {
            // Marks any cached composition built from this model as stale after it is edited.
            Grading.Invalidate(__instance);
        }
    }

    [HarmonyPatch(typeof(ColorGradingComponent), "OnDisable")]
    internal static class ReleasePatch
    {
        private static void Prefix(ColorGradingComponent __instance)
        {
            Grading.Release(__instance);
        }
    }

    public static class Grading
    {
        /// <summary>
        /// Keyed by component, so each ColorGradingComponent owns one composed model and its baked
        /// lookup texture.
        /// </summary>
        private static readonly Dictionary<ColorGradingComponent, Entry> Entries =
            new Dictionary<ColorGradingComponent, Entry>();
        public static float ActiveGamma = 1f;

        private sealed class Entry
        {
            internal ColorGradingModel Source;
            internal VideoValues Values;
            internal ColorGradingModel.Settings SourceSettings;
            /// <summary>
            /// Separate model that receives the composed settings. The component is pointed at it
            /// only between Begin and End.
            /// </summary>
            internal readonly ColorGradingModel Model = new ColorGradingModel();
            internal bool Invalid = true;
        }

        public static ColorGradingModel.Settings Compose(
            ColorGradingModel.Settings settings, VideoValues values)
        {
            // Exposure is added, warmth and tint are added and then clamped to ±100, and contrast
            // and saturation are multiplied.
            settings.basic.postExposure += values.Exposure;
            settings.basic.temperature = Mathf.Clamp(settings.basic.temperature +
                values.Warmth, -100f, 100f);
            settings.basic.tint = Mathf.Clamp(settings.basic.tint + values.Tint, -100f, 100f);
            settings.basic.contrast *= values.Contrast;
            settings.basic.saturation *= values.Saturation;
            if (values.ShadowDetail != 0f || values.HighlightDetail != 0f)
            {
                // The master curve is resampled at 129 evenly spaced points from 0 to 1, and each
                // point is passed through AdjustDetail.
                const int samples = 128;
                var keys = new Keyframe[samples + 1];
                for (var index = 0; index <= samples; index++)
                {
                    var time = index / (float)samples;
                    var source = settings.curves.master.Evaluate(time);
                    var value = AdjustDetail(source, values.ShadowDetail, values.HighlightDetail);
                    keys[index] = new Keyframe(time, value);
                }
                for (var index = 0; index < keys.Length; index++)
                {
                    // Tangents are one-sided finite differences to the neighbouring keys. The
                    // in-tangent of the first key and the out-tangent of the last key are 0.
                    var before = index > 0
                        ? (keys[index].value - keys[index - 1].value) * samples : 0f;
                    var after = index < samples
                        ? (keys[index + 1].value - keys[index].value) * samples : 0f;
                    keys[index].inTangent = before;
                    keys[index].outTangent = after;
                }
                settings.curves.master = new ColorGradingCurve(
                    new AnimationCurve(keys), 0f, false, new Vector2(0f, 1f));
            }
            return settings;
        }

        /// <summary>
        /// Lifts shadows below 0.5 and pulls highlights above 0.5 by a bump that is zero at 0, 0.5
        /// and 1. For example, value 0.25 with shadows 50 gives 0.25 + 0.9 × 0.5 × 0.25 × 0.25 =
        /// 0.278125. Value 0.75 with highlights 50 gives 0.721875.
        /// </summary>
        public static float AdjustDetail(float value, float shadows, float highlights)
        {
            value = Mathf.Clamp01(value);
            if (value < 0.5f)
                return value + 0.9f * (shadows / 100f) * value *
                    (1f - 2f * value) * (1f - 2f * value);
            return value - 0.9f * (highlights / 100f) * (1f - value) *
                (2f * value - 1f) * (2f * value - 1f);
        }

        public struct Scope
        {
            internal ColorGradingModel Original;
            internal float PreviousGamma;
        }

        public static Scope Begin(ColorGradingComponent component, VideoValues values)
        {
            // Default color values need no composed model, so any cached entry and its texture are
            // freed.
            if (values.IsColorDefault)
            {
                Release(component);
                return new Scope();
            }
            Entry entry;
            if (!Entries.TryGetValue(component, out entry))
            {
                entry = new Entry();
                Entries.Add(component, entry);
            }
            var source = component.model;
            var settings = source.settings;
            // Recomposition happens when the entry is stale, when the component has a different
            // model, or when the values or the source settings no longer compare equal.
            if (entry.Invalid ||
                !ReferenceEquals(entry.Source, source) ||
                !entry.Values.Equals(values) ||
                !entry.SourceSettings.Equals(settings))
            {
                entry.Model.settings = Compose(settings, values);
                entry.Values = values;
                entry.SourceSettings = settings;
                entry.Source = source;
                entry.Invalid = false;
            }
            if (entry.Model.enabled != source.enabled) entry.Model.enabled = source.enabled;
            // The previous gamma is kept in the scope rather than reset to 1, so End restores
            // whatever was active before.
            var scope = new Scope { Original = source, PreviousGamma = ActiveGamma };
            // Init points the component at the composed model so the patched Prepare reads it. End
            // must call Init again with the original model.
            component.Init(component.context, entry.Model);
            ActiveGamma = values.Gamma;
            return scope;
        }

        public static void End(ColorGradingComponent component, Scope scope)
        {
            // A null Original means Begin either did not run or returned early, so there is
            // nothing to restore.
            if (scope.Original == null) return;
            component.Init(component.context, scope.Original);
            ActiveGamma = scope.PreviousGamma;
        }

        public static void Invalidate(ColorGradingModel model)
        {
            foreach (var entry in Entries.Values)
                if (ReferenceEquals(entry.Source, model)) entry.Invalid = true;
        }

        private static void Dispose(Entry entry)
        {
            var texture = entry.Model.bakedLut;
            if (!texture) return;
            // An active render target is detached before it is released.
            if (RenderTexture.active == texture) RenderTexture.active = null;
            texture.Release();
            // Destroy is used while playing and DestroyImmediate outside play mode.
            if (Application.isPlaying) Object.Destroy(texture);
            else Object.DestroyImmediate(texture);
        }

        public static void Release(ColorGradingComponent component)
        {
            Entry entry;
            if (Entries.TryGetValue(component, out entry))
            {
                Dispose(entry);
                Entries.Remove(component);
            }
        }

        internal static void ReleaseAll()
        {
            // Disposal does not change the dictionary, so iterating its values here is valid.
            // Clear then drops every entry and the gamma divisor returns to 1.
            foreach (var entry in Entries.Values) Dispose(entry);
            Entries.Clear();
            ActiveGamma = 1f;
        }
    }
}
