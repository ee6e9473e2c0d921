/*
 * Marks one phase object of a phase sprite and caches its Recycler and AnySprite, which
 * PhaseSprite reads to pool, fade and reset the phase.
 */
using UnityEngine;

using Union.Common;

namespace Union.Visuals
{
  public class PhaseRenderer : LoadableComponent
  {
    [HideInInspector]
    public Recycler tcPhaseRecycler;
    [HideInInspector]
    public AnySprite tcAnySprite;

    public PhaseRenderer()
    {
    }

    private void LoadPhaseRenderer()
    {
      this.RefreshComponents();
    }

    public void RefreshComponents()
    {
      this.tcPhaseRecycler = this.LoadComponent<Recycler>();
      this.tcAnySprite = this.LoadComponent<AnySprite>();
    }

    public void OnRecyclerIsReused()
    {
      this.RefreshComponents();
      // On reuse the components are fetched again and, for the Combine2 shader, blend alpha goes
      // back to 0 so a previous blend does not carry over.
      if (this.tcAnySprite.ShaderType != AnySprite.ShaderTypes.Combine2)
        return;
      this.tcAnySprite.SetShaderFloat(AnySprite.ShaderProps.BlendAlpha, 0.0f);
    }

    protected override void OnComponentIsLoading()
    {
      base.OnComponentIsLoading();
      this.LoadPhaseRenderer();
    }
  }
}
