/*
 * Shows one of a list of phase objects, or a blend of two neighbours, driven by a float phase. A
 * PhaseSpritePhases component on PhasesObject supplies template renderers; on first refresh each
 * is either left to its Recycler, which makes instances on demand, or replaced by a private copy
 * under this sprite. SetPhase clamps the phase, and RefreshPhase maps it to an A and a B index,
 * loads or releases renderers so only those two stay out, and positions them. RefreshFade then
 * sets their visibility and transparency from the phase's fractional part, and Update can animate
 * the phase back and forth.
 */
using UnityEngine;

using Union.Common;

namespace Union.Visuals
{
  [AddComponentMenu("Union/Sprites/Phase Sprite")]
  public class PhaseSprite : AnySprite
  {
    public GameObject PhasesObject;
    protected int mPhaseNumber;
    /// <summary>
    /// Template list whose PhaseRenderers array sets the phase count.
    /// </summary>
    protected PhaseSpritePhases phases;
    /// <summary>
    /// Per-phase recycler, set only for templates pooled by their Recycler.
    /// </summary>
    protected Recycler[] mPhaseRecyclers;
    /// <summary>
    /// Per-phase live instance, or null when not loaded; pooled slots are nulled again when
    /// recycled, while private copies stay here.
    /// </summary>
    protected PhaseRenderer[] mPhaseRenderers;
    /// <summary>
    /// Starting phase, applied on load and on recycler reuse, and reapplied each frame by Update
    /// while PhaseSpeed is 0 and this is above 0.
    /// </summary>
    [Range(-1f, 10f)]
    public float PhaseFirst;
    /// <summary>
    /// Fade thresholds: A is fully shown up to PhaseAFade1 and hidden from PhaseAFade0; B is hidden
    /// up to PhaseBFade0 and fully shown from PhaseBFade1.
    /// </summary>
    [Range(0.0f, 1f)]
    public float PhaseAFade1 = 1f;
    [Range(0.0f, 1f)]
    public float PhaseAFade0 = 1f;
    [Range(0.0f, 1f)]
    public float PhaseBFade0 = 1f;
    [Range(0.0f, 1f)]
    public float PhaseBFade1 = 1f;
    public Vector3 PhaseAOffset = Vector3.zero;
    public Vector3 PhaseBOffset = Vector3.zero;
    /// <summary>
    /// When set, only renderer A is used and the blend is done by its Combine2 shader instead of by
    /// a second renderer.
    /// </summary>
    public bool PhasesAreCombine2Blended;
    public bool PhaseTerminalsAreNotBlended = true;
    public float PhaseSpeed = 1f;
    protected float mPhase;
    protected float mPhaseMax;
    /// <summary>
    /// Equals the loaded A index, or -1 when nothing is loaded; -1 forces the next SetPhase to
    /// refresh even at the same phase.
    /// </summary>
    protected int mPhaseIndex;
    /// <summary>
    /// Phase indices whose renderers currently fill slots A and B, or -1.
    /// </summary>
    protected int mLoadedPhaseAIndex;
    protected int mLoadedPhaseBIndex;

    public PhaseSprite()
    {
    }

    public float Phase
    {
      get
      {
        return this.mPhase;
      }
      set
      {
        this.SetPhase(value);
      }
    }

    public int PhaseIndex
    {
      get
      {
        return this.mPhaseIndex;
      }
      set
      {
        // The integer is used as a phase value, so index 2 means phase 2.0.
        this.SetPhase(value);
      }
    }

    public float PhaseMax
    {
      get
      {
        return this.mPhaseMax;
      }
    }

    /// <summary>
    /// With no PhasesObject the phase count is 0 and no renderer is ever shown. The maximum equals
    /// the phase count, so with 4 phases SetPhase accepts 0 to 4.
    /// </summary>
    private void LoadPhase()
    {
      this.mPhaseNumber = 0;
      if (this.PhasesObject != null)
      {
        this.phases = LoadableComponent.LoadComponent<PhaseSpritePhases>(this.PhasesObject);
        if (this.phases == null)
          throw new UnityException("There is no phases defined for this phase sprite!");
        this.phases.RefreshPhases(this);
        this.mPhaseNumber = this.phases.PhaseRenderers.Length;
      }
      this.mPhase = this.PhaseFirst;
      this.mPhaseMax = this.mPhaseNumber;
      this.mPhaseIndex = -1;
      this.mLoadedPhaseAIndex = -1;
      this.mLoadedPhaseBIndex = -1;
    }

    /// <summary>
    /// Releases every phase renderer, not only the loaded pair, and marks nothing loaded.
    /// </summary>
    public void FlushPhases()
    {
      this.mPhaseIndex = -1;
      if (this.mPhaseRenderers != null)
      {
        for (int phaseIndex = 0; phaseIndex < this.mPhaseNumber; ++phaseIndex)
          this.CleanPhaseRenderer(phaseIndex);
      }
      this.mLoadedPhaseAIndex = -1;
      this.mLoadedPhaseBIndex = -1;
    }

    public void SetPhase(float phase)
    {
      // Clamps to the range 0 to PhaseMax, so a negative PhaseFirst ends up as 0.
      if (phase < 0.0)
        phase = 0.0f;
      else if (phase >= this.mPhaseMax)
        phase = this.mPhaseMax;
      if (phase == this.mPhase && this.mPhaseIndex >= 0)
        return;
      this.mPhase = phase;
      this.RefreshPhase(false);
    }

    private void CleanPhaseRenderers()
    {
      if (this.mPhaseIndex < 0)
        return;
      if (this.mLoadedPhaseAIndex >= 0)
        this.CleanPhaseRenderer(this.mLoadedPhaseAIndex);
      if (this.mLoadedPhaseBIndex >= 0)
        this.CleanPhaseRenderer(this.mLoadedPhaseBIndex);
      this.mPhaseIndex = -1;
    }

    /// <summary>
    /// Pooled renderers go back to their recycler and the slot is cleared, so the next load takes a
    /// fresh instance; private copies are only deactivated and kept.
    /// </summary>
    private void CleanPhaseRenderer(int phaseIndex)
    {
      if (phaseIndex == this.mLoadedPhaseAIndex)
        this.mLoadedPhaseAIndex = -1;
      if (phaseIndex == this.mLoadedPhaseBIndex)
        this.mLoadedPhaseBIndex = -1;
      PhaseRenderer phaseRenderer = this.mPhaseRenderers[phaseIndex];
      if (phaseRenderer == null)
        return;
      Recycler phaseRecycler = this.mPhaseRecyclers[phaseIndex];
      if (phaseRecycler != null)
      {
        phaseRecycler.RecycleInstance(phaseRenderer.tcPhaseRecycler);
        this.mPhaseRenderers[phaseIndex] = null;
      }
      else
      {
        phaseRenderer.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Does nothing if the phase already fills this slot. A pooled phase with no instance takes one
    /// from its recycler and is reparented under this sprite with its object briefly deactivated,
    /// then has its transparency reset. A phase with neither instance nor recycler returns without
    /// marking the slot, which stays -1.
    /// </summary>
    private void LoadPhaseRenderer(int phaseIndex, bool isPhaseA)
    {
      if (isPhaseA)
      {
        if (this.mLoadedPhaseAIndex == phaseIndex)
          return;
      }
      else if (this.mLoadedPhaseBIndex == phaseIndex)
        return;
      PhaseRenderer component = this.mPhaseRenderers[phaseIndex];
      if (component == null)
      {
        Recycler phaseRecycler = this.mPhaseRecyclers[phaseIndex];
        if (phaseRecycler == null)
          return;
        GameObject gameObject = phaseRecycler.ReuseInstance().gameObject;
        component = LoadableComponent.LoadComponent<PhaseRenderer>(gameObject);
        this.mPhaseRenderers[phaseIndex] = component;
        component.RefreshComponents();
        gameObject.SetActive(false);
        component.transform.parent = this.transform;
        gameObject.SetActive(true);
        if (component.tcAnySprite != null)
          component.tcAnySprite.ResetTransparency();
      }
      component.gameObject.SetActive(true);
      if (isPhaseA)
        this.mLoadedPhaseAIndex = phaseIndex;
      else
        this.mLoadedPhaseBIndex = phaseIndex;
    }

    /// <summary>
    /// The first call builds the per-phase arrays from the templates, so LoadPhase must have run
    /// before it.
    /// </summary>
    public void RefreshPhase(bool isCleanRefresh)
    {
      if (this.mPhaseRenderers == null)
      {
        this.mPhaseRecyclers = new Recycler[this.mPhaseNumber];
        this.mPhaseRenderers = new PhaseRenderer[this.mPhaseNumber];
        for (int index = 0; index < this.mPhaseNumber; ++index)
        {
          PhaseRenderer phaseRenderer = this.phases.PhaseRenderers[index];
          if (!(phaseRenderer == null))
          {
            phaseRenderer.RefreshComponents();
            // A template whose recycler is recycling is left to that recycler; otherwise a private
            // copy is made now, named after this sprite and kept inactive until needed.
            if (phaseRenderer.tcPhaseRecycler != null && phaseRenderer.tcPhaseRecycler.IsRecycling)
            {
              this.mPhaseRecyclers[index] = phaseRenderer.tcPhaseRecycler;
            }
            else
            {
              string name = phaseRenderer.name;
              phaseRenderer = Object.Instantiate<GameObject>(phaseRenderer.gameObject).GetComponent<PhaseRenderer>().LoadIt<PhaseRenderer>();
              this.mPhaseRenderers[index] = phaseRenderer;
              phaseRenderer.RefreshComponents();
              phaseRenderer.name = name + " (of " + this.name + ")";
              phaseRenderer.transform.parent = this.transform;
              phaseRenderer.gameObject.SetActive(false);
            }
          }
        }
      }
      // A clean refresh releases the loaded pair first, so both are loaded anew.
      if (isCleanRefresh)
        this.CleanPhaseRenderers();
      int previousAIndex = this.mLoadedPhaseAIndex;
      int previousBIndex = this.mLoadedPhaseBIndex;
      int phaseAIndex = this.GetPhaseIndex(true);
      int phaseBIndex = this.GetPhaseIndex(false);
      // A loaded renderer is released only if neither slot needs it, so a renderer moving from B
      // to A stays out.
      if (this.mLoadedPhaseAIndex >= 0 && this.mLoadedPhaseAIndex != phaseAIndex && this.mLoadedPhaseAIndex != phaseBIndex)
        this.CleanPhaseRenderer(this.mLoadedPhaseAIndex);
      if (this.mLoadedPhaseBIndex >= 0 && this.mLoadedPhaseBIndex != phaseBIndex && this.mLoadedPhaseBIndex != phaseAIndex)
        this.CleanPhaseRenderer(this.mLoadedPhaseBIndex);
      if (phaseAIndex >= 0 && phaseAIndex != this.mLoadedPhaseAIndex)
      {
        // When the new A is the renderer already in B, the slot labels are swapped instead of
        // reloading; e.g. going from A=1, B=2 to A=2, B=3 releases 1, keeps 2 by swapping, then
        // loads 3 into B.
        if (phaseAIndex == this.mLoadedPhaseBIndex)
        {
          int swappedIndex = this.mLoadedPhaseAIndex;
          this.mLoadedPhaseAIndex = this.mLoadedPhaseBIndex;
          this.mLoadedPhaseBIndex = swappedIndex;
        }
        else
          this.LoadPhaseRenderer(phaseAIndex, true);
      }
      if (phaseBIndex >= 0 && phaseBIndex != this.mLoadedPhaseBIndex)
      {
        if (phaseBIndex == this.mLoadedPhaseAIndex)
        {
          int swappedIndex = this.mLoadedPhaseAIndex;
          this.mLoadedPhaseAIndex = this.mLoadedPhaseBIndex;
          this.mLoadedPhaseBIndex = swappedIndex;
        }
        else
          this.LoadPhaseRenderer(phaseBIndex, false);
      }
      this.mPhaseIndex = this.mLoadedPhaseAIndex;
      PhaseRenderer rendererA = null;
      if (this.mLoadedPhaseAIndex >= 0)
        rendererA = this.mPhaseRenderers[this.mLoadedPhaseAIndex];
      PhaseRenderer rendererB = null;
      if (this.mLoadedPhaseBIndex >= 0)
        rendererB = this.mPhaseRenderers[this.mLoadedPhaseBIndex];
      // Offsets and the camera update are applied only to a renderer that newly took a slot,
      // including one moved by a swap.
      if (rendererA != null && this.mLoadedPhaseAIndex != previousAIndex)
      {
        rendererA.transform.localPosition = this.PhaseAOffset;
        if (rendererA.tcAnySprite != null)
          rendererA.tcAnySprite.UpdateCamera();
      }
      if (rendererB != null && this.mLoadedPhaseBIndex != previousBIndex)
      {
        rendererB.transform.localPosition = this.PhaseBOffset;
        if (rendererB.tcAnySprite != null)
          rendererB.tcAnySprite.UpdateCamera();
      }
      this.RefreshFade();
    }

    /// <summary>
    /// Maps the phase to a renderer index for slot A or B, -1 meaning none. With 4 phases and
    /// terminals not blended: phase 0 gives A=0 only, 0.5 gives A=1 and B=2, 1.5 gives A=2 and B=3,
    /// and 2.0 and up give A=3 only. With terminals blended, 0.5 gives A=0 and B=1, and 3.0 gives
    /// A=3 only. With no phases both are -1.
    /// </summary>
    private int GetPhaseIndex(bool isPhaseA)
    {
      if (this.mPhase <= 0.0)
        return isPhaseA && this.mPhaseNumber > 0 ? 0 : -1;
      int index;
      if (this.PhaseTerminalsAreNotBlended)
        index = (int) this.mPhase + 1;
      else
        index = (int) this.mPhase;
      if (index >= this.mPhaseNumber - 1)
        return isPhaseA ? this.mPhaseNumber - 1 : -1;
      // Combine2 blending needs no second renderer, so B is never used.
      if (!isPhaseA && this.PhasesAreCombine2Blended)
        return -1;
      if (!isPhaseA)
        ++index;
      return index;
    }

    /// <summary>
    /// Returns the phase's fraction, e.g. about 0.3 for 1.3, or 0 at phase 0 and in the terminal
    /// range where only A is shown.
    /// </summary>
    private float GetPhaseFade()
    {
      if (this.mPhase <= 0.0)
        return 0.0f;
      int index;
      if (this.PhaseTerminalsAreNotBlended)
        index = (int) this.mPhase + 1;
      else
        index = (int) this.mPhase;
      return index >= this.mPhaseNumber - 1 ? 0.0f : this.mPhase % 1f;
    }

    protected void RefreshFade()
    {
      if (this.mPhaseRenderers == null)
        return;
      PhaseRenderer rendererA = null;
      if (this.mLoadedPhaseAIndex >= 0)
        rendererA = this.mPhaseRenderers[this.mLoadedPhaseAIndex];
      PhaseRenderer rendererB = null;
      if (this.mLoadedPhaseBIndex >= 0)
        rendererB = this.mPhaseRenderers[this.mLoadedPhaseBIndex];
      float fade = this.GetPhaseFade();
      if (fade < 0.0)
        fade = 0.0f;
      else if (fade >= 1.0)
        fade = 1f;
      // With AFade1 0.2 and AFade0 0.8, a fade of 0.5 gives A a transparency of 1 - 0.3/0.6 = 0.5.
      // When the two thresholds are equal the middle branch cannot be reached, so it never divides
      // by zero.
      if (rendererA != null)
      {
        if (fade >= this.PhaseAFade0)
        {
          rendererA.gameObject.SetActive(false);
        }
        else
        {
          rendererA.gameObject.SetActive(true);
          if (fade <= this.PhaseAFade1)
            this.SetPhaseFade(true, rendererA, 1f);
          else
            this.SetPhaseFade(true, rendererA, 1f - (float) (((double) fade - (double) this.PhaseAFade1) / ((double) this.PhaseAFade0 - (double) this.PhaseAFade1)));
        }
      }
      // B rises from 0 at PhaseBFade0 to 1 at PhaseBFade1. With the default thresholds of 1, the
      // fade stays below 1, so A stays fully shown and B stays hidden.
      if (!(rendererB != null))
        return;
      if (fade <= this.PhaseBFade0)
      {
        rendererB.gameObject.SetActive(false);
      }
      else
      {
        rendererB.gameObject.SetActive(true);
        if (fade >= this.PhaseBFade1)
          this.SetPhaseFade(false, rendererB, 1f);
        else
          this.SetPhaseFade(false, rendererB, (float) (((double) fade - (double) this.PhaseBFade0) / ((double) this.PhaseBFade1 - (double) this.PhaseBFade0)));
      }
    }

    /// <summary>
    /// In Combine2 mode only renderer A with the Combine2 shader is touched, and its blend alpha is
    /// one minus the fade; otherwise the fade becomes the renderer's local transparency.
    /// </summary>
    private void SetPhaseFade(bool isPhaseA, PhaseRenderer renderer, float fade)
    {
      if (this.PhasesAreCombine2Blended)
      {
        if (!isPhaseA || renderer.tcAnySprite.ShaderType != AnySprite.ShaderTypes.Combine2)
          return;
        renderer.tcAnySprite.SetShaderFloat(AnySprite.ShaderProps.BlendAlpha, 1f - fade);
      }
      else
      {
        if (!(renderer.tcAnySprite != null))
          return;
        renderer.tcAnySprite.SetLocalTransparency(fade);
      }
    }

    public override void OnAnySpriteIsFlushing()
    {
      base.OnAnySpriteIsFlushing();
      this.FlushPhases();
    }

    /// <summary>
    /// Maps a 0 to 1 fade onto the phase range; with 4 phases, 0.5 gives 1.5 when terminals are not
    /// blended and 2.0 otherwise, and 1 or more gives 3.
    /// </summary>
    protected override void OnAnySpriteIsFadingToBlur(float fadeValue)
    {
      base.OnAnySpriteIsFadingToBlur(fadeValue);
      if (fadeValue <= 0.0)
        this.Phase = 0.0f;
      else if (fadeValue >= 1.0)
        this.Phase = this.mPhaseNumber - 1;
      else if (this.PhaseTerminalsAreNotBlended)
        this.Phase = (this.mPhaseNumber - 1) * fadeValue;
      else
        this.Phase = this.mPhaseNumber * fadeValue;
    }

    public override void OnAnySpriteIsChangedTransparency()
    {
      base.OnAnySpriteIsChangedTransparency();
      this.RefreshFade();
    }

    public override void OnRecyclerIsReused()
    {
      base.OnRecyclerIsReused();
      this.Phase = this.PhaseFirst;
    }

    /// <summary>
    /// Phases are released before the base recycle runs, and the object is left inactive.
    /// </summary>
    public override void OnRecyclerIsRecycled()
    {
      this.FlushPhases();
      base.OnRecyclerIsRecycled();
      this.gameObject.SetActive(false);
    }

    protected override void OnComponentIsLoading()
    {
      base.OnComponentIsLoading();
      this.LoadPhase();
      // A clean refresh right after load; with nothing loaded yet it only builds the arrays and
      // loads the first pair.
      this.RefreshPhase(true);
    }

    /// <summary>
    /// With PhaseSpeed set, the phase moves back and forth, reversing at 0 and at the phase count
    /// minus 0.6, e.g. 3.4 for 4 phases. Otherwise a positive PhaseFirst is reapplied each frame,
    /// which SetPhase skips while the phase is unchanged and a renderer is loaded.
    /// </summary>
    protected virtual void Update()
    {
      if (this.PhaseSpeed != 0.0)
      {
        float phase = this.mPhase + this.PhaseSpeed * Time.deltaTime;
        float maxPhase = this.mPhaseNumber - 0.6f;
        if (phase >= maxPhase)
        {
          phase = maxPhase;
          this.PhaseSpeed = -this.PhaseSpeed;
        }
        else if (phase < 0.0)
        {
          phase = 0.0f;
          this.PhaseSpeed = -this.PhaseSpeed;
        }
        this.Phase = phase;
      }
      else
      {
        if (this.PhaseFirst <= 0.0)
          return;
        this.Phase = this.PhaseFirst;
      }
    }
  }
}
