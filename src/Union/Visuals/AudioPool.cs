using System;
using System.Collections.Generic;
using Union.Common;
using UnityEngine;
using UnityEngine.Audio;


namespace Union.Visuals
{
  /// <summary>
  /// A component uses a collection of AudioSources to enable to play more sound effects
  /// in the same time.
  /// </summary>
  public class AudioPool : LoadableComponent
  {
    #region Public


    /// <summary>
    /// The main source to hold the collection in.
    /// </summary>
    public AudioSource SourceAx;
    /// <summary>
    /// The other sources to be copied into the array (could be the second or
    /// sources for new character models).
    /// </summary>
    public AudioSource[] MoreSourceAxs;
    /// <summary>
    /// The number of sources to duplicate the source for (the same number
    /// will be duplicated from the more source array, no matter the case.
    /// </summary>
    public int Number;

    #endregion


    #region Protected


    /// <summary>
    /// Collection of the audio sources to be used.
    /// </summary>
    private AudioSource[] allAxs;
    /// <summary>
    /// The number of sound sources.
    /// </summary>
    private int sourceNumber;
    /// <summary>
    /// The free sound sources.
    /// </summary>
    private List<AudioSource> freeAxs = new List<AudioSource>();
    /// <summary>
    /// The audio sources that are currently allocated - they are not to be played again at the moment,
    /// but continually adjusting.
    /// </summary>
    private List<AudioSource> usedAxs = new List<AudioSource>();
    /// <summary>
    /// The second chance list - the released sources that wait here until they stop playing
    /// before they become free again.
    /// </summary>
    private List<AudioSource> reusingAxs = new List<AudioSource>();
    #endregion


    #region Pooling


    private void LoadPooling()
    {
      sourceNumber = MoreSourceAxs.Length;
      if (SourceAx != null) sourceNumber++;

      if (sourceNumber <= 0) return;

      // Rounds Number up to the next multiple of sourceNumber, always adding one full round, so
      // every source gets the same number of copies. For example, Number 5 with 2 sources gives 6,
      // Number 4 also gives 6, and 0 gives 2.
      Number = (Number / sourceNumber + 1) * sourceNumber;

      allAxs = new AudioSource[Number];

      for (int i = 0; i < allAxs.Length; i++) {
        // In each round, slot 0 goes to SourceAx when it is set, and the remaining slots are
        // shifted down by one into MoreSourceAxs.
        int ind = i % sourceNumber;
        AudioSource ax = null;
        if (SourceAx != null) {
          if (ind == 0) {
            ax = SourceAx;
          }
          else {
            ind--;
          }
        }
        if (ax == null) ax = MoreSourceAxs[ind];

        // The first round uses the assigned sources themselves; only later rounds are clones.
        if (i >= sourceNumber) {
          ax = Toolkit.Instantiate(ax, null, false, false, null);
        }

        allAxs[i] = ax;

        // Filling the free source
        freeAxs.Add(ax);

        // Resetting the audio source
        ax.transform.SetParent(transform);

        ax.gameObject.SetActive(false);
      }
    }
    public void DestroyPooling()
    {
      freeAxs.Clear();
      usedAxs.Clear();

      if (allAxs == null) return;

      for (int i = allAxs.Length - 1; i >= 0; i--) {
        var ax = allAxs[i];
        if (ax == null) continue;

        allAxs[i] = null;

        var ind = i % sourceNumber;

        // i equals i % sourceNumber only in the first round. Those are the assigned sources rather
        // than clones made here, so they are not destroyed.
        if (i == ind) continue;

        Toolkit.Destroy(ax);
      }
    }
    private void UpdatePooling()
    {
      // Walks backwards so that RemoveAt does not shift entries still to be visited.
      for (int i = reusingAxs.Count - 1; i >= 0; i--) {
        AudioSource ax = reusingAxs[i];
        if (ax == null) continue;

        // A released source stays out of the free list until it has finished playing, so a sound
        // that is still running is never handed out again.
        if (ax.isPlaying) continue;

        reusingAxs.RemoveAt(i);
        // Filling the free source
        freeAxs.Add(ax);

        // Resetting the audio source
        ax.Stop();
        ax.transform.SetParent(transform);

        ax.gameObject.SetActive(false);
      }
    }

    #endregion


    #region Sound allocation


    /// <summary>
    /// Creates a new (reused) audio source to be used in a different place (optionally under a parent).
    /// </summary>
    /// <param name="parentT">The parent transform.</param>
    /// <returns>The output audio source allocated from the source collection.</returns>
    private AudioSource NewAx(Transform parentT = null)
    {
      if (freeAxs.Count <= 0) {
        Debug.Log("There is no free audio:" + this + ", reused:" + reusingAxs.Count + ", used:" + usedAxs.Count);
        // Callers get null when all sources are in use or still finishing.
        return null;
      }

      AudioSource ax;

      // The free source is valid
      ax = freeAxs[freeAxs.Count - 1];
      freeAxs.RemoveAt(freeAxs.Count - 1);

      // The used source filling
      usedAxs.Add(ax);

      ax.gameObject.SetActive(true);

      // Apply, if any
      if (parentT != null) {
        ax.transform.SetParent(parentT);
      }

      return ax;
    }
    /// <summary>
    /// Pools a sound to be used in a different place.
    /// </summary>
    /// <param name="ax">The audio source to pool (go back to the pool collection).</param>
    /// <param name="isStopping">Whether or not stop the source before putting back into the pool.</param>
    /// <param name="isKeepingInParentTillPlaying">Whether or not keep the source in the parent transform
    /// (useful for transform-dependent sounds in a moving object for example).</param>
    public void DeleteAx(AudioSource ax, bool isStopping = true, bool isKeepingInParentTillPlaying = false)
    {
      if (ax == null) return;

      // Only sources handed out by this pool and not yet released are accepted. A second release
      // of the same source throws.
      if (!usedAxs.Contains(ax)) throw new UnityException("This audio is not allocated here!");

      usedAxs.Remove(ax);
      // Goes to the waiting list rather than the free list; UpdatePooling frees it once it stops.
      reusingAxs.Add(ax);

      if (isStopping) {
        ax.Stop();
      }

      if (!isKeepingInParentTillPlaying) {
        ax.transform.SetParent(transform);
      }
    }
    /// <summary>
    /// Plays an audio in one instant. This-does-it: play and pool it back to the source collection at once, no matter the sound length.
    /// </summary>
    /// <param name="parentT">The parent transform.</param>
    public void PlayAx(Transform parentT = null)
    {
      AudioSource ax = NewAx(parentT);
      if (ax == null) return;

      ax.Play();

      // Delete it the usage list (just do the attachment and actually put it back to the parent later)
      DeleteAx(ax, false, false);
    }

    #endregion


    #region Unity implementation


    protected override void OnComponentIsLoading()
    {
      base.OnComponentIsLoading();


      LoadPooling();


    }

    protected override void OnComponentIsDestroying()
    {
      DestroyPooling();

      base.OnComponentIsDestroying();
    }

    protected virtual void Update()
    {
      UpdatePooling();
    }
    #endregion

  }
}
