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
      if ((Object) this.ParticleSystem == (Object) null)
        this.ParticleSystem = this.GetComponent<ParticleSystem>();
    }

    protected virtual void Update()
    {
      if (!((Object) this.ParticleSystem != (Object) null) || !this.IsAutoDestroying || this.ParticleSystem.IsAlive())
        return;
      Toolkit.Destroy(this.gameObject);
    }
  }
}
