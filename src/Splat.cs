/*
 * Pooled ground marker that shows one sprite per phase, can follow a transform at a fixed offset,
 * and fades out before returning to the pool. OnGive resets phases, alpha and fade, and Place
 * positions the marker. AdvancePhase and AdvanceBasePhase cycle the sprites and call the subclass
 * hooks. StartFade detaches the marker and starts the fade that Update runs.
 */
using UnityEngine;

public class Splat : PooledObject
{
  [SerializeField]
  protected SpriteRenderer sr;
  [SerializeField]
  protected SpriteRenderer baseSr;
  [SerializeField]
  protected Sprite[] phaseSprites;
  [SerializeField]
  protected Sprite[] basePhaseSprites;
  [SerializeField]
  float fadeRate = 2;
  [SerializeField]
  float backFadeRate = 8;
  float fadeValue = 1;
  float backFadeValue = 1;

  Transform follow;
  Vector3 followOffset;

  protected int PhaseIndex { get; private set; }
  protected int BasePhaseIndex { get; private set; }
  bool fade;
  void Update()
  {
    if (follow != null)
    {
      transform.position = follow.position + followOffset;
    }

    if (fade)
    {
      // Both fades write sr.color, so the faster back fade sets the visible alpha while fadeValue
      // only decides when to recycle. With rates 2 and 8, alpha reaches zero after 0.125 seconds
      // and recycling follows at 0.5 seconds.
      fadeValue = fadeValue - Time.deltaTime * fadeRate;
      sr.color = new Color(1, 1, 1, fadeValue);

      if (fadeValue <= 0)
      {
        Recycle();
      }

      backFadeValue = Mathf.Max(0, backFadeValue - Time.deltaTime * backFadeRate);
      sr.color = new Color(1, 1, 1, backFadeValue);
    }
  }

  public override void OnGive()
  {
    base.OnGive();
    fadeValue = 1;
    backFadeValue = 1;
    PhaseIndex = 0;
    sr.sprite = phaseSprites[PhaseIndex];
    if (baseSr)
    {
      BasePhaseIndex = 0;
      baseSr.sprite = basePhaseSprites[BasePhaseIndex];
    }
    fade = false;
    sr.color = new Color(1, 1, 1, 1);
    if (baseSr)
      baseSr.color = new Color(1, 1, 1, 1);
  }

  public void Place(Vector3 position, Quaternion rotation, float scaleFactor, Transform follow = null)
  {
    transform.position = position;
    transform.rotation = rotation;
    transform.localScale = Vector3.one * scaleFactor;
    sr.sprite = phaseSprites[0];
    this.follow = follow;
    if (follow != null)
    {
      // The offset is captured after placing, so Update keeps the same relative position.
      followOffset = transform.position - follow.position;
    }
  }

  public void AdvancePhase()
  {
    // The index wraps to 0 after the last sprite; with 3 sprites, index 2 advances to 0.
    PhaseIndex = (PhaseIndex + 1) % phaseSprites.Length;
    sr.sprite = phaseSprites[PhaseIndex];
    OnAdvancePhase();
  }
  public void AdvanceBasePhase()
  {
    if (!baseSr)
      return;
    BasePhaseIndex = (BasePhaseIndex + 1) % basePhaseSprites.Length;
    baseSr.sprite = basePhaseSprites[BasePhaseIndex];
    OnAdvanceBasePhase();
  }

  public virtual void PhaseUpdate(float current, float max) { }
  protected virtual void OnAdvancePhase() { }
  protected virtual void OnAdvanceBasePhase() { }

  public void StartFade()
  {
    fade = true;
    follow = null;
    if (baseSr)
      baseSr.color = new Color(1, 1, 1, 0);
  }

  public void SetSize(float width, float height)
  {
    sr.size = new Vector2(width, height);
    if (baseSr)
    {
      baseSr.size = new Vector2(width, height);
    }
  }
}
