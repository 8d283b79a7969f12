/*
 * Fades one sprite in and out on a timed envelope. Init places, scales and rotates the sprite and
 * hides it, and SetDurations sets the four phases. Each UpdateThis call advances the quad's own
 * clock by the frame time and sets alpha for the current phase. LifeTime tells the caller when the
 * quad has finished.
 */
using UnityEngine;

namespace FX
{
    /// <summary>
    /// One quad of an explosion: after a start offset it fades in, holds, then fades out.
    /// ExplosionFX drives it through UpdateThis every frame.
    /// </summary>
    [RequireComponent(typeof(SpriteRenderer))]
    public class QuadTransitionFX : MonoBehaviour
    {
        private float _fadeIn;
        private float _fadeOffset;
        private float _fadeOut;
        private float _fadeTransition;
        private float _time;
        private SpriteRenderer _renderer;

        /// <summary>
        /// Sum of all four phases: offset 0.2, fade-in 0.3, hold 0.5 and fade-out 0.4 give 1.4
        /// seconds, and from then on alpha stays 0.
        /// </summary>
        public float LifeTime
        {
            get { return _fadeOffset + _fadeIn + _fadeTransition + _fadeOut; }
        }

        public void Init(Vector3 position, float scale, float rotationDeg)
        {
            transform.position = position;
            transform.localScale = Vector3.one * scale;
            transform.rotation = Quaternion.Euler(0, 0, rotationDeg);
            _time = 0;
            SetAlpha(0);
        }

        /// <summary>
        /// The parameter order is fade-in, offset, fade-out, hold, which differs from the order the
        /// phases run in.
        /// </summary>
        public void SetDurations(float fadeIn, float fadeOffset, float fadeOut, float fadeTransition)
        {
            _fadeIn = fadeIn;
            _fadeOffset = fadeOffset;
            _fadeOut = fadeOut;
            _fadeTransition = fadeTransition;
        }

        public void UpdateThis()
        {
            _time += Time.deltaTime;
            // t counts from the end of the offset; with the durations above, _time 1.2 gives t 1.0
            // and alpha 1 − (1.0 − 0.3 − 0.5) / 0.4 = 0.5.
            float t = _time - _fadeOffset;
            if (t < 0)
                SetAlpha(0);
            else if (t < _fadeIn)
                SetAlpha(t / _fadeIn);
            else if (t < _fadeIn + _fadeTransition)
                SetAlpha(1);
            else
                SetAlpha(Mathf.Clamp(1 - (t - _fadeIn - _fadeTransition) / _fadeOut, 0, 1));
        }

        private void SetAlpha(float alpha)
        {
            // The renderer is fetched on first use, so Init can set alpha before anything else has
            // run.
            if (_renderer == null) _renderer = GetComponent<SpriteRenderer>();
            var c = _renderer.color;
            c.a = alpha;
            _renderer.color = c;
        }
    }
}
