/*
 * Sends one target direction to a set of body pivots and a separate leg pivot, and can save,
 * restore, enable or disable them together. GetRotation builds its result from the last direction
 * given to SetTargetDirection.
 */
using System.Collections.Generic;
using UnityEngine;

public class FacingPivotManager : MonoBehaviour
{
  [SerializeField]
  FacingPivot[] pivots;
  [SerializeField]
  FacingPivot legPivot;

  List<Quaternion> savedRotations;
  Quaternion savedLegRotation;
  Vector3 targetDirection;

  void Start()
  {

  }

  void Update()
  {

  }

  public Quaternion GetRotation()
  {
    return Quaternion.LookRotation(targetDirection, Vector3.up);
  }

  public void SetTargetDirection(Vector3 direction)
  {
    targetDirection = direction;
    for (int i = 0; i < pivots.Length; i++)
    {
      pivots[i].SetTargetDirection(direction);
    }
  }
  public void SetLegTargetDirection(Vector3 direction)
  {
    legPivot.SetTargetDirection(direction);
  }

  public void SavePivotRotations()
  {
    savedRotations = new List<Quaternion>();
    for (int i = 0; i < pivots.Length; i++)
    {
      savedRotations.Add(pivots[i].transform.rotation);
    }
    savedLegRotation = legPivot.transform.rotation;
  }

  public void RestorePivotRotations()
  {
    // Needs an earlier SavePivotRotations call; saved rotations are matched to pivots by index.
    for (int i = 0; i < savedRotations.Count; i++)
    {
      pivots[i].transform.rotation = savedRotations[i];
    }
    legPivot.transform.rotation = savedLegRotation;
  }

  public void SetPivotsEnabled(bool enabled)
  {
    for (int i = 0; i < pivots.Length; i++)
    {
      pivots[i].enabled = enabled;
    }
    legPivot.enabled = enabled;
  }
}
