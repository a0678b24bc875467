/*
 * Plays the configured animation when taken from the pool, and returns itself once that animation
 * has finished outside any transition.
 */
using UnityEngine;

public class AnimatedEffect : PooledObject
{
  [SerializeField]
  Animator anim;
  [SerializeField]
  string startingAnimation;

  public override void OnGive()
  {
    anim.Play(startingAnimation);
  }

  public void Update()
  {
    if (anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 1 && !anim.IsInTransition(0))
    {
      Recycle();
    }
  }
}
