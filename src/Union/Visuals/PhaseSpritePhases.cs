/*
 * Holds the phase objects a phase sprite shows and builds a matching PhaseRenderer array, adding
 * the component to any object that lacks one. The array is built only on the first RefreshPhases
 * call; later calls return at once. Null objects leave null slots, and PhaseSprite takes its phase
 * count from this array's length.
 */
using UnityEngine;

using Union.Common;

namespace Union.Visuals
{
  public class PhaseSpritePhases : LoadableComponent
  {
    public GameObject[] PhaseObjects;
    [HideInInspector]
    public PhaseRenderer[] PhaseRenderers;
    private bool arePhasesRefreshed;

    public PhaseSpritePhases()
    {
    }

    public void RefreshPhases(PhaseSprite creator)
    {
      if (this.arePhasesRefreshed)
        return;
      this.arePhasesRefreshed = true;
      int length = 0;
      if (this.PhaseObjects != null)
        length = this.PhaseObjects.Length;
      this.PhaseRenderers = new PhaseRenderer[length];
      for (int index = 0; index < length; ++index)
      {
        GameObject phaseObject = this.PhaseObjects[index];
        if (!(phaseObject == null))
        {
          PhaseRenderer phaseRenderer = LoadableComponent.LoadComponent<PhaseRenderer>(phaseObject);
          if (phaseRenderer == null)
            phaseRenderer = phaseObject.AddComponent<PhaseRenderer>().LoadIt<PhaseRenderer>();
          phaseRenderer.RefreshComponents();
          this.PhaseRenderers[index] = phaseRenderer;
        }
      }
    }
  }
}
