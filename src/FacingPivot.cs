/*
 * Turns this transform about its parent's up axis toward a target direction. It uses an angular
 * speed that builds toward the target and brakes faster when spinning away from it. When near the
 * target in both angle and speed, it steps straight toward the target instead; elsewhere it
 * integrates the speed.
 */
using UnityEngine;

public class FacingPivot : MonoBehaviour
{
  float currentSpeed = 0;
  Vector3 targetDirection = Vector3.forward;
  float currentAngle = 0f;

  [SerializeField]
  float acceleration = 1f;
  [SerializeField]
  float maxSpeed = 10f;
  float angleCutoff = 1f;
  float softAngleCutoff = 10f;
  [SerializeField]
  bool debug;

  void Start()
  {

  }

  void Update()
  {
    float setSpeedCutoff = maxSpeed * 5f * Time.deltaTime;
    float softCutoff = maxSpeed * 20f * Time.deltaTime;
    float deltaAngle = Vector3.SignedAngle(transform.forward, targetDirection, Vector3.up);

    if (Mathf.Abs(deltaAngle) >= angleCutoff)
    {
      // The factor is 1 when accelerating toward the target and 4 when opposing the current spin.
      float speedChange = acceleration * Time.deltaTime * Mathf.Sign(deltaAngle) * (Mathf.Sign(deltaAngle) == Mathf.Sign(currentSpeed) ? 1 : 4f);
      if (currentSpeed == 0)
      {
        currentSpeed += speedChange;
        currentSpeed = Mathf.Sign(currentSpeed) * Mathf.Min(Mathf.Abs(currentSpeed), maxSpeed);
      }
      else
      {
        // Speed can reach zero but cannot change sign in one step, and its magnitude never exceeds
        // maxSpeed.
        currentSpeed = Mathf.Sign(currentSpeed) * Mathf.Clamp(Mathf.Sign(currentSpeed) * (currentSpeed + speedChange), 0, maxSpeed);
      }
    }

    if (Mathf.Abs(currentSpeed) < softCutoff && Mathf.Abs(deltaAngle) < softAngleCutoff)
    {
      currentAngle = (Vector3.SignedAngle(Vector3.forward, targetDirection, Vector3.up) + 360) % 360;
      if (Mathf.Abs(currentSpeed) >= setSpeedCutoff || Mathf.Abs(deltaAngle) > angleCutoff)
      {
        // This starts from the target angle and backs off by all but maxSpeed/10*deltaTime, so it
        // moves at most that far toward the target. A smaller remaining gap lands exactly on the
        // target.
        currentAngle -= Mathf.Sign(deltaAngle) * Mathf.Max(0, Mathf.Abs(deltaAngle) - maxSpeed / 10f * Time.deltaTime);
      }
    }
    else
    {
      currentAngle += currentSpeed * Time.deltaTime;
    }

    transform.rotation = GetRotationFromAngle(currentAngle);
  }

  public void SetTargetDirection(Vector3 newTarget)
  {
    targetDirection = newTarget;
  }

  Quaternion GetRotationFromAngle(float angle)
  {
    if (debug)
    {
      Debug.Log("Parent rotation: " + transform.parent.rotation.ToString());
    }
    Vector3 up = transform.parent.rotation * Vector3.up;
    if (debug)
    {
      Debug.Log("New up: " + up.ToString());
    }
    // Projecting world forward onto the plane normal to the parent's up keeps the angle level on a
    // tilted parent.
    Vector3 newForward = (Vector3.forward - up * Vector3.Dot(Vector3.forward, up)).normalized;
    Vector3 rotatedForward = Quaternion.AngleAxis(angle, up) * newForward;
    if (debug)
    {
      Debug.Log("New forward: " + rotatedForward.ToString());
    }

    return Quaternion.LookRotation(rotatedForward, up);
  }
}
