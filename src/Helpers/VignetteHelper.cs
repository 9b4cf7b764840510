/*
 * Builds screen-space tint overlays without asset bundles. A radial texture drawn in code is
 * transparent at the centre and opaque towards the edges, and a UI Image displays it with its
 * color as the tint. The texture is generated once, and its sprite is shared by every overlay
 * created afterwards. SetIntensity changes only the image's alpha and leaves the tint alone.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VRPCore.Helpers
{
    /// <summary>
    /// Provides helper methods for creating and managing vignette overlay effects, including radial gradient sprite generation,
    /// overlay creation with configurable colors and visibility, and dynamic intensity adjustment for visual effects like damage indicators.
    /// </summary> 
    public static class VignetteHelper
    {
        /// <summary>
        /// Created on the first CreateOverlay call and reused by all later overlays. Nothing here
        /// regenerates it.
        /// </summary>
        private static Sprite _generatedVignette;

        /// <summary>
        /// Creates a full-screen vignette overlay in the specified color using Unity UI (Canvas + Image).
        /// This does NOT depend on AssetBundle shaders.
        /// </summary>
        public static GameObject CreateOverlay(string name, Color color, bool startEnabled = false)
        {
            var go = new GameObject(name);
            UnityEngine.Object.DontDestroyOnLoad(go);

            var canvas = go.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Sorting order 90 draws this canvas above overlay canvases that have a lower sorting
            // order.
            canvas.sortingOrder = 90;

            var scaler = go.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);

            var image = new GameObject("VignetteImage");
            image.transform.SetParent(go.transform);

            var vignetteImage = image.AddComponent<Image>();
            if (_generatedVignette == null)
                _generatedVignette = CreateRadialSprite();

            vignetteImage.sprite = _generatedVignette;
            vignetteImage.type = Image.Type.Simple;
            vignetteImage.color = color;
            // Raycasts are disabled so that the full-screen image doesn't swallow clicks meant for
            // UI beneath it.
            vignetteImage.raycastTarget = false;

            var rect = vignetteImage.GetComponent<RectTransform>();
            // The anchors stretch the image over the whole canvas, so the sprite is scaled to fill
            // the screen.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;

            // The overlay is returned inactive unless startEnabled is set. Callers show and hide
            // it with SetActive on this root object.
            go.SetActive(startEnabled);
            return go;
        }

        /// <summary>
        /// Creates a procedural radial gradient sprite from scratch at runtime.
        /// Center is transparent, edges are fully opaque white.
        /// The Image color then tints it.
        /// </summary>
        private static Sprite CreateRadialSprite()
        {
            int size = 256;
            var tex = new Texture2D(size, size);
            tex.wrapMode = TextureWrapMode.Clamp;
            float center = size / 2f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
                    // Worked values: at the centre, normalized is 0 and alpha is 0. Halfway out,
                    // at 64 pixels, alpha is 0.5^2.5, about 0.18. At 128 pixels or more, which
                    // includes the corners, the value clamps to 1.
                    float normalized = Mathf.Clamp01(dist / center);
                    // Power falloff – makes the edges strong but the center clear
                    float alpha = Mathf.Clamp01(Mathf.Pow(normalized, 2.5f));
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                }
            }
            // Apply uploads the SetPixel changes to the texture. Without it the sprite would not
            // show the gradient.
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        }

        public static void SetIntensity(GameObject overlay, float intensity)
        {
            if (overlay == null) return;
            // Takes the first Image under the overlay, which in CreateOverlay's hierarchy is the
            // vignette image.
            var img = overlay.GetComponentInChildren<Image>();
            if (img != null)
            {
                var c = img.color;
                // Only alpha changes, so the existing tint is kept. An intensity of 1.2 becomes
                // 0.95, and a negative intensity becomes 0.
                c.a = Mathf.Clamp(intensity, 0f, 0.95f);   // never fully opaque
                img.color = c;
            }
        }
    }
}
