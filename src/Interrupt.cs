/*
 * Pairs an animation name with a Timer of the given duration, which Update advances by a fixed 1
 * per call until done. The static priorities rank stun at 100, parry at 1 and being parried at 0.
 */
using UnityEngine;

public class Interrupt
{
  public static float stunPriority = 100;
  public static float parryPriority = 1;
  public static float getParriedPriority = 0;
  public string animationName;
  Timer timer;

  public Interrupt(string animationName, float duration)
  {
    this.animationName = animationName;
    this.timer = new Timer(duration, 0);
    timer.Activate(false);
  }

  /// <summary>
  /// Returns true while the interrupt is still running.
  /// </summary>
  public bool Update()
  {
    timer.TimerUpdate(1f);

    return !timer.done;
  }
}
