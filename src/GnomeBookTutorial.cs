/*
 * Each time the object is enabled, shows the gnome in one skin and uses a DOTween sequence to swap
 * skins at 0.9 s and again at 2.1 s. Every swap is followed by SetToSetupPose so attachments from
 * the previous skin don't linger.
 */
using Spine.Modules.SkeletonGraphic;
using DG.Tweening;
using UnityEngine;

public class GnomeBookTutorial : MonoBehaviour {
	
    public SkeletonGraphic GnomeSkeletonGraphic;
	private Sequence _sequence;
	
	private void OnEnable() {
		// A run still going from an earlier enable stops, so its callbacks don't switch skins.
		if (_sequence != null) _sequence.Kill();
		Sequence sequence = _sequence = DOTween.Sequence();
		GnomeSkeletonGraphic.Skeleton.SetSkin("_2b_H2");
		GnomeSkeletonGraphic.Skeleton.SetToSetupPose();
		sequence.InsertCallback(0.9f, delegate ( ) {
			GnomeSkeletonGraphic.Skeleton.SetSkin("_2b_noHummer");
			GnomeSkeletonGraphic.Skeleton.SetToSetupPose();
		});
		sequence.InsertCallback(2.1f, delegate() {
			GnomeSkeletonGraphic.Skeleton.SetSkin("_2b_H3");
			GnomeSkeletonGraphic.Skeleton.SetToSetupPose();
		});
		sequence.Play();
	}
}
