/*
 * Destroys its game object once the particle system has finished playing, if IsAutoDestroying is
 * set; with no system assigned it uses the one on the same object.
 */
using UnityEngine;

using Union.Common;

namespace Union.Visuals
{
  public class ParticleSystemAutoDestroy : LoadableComponent
  {
    public bool IsAutoDestroying;
    public ParticleSystem ParticleSystem;

    protected override void OnComponentIsLoading()
    {
      base.OnComponentIsLoading();
      if (this.ParticleSystem == null)
        this.ParticleSystem = this.GetComponent<ParticleSystem>();
    }

    protected virtual void Update()
    {
      if (!(this.ParticleSystem != null) || !this.IsAutoDestroying || this.ParticleSystem.IsAlive())
        return;
      Toolkit.Destroy(this.gameObject);
    }
  }
}
