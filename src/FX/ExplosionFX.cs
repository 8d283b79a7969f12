/*
 * Plays a burst of effect quads. On the first call, Explode spawns _numFX copies of FXPrefab as
 * children; later calls reuse the same quads, giving each a new random position, scale and
 * rotation. Explode then sets duration to the longest quad lifetime and resets the shared timer.
 * Update advances that timer and ticks every quad through UpdateThis. It hides each quad once the
 * timer passes that quad's own lifetime, and stops when the timer reaches duration.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
namespace FX
{
    public class ExplosionFX : MonoBehaviour
    {

        [SerializeField]
        private int _numFX = 50;
        private List<QuadTransitionFX> quadList;
        public float fadeInDuration = 0.2f;
        public float fadeOffsetDuration;
        public float fadeOutDuration = 0.5f;
        public float fadeTransitionDuration = 0.2f;
        public float scale = 10f;
        public float scaleVariation = 2f;
        public GameObject FXPrefab;


        private bool Inited;

        /// <summary>
        /// Spawn area: x..y is the horizontal range and z..w the vertical range, before Explode
        /// shifts it 5 units down.
        /// </summary>
        public Vector4 rannge;


        private float duration;

        [SerializeField]
        private float _timeCounter;

        public void Explode()
        {
            if (!Inited)
            {
                quadList = new List<QuadTransitionFX>();
            }

            for (int i = 0; i < _numFX; i++)
            {

                // Example: rannge (-3, 3, 0, 10) gives x in -3..3 and y in -5..5, and z stays 0.
                // With scale 10 and scaleVariation 2, the scale falls in 8..12.
                Vector3 pos = new Vector3(Random.Range(rannge.x, rannge.y),
                    Random.Range(rannge.z, rannge.w) - 5, 0);

                if (!Inited)
                {
                    QuadTransitionFX quad = Instantiate(FXPrefab).GetComponent<QuadTransitionFX>();
                    quad.Init(pos, Random.Range(scale - scaleVariation,
                        scale + scaleVariation), Random.value * 180f);
                    // Durations are only set here, when a quad is created, so later changes to the
                    // fade fields leave existing quads as they were.
                    quad.SetDurations(fadeInDuration, fadeOffsetDuration, fadeOutDuration, fadeTransitionDuration);
                    quadList.Add(quad);
                    quad.transform.SetParent(this.transform);
                }
                else
                {
                    // Reuse looks up quads by index i, so it relies on quadList still holding the
                    // _numFX quads made on the first call.
                    quadList[i].gameObject.SetActive(true);
                    quadList[i].Init(pos, Random.Range(scale - scaleVariation,
                        scale + scaleVariation), Random.value * 180f);

                }
            }
            duration = quadList.Max(x => x.LifeTime);
            _timeCounter = 0;
            Inited = true;
        }


        private void Update()
        {
            // Before the first Explode, both values are 0, so nothing runs and the not-yet-created
            // quadList is never touched.
            if (_timeCounter < duration)
            {
                _timeCounter += Time.deltaTime;
                for (int i = 0; i < quadList.Count; i++)
                {
                    quadList[i].UpdateThis();
                    // UpdateThis runs before this check, so a quad gets its last tick in the frame
                    // it expires.
                    if (_timeCounter > quadList[i].LifeTime)
                        quadList[i].gameObject.SetActive(false);
                }
            }
        }
        private void CheckAndDestryo()
        {
            // The copy is iterated so Remove can run on quadList, since changing a list inside its
            // own foreach throws. This empties the list but leaves the quad objects in the scene.
            List<QuadTransitionFX> tempList = new List<QuadTransitionFX>();
            foreach (QuadTransitionFX item in quadList)
            {
                tempList.Add(item);

            }
            foreach (QuadTransitionFX item in tempList)
            {
                quadList.Remove(item);
            }
        }
    }
}
