/*
 * A sprite that uses another AnySprite as its blur source and keeps a GaussianBlur settings
 * object. The source is resolved once and memoised. Subclasses copy the settings into a reusable
 * scratch helper, change them there, and pass that helper to the blur generator.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Union.Common;

namespace Union.Visuals {

  [AddComponentMenu("Union/Sprites/Blur Sprite")]
  public class BlurSprite : AnySprite {

    public AnySprite BlurSource;
    public GaussianBlur BlurHelper = new GaussianBlur();
    protected GaussianBlur generatorHelper = null;
    private AnySprite mLoadedSource = null;

    public BlurSprite() : base() {
    }

    public AnySprite LoadSource() {
      // Returns the memoised source, so later changes to BlurSource are not picked up once it has
      // been resolved.
      if (mLoadedSource != null) return mLoadedSource;
      mLoadedSource = this.LoadParent<AnySprite>(BlurSource);
      return mLoadedSource;
    }

    public GaussianBlur UseGeneratorHelper() {
      if (generatorHelper == null) {
        generatorHelper = new GaussianBlur();
      }
      // The settings are copied again on every call, so the scratch helper always starts from the
      // current BlurHelper values before the caller adjusts it.
      BlurHelper.CopyTo(generatorHelper);
      return generatorHelper;
    }

    public bool GenerateBlurTexture(bool isPreviewing) {
      return GenerateBlurTexture(isPreviewing, BlurHelper);
    }

    public bool GenerateBlurTexture(bool isPreviewing, GaussianBlur blurHelper) {
      return false;
    }

    public override void OnAnySpriteIsChangedTransparency() {
      base.OnAnySpriteIsChangedTransparency();
    }
  }
}
