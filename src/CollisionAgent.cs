/*
 * Moves a sphere-shaped agent by a decaying velocity and pushes it out of other agents and box
 * walls on the horizontal plane. DetectAgentCollisions fills two stacks through GetColliderOverlap
 * and drains them into spacingDir. CollisionSpacing then applies that offset and calls the OnMove
 * callback, so detection must come first in each step. AddVelocity divides by mass,
 * MoveUsingVelocity decays speed linearly, and ExpectedTravel predicts that same decay.
 */
using UnityEngine;
using System.Collections.Generic;

public class CollisionAgent
{

  public delegate float GetSpeedDelegate();
  public delegate void OnMoveDelegate();

  /// <summary>
  /// Shared buffer for the non-allocating overlap queries, so each query sees at most 15 colliders.
  /// </summary>
  protected Collider[] col = new Collider[15];
  public Transform transform { get; private set; }
  public GetSpeedDelegate GetExpectedSpeed { get; private set; }

  SphereCollider sphereCollider;
  float mass = 1f;
  const float deceleration = 40;

  Stack<CollisionAgent> currentOverlap = new Stack<CollisionAgent>();
  Stack<BoxCollider> wallOverlap = new Stack<BoxCollider>();
  Vector3 spacingDir = Vector3.zero;
  Vector3 velocity = Vector3.zero;

  OnMoveDelegate OnMove;

  public bool disabled;

  public CollisionAgent(SphereCollider sphereCollider, Transform parent, float mass, GetSpeedDelegate speedDelegate, OnMoveDelegate OnMove)
  {
    this.sphereCollider = sphereCollider;
    this.mass = mass;
    transform = parent;
    GetExpectedSpeed = speedDelegate;
    this.OnMove = OnMove;
  }

  public float GetColliderRadius()
  {
    return sphereCollider.radius * transform.localScale.x;
  }

  public void GetColliderOverlap()
  {
    // The first pass takes colliders on every layer and keeps the other agents; the second pass
    // uses the wall layer and keeps only boxes. Both passes query half a unit above the pivot.
    int num = Physics.OverlapSphereNonAlloc(transform.position + Vector3.up * 0.5f, transform.localScale.x / 2, col);
    for (int i = 0; i < num; i++)
    {
      CollisionAgent other = col[i]?.GetComponent<IHaveCollisionAgent>()?.GetCollisionAgent();

      if (other != null && other != this)
      {
        currentOverlap.Push(other);
      }
    }

    num = Physics.OverlapSphereNonAlloc(transform.position + Vector3.up * 0.5f, transform.localScale.x / 2, col, LayerLibrary.wallLayer);
    for (int i = 0; i < num; i++)
    {
      if (col[i] != null && col[i] is BoxCollider)
        wallOverlap.Push((BoxCollider)col[i]);
    }
  }

  Vector3[] GetBoxCorners(Vector3 pos, float radius)
  {
    return new Vector3[]
    {
      pos + new Vector3(radius, 0, radius),
      pos + new Vector3(radius, 0, -radius),
      pos + new Vector3(-radius, 0, radius),
      pos + new Vector3(-radius, 0, -radius)
    };
  }

  Vector3 GetClosestBoxCorner(Vector3 pos, float radius)
  {
    Vector3[] corners = GetBoxCorners(pos, radius);
    Vector3 closestCorner = Vector3.zero;
    bool init = false;
    for (int i = 0; i < corners.Length; i++)
    {
      if (!init || Vector3.Distance(corners[i], transform.position) < Vector3.Distance(closestCorner, transform.position))
      {
        init = true;
        closestCorner = corners[i];
      }
    }
    return closestCorner;
  }

  public void MoveUsingVelocity()
  {
    transform.position += velocity * Time.deltaTime;
    // Slowdown is linear and clamped at zero: speed 10 with deltaTime 0.1 becomes 6.
    velocity = velocity.normalized * Mathf.Max(0, velocity.magnitude - deceleration * Time.deltaTime);
  }

  public void AddVelocity(Vector3 newVelocity)
  {
    // An impulse of 6 on mass 2 adds a speed of 3.
    velocity += newVelocity / mass;
  }

  public void DetectAgentCollisions()
  {
    GetColliderOverlap();
    spacingDir = Vector3.zero;
    while (currentOverlap.Count > 0)
    {
      CollisionAgent other = currentOverlap.Pop();
      // This is half the overlap depth, since the other agent moves its own half: radii 1 and 1 at
      // distance 1.5 give 0.25.
      float force = (this.GetColliderRadius() + other.GetColliderRadius() - Vector3.Distance(transform.position, other.transform.position)) / 2;
      // Equal masses give 1; a mass-1 agent against a mass-3 agent gets 2, so lighter agents move
      // further.
      float forceTransfer = (mass + other.mass) / mass / 2;
      spacingDir += Vector3.Normalize(transform.position - other.transform.position) * force * forceTransfer;
    }

    while (wallOverlap.Count > 0)
    {
      BoxCollider col = wallOverlap.Pop();
      float radius = col.size.x / 2;
      Vector3 vectorFromWall = transform.position - col.transform.position;
      Vector3 vectorFromWallNormalized = vectorFromWall.normalized;
      // Beyond the half-width on both x and z, the agent sits off a corner and is pushed from the
      // nearest corner. Otherwise it is pushed off the face on the axis with the larger offset.
      // size.x serves as the half-width for both axes.
      if (Mathf.Abs(vectorFromWall.x) > radius && Mathf.Abs(vectorFromWall.z) > radius)
      {
        Vector3 corner = GetClosestBoxCorner(col.transform.position, radius);
        Vector3 vectorToCorner = (transform.position - corner).normalized;
        spacingDir += vectorToCorner * (GetColliderRadius() - Vector3.Distance(transform.position, corner));
      }
      else
      {
        if (Mathf.Abs(vectorFromWallNormalized.x) > Mathf.Abs(vectorFromWallNormalized.z))
        {
          float x = Mathf.Sign(vectorFromWallNormalized.x) * radius;
          // The push is half-width plus own radius minus the gap: 1 + 0.5 - 1.2 gives 0.3.
          spacingDir += new Vector3(x, 0, 0).normalized * (radius + GetColliderRadius() - Mathf.Abs(vectorFromWall.x));
        }
        else
        {
          float z = Mathf.Sign(vectorFromWallNormalized.z) * radius;
          spacingDir += new Vector3(0, 0, z).normalized * (radius + GetColliderRadius() - Mathf.Abs(vectorFromWall.z));
        }
      }
    }
  }

  public virtual void CollisionSpacing()
  {
    transform.position += new Vector3(spacingDir.x, 0, spacingDir.z);
    OnMove();
  }

  /// <summary>
  /// Distance over time t under constant deceleration, v*t - 40*t²/2, with t capped at the
  /// stopping time v/40, past which the unit stays where it stopped.
  /// </summary>
  public Vector3 ExpectedTravel(float time)
  {
    // Speed 20 stops after 0.5 seconds, so ExpectedTravel(2) returns 20*0.5 - 40*0.25/2 = 5 along
    // the velocity.
    time = Mathf.Min(time, velocity.magnitude / deceleration);
    return velocity.normalized * Mathf.Max(0, velocity.magnitude * time - deceleration * time * time / 2);
  }

  public void ClearVelocity()
  {
    velocity = Vector3.zero;
  }
}
