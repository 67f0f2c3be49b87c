// Stand-in for the renderer's side: Post Processing v1 colour grading and the Standard Assets' DepthOfField image effect.
// Nothing is rendered: each keeps what it would have rendered with, for the host and the tests to read.
using UnityEngine;

namespace UnityEngine.PostProcessing
{
    /// <summary>
    /// Imitates Post Processing v1 colour grading and the Standard Assets DepthOfField; nothing is
    /// rendered.
    /// </summary>
    public sealed class PostProcessingContext
    {
        public Camera camera;
    }

    public sealed class ColorGradingCurve
    {
        private readonly AnimationCurve curve;
        /// <summary>
        /// zeroValue, loop and bounds are ignored here; only the AnimationCurve is evaluated.
        /// </summary>
        public ColorGradingCurve(AnimationCurve curve, float zeroValue, bool loop, Vector2 bounds) => this.curve = curve;
        public float Evaluate(float t) => curve.Evaluate(t);
    }

    public sealed class ColorGradingModel
    {
        public struct BasicSettings { public float postExposure, temperature, tint, contrast, saturation; }
        public struct CurvesSettings { public ColorGradingCurve master; }
        public struct Settings { public BasicSettings basic; public CurvesSettings curves; }

        public bool enabled = true;
        public Settings settings = new() {
            basic = new() { contrast = 1f, saturation = 1f },
            curves = new() { master = new(new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f)), 0f, false, new Vector2(0f, 1f)) } };
        public RenderTexture bakedLut;

        public void OnValidate() { }
    }

    public sealed class ColorGradingComponent : MonoBehaviour
    {
        public PostProcessingContext context;
        public ColorGradingModel model;
        public ColorGradingModel preparedModel;
        public Vector3 preparedGamma;

        public void Init(PostProcessingContext context, ColorGradingModel model) { this.context = context; this.model = model; }

        public void Prepare()
        {
            if (!model.bakedLut) model.bakedLut = new RenderTexture();
            preparedModel = model; preparedGamma = GetGammaValue();
        }

        public static Vector3 GetGammaValue() => new(1f, 1f, 1f);

        public void OnDisable() { }
    }
}

namespace UnityStandardAssets.ImageEffects
{
    public class DepthOfField : MonoBehaviour
    {
        public enum BlurSampleCount { Low, Medium, High }
        public float focalLength = 10f, focalSize = 0.05f, maxBlurSize = 2f;
        public bool nearBlur, highResolution;
        public BlurSampleCount blurSampleCount = BlurSampleCount.Medium;
        public Transform focalTransform;
        public DepthOfField rendered;

        /// <summary>
        /// Blurs nothing, unlike the Standard Assets effect: it only stores a copy of its fields in
        /// rendered.
        /// </summary>
        public void OnRenderImage() { rendered = null; rendered = (DepthOfField)MemberwiseClone(); }
    }
}
