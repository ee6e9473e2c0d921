/*
 * Gives a game object 2D colliders sized to a shape source and receives pointer and key events
 * from ColliderInteractorHolder components on itself and its parents. On load it builds its
 * colliders and tells each of those holders to rebuild its interactor list. On destroy it releases
 * any exclusive holder and refreshes the holders the same way. Only one holder at a time can claim
 * exclusivity through the two exclusivity callbacks. The virtual event methods return false by
 * default; subclasses override them and return true to consume an event.
 */
using UnityEngine;
using Union.Common;

namespace Union.Visuals {
  [AddComponentMenu("Union/Cameras/Collider Interactor")]
  public partial class ColliderInteractor : LoadableComponent {
    public GameObject ShapeSource = null;
    public enum Colliders {
      Circle,
      Box,
      Poly,
      PolyAndCircle,
      PolyAndBox,
      None
    }
    /// <summary>
    /// The Poly values add a polygon collider. Poly and PolyAndCircle also add a circle, and
    /// PolyAndBox adds a box, when the object is not static. Circle and Box add only that shape.
    /// </summary>
    public Colliders Collider = Colliders.Poly;
    /// <summary>
    /// Scale factor for the measured shape: the circle radius is the measured radius times Size,
    /// and the box size is the measured size times Size. With no measured radius, the circle radius
    /// is Size/2.
    /// </summary>
    public float Size = 1;
    public KeyCode[] KeyCodes;
    public bool AreCollidersAlwaysEnabled = false;
    public Collider2D ShapeCollider { get { return mShapeCollider; } }
    public PolygonCollider2D PolyCollider { get { return mPolyCollider; } }
    //Internal
    private ColliderInteractorHolder exclusiveHolder;
    protected Collider2D mShapeCollider;
    protected PolygonCollider2D mPolyCollider;

    //Holders

    void RefreshHolders() {
      var pc = base.GetComponentsInParent<ColliderInteractorHolder>();
      foreach (var i in pc) {
        i.RefreshInteractors();
      }
    }

    void DestroyHolder() {
      if (exclusiveHolder != null) {
        exclusiveHolder.OnColliderInteractorIsDestroyed(this);
        exclusiveHolder = null;
      }
    }

    /// <summary>
    /// Setting the same holder again does nothing. A different holder while one is already set
    /// throws.
    /// </summary>
    public virtual void OnColliderInteractorHolderIsSettingOfExclusivity(ColliderInteractorHolder holder) {
      if (exclusiveHolder == holder) return;
      if (exclusiveHolder != null) {
        throw new UnityException("This interactor has already got an exclusivity in an other holder:" + this + ", last holder:" + exclusiveHolder + ", new holder:" + holder);
      }
      exclusiveHolder = holder;
    }

    public virtual void OnColliderInteractorHolderIsClearingOfExclusivity(ColliderInteractorHolder holder) {
      if (exclusiveHolder == holder) {
        exclusiveHolder = null;
      }
    }

    //Colliders

    void StartColliders(bool isMeasuringSizeOnPoly = false) {
      if (ShapeSource == null) {
        ShapeSource = base.gameObject;
      }
      mPolyCollider = base.GetComponent<PolygonCollider2D>();
      var cc = base.GetComponent<CircleCollider2D>();
      var bc = base.GetComponent<BoxCollider2D>();
      // An existing circle takes priority over an existing box as the shape collider.
      if (cc != null) {
        mShapeCollider = cc;
      }
      else if (bc != null) {
        mShapeCollider = bc;
      }
      else {
        mShapeCollider = null;
      }

      // A polygon collider is added when measuring is requested or when a Poly mode has none. For
      // example, PolyAndBox with no existing PolygonCollider2D adds one here.
      if (isMeasuringSizeOnPoly || ((Collider == Colliders.Poly || Collider == Colliders.PolyAndCircle || Collider == Colliders.PolyAndBox) && mPolyCollider == null)) {
        mPolyCollider = base.gameObject.AddComponent<PolygonCollider2D>();
      }

      Rect r;
      float rd;
      SeekWorldRectAndRadiusOf(ShapeSource, out r, out rd);
      // The measured world rect and radius are converted into this transform's local space so
      // collider offsets and sizes follow its scale. For example, a world radius of 2 under a
      // uniform scale of 2 becomes a local radius of 1.
      r.position = base.transform.InverseTransformPoint(new Vector3(r.position.x, r.position.y, base.transform.position.z));
      r.size = base.transform.InverseTransformVector(new Vector3(r.size.x, r.size.y, base.transform.position.z));
      rd = ((Vector2)base.transform.InverseTransformVector(new Vector3(rd, 0, 0))).magnitude;

      if (mShapeCollider == null) {
        // Static objects in Poly or PolyAndCircle mode get no circle, so their polygon alone is
        // used. Circle mode adds one regardless.
        if (((Collider == Colliders.Poly || Collider == Colliders.PolyAndCircle) && !base.gameObject.isStatic) || Collider == Colliders.Circle) {
          cc = base.gameObject.AddComponent<CircleCollider2D>();
          mShapeCollider = cc;
          cc.offset = r.center;
          if (rd > 0) {
            cc.radius = rd * this.Size;
          }
          else {
            cc.radius = this.Size / 2;
          }
        }
        else if ((Collider == Colliders.PolyAndBox && !base.gameObject.isStatic) || Collider == Colliders.Box) {
          bc = base.gameObject.AddComponent<BoxCollider2D>();
          mShapeCollider = bc;
          bc.offset = r.center;
          bc.size = r.size * this.Size;
        }
      }

      // When measuring was requested but the mode uses no polygon, the polygon collider is
      // destroyed again.
      if (isMeasuringSizeOnPoly && mPolyCollider != null
        && Collider != Colliders.Poly && Collider != Colliders.PolyAndBox && Collider != Colliders.PolyAndCircle) {
        mPolyCollider = Toolkit.DestroyComponent(mPolyCollider);
      }
      // On a non-static object with both a shape and a polygon, the polygon is disabled so overlap
      // queries hit the shape. CollectInteractorsAround then enables the polygon briefly for a
      // precise point test.
      if (IsShapeAndPolyCollider() && AreCollidersAlwaysEnabled == false) {
        mPolyCollider.enabled = false;
      }
    }

    public bool IsShapeAndPolyCollider() {
      // Static objects never count as shape plus polygon, so their polygon stays enabled and is
      // hit directly.
      return mShapeCollider != null && mPolyCollider != null && !base.gameObject.isStatic;
    }

    public bool IsPolyOnlyInteractive() {
      return Collider == Colliders.Poly;
    }

    public bool IsShapeOnlyInteractive() {
      return Collider == Colliders.Circle || Collider == Colliders.Box;
    }

    //Events

    public virtual void OnColliderInteractorIsPreparingToNextInteraction() {
      ;
    }

    public virtual bool OnColliderInteractorIsKeyDown(KeyCode keyCode) { return false; }

    public virtual bool OnColliderInteractorIsPressedOn(Vector3 pos) { return false; }

    public virtual bool OnColliderInteractorIsDraggingOn(Vector3 pos, bool isInside) { return false; }

    public virtual bool OnColliderInteractorIsReleasedOn(Vector3 pos, bool isInside) { return false; }

    public virtual void OnColliderInteractorIsBeforeOverChecking() {
      ;
    }

    public virtual void OnColliderInteractorIsAfterOverChecking() {
      ;
    }

    public virtual bool OnColliderInteractorIsOverOn(Vector3 pos, bool isOver, int level) {
      return false;
    }

    public virtual void OnColliderInteractorIsCancelledOn() {
      ;
    }

    protected override void OnComponentIsLoading() {
      base.OnComponentIsLoading();
      StartColliders();
      RefreshHolders();
    }

    protected override void OnComponentIsDestroying() {
      base.OnComponentIsDestroying();
      DestroyHolder();
      RefreshHolders();
    }
  }
  
}
