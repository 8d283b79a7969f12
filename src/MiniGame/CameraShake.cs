using UnityEngine;
using Spine.Components;
using JetBrains.Annotations;

namespace MiniGame
{
	public class CameraShake : MonoBehaviour
	{
		// Transform of the camera to shake. Grabs the gameObject's transform
		// if null.
		[CanBeNull] public Transform CamTransform;
		public Transform HummerTransform;

		// How long the object should shake for.
		private float _shakeDuration;
		private Vector3 _originalPos;
		private Vector3 _originalHummerPos;

		// Amplitude of the shake. A larger value shakes the camera harder.
		[HideInInspector] public float ShakeAmount = 0.7f;
		private float _shakeAmount = 1f;
		public float DecreaseFactor = 1.0f;

		public float ShakeDuration
		{
			get { return _shakeDuration; }
			set
			{
				// Setting a duration restarts the shake: it captures the hammer's current rest
				// position, unless a shake has it displaced, and resets the amplitude.
				if (_shakeDuration <= 0)
					_originalHummerPos = HummerTransform.localPosition;
				_shakeAmount = 0.23f;
				_shakeDuration = value;
			}
		}

		public Vector3 OriginalHummerPos
		{
			get { return _originalHummerPos; }
			set { _originalHummerPos = value; }
		}

		private void Awake()
		{
			if (CamTransform == null)
			{
				CamTransform = GetComponent (typeof(Transform)) as Transform;
				ShakeAmount = 0.23f;
			}
		}

		private void OnEnable()
		{
			_originalPos = CamTransform.localPosition;
			_originalHummerPos = HummerTransform.localPosition; 
		}

		private void Update()
		{
			// Shaking runs while the duration is positive; each frame both camera and hammer get
			// the same random offset from their rest positions, so they move together.
			if (ShakeDuration > 0)
			{
				Vector3 shake = Random.insideUnitSphere;

				CamTransform.localPosition = _originalPos + shake * _shakeAmount;
				HummerTransform.localPosition = _originalHummerPos + shake * _shakeAmount;
				
				float dt = Time.deltaTime;

				// Amplitude decays three times slower than the duration; if it drops below zero it
				// is clamped to a small positive value rather than stopping.
				_shakeAmount -= dt * DecreaseFactor / 3f;
				if (_shakeAmount < 0)
				{
					_shakeAmount = 0.023f;
				}
				
				_shakeDuration -= dt * DecreaseFactor;
			}
			else
			{
				_shakeAmount = ShakeAmount;
				_shakeDuration = 0f;
				CamTransform.localPosition = _originalPos;
				HummerTransform.localPosition = _originalHummerPos;
			}
		}
	}
}
