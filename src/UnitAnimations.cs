/*
 * Drives separate leg and arm animators and offers speed, duration and crossfade helpers. Each
 * animator's trigger parameters are cached at Start, so setting a trigger can first clear all
 * pending ones. The arms flag picks the arm animator when true and the leg animator otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitAnimations : MonoBehaviour
{
  [SerializeField]
  Animator legsAnimator;
  [SerializeField]
  Animator armsAnimator;
  List<AnimatorControllerParameter> legTriggers = new List<AnimatorControllerParameter>(), armTriggers = new List<AnimatorControllerParameter>();

  void Start()
  {
    foreach (AnimatorControllerParameter param in armsAnimator.parameters)
    {
      if (param.type == AnimatorControllerParameterType.Trigger)
      {
        armTriggers.Add(param);
      }
    }

    foreach (AnimatorControllerParameter param in legsAnimator.parameters)
    {
      if (param.type == AnimatorControllerParameterType.Trigger)
      {
        legTriggers.Add(param);
      }
    }
  }

  void Update()
  {

  }

  void ResetTriggers(bool arms = true)
  {
    List<AnimatorControllerParameter> triggers = arms ? armTriggers : legTriggers;
    Animator animator = arms ? armsAnimator : legsAnimator;
    for (int i = 0; i < triggers.Count; i++)
    {
      animator.ResetTrigger(triggers[i].name);
    }
  }

  public void SetWalkSpeed(float speed)
  {
    legsAnimator.SetFloat("WalkSpeed", speed);
    armsAnimator.SetFloat("WalkSpeed", speed);
  }

  public void SetAnimationTime(string name, float time, bool arms = true)
  {
    Animator animator = arms ? armsAnimator : legsAnimator;
    // Stores a playback rate, so a 0.5 second duration gives 2 and a time of 0 gives infinity.
    animator.SetFloat(name, 1.0f / time);
  }

  public void SetTrigger(string name, bool arms = true)
  {
    Animator animator = arms ? armsAnimator : legsAnimator;
    // Resetting first stops an earlier unconsumed trigger from firing after this one.
    ResetTriggers(arms);
    animator.SetTrigger(name);
  }

  public void SwitchTo(string name, bool arms = true)
  {
    Animator animator = arms ? armsAnimator : legsAnimator;
    animator.CrossFadeInFixedTime(name, 0.1f);
  }
}
