/*
 * Keeps a fixed set of copies of one particle system and hands them out for reuse, so effects are
 * not created and destroyed at runtime. Loading fills the free list. NewPx moves an item from free
 * to used and places it. DeletePx moves it to a reusing list, and each Update returns reusing
 * items to the free list once they have finished playing. FlashPx chains these into a
 * fire-and-forget effect, and an item returned to the free list sits under the pool's transform at
 * a far-off position.
 */
using System.Collections.Generic;

using UnityEngine;

using Union.Common;

namespace Union.Visuals
{
  public class ParticlePool : LoadableComponent
  {
    /// <summary>
    /// Position that idle items are moved to, so they sit away from the scene while not in use.
    /// </summary>
    private static Vector3 notUsedPosition = new Vector3(-1000f, -1000f, 1000f);
    public ParticleSystem SourcePx;
    public int Number;
    public Vector3 Offset = Vector3.zero;
    /// <summary>
    /// Every item, with SourcePx itself at index 0; it is read only at teardown.
    /// </summary>
    private ParticleSystem[] allPxs;
    private List<ParticleSystem> freePxs = new List<ParticleSystem>();
    private List<ParticleSystem> usedPxs = new List<ParticleSystem>();
    /// <summary>
    /// Items released by DeletePx that may still be emitting; they wait here until IsAlive turns
    /// false.
    /// </summary>
    private List<ParticleSystem> reusingPxs = new List<ParticleSystem>();

    public ParticlePool()
    {
    }

    /// <summary>
    /// Builds Number items: index 0 reuses SourcePx itself and the rest are clones. The loop runs
    /// downward, so SourcePx is added to the free list last and is the first one handed out. With a
    /// Number of 0 nothing is pooled and NewPx always returns null.
    /// </summary>
    private void LoadPooling()
    {
      this.allPxs = new ParticleSystem[this.Number];
      for (int index = this.allPxs.Length - 1; index >= 0; --index)
      {
        ParticleSystem particle;
        if (index == 0)
        {
          particle = this.SourcePx;
        }
        else
        {
          particle = Object.Instantiate<ParticleSystem>(this.SourcePx);
        }
        this.allPxs[index] = particle;
        this.freePxs.Add(particle);
        particle.Stop();
        particle.Clear();
        particle.transform.position = ParticlePool.notUsedPosition;
        particle.transform.SetParent(this.transform);
        particle.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Index 0 is not destroyed because it is SourcePx itself, not a clone made by the pool. The
    /// reusing list is not cleared here.
    /// </summary>
    public void DestroyPooling()
    {
      this.freePxs.Clear();
      this.usedPxs.Clear();
      for (int index = this.allPxs.Length - 1; index >= 0; --index)
      {
        ParticleSystem allPx = this.allPxs[index];
        if (!(allPx == null))
        {
          this.allPxs[index] = null;
          allPx.transform.position = ParticlePool.notUsedPosition;
          allPx.Stop();
          allPx.Clear();
          if (index != 0)
            Union.Common.Toolkit.Destroy<ParticleSystem>(allPx);
        }
      }
    }

    private void UpdatePooling()
    {
      // Walks backward so RemoveAt does not shift entries not yet visited. An item leaves this
      // list only once IsAlive reports it has finished, so a still-emitting effect is not handed
      // out again mid-play.
      for (int index = this.reusingPxs.Count - 1; index >= 0; --index)
      {
        ParticleSystem reusingPx = this.reusingPxs[index];
        if (!(reusingPx == null) && !reusingPx.IsAlive())
        {
          this.reusingPxs.RemoveAt(index);
          this.freePxs.Add(reusingPx);
          reusingPx.Stop();
          reusingPx.Clear();
          reusingPx.transform.SetParent(this.transform);
          reusingPx.transform.position = ParticlePool.notUsedPosition;
        }
      }
    }

    private ParticleSystem NewPxInner()
    {
      // Takes from the end of the list, so the most recently freed item is reused first.
      if (this.freePxs.Count <= 0)
        return null;
      int index = this.freePxs.Count - 1;
      ParticleSystem freePx = this.freePxs[index];
      this.freePxs.RemoveAt(index);
      this.usedPxs.Add(freePx);
      freePx.gameObject.SetActive(true);
      return freePx;
    }

    public void DeletePx(ParticleSystem px, bool isStopping = true, bool isKeepingInParentTillActive = false)
    {
      if (px == null)
        return;
      // Releasing the same item twice, or one from another pool, throws here instead of putting it
      // in the free list twice.
      if (!this.usedPxs.Contains(px))
        throw new UnityException("This particle is not allocated here!");
      this.usedPxs.Remove(px);
      this.reusingPxs.Add(px);
      if (isStopping)
        px.Stop();
      // When kept, the item stays under its current parent until UpdatePooling moves it back under
      // the pool.
      if (isKeepingInParentTillActive)
        return;
      px.transform.SetParent(this.transform);
    }

    /// <summary>
    /// Offset and zoom are local to parentT; with no parentT the item stays under the pool, so they
    /// are relative to the pool's transform. Returns null when no item is free.
    /// </summary>
    public ParticleSystem NewPx(Transform parentT = null, Vector3 offset = default (Vector3), float zoom = 1f, Quaternion rotation = default (Quaternion))
    {
      ParticleSystem px = this.NewPxInner();
      if (px == null)
      {
        Debug.Log("There is no free particle:" + this + ", reused:" + this.reusingPxs.Count + ", used:" + this.usedPxs.Count);
        return null;
      }
      if (parentT != null)
        px.transform.SetParent(parentT);
      px.transform.localPosition = offset + this.Offset;
      px.transform.localRotation = rotation;
      px.transform.localScale = new Vector3(zoom, zoom, zoom);
      return px;
    }

    public ParticleSystem NewPx(Vector3 position, Vector3 scale = default (Vector3), Quaternion rotation = default (Quaternion))
    {
      ParticleSystem px = this.NewPxInner();
      if (px == null)
      {
        Debug.Log("There is no free particle:" + this + ", reused:" + this.reusingPxs.Count + ", used:" + this.usedPxs.Count);
        return null;
      }
      px.transform.position = position + this.Offset;
      px.transform.rotation = rotation;
      // A zero scale, which is also the default, means unit scale.
      if (scale == Vector3.zero)
        px.transform.localScale = Vector3.one;
      else
        px.transform.localScale = scale;
      return px;
    }

    public void FlashPx(Transform parentT = null, Vector3 offset = default (Vector3), float zoom = 1f, Quaternion rotation = default (Quaternion))
    {
      ParticleSystem px = this.NewPx(parentT, offset, zoom, rotation);
      if (px == null)
        return;
      px.Play();
      // Released right after Play without stopping, so the effect runs to its end before
      // UpdatePooling frees it. It is reparented to the pool at once, and since SetParent keeps
      // world position by default, it stays where it appeared but no longer follows parentT.
      this.DeletePx(px, false, false);
    }

    public void FlashPx(Vector3 position, Vector3 scale = default (Vector3), Quaternion rotation = default (Quaternion))
    {
      ParticleSystem px = this.NewPx(position, scale, rotation);
      if (px == null)
        return;
      px.Play();
      this.DeletePx(px, false, false);
    }

    protected override void OnComponentIsLoading()
    {
      base.OnComponentIsLoading();
      this.LoadPooling();
    }

    protected override void OnComponentIsDestroying()
    {
      this.DestroyPooling();
      base.OnComponentIsDestroying();
    }

    protected virtual void Update()
    {
      this.UpdatePooling();
    }
  }
}
