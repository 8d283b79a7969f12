/*
 * One cell of the board, holding at most one gnome; it reports its size and list position and
 * sends clicks to its gnome or, when empty, to the controller's plain hammer swing.
 */
using UnityEngine;

namespace MiniGame
{
	public class MiniFrame : MonoBehaviour
	{
		private SpriteRenderer _renderer;
		public MiniGnome Gnome { get; set; }

		public void SetGnome(MiniGnome gnome)
		{
			Gnome = gnome;
			Gnome.SetFrame(this);
		}

		public Vector2 Size
		{
			get
			{
				if (_renderer == null)
				{
					_renderer = GetComponent<SpriteRenderer>();
				}
				return _renderer.bounds.size;
			}
		}

		/// <summary>
		/// Position in MiniFrameManager.MiniFrames, searched on each read; -1 if absent.
		/// </summary>
		public int Index
		{
			get
			{
				return MiniGameController.Instance.Frames.MiniFrames.IndexOf(this);
			}
		}
		
		public void OnMouseDown()
		{
			if (Gnome != null)
			{
				Gnome.OnMouseDown();
			}
			else
			{
				MiniGameController.Instance.OnMouseDown();
			}
		}

	}
}
