/*
 * Drives one shared full-screen tint overlay whose color changes instantly and whose opacity fades
 * toward a target. Callers set the color and target strength through UpdateOverlay, and Update
 * moves the image's alpha toward that target each frame at a fixed rate. Once a fade-out reaches
 * zero, Update switches the overlay off. The manager is created on first access if none exists and
 * survives scene loads. Awake builds the overlay, so UpdateOverlay does nothing until Awake has
 * run.
 */
using UnityEngine;
using UnityEngine.UI;
using VRPCore.Helpers;

namespace VRPCore.Handlers
{
    /// <summary>
    /// Singleton MonoBehaviour for managing immersive status overlay vignettes.
    /// </summary>
    public class StatusOverlayManager : MonoBehaviour
    {
        private static StatusOverlayManager _instance;
        public static StatusOverlayManager Instance
        {
            get
            {
                // On this fallback path, AddComponent runs Awake at once, which registers the
                // instance and builds the overlay before the getter returns.
                if (_instance == null)
                {
                    // Fallback: Auto-create if missing
                    GameObject statusManagerGo = new GameObject("StatusOverlayManager_AutoCreated");
                    _instance = statusManagerGo.AddComponent<StatusOverlayManager>();
                    DontDestroyOnLoad(statusManagerGo);
                }
                return _instance;
            }
        }

        private GameObject _masterOverlay;
        private Image _overlayImage;

        // Fading parameters
        private float _targetAlpha = 0f;
        /// <summary>
        /// Measured in alpha units per second. For example, a fade from 0 to 0.6 takes 0.4 seconds.
        /// </summary>
        private const float FadeSpeed = 1.5f;

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
                DontDestroyOnLoad(this.gameObject);
            }
            else if (_instance != this)
            {
                // Duplicate detected, destroy this extra instance
                Destroy(this.gameObject);
                return;
            }

            // Initialize the single master vignette overlay canvas
            _masterOverlay = VignetteHelper.CreateOverlay("MasterStatusOverlay", new Color(1f, 1f, 1f, 0f), false);
            if (_masterOverlay != null)
            {                
                _overlayImage = _masterOverlay.GetComponentInChildren<Image>();
            }
        }

        private void Update()
        {
            if (_masterOverlay == null || _overlayImage == null)
                return;

            var currentAlpha = _overlayImage.color.a;

            // Smoothly interpolate the current alpha towards the target alpha
            if (!Mathf.Approximately(currentAlpha, _targetAlpha))
            {
                // MoveTowards steps by at most deltaTime × 1.5 and never overshoots the target. At
                // 60 fps that is 0.025 per frame. A target above 0.95 is shown as 0.95 because
                // SetIntensity caps the alpha.
                var newAlpha = Mathf.MoveTowards(currentAlpha, _targetAlpha, Time.deltaTime * FadeSpeed);

                VignetteHelper.SetIntensity(_masterOverlay, newAlpha);

                // Automatically deactivate the canvas object if completely invisible to save processing
                if (newAlpha <= 0f && _targetAlpha == 0f)
                {
                    _masterOverlay.SetActive(false);
                }
            }
        }

        public void UpdateOverlay(Color color, float intensity, bool enabled, float strength = 1.0f)
        {
            if (_masterOverlay == null)
                return;

            if (enabled)
            {
                // The target alpha is intensity times strength, for example 0.5 × 0.8 = 0.4.
                // Update then moves the alpha toward it.
                _targetAlpha = intensity * strength;
                _masterOverlay.SetActive(true);

                if (_overlayImage != null)
                {
                    // Retain current fading alpha but instantly update color
                    Color newColor = color;
                    newColor.a = _overlayImage.color.a; // Keep smoothly fading alpha
                    _overlayImage.color = newColor;
                }
            }
            else
            {
                // The color is left unchanged, so the overlay fades out in its last tint.
                _targetAlpha = 0f; // Triggers the smooth fade-out in Update()
            }
        }
    }
}
