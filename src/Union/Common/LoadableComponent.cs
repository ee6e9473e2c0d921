using UnityEngine;
using System.Collections.Generic;

namespace Union.Common
{

  /// <summary>
  /// Adds a one-time load step on top of Unity's Awake/Start. LoadComponent can be called early
  /// from other components, and it runs the awake and load hooks at most once each.
  /// </summary>
  public class LoadableComponent : MonoBehaviour
  {

    /// <summary>
    /// Applied to this GameObject during the load step, after the awake step has forced the object
    /// active.
    /// </summary>
    public bool IsActiveByStart = true;

    public enum LoadingStates
    {
      Processing = 0,
      Awake = 1,
      LoadAndStart = 2,
      Ready = 3,
      Destroyed = 4
    }
    /// <summary>
    /// Processing is a reentrancy guard. Any lifecycle call that arrives while a hook is running
    /// returns at once.
    /// </summary>
    LoadingStates mLoadingState = LoadingStates.Awake;
    public LoadingStates LoadingState => mLoadingState;

    public string HierarchyPath
    {
      get
      {
        var paths = new List<string>();
        var t = transform;
        // Collects names from this object up to the root, then joins them root-first. Object "B"
        // under "A" gives "$ROOT$/A/B".
        while (true)
        {
          paths.Add(t.name);
          var parent = t.parent;
          if (parent == t)
          {
            break;
          }

          if (parent == null)
          {
            break;
          }

          t = parent;
        }

        var outPath = "$ROOT$";
        for (var i = paths.Count - 1; i >= 0; i--)
        {
          outPath += "/" + paths[i];
        }


        return outPath;
      }
    }
    #region LoadComponents


    ///<summary>
    /// Loads component if value is null, calls component's LoadComponent()
    /// method if value is null.
    /// It is required to use assignment operator with "LoadComponent()" method.
    /// Doesn't work if target source object is already loaded.
    ///<summary>
    public static T LoadComponent<T>(GameObject sourceObject,
          T lastValue) where T : LoadableComponent
    {
      // A null source or a non-null lastValue returns lastValue unchanged. The intended use is
      // "field = LoadComponent(go, field)", so the lookup happens only while the field is null.
      if (sourceObject == null)
      {
        return lastValue;
      }

      if (lastValue != null)
      {
        return lastValue;
      }

      lastValue = sourceObject.GetComponent<T>();
      if (lastValue == null)
      {
        return null;
      }

      lastValue.LoadComponent();
      return lastValue;
    }


    ///<summary>
    /// Loads all components including inactive ones
    /// in specific game objecn hierarchy.
    ///<summary>
    public static void LoadAllComponents(GameObject sourceObject)
    {
      if (sourceObject == null)
      {
        return;
      }

      // Remembers activeSelf so the object can be put back after its subtree has been forced
      // active.
      var wasActive = sourceObject.activeSelf;
      // Activates always due OnAwake() calling.
      sourceObject.SetActive(true);
      var children = Toolkit.GetDirectChildren<Transform>(sourceObject, true, false);
      foreach (var child in children)
      {
        // Children are processed depth-first before this object's own components.
        LoadAllComponents(child.gameObject);
      }

      // Deactivates if it was not active before.
      if (!wasActive)
      {
        // Restored before the components below are loaded. Their load step may change active state
        // again to match IsActiveByStart.
        sourceObject.gameObject.SetActive(false);
      }

      // Runs after the recursion, so the components in the children are Ready before this object's
      // components load.
      var components = sourceObject.GetComponents<LoadableComponent>();
      foreach (var comp in components)
      {
        comp.LoadComponent();
      }
    }

    ///<summary>
    /// Loads direct or indirect if it is part of another loadable component.
    ///<summary>
    public static T LoadComponent<T>(GameObject sourceObject)
                where T : LoadableComponent
    {
      if (sourceObject == null)
      {
        return null;
      }

      var comp = sourceObject.GetComponent<T>();
      if (comp == null)
      {
        return null;
      }

      comp.LoadComponent();
      return comp;
    }

    ///<summary>
    /// Loads component if value is null, calls component's LoadComponent()
    /// method if value is null.
    /// It is required to use assignment operator with "LoadComponent()" method.
    /// Doesn't work if target source object is already loaded.
    ///<summary>
    public static T LoadComponent<T>(Component source, T lastValue) where T : LoadableComponent
    {
      if (source == null)
      {
        return lastValue;
      }

      if (lastValue != null)
      {
        return lastValue;
      }

      lastValue = source.GetComponent<T>();
      if (lastValue == null)
      {
        return null;
      }

      lastValue.LoadComponent();
      return lastValue;
    }

    ///<summary>
    /// Loads direct or indirect if it is part of another loadable component.
    ///<summary>
    public static T LoadComponent<T>(Component source)
                where T : LoadableComponent
    {
      if (source == null)
      {
        return null;
      }

      var comp = source.GetComponent<T>();
      if (comp == null)
      {
        return null;
      }

      comp.LoadComponent();
      return comp;
    }

    ///<summary>
    /// Loads all active components
    /// in specific game objecn hierarchy which are on children objects path.
    ///<summary>
    public void LoadAllComponents()
    {
      // Without includeInactive, components on inactive objects are skipped. This component itself
      // is included.
      var comps = GetComponentsInChildren<LoadableComponent>();
      foreach (var comp in comps)
      {
        comp.LoadComponent();
      }
    }


    ///<summary>
    /// Loads direct or indirect if it only in current Component, not in parents or childs.
    ///<summary>
    public T LoadComponent<T>(T lastValue) where T : LoadableComponent
    {
      // Intended as "field = LoadComponent(field)". Searches only this GameObject.
      if (lastValue != null)
      {
        return lastValue;
      }

      lastValue = GetComponent<T>();
      if (lastValue == null)
      {
        return null;
      }

      lastValue.LoadComponent();
      return lastValue;
    }


    ///<summary>
    /// Loads component from parent hierarchy.
    /// Works only direct parent, if no component found return null.
    ///<summary>
    public T LoadParent<T>(T lastValue) where T : LoadableComponent
    {
      if (lastValue != null)
      {
        return lastValue;
      }

      // Checks only the immediate parent. A root object returns null.
      var parent = transform.parent;
      if (parent == null)
      {
        return null;
      }

      lastValue = parent.GetComponent<T>();
      if (lastValue == null)
      {
        return null;
      }

      lastValue.LoadComponent();
      return lastValue;
    }

    ///<summary>
    /// Loads component from parent hierarchy.
    /// Works only direct parent, if no component found return null.
    ///<summary>
    public T LoadParent<T>() where T : LoadableComponent
    {
      var parent = transform.parent;
      if (parent == null)
      {
        return null;
      }

      var comp = parent.GetComponent<T>();
      if (comp == null)
      {
        return null;
      }

      comp.LoadComponent();
      return comp;
    }

    ///<summary>
    /// Loads component from any parent hierarchy.
    /// If lastValue is null tries to find it from all amount up to hierarchy,
    /// parent of parent, parent of parent of parent..
    ///<summary>
    public T LoadAnyParent<T>(T lastValue) where T : LoadableComponent
    {
      if (lastValue != null)
      {
        return lastValue;
      }

      lastValue = Toolkit.GetAnyParent<T>(transform);
      if (lastValue == null)
      {
        return null;
      }

      lastValue.LoadComponent();
      return lastValue;
    }

    ///<summary>
    /// Loads component from any parent hierarchy.
    /// Tries to find it from all amount up to hierarchy,
    /// parent of parent, parent of parent of parent..
    ///<summary>
    public T LoadAnyParent<T>() where T : LoadableComponent
    {
      var comp = Toolkit.GetAnyParent<T>(transform);
      if (comp == null)
      {
        return null;
      }

      comp.LoadComponent();
      return comp;
    }

    ///<summary>
    /// Loads component from any parent hierarchy.
    /// Tries to find it from all amount up to hierarchy,
    /// parent of parent, parent of parent of parent..
    ///<summary>
    public static T LoadAnyParent<T>(GameObject sourceObject) where T : LoadableComponent
    {
      var comp = Toolkit.GetAnyParent<T>(sourceObject);
      if (comp == null)
      {
        return null;
      }

      comp.LoadComponent();
      return comp;
    }

    ///<summary>
    /// Loads children component hierarchy including inactive ones.
    /// If no component found return null.
    ///<summary>
    public T LoadChild<T>() where T : LoadableComponent
    {
      var child = GetComponentInChildren<T>(true);
      if (child == null)
      {
        return null;
      }

      child.LoadComponent();
      return child;
    }


    ///<summary>
    /// Loads children component hierarchy including inactive ones.
    /// If no component found return null.
    ///<summary>
    public static T LoadChild<T>(GameObject sourceObject) where T : LoadableComponent
    {
      var child = sourceObject.GetComponentInChildren<T>(true);
      if (child == null)
      {
        return null;
      }

      child.LoadComponent();
      return child;
    }

    ///<summary>
    /// Loads children components hierarchy including inactive ones.
    ///<summary>
    public T[] LoadChildren<T>() where T : LoadableComponent
    {
      var comps = GetComponentsInChildren<T>(true);
      if (comps == null)
      {
        return null;
      }

      foreach (var comp in comps)
      {
        comp.LoadComponent();
      }

      return comps;
    }

    ///<summary>
    /// Loads children components hierarchy including inactive ones.
    ///<summary>
    public static T[] LoadChildren<T>(GameObject sourceObject) where T : LoadableComponent
    {
      if (sourceObject == null)
      {
        return null;
      }

      var comps = sourceObject.GetComponentsInChildren<T>(true);
      if (comps == null)
      {
        return null;
      }

      foreach (var comp in comps)
      {
        comp.LoadComponent();
      }

      return comps;
    }

    ///<summary>
    /// Loads children components hierarchy including inactive ones.
    /// Creates new list or add into given list, if there is no item find returns given list.
    ///<summary>
    public List<T> LoadChildrenList<T>(List<T> children = null) where T : LoadableComponent
    {
      // Found components are appended. Entries already in a caller-supplied list are kept, so
      // repeated calls add duplicates.
      if (children == null)
      {
        children = new List<T>();
      }

      var comps = GetComponentsInChildren<T>(true);
      if (comps == null)
      {
        return children;
      }

      foreach (var comp in comps)
      {
        comp.LoadComponent();
        children.Add(comp);
      }

      return children;
    }

    ///<summary>
    /// Loads children components hierarchy including inactive ones.
    /// Creates new list or add into given list, if there is no item find returns given list.
    ///<summary>
    public static List<T> LoadChildrenList<T>(GameObject sourceObject, List<T> children = null) where T : LoadableComponent
    {
      if (children == null)
      {
        children = new List<T>();
      }

      if (sourceObject == null)
      {
        return children;
      }

      var comps = sourceObject.GetComponentsInChildren<T>(true);
      if (comps == null)
      {
        return children;
      }

      foreach (var comp in comps)
      {
        comp.LoadComponent();
        children.Add(comp);
      }

      return children;
    }

    ///<summary>
    /// Loads direct or indirect if it is part of another loadable component.
    ///<summary>
    public T LoadComponent<T>() where T : LoadableComponent
    {
      var comp = GetComponent<T>();
      if (comp == null)
      {
        return null;
      }

      comp.LoadComponent();
      return comp;
    }


    ///<summary>
    /// Loads direct or indirect if it is part of another loadable component.
    ///<summary>
    public T[] LoadComponents<T>() where T : LoadableComponent
    {
      var comps = GetComponents<T>();
      // Returns null rather than an empty array when nothing is found.
      if (comps.Length <= 0)
      {
        return null;
      }

      foreach (var comp in comps)
      {
        comp.LoadComponent();
      }

      return comps;
    }


    /// <summary>
    /// The cast throws InvalidCastException if this instance is not a T.
    /// </summary>
    public T LoadIt<T>() where T : LoadableComponent
    {
      LoadComponent();
      return (T)this;
    }

    #endregion

    #region Unity Overrided Methods

    /// <summary>
    /// Runs only in play mode and only from the Awake state. It leaves the component in
    /// LoadAndStart, which LoadComponent needs before it will run the load step.
    /// </summary>
    protected void AwakeComponent()
    {
      if (!Application.isPlaying)
      {
        return;
      }

      if (mLoadingState == LoadingStates.Ready ||
          mLoadingState == LoadingStates.Processing)
      {
        return;
      }

      if (mLoadingState == LoadingStates.Awake)
      {
        mLoadingState = LoadingStates.Processing;

        if (Application.isPlaying)
        {
          gameObject.SetActive(true);
        }

        OnComponentIsAwaking();
        mLoadingState = LoadingStates.LoadAndStart;
      }
    }

    /// <summary>
    /// Can be called before Unity's Awake or Start, for example on an inactive object. It runs the
    /// pending awake step first. The later Start call then returns because the state is Ready.
    /// </summary>
    public void LoadComponent()
    {
      if (!Application.isPlaying)
      {
        return;
      }

      if (mLoadingState == LoadingStates.Ready ||
                mLoadingState == LoadingStates.Processing)
      {
        return;
      }

      if (mLoadingState == LoadingStates.Awake)
      {
        AwakeComponent();
      }

      if (mLoadingState == LoadingStates.LoadAndStart)
      {
        // Set before siblings are loaded, so a sibling that calls back into this component returns
        // immediately instead of recursing. That sibling then sees this one as not yet Ready.
        mLoadingState = LoadingStates.Processing;

        if (Application.isPlaying)
        {
          // SetActive is called only when activeSelf differs from IsActiveByStart.
          if (gameObject.activeSelf != IsActiveByStart)
          {
            gameObject.SetActive(IsActiveByStart);
          }
        }

        // Sibling LoadableComponents on the same object are loaded before this one's hooks.
        // OnComponentIsLoading can therefore use them, except one that is itself mid-Processing.
        var comps = GetComponents<LoadableComponent>();
        foreach (var comp in comps)
        {
          if (comp == this)
          {
            continue;
          }

          comp.LoadComponent();
        }

        OnComponentIsLoading();
        // Ready is set before OnComponentIsLoaded, so a LoadComponent call made from inside that
        // hook is a no-op.
        mLoadingState = LoadingStates.Ready;
        OnComponentIsLoaded();
      }
    }

    public void DestroyComponent()
    {
      if (!Application.isPlaying)
      {
        return;
      }

      // Runs once, from any state other than Processing, including a component that was never
      // loaded.
      if (mLoadingState == LoadingStates.Destroyed ||
          mLoadingState == LoadingStates.Processing)
      {
        return;
      }

      mLoadingState = LoadingStates.Processing;
      OnComponentIsDestroying();
      mLoadingState = LoadingStates.Destroyed;
    }

    protected virtual void OnComponentIsAwaking()
    {
    }

    protected virtual void OnComponentIsLoading()
    {
    }

    protected virtual void OnComponentIsLoaded()
    {
    }

    protected virtual void OnComponentIsDestroying()
    {
    }

    /// <summary>
    /// Unity calls the Awake declared on the most derived type. A subclass that declares its own
    /// Awake, Start or OnDestroy stops these from running, so subclasses should override the
    /// OnComponentIs* hooks instead.
    /// </summary>
    protected void Awake()
    {
      AwakeComponent();
    }

    protected void Start()
    {
      LoadComponent();
    }

    protected void OnDestroy()
    {
      DestroyComponent();
    }

    #endregion

  }
}
