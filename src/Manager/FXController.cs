/*
 * Spawns and animates the game's visual effects. GetPrefab hands out effect instances by name,
 * reusing inactive cached copies or creating new ones from FxPrefabs, and the play methods
 * position those instances and start their particle systems or DOTween tweens. Separate routines
 * run a delayed rain shower when the app gains focus, fly a star along two curves to the XP
 * display, and briefly flash an image or sprite by swapping in ShiroMaterial.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Timer;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using FX;
using Items;

namespace Manager
{
    public class FXController : MonoBehaviour
    {
        [SerializeField] Camera mainCamera;

        public ExplosionFX ExplodeFX;
        [Header("Rain Particle")]
        public ParticleSystem rainParticles;

        [Header("Prefab List")]
        [SerializeField] List<GameObject> FxPrefabs;
        /// <summary>
        /// Holds instances created with cache on. An entry is handed out again only while it is
        /// inactive, so a caller must deactivate it to return it to the pool.
        /// </summary>
        readonly List<GameObject> _fxPrefabcache = new List<GameObject>();

        [Header("Fly Aniamtion")]
        public AnimationCurve XPos;
        public AnimationCurve YPos;
        public float FlySpeedCoef = 1.0f;

        private Coroutine routine;
        
        private UnityTimer.Timer rainTimer;
        public ParticleSystem BarrelParticles;

        
        [Header("Shiro")]
        public Material ShiroMaterial;
        
        public GameObject GetPrefab(string prefabname, bool cache = true)
        {
            // If every cached copy with this name is active, nothing matches and a new instance is
            // made from FxPrefabs. For example, two playing "StarFlight" copies lead to a third.
            GameObject found = _fxPrefabcache.Find(x => x.name == prefabname && !x.activeSelf);
            if (found != null)
            {
                found.SetActive(true);
                return found;
            }
            else
            {
                GameObject newGm = FxPrefabs.Find(x => x.name == prefabname);
                if (newGm != null)
                {
                    found = Instantiate(newGm);
                    // Resetting the name drops Unity's "(Clone)" suffix so the name comparison in
                    // the cache lookup matches this instance later.
                    found.name = prefabname;
                    found.transform.SetParent(transform);
                    // An uncached instance belongs to the caller. For example, ShowMargeAnimation
                    // destroys its SunBurst itself.
                    if (cache)
                        _fxPrefabcache.Add(found);

                    return found;
                }
            }

            // Reached only when no inactive cached copy and no listed prefab has this name.
            Debug.LogError("Prefab Not found");
            return null;
        }

        void OnApplicationFocus(bool hasFocus)
        {
            if (hasFocus)
            {
                // Each focus gain starts a new rain routine, and losing focus stops only the one
                // most recently stored in routine.
                routine = StartCoroutine(StartRain());
            }
            else
            {
                if (routine != null)
                {
                    StopCoroutine(routine);
                }
            }
        }
        IEnumerator StartRain()
        {
            // The int overload of Random.Range excludes its upper bound, so the delay is a whole
            // number from 5 to 8 seconds.
            yield return new WaitForSeconds(Random.Range(5, 9));
            if (rainParticles != null)
            {
                rainParticles.gameObject.SetActive(true);
                rainParticles.Play();
                // Random.Range(7, 8) always yields 7. The callback destroys the ParticleSystem
                // component, so Unity's null check fails on later focus gains and the rain does
                // not start again.
                rainTimer = UnityTimer.Instance.Init(Random.Range(7, 8), 1, () =>
                {
                    if (rainParticles != null)
                    {
                        rainParticles.Stop();
                        Destroy(rainParticles);
                    }

                    rainTimer.StopTimer();
                });
                rainTimer.StartTimer();
            }
        }
        public void PlayStarFlyAnimtaion(Vector3 from)
        {
            GameObject fx = GameController.instance.FxController.GetPrefab("StarFlight", true);
            fx.transform.position = from;
            fx.GetComponent<ParticleSystem>().Play();

            Vector3 to = GetWorldPosition(GameController.instance.XPLevelSprite.rectTransform);

            // Travel time scales with distance. Points 10 units apart with FlySpeedCoef 2 give 5
            // seconds.
            var travelTime = Vector3.Distance(to, from) / FlySpeedCoef;

            // X and Y are tweened separately with different ease curves, so the path bends. Both
            // tweens share one duration, so the X tween's completion marks arrival.
            fx.transform.DOMoveY(to.y, travelTime).SetEase(YPos);
            fx.transform.DOMoveX(to.x, travelTime)
                .SetEase(XPos)
                .OnComplete(() =>
                {
                    fx.GetComponent<ParticleSystem>().Stop();
                    PingImageObject(GameController.instance.XPLevelSprite, 0.2f);
                    GameController.instance.XPLevelSprite.rectTransform.DOScale(Vector3.one * 1.2f, 0.2f).SetLoops(2, LoopType.Yoyo);
                    GameController.instance.XPLevelSprite.transform.Find("StarParticles").GetComponent<ParticleSystem>().Play();
                });
        }
        public void ShowMargeAnimation(Frame fr)
        {
            GameObject fx = GameController.instance.FxController.GetPrefab("SunBurst", false);
            fx.transform.SetParent(fr.transform);
            // The burst sits 1.63 units above the frame's origin in the frame's local space. It
            // stays fully visible for 0.5 s, then fades over 0.5 s before being destroyed.
            fx.transform.localPosition = Vector3.up * 1.63f;
            fx.transform.localScale = Vector3.one;

            var sr = fx.GetComponent<SpriteRenderer>();
            sr.DOFade(0, 0.5f).SetDelay(0.5f).OnComplete(() =>
            {
                Destroy(fx);
            });
        }

        IEnumerator DestroyMe(GameObject g)
        {
            yield return new WaitForSeconds(0.45f);
            Destroy(g);
        }
        Vector3 GetWorldPosition(RectTransform rt)
        {
            // The rect's center is in local space. TransformPoint converts it to a world point
            // that world-space tweens can target.
            return rt.TransformPoint(rt.rect.center);
        }
        public GameObject FxPlayAnimtaion(string fxName,Vector3 position,int sortOrder = -1)
        {
            GameObject fx = GameController.instance.FxController.GetPrefab(fxName, true);
            fx.transform.position = position;
            var particles = fx.GetComponent<ParticleSystem>();
            particles.Play();
            // The default of -1 keeps the prefab's sorting order. Any other value draws the effect
            // one layer above it, so a gnome at order 4 gets 5.
            if(sortOrder != -1)
                particles.GetComponent<Renderer>().sortingOrder = sortOrder + 1;
            return fx;
        }
        
        public void PlayBarrelTapAnimation()
        {
            BarrelParticles.Play();
        }

        internal void ShowGnomeUpgradeAnimation(int frameIndex)
        {
            var fr = GameController.instance.frameManager.frames[frameIndex];
            FxPlayAnimtaion("CoinsBurstFX", fr.Gnome.transform.position,fr.Gnome.GetComponent<Renderer>().sortingOrder);
        }

        public void PlayExploreAnimation()
        {
            ExplodeFX.Explode();
        }


        /// <summary>
        /// _Color2 goes from black to white over 20% of time and back over 80%. With the default
        /// 0.5 that is 0.1 s, then 0.4 s.
        /// </summary>
        public void PingImageObject(Image image, float time = 0.5f)
        {
            image.material = ShiroMaterial;
            image.material.SetColor("_Color2",Color.black);

            DOTween.To(() => image.material.GetColor("_Color2"), x => image.material.SetColor("_Color2", x), Color.white, time * 0.2f)
                .OnComplete(() => DOTween.To(() => image.material.GetColor("_Color2"), x => image.material.SetColor("_Color2", x), Color.black, time * 0.8f)
                    .OnComplete(() =>
                    {
                        // The image gets its default material back rather than whatever material
                        // it had before the flash.
                        image.material = image.defaultMaterial;
                    }));
        }
        public void PingSpriteObject(SpriteRenderer image, float time = 0.5f)
        {
            // The sprite's current material is kept so the final callback can put it back after
            // the flash.
            var oldMaterial = image.material;
            image.material = ShiroMaterial;
            image.material.SetColor("_Color2",Color.black);

            DOTween.To(() => image.material.GetColor("_Color2"), x => image.material.SetColor("_Color2", x), Color.white, time * 0.2f)
                .OnComplete(() => DOTween.To(() => image.material.GetColor("_Color2"), x => image.material.SetColor("_Color2", x), Color.black, time * 0.8f)
                    .OnComplete(() =>
                    {
                        image.material = oldMaterial;
                    }));
        }
    }
}
