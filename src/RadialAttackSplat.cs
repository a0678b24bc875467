/*
 * Draws an attack marker in two ways through property blocks. In phase 0 it fills a circle using
 * _FillAmount. From phase 1 on, it switches to a radial material whose arc of the given angle
 * shrinks over time.
 */
using UnityEngine;

public class RadialAttackSplat : Splat
{
  [SerializeField]
  Material radialFillMaterial;
  [SerializeField]
  Material circularFillMaterial;
  [SerializeField]
  float angle;

  public override void OnGive()
  {
    base.OnGive();

    // Clearing the block before swapping the material drops shader values left over from the
    // radial phase when the object is reused.
    sr.SetPropertyBlock(null);
    sr.material = circularFillMaterial;
    MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();

    propertyBlock.SetFloat("_FillAmount", 0);
    propertyBlock.SetTexture("_MainTex", this.phaseSprites[0].texture);

    sr.SetPropertyBlock(propertyBlock);
  }

  protected override void OnAdvancePhase()
  {
    base.OnAdvancePhase();

    if (PhaseIndex == 1) // Regular attack phase
    {
      sr.SetPropertyBlock(null);
      sr.material = radialFillMaterial;
      MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();

      // _Angle centres the arc: a 90 degree attack gives (180 - 90) / 2 = 45.
      propertyBlock.SetFloat("_Angle", (180 - this.angle) / 2);
      propertyBlock.SetFloat("_Arc1", 360);
      propertyBlock.SetTexture("_MainTex", this.phaseSprites[this.PhaseIndex].texture);

      sr.SetPropertyBlock(propertyBlock);
    }
  }

  public override void PhaseUpdate(float current, float max)
  {
    switch (PhaseIndex)
    {
      case 0:
        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
        sr.GetPropertyBlock(propertyBlock);

        propertyBlock.SetFloat("_FillAmount", current / max);

        sr.SetPropertyBlock(propertyBlock);
        break;
      case 1:
      case 2:
        MaterialPropertyBlock propertyBlock2 = new MaterialPropertyBlock();
        sr.GetPropertyBlock(propertyBlock2);

        // _Arc1 falls from 360 to 360 minus the angle as current reaches max; an angle of 90 at
        // half time gives 315.
        propertyBlock2.SetFloat("_Arc1", 360 - this.angle * (current / max));

        sr.SetPropertyBlock(propertyBlock2);
        break;
    }
  }
}
