/*
 * Runs one timed area hit. On start it takes over the marker splat from the channel or execute
 * component it was built from, or draws a new splat from the pool. Each Update then re-queries the
 * search area and passes enemy hits to the effects. Regular and Fixed fire OnImpact when an enemy
 * first enters; Reverse fires it when a tracked enemy leaves, and again at finish for those still
 * inside. AddHit copies each new hit into the children's target sets.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SearchExecuteComponent : ActionComponent
{
  public enum Type
  {
    Regular,
    Reverse,
    Fixed
  }

  Vector3 offset;
  Vector3 direction;
  public ISearchArea search;
  int damage;
  public HashSet<Unit> targets;
  Splat splat;

  public ObjectPool<Splat> splatPool;

  float push = 0;
  public Unit caster;
  Vector3 noFollowTargetPos;
  SearchExecuteComponent[] children;
  float offsetFactor;
  bool follow, recycleOnFinish, advanceOnStart;

  SearchChannelComponent channelComponent;
  SearchExecuteComponent executeComponent;
  ActionEffect[] effects;
  Type type;

  /// <summary>
  /// Takes the caster, search area and pool from the channel component, so OnStart can also take
  /// over its splat.
  /// </summary>
  public SearchExecuteComponent(SearchChannelComponent channelComponent, ActionEffect[] effects = null, SearchExecuteComponent[] children = null, float offsetFactor = 1, bool follow = true, bool advanceOnStart = true, bool recycleOnFinish = true, Type type = Type.Regular)
  {
    this.caster = channelComponent.caster;
    this.search = channelComponent.search;
    this.channelComponent = channelComponent;
    this.splatPool = channelComponent.splatPool;
    Initialize(effects, children, offsetFactor, follow, advanceOnStart, recycleOnFinish, type);
  }

  public SearchExecuteComponent(SearchExecuteComponent executeComponent, ActionEffect[] effects = null, SearchExecuteComponent[] children = null, float offsetFactor = 1, bool follow = true, bool advanceOnStart = true, bool recycleOnFinish = true, Type type = Type.Regular)
  {
    this.caster = executeComponent.caster;
    this.search = executeComponent.search;
    this.executeComponent = executeComponent;
    this.splatPool = executeComponent.splatPool;
    Initialize(effects, children, offsetFactor, follow, advanceOnStart, recycleOnFinish, type);
  }

  public SearchExecuteComponent(Unit caster, ObjectPool<Splat> splatPool, ISearchArea searchArea, ActionEffect[] effects = null, SearchExecuteComponent[] children = null, float offsetFactor = 1, bool follow = true, bool advanceOnStart = true, bool recycleOnFinish = true, Type type = Type.Regular)
  {
    this.caster = caster;
    this.splatPool = splatPool;
    this.search = searchArea;
    Initialize(effects, children, offsetFactor, follow, advanceOnStart, recycleOnFinish, type);
  }

  private void Initialize(ActionEffect[] effects = null, SearchExecuteComponent[] children = null, float offsetFactor = 1, bool follow = true, bool advanceOnStart = true, bool recycleOnFinish = true, Type type = Type.Regular)
  {
    this.effects = effects;
    this.children = children;
    this.offsetFactor = offsetFactor;
    this.follow = follow;
    this.advanceOnStart = advanceOnStart;
    this.recycleOnFinish = recycleOnFinish;
    this.type = type;
  }

  public override void Activate(Vector3 offset, Vector3 direction)
  {
    splat = null;

    // The offset is stored already scaled. Without follow, the world position is fixed now from
    // the caster's current position.
    this.offset = offset * offsetFactor;
    this.direction = direction;
    this.targets = new HashSet<Unit>();
    if (!follow)
    {
      noFollowTargetPos = caster.transform.position + offset * offsetFactor;
    }
  }

  public Splat GetSplat()
  {
    Splat temp = splat;
    splat = null;
    return temp;
  }

  public bool HasSplat()
  {
    return splat != null;
  }

  public override void OnStart()
  {
    if (channelComponent != null)
    {
      if (channelComponent.HasSplat())
      {
        this.splat = channelComponent.GetSplat();
      }
      else
      {
        CreateSplat();
      }

      // Taken-over and newly drawn splats both move to their next sprite and base sprite here; a
      // component built directly from a caster never advances.
      if (advanceOnStart)
      {
        splat.AdvancePhase();
        splat.AdvanceBasePhase();
      }
    }
    else if (executeComponent != null)
    {
      if (executeComponent.HasSplat())
      {
        this.splat = executeComponent.GetSplat();
      }
      else
      {
        CreateSplat();
      }
      if (advanceOnStart)
      {
        splat.AdvancePhase();
        splat.AdvanceBasePhase();
      }
    }
    else
    {
      CreateSplat();
    }

    if (effects != null)
    {
      for (int i = 0; i < effects.Length; i++)
      {
        effects[i].OnStart();
      }
    }
  }

  void CreateSplat()
  {
    splat = splatPool.Give();
    search.PlaceSplat(splat, caster.transform.position, offset, direction, follow ? caster.transform : null);
  }

  public override void Update(float timeDelta, float currentTime, float maxTime)
  {
    // For example, maxTime 2 and currentTime 0.5 give 1.5 for Regular (ratio 0.75), 0.5 for
    // Reverse and 2 for Fixed (ratio always 1).
    float timeElapsed = 0;
    switch (type)
    {
      case Type.Regular:
        timeElapsed = maxTime - currentTime;
        break;
      case Type.Fixed:
        timeElapsed = maxTime;
        break;
      case Type.Reverse:
        timeElapsed = currentTime;
        break;
    }
    this.splat.PhaseUpdate(timeElapsed, maxTime);
    Vector3 abilityLocation = follow ? caster.transform.position + offset : noFollowTargetPos;

    List<Unit> targets = search.GetTargets(abilityLocation, direction, timeElapsed / maxTime);
    HashSet<Unit> currentTargets = new HashSet<Unit>();
    foreach (Unit U in targets)
    {
      // Only units on the other side from the caster count, and the caster itself is excluded.
      if (U != caster && U.isPlayer != caster.isPlayer)
      {
        currentTargets.Add(U);
        // this.targets lasts for the whole activation, so each unit triggers AddHit and the
        // Regular or Fixed impacts only once.
        if (!this.targets.Contains(U))
        {
          AddHit(U);
          if (type == Type.Regular || type == Type.Fixed)
          {
            if (effects != null)
            {
              for (int i = 0; i < effects.Length; i++)
              {
                effects[i].OnImpact(caster, U, abilityLocation, U.transform.position);
              }
            }
          }
        }
      }
    }

    if (type == Type.Reverse)
    {
      // ToArray iterates over a copy, because entries are removed from the set inside the loop.
      foreach (Unit U in this.targets.ToArray())
      {
        if (!currentTargets.Contains(U))
        {
          this.targets.Remove(U);
          if (effects != null)
          {
            for (int i = 0; i < effects.Length; i++)
            {
              effects[i].OnImpact(caster, U, abilityLocation, U.transform.position);
            }
          }
        }
      }
    }

    if (effects != null)
    {
      // OnStay runs every frame for every tracked unit, including units added by a parent's AddHit
      // that may lie outside this area.
      foreach (Unit U in this.targets)
      {
        for (int i = 0; i < effects.Length; i++)
        {
          effects[i].OnStay(timeDelta, caster, U, abilityLocation, U.transform.position);
        }
      }
    }
  }

  public void AddHit(Unit U)
  {
    this.targets.Add(U);
    if (children != null)
    {
      for (int i = 0; i < children.Length; i++)
      {
        children[i].AddHit(U);
      }
    }
  }

  public override void OnFinish()
  {
    if (type == Type.Reverse)
    {
      foreach (Unit U in this.targets)
      {
        if (effects != null)
        {
          for (int i = 0; i < effects.Length; i++)
          {
            // Reverse ends by impacting every unit still tracked, with the caster's position as
            // the ability location.
            effects[i].OnImpact(caster, U, caster.transform.position, U.transform.position);
          }
        }
      }
    }
    if (effects != null)
    {
      for (int i = 0; i < effects.Length; i++)
      {
        effects[i].OnFinish();
      }
    }
    // Without recycleOnFinish the splat stays held, so a following component can take it through
    // GetSplat.
    if (recycleOnFinish)
    {
      splat.StartFade();
      splat = null;
    }
  }

  public override void OnParry()
  {
    splat.StartFade();
    splat = null;
  }
  public override void OnCancel()
  {
    if (splat != null)
    {
      splat.StartFade();
    }
    splat = null;
  }

  public override void SetCastingAction(Action action)
  {
    base.SetCastingAction(action);

    if (effects != null)
    {
      foreach (ActionEffect effect in effects)
      {
        effect.SetCastingAction(action);
      }
    }
  }
}
