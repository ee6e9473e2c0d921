/*
 * Routes the first pointer and key presses from a PureCameraInteractor to child
 * ColliderInteractors whose layer is in InteractiveLayerMask. Each pass collects the interactors
 * under the pointer, sends hover events when over-checking is on, and then delivers key, press,
 * release and drag events until one is consumed. An interactor that consumes a press or key
 * becomes exclusive. It keeps receiving drag and release events even after the pointer leaves it,
 * until a release or an untouched pass ends exclusivity. The child list is cached and rebuilt
 * lazily after RefreshInteractors.
 */
using System.Collections.Generic;
using UnityEngine;
using Union.Common;

namespace Union.Visuals {

  public class ColliderInteractorHolder : LoadableComponent, IPureCameraInteractorHolder {

    public LayerMask InteractiveLayerMask;
    /// <summary>
    /// Radius of the overlap circle searched around the pointer. A tenth of it is the nudge used
    /// for the extra polygon tests.
    /// </summary>
    public float InteractivePointSize = 0.1f;
    /// <summary>
    /// These flags choose which pointer phases the holder reacts to. With both Pressed and Released
    /// set, a held pointer also counts as touched.
    /// </summary>
    public bool IsTouch1Pressed = true;
    public bool IsTouch1Released = false;
    public bool IsTouch1Dragged = false;
    public bool IsTouch1Over = false;
    public KeyCode[] KeyCodes;
    /// <summary>
    /// Starts true so the first GetInteractors call builds the list.
    /// </summary>
    private bool isRefreshingInteractors = true;
    private List<ColliderInteractor> interactors = new List<ColliderInteractor>();
    private ColliderInteractor exclusiveInteractor;

    public List<ColliderInteractor> Interactors { get { return GetInteractors(); } }

    public List<ColliderInteractor> GetInteractors() {
      if (isRefreshingInteractors == false) return interactors;
      isRefreshingInteractors = false;

      interactors.Clear();
      var actualInteractors = base.GetComponentsInChildren<ColliderInteractor>(true);
      foreach (var i in actualInteractors) {
        // Layer filter: a child on layer 8 is kept only if bit 1<<8 = 256 is set in the mask.
        // Inactive children are included because of the true argument above.
        if ((InteractiveLayerMask.value & (1 << i.gameObject.layer)) == 0) continue;
        interactors.Add(i);
      }

      return interactors;
    }

    public void RefreshInteractors() {
      isRefreshingInteractors = true;
    }

    void DestroyInteractors() {
      CancelExclusivityOnInteractor();
    }

    void SetExclusivityOnInteractor(ColliderInteractor interactor) {
      // The previous exclusive interactor is cancelled first, so at most one interactor is
      // exclusive per holder.
      CancelExclusivityOnInteractor();
      exclusiveInteractor = interactor;
      exclusiveInteractor.OnColliderInteractorHolderIsSettingOfExclusivity(this);
    }

    void CancelExclusivityOnInteractor() {
      if (exclusiveInteractor != null) {
        var interactor = exclusiveInteractor;
        // The field is cleared before the callbacks run, so a callback that re-enters this holder
        // sees no exclusive interactor.
        exclusiveInteractor = null;
        interactor.OnColliderInteractorHolderIsClearingOfExclusivity(this);
        interactor.OnColliderInteractorIsCancelledOn();
      }
    }

    public virtual void OnColliderInteractorIsDestroyed(ColliderInteractor interactor) {
      if (exclusiveInteractor == interactor) {
        exclusiveInteractor = null;
      }
    }

    /// <summary>
    /// Hits follow the order given by Toolkit.OrderComponentsInZ. Interactors confirmed by their
    /// polygon, or in Circle or Box mode, come first. The rest follow in the same order: shape hits
    /// whose polygon missed but that are not poly-only, and plain polygon hits.
    /// </summary>
    public List<ColliderInteractor> CollectInteractorsAround(Vector3 pos, List<ColliderInteractor> interactors = null) {
      if (interactors == null)
        interactors = new List<ColliderInteractor>();

      var cs = Physics2D.OverlapCircleAll(new Vector2(pos.x, pos.y), InteractivePointSize, InteractiveLayerMask);
      // With no hits, the caller's list is returned unchanged.
      if (cs.Length == 0) return interactors;
      Toolkit.OrderComponentsInZ(cs, true);

      var laterInteractors = new List<ColliderInteractor>();
      foreach (var i in cs) {
        if (i.gameObject.activeInHierarchy == false) continue;
        var ci = LoadComponent<ColliderInteractor>(i);
        if (ci == null) continue;
        if (ci.IsShapeAndPolyCollider()) {
          var pc = ci.PolyCollider;
          // The polygon was disabled by ColliderInteractor.StartColliders. It is enabled only for
          // these point tests and then disabled again.
          if (pc.enabled == false) {
            pc.enabled = true;
            var isOver = pc.OverlapPoint(new Vector2(pos.x, pos.y));
            // Besides the exact point, four nudged points are tried. With the default
            // InteractivePointSize of 0.1, they sit 0.01 units left, right, down and up.
            if (isOver == false) isOver |= pc.OverlapPoint(new Vector2(pos.x - InteractivePointSize / 10, pos.y));
            if (isOver == false) isOver |= pc.OverlapPoint(new Vector2(pos.x + InteractivePointSize / 10, pos.y));
            if (isOver == false) isOver |= pc.OverlapPoint(new Vector2(pos.x, pos.y - InteractivePointSize / 10));
            if (isOver == false) isOver |= pc.OverlapPoint(new Vector2(pos.x, pos.y + InteractivePointSize / 10));
            pc.enabled = false;
            if (isOver) {
              interactors.Add(ci);
              continue;
            }
          }
          // In pure Poly mode, a polygon miss drops the interactor even though its shape collider
          // was hit.
          if (ci.IsPolyOnlyInteractive()) {
            continue;
          }
        }
        else if (ci.IsShapeOnlyInteractive()) {
          interactors.Add(ci);
          continue;
        }
        laterInteractors.Add(ci);
      }
      interactors.AddRange(laterInteractors);
      return interactors;
    }

    /// <summary>
    /// Delivers events in a fixed order: keys first, then the exclusive interactor, then the
    /// touched interactors in collection order. The first one that consumes an event ends the pass.
    /// </summary>
    public PureCameraInteractor.ProcessingResult OnInteractorIsProcessing(PureCameraInteractor sourceInteractor) {
      var cam = sourceInteractor.MainCamera;
      bool isTouched = false;
      if (IsTouch1Pressed && cam.Touch1DownIsHappened) {
        isTouched = true;
      }
      if (IsTouch1Released && cam.Touch1UpIsHappened) {
        isTouched = true;
      }
      // A held pointer counts as touched in drag mode. It also counts when both press and release
      // are watched, so a pressed exclusive interactor still receives its release later.
      if (IsTouch1Dragged || (IsTouch1Released && IsTouch1Pressed)) {
        if (cam.Touch1IsDown) {
          isTouched = true;
        }
      }
      // Hover checks run only when cam.IsTouch is false. Hover alone counts as touched unless both
      // press and release are watched.
      var isOverChecking = IsTouch1Over && (cam.IsTouch == false);
      if (isOverChecking) {
        if (!IsTouch1Released || !IsTouch1Pressed) {
          isTouched = true;
        }
      }

      var isKeyCodesTriggered = false;
      foreach (var i in KeyCodes) {
        if (UnityEngine.Input.GetKeyDown(i)) {
          isKeyCodesTriggered = true;
        }
      }
      var tapPos = cam.TouchToWorldPoint(cam.Touch1Pos);
      var touchedInteractors = CollectInteractorsAround(tapPos);
      foreach (var i in Interactors) {
        if (!i.gameObject.activeInHierarchy) continue;
        i.OnColliderInteractorIsPreparingToNextInteraction();
      }

      if (isOverChecking) {
        // A key press in this frame suppresses hover, so touched interactors get isOver false.
        var isOver = !isKeyCodesTriggered;
        foreach (var i in Interactors) {
          if (!i.gameObject.activeInHierarchy) continue;
          i.OnColliderInteractorIsBeforeOverChecking();
        }
        // The level counts how many interactors accepted hover before this one. For example, if
        // the first two return true, the third is called with level 2.
        var l = 0;
        foreach (var i in touchedInteractors) {
          if (i.OnColliderInteractorIsOverOn(tapPos, isOver, l)) {
            l++;
          }
        }
        // Interactors not under the pointer, including inactive ones, get isOver false and level
        // -1.
        foreach (var i in Interactors) {
          if (touchedInteractors.Contains(i)) continue;
          i.OnColliderInteractorIsOverOn(tapPos, false, -1);
        }
        foreach (var i in Interactors) {
          if (!i.gameObject.activeInHierarchy) continue;
          i.OnColliderInteractorIsAfterOverChecking();
        }
      }

      // An untouched pass drops exclusivity, which also sends the interactor a cancel.
      if (!isTouched && !isKeyCodesTriggered) {
        CancelExclusivityOnInteractor();
        return PureCameraInteractor.ProcessingResult.Untouched;
      }

      // The first active interactor that consumes one of its own key codes becomes exclusive.
      if (isKeyCodesTriggered) {
        foreach (var i in Interactors) {
          foreach (var kc in i.KeyCodes) {
            if (UnityEngine.Input.GetKeyDown(kc) && i.gameObject.activeInHierarchy) {
              if (i.OnColliderInteractorIsKeyDown(kc)) {
                SetExclusivityOnInteractor(i);
                return PureCameraInteractor.ProcessingResult.TouchedExclusive;
              }
            }
          }
        }
      }
      if (exclusiveInteractor != null) {
        bool isOwnerTouched = false;
        foreach (var i in touchedInteractors) {
          if (i == exclusiveInteractor) {
            isOwnerTouched = true;
            break;
          }
        }
        // A consumed press or drag, or a held pointer, keeps exclusivity. A consumed release ends
        // it and returns Touched.
        if (isOwnerTouched) {
          if (IsTouch1Pressed && cam.Touch1DownIsHappened) {
            if (exclusiveInteractor.OnColliderInteractorIsPressedOn(tapPos)) {
              return PureCameraInteractor.ProcessingResult.TouchedExclusive;
            }
          }
          if (IsTouch1Released && cam.Touch1UpIsHappened) {
            if (exclusiveInteractor.OnColliderInteractorIsReleasedOn(tapPos, true)) {
              CancelExclusivityOnInteractor();
              return PureCameraInteractor.ProcessingResult.Touched;
            }
          }
          if (IsTouch1Dragged && cam.Touch1IsDown) {
            if (exclusiveInteractor.OnColliderInteractorIsDraggingOn(tapPos, true)) {
              return PureCameraInteractor.ProcessingResult.TouchedExclusive;
            }
          }
          if (IsTouch1Pressed && IsTouch1Released && cam.Touch1IsDown) {
            return PureCameraInteractor.ProcessingResult.TouchedExclusive;
          }
        }
        else {
          // The pointer has left the exclusive interactor. A release ends exclusivity either way,
          // returning Touched only if the release was consumed.
          if (IsTouch1Released && cam.Touch1UpIsHappened) {
            if (exclusiveInteractor.OnColliderInteractorIsReleasedOn(tapPos, false)) {
              CancelExclusivityOnInteractor();
              return PureCameraInteractor.ProcessingResult.Touched;
            }
            CancelExclusivityOnInteractor();
            return PureCameraInteractor.ProcessingResult.Untouched;
          }
          if (IsTouch1Dragged && cam.Touch1IsDown) {
            if (exclusiveInteractor.OnColliderInteractorIsDraggingOn(tapPos, false)) {
              return PureCameraInteractor.ProcessingResult.TouchedExclusive;
            }
          }
        }
      }
      // Fallback delivery: a consumed press grants exclusivity, while a consumed release or drag
      // returns Touched without granting it.
      foreach (var i in touchedInteractors) {
        if (IsTouch1Pressed && cam.Touch1DownIsHappened) {
          if (i.OnColliderInteractorIsPressedOn(tapPos)) {
            SetExclusivityOnInteractor(i);
            return PureCameraInteractor.ProcessingResult.TouchedExclusive;
          }
        }
        if (IsTouch1Released && cam.Touch1UpIsHappened) {
          if (i.OnColliderInteractorIsReleasedOn(tapPos, true)) {
            return PureCameraInteractor.ProcessingResult.Touched;
          }
        }
        if (IsTouch1Dragged && cam.Touch1IsDown) {
          if (i.OnColliderInteractorIsDraggingOn(tapPos, true)) {
            return PureCameraInteractor.ProcessingResult.Touched;
          }
        }
      }

      return PureCameraInteractor.ProcessingResult.Untouched;
    }

    /// <summary>
    /// A skipped pass drops exclusivity and sends the interactor a cancel.
    /// </summary>
    public void OnInteractorIsSkipping(PureCameraInteractor interactor) {
      CancelExclusivityOnInteractor();
    }

    protected override void OnComponentIsLoading() {
      base.OnComponentIsLoading();
      RefreshInteractors();
    }

    protected override void OnComponentIsDestroying() {
      base.OnComponentIsDestroying();
      DestroyInteractors();
    }

  }
}
