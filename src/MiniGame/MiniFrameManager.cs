/*
 * Keeps the board's frames in the fixed order other code uses as frame indices, and picks a
 * uniformly random empty frame by rebuilding the list of empty indices on every request.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MiniGame
{
	public class MiniFrameManager : MonoBehaviour
	{
	    public List<MiniFrame> MiniFrames;

		private List<int> _indices;

	    public bool IsFramesEmpty
	    {
		    get
			{
				foreach (var frame in MiniFrames)
				{
					if (frame.Gnome != null)
					{
						return false;
					}
				}
				return true;
		    }
	    }

	    void Start()
	    {
		    _indices = new List<int>();
	    }

	    private void FillIndices()
	    {
		    _indices.Clear();
		    for (int i = 0; i < MiniFrames.Count; i++)
		    {
			    if (MiniFrames[i].Gnome == null)
			    {
				    _indices.Add(i);
			    }
		    }
	    }

	    /// <summary>
	    /// Returns null when every frame holds a gnome, which is how TimerCallback knows to skip a
	    /// spawn.
	    /// </summary>
	    public MiniFrame GetEmptyframe()
	    {
		    FillIndices();
		    if (_indices.Count > 0)
		    {
			    int index = Random.Range(0, _indices.Count);
			    return (MiniFrames[_indices[index]]);
		    }

		    return null;
	    }
    }    
}
