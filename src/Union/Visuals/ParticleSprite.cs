/*
 * Ties a particle system's start color and emission rate to the sprite's color and transparency.
 * LoadParticle records the particle's authored values once, and each transparency change rebuilds
 * start color and emission from those records, so scaling never compounds across calls. The
 * TransparencyConnection flags choose which properties follow.
 */
using UnityEngine;

namespace Union.Visuals
{
  [AddComponentMenu("Union/Sprites/Particle Sprite")]
  public class ParticleSprite : AnySprite
  {
    public ParticleSprite.TransparencyConnections TransparencyConnection;
    private ParticleSystem mParticle;
    private float emissionRate;
    private UnityEngine.Color startColor = UnityEngine.Color.white;

    public ParticleSprite()
    {
    }

    public ParticleSystem Particle
    {
      get
      {
        // Looked up lazily and cached; stays null when the object has no ParticleSystem, which
        // both callers check.
        if (this.mParticle == null)
          this.mParticle = this.GetComponent<ParticleSystem>();
        return this.mParticle;
      }
    }

    private void LoadParticle()
    {
      if (this.Particle == null)
        return;
      // Only single-color and two-color modes are read; for two colors the minimum is kept, and
      // other modes leave the white default.
      if (this.Particle.main.startColor.mode == ParticleSystemGradientMode.Color)
      {
        this.startColor = this.Particle.main.startColor.color;
      }
      else if (this.Particle.main.startColor.mode == ParticleSystemGradientMode.TwoColors)
      {
        this.startColor = this.Particle.main.startColor.colorMin;
      }
      // Two constants are averaged, e.g. 10 and 30 give 20; other curve modes leave the rate at 0.
      if (this.Particle.emission.rateOverTime.mode == ParticleSystemCurveMode.Constant)
        this.emissionRate = this.Particle.emission.rateOverTime.constant;
      else if (this.Particle.emission.rateOverTime.mode == ParticleSystemCurveMode.TwoConstants)
        this.emissionRate = (this.Particle.emission.rateOverTime.constantMin + this.Particle.emission.rateOverTime.constantMax) / 2f;
    }

    public override void OnAnySpriteIsChangedTransparency()
    {
      base.OnAnySpriteIsChangedTransparency();
      if (this.Particle == null || this.TransparencyConnection == ParticleSprite.TransparencyConnections.Nothing)
        return;
      // Entered when either color flag is set. The result is written as a single color, so a
      // two-color start is replaced by one color.
      if ((this.TransparencyConnection & ParticleSprite.TransparencyConnections.StartColorAndTransparency) != ParticleSprite.TransparencyConnections.Nothing)
      {
        UnityEngine.Color newStartColor = UnityEngine.Color.white;
        if ((this.TransparencyConnection & ParticleSprite.TransparencyConnections.StartColor) != ParticleSprite.TransparencyConnections.Nothing)
        {
          // Lerp moves from the recorded start color toward the sprite's Color as Transparency
          // goes from 0 to 1; only RGB is taken, alpha is set below.
          UnityEngine.Color color = UnityEngine.Color.Lerp(this.startColor, this.Color, this.Transparency);
          newStartColor.r = color.r;
          newStartColor.g = color.g;
          newStartColor.b = color.b;
        }
        else
        {
          newStartColor.r = this.startColor.r;
          newStartColor.g = this.startColor.g;
          newStartColor.b = this.startColor.b;
        }
        if ((this.TransparencyConnection & ParticleSprite.TransparencyConnections.StartTransparency) != ParticleSprite.TransparencyConnections.Nothing)
          newStartColor.a = this.startColor.a * this.Transparency;
        else
          newStartColor.a = this.startColor.a;
        ParticleSystem.MainModule main = this.Particle.main;
        main.startColor = new ParticleSystem.MinMaxGradient(newStartColor);
      }
      if ((this.TransparencyConnection & ParticleSprite.TransparencyConnections.EmissionRate) == ParticleSprite.TransparencyConnections.Nothing)
        return;
      ParticleSystem.EmissionModule emission = this.Particle.emission;
      // Emission scales from the recorded rate, e.g. 20 at Transparency 0.5 gives 10.
      emission.rateOverTime = new ParticleSystem.MinMaxCurve(this.emissionRate * this.Transparency);
    }

    protected override void OnComponentIsLoading()
    {
      // The records are read before base loading, because reading after a transparency write would
      // capture already scaled values.
      this.LoadParticle();
      base.OnComponentIsLoading();
    }

    /// <summary>
    /// Bit flags combined with OR: StartColorAndTransparency is 3 and All is 7.
    /// </summary>
    public enum TransparencyConnections
    {
      Nothing = 0,
      StartColor = 1,
      StartTransparency = 2,
      EmissionRate = 4,
      StartColorAndTransparency = StartColor | StartTransparency,
      All = StartColor | StartTransparency | EmissionRate,
    }
  }
}
