/*
 * Toggles what a spin sequence shows: Start hides the gnome animation, light and spinning object,
 * ShowSpin reveals the spinner, and ShowGnome swaps it for the gnome and light.
 */
using Spine.Modules.SkeletonGraphic;
using UnityEngine;

namespace VisualFX.Spinner
{
    public class SpinnerController : MonoBehaviour
    {
        public SkeletonGraphic GnomeAnima;
        public GameObject SpinnerFG;
        public GameObject SpiningObject;
        public GameObject Light;
        
        // Start is called before the first frame update
        void Start()
        {
            GnomeAnima.gameObject.SetActive(false);
            Light.SetActive(false);
            SpiningObject.SetActive(false);
        }

        public void ShowSpin()
        {
            SpiningObject.SetActive(true);
        }
        public void ShowGnome()
        {
            // Hidden first so the spinner does not stay visible behind the gnome.
            SpiningObject.SetActive(false);
            GnomeAnima.gameObject.SetActive(true);
            Light.SetActive(true);
        }
    }
}
