/*
 * Marks an attack with a fill shader. _FillAmount resets to zero on each phase and follows current
 * over max in PhaseUpdate, and the texture is always the current phase's sprite.
 */
using UnityEngine;

public class SimpleFilledAttackSplat : Splat
{
  public override void OnGive()
  {
    base.OnGive();
    MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();

    propertyBlock.SetFloat("_FillAmount", 0);
    propertyBlock.SetTexture("_MainTex", this.phaseSprites[0].texture);

    sr.SetPropertyBlock(propertyBlock);
  }

  protected override void OnAdvancePhase()
  {
    base.OnAdvancePhase();
    MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
    propertyBlock.SetFloat("_FillAmount", 0);
    propertyBlock.SetTexture("_MainTex", this.phaseSprites[PhaseIndex].texture);
    sr.SetPropertyBlock(propertyBlock);
  }

  public override void PhaseUpdate(float current, float max)
  {
    MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();

    // A fresh block replaces all values, so the texture is set again here; current 1 of max 4
    // fills a quarter.
    propertyBlock.SetFloat("_FillAmount", current / max);
    propertyBlock.SetTexture("_MainTex", this.phaseSprites[PhaseIndex].texture);

    sr.SetPropertyBlock(propertyBlock);
  }
}
