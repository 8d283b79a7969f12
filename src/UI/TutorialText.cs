/*
 * Copies the serialized localizedText string into the referenced Text once, when Start runs.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    [RequireComponent(typeof(Text))]
    public class TutorialText : MonoBehaviour
    {
        public Text text;
        public string localizedText;

        private void Start()
        {
            text.text = localizedText;
        }
    }
}
