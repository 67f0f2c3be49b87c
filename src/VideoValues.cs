/*
 * Holds fourteen video tuning values, converts them to and from a flat float array and clamps each
 * slot to its own bounds. SettingsCode writes a sanitized set as a prefixed, semicolon-separated
 * text code and parses such codes back, rejecting anything out of range. VideoSession keeps a
 * saved set and a previewed set: Begin starts from the saved values, Preview replaces the current
 * ones, and Commit or Cancel keeps or discards them.
 */
using System;
using System.Globalization;

namespace Lumaheim
{
    public struct VideoValues
    {
        /// <summary>
        /// Indexed in ToArray order, not field order: slot 6 is DofMode, and slots 12 and 13 are
        /// the detail values.
        /// </summary>
        public static readonly float[] Minimum = { 0.5f, -2f, 0.5f, 0f, -100f, -100f, 0, 1f, 0.01f, 0.1f, 0, 0, -100f, -100f };
        public static readonly float[] Maximum = { 2.5f, 2f, 1.5f, 2f, 100f, 100f, 2, 1000f, 2f, 4f, 2, 4, 100f, 100f };

        public float Gamma, Exposure, Contrast, Saturation, Warmth, Tint;
        public float ShadowDetail, HighlightDetail;
        public int DofMode, Foreground, Quality;
        public float FocusDistance, FocusRange, BlurStrength;

        public float[] ToArray() => new[] { Gamma, Exposure, Contrast, Saturation, Warmth, Tint,
            DofMode, FocusDistance, FocusRange, BlurStrength, Foreground, Quality, ShadowDetail, HighlightDetail };

        /// <summary>
        /// A 12-element array leaves both detail values at 0. The integer slots truncate toward
        /// zero.
        /// </summary>
        public static VideoValues FromArray(float[] a) => new VideoValues {
            Gamma = a[0], Exposure = a[1], Contrast = a[2], Saturation = a[3], Warmth = a[4], Tint = a[5],
            DofMode = (int)a[6], FocusDistance = a[7], FocusRange = a[8], BlurStrength = a[9],
            Foreground = (int)a[10], Quality = (int)a[11],
            ShadowDetail = a.Length > 12 ? a[12] : 0, HighlightDetail = a.Length > 13 ? a[13] : 0 };

        public static VideoValues Default => new VideoValues { Gamma = 1, Contrast = 1, Saturation = 1,
            FocusDistance = 50, FocusRange = 0.05f, BlurStrength = 1 };

        public bool IsColorDefault => Gamma == 1 && Exposure == 0 && Contrast == 1 && Saturation == 1
            && Warmth == 0 && Tint == 0 && ShadowDetail == 0 && HighlightDetail == 0;

        /// <summary>
        /// Focus, blur, foreground and quality are not checked, so neutral color with DofMode 0
        /// counts as default.
        /// </summary>
        public bool IsDefault => IsColorDefault && DofMode == 0;

        public static float Clamp(float value, float min, float max, float fallback)
        {
            // Math.Max and Math.Min pass NaN through, so non-finite input takes the fallback.
            // Clamp(3, 0.5, 2.5, 1) gives 2.5.
            if (float.IsNaN(value) || float.IsInfinity(value)) return fallback;
            return Math.Max(min, Math.Min(max, value));
        }

        public VideoValues Sanitize()
        {
            // A NaN Gamma becomes Default's 1, not a bound.
            var values = ToArray(); var fallback = Default.ToArray();
            for (int i = 0; i < values.Length; i++)
                values[i] = Clamp(values[i], Minimum[i], Maximum[i], fallback[i]);
            return FromArray(values);
        }
    }

    public static class SettingsCode
    {
        public static string Encode(VideoValues values)
        {
            var numbers = values.Sanitize().ToArray();
            var parts = new string[numbers.Length];
            for (int i = 0; i < numbers.Length; i++)
                parts[i] = numbers[i].ToString("R", CultureInfo.InvariantCulture);
            return "LUMA2:" + string.Join(";", parts);
        }

        public static bool TryDecode(string code, out VideoValues values)
        {
            // Every false return leaves values at Default.
            values = VideoValues.Default;
            if (code == null || code.Length > 512) return false;
            code = code.Trim();
            bool legacy = code.StartsWith("LUMA1:", StringComparison.Ordinal);
            if (!legacy && !code.StartsWith("LUMA2:", StringComparison.Ordinal)) return false;
            // Both prefixes are six characters long.
            var parts = code.Substring(6).Split(';');
            // The older format has no detail values, so FromArray sets them to 0.
            if (parts.Length != (legacy ? 12 : 14)) return false;
            var numbers = new float[parts.Length];
            for (int i = 0; i < numbers.Length; i++)
            {
                if (!float.TryParse(parts[i], NumberStyles.Float,
                        CultureInfo.InvariantCulture, out numbers[i]) || float.IsNaN(numbers[i]) || float.IsInfinity(numbers[i])
                    || numbers[i] < VideoValues.Minimum[i] || numbers[i] > VideoValues.Maximum[i]) return false;
            }
            // DofMode, Foreground and Quality must be whole numbers; 1.5 is rejected rather than
            // truncated.
            foreach (int i in new[] { 6, 10, 11 }) if (numbers[i] != (int)numbers[i]) return false;
            values = VideoValues.FromArray(numbers);
            return true;
        }
    }

    public sealed class VideoSession
    {
        public VideoValues Saved { get; private set; }
        public VideoValues Current { get; private set; }
        public bool IsOpen { get; private set; }

        public VideoSession(VideoValues saved) { Saved = Current = saved.Sanitize(); }
        public void Begin() { if (!IsOpen) { Current = Saved; IsOpen = true; } }
        /// <summary>
        /// Ignored until Begin has opened the session.
        /// </summary>
        public void Preview(VideoValues values) { if (IsOpen) Current = values.Sanitize(); }
        public void Commit() { if (IsOpen) { Saved = Current; IsOpen = false; } }
        /// <summary>
        /// Unlike Commit, this resets Current even when no session is open.
        /// </summary>
        public void Cancel() { Current = Saved; IsOpen = false; }
    }
}
