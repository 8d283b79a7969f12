/*
 * Stores one Gnome reference, SelectedGnome, starting as null.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using Items;
using DG.Tweening;

namespace Manager {
  public class MergeController : MonoBehaviour {
    public Gnome SelectedGnome { get; set; } = null;
  }
}
