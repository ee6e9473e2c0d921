/*
 * Turns the level just completed into a finished-map view and runs the effects around it.
 * MakeFinishedLevelAndMap copies the current map's colors layer and clear layer into new sprites
 * and picks a white or normal complete effect. It then calls SetFinishedMapZoom, which computes an
 * original and a zoomed placement for the colors sprite. For Z-sliding maps it next calls
 * SetMapBorderShader, which reads that zoom result to fill the screen gaps around the map.
 * ProcessFinishedMapZoom later animates the colors sprite between the two placements. Other
 * helpers set camera clear modes, build a half-size share bitmap with logos stamped on it, and
 * place or stop the complete particle effect.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Union.Common;
using Union.Visuals;

namespace Bs {
    public partial class BsGame : LoadableComponent, BsPerformanceListener {
        // API
        void MakeFinishedLevelAndMap() {
            DeleteFinishedMapColorsSprite();
            SetMapImageForMyPhotosToFinished();

            // Kept so sharing can rebuild the bitmap from this level's map prefab after CurrentMap
            // changes.
            finishedLevelInfo = CurrentLevel;

            // Stays false when there is no current map, so the normal complete effect is chosen.
            var isWhiteBG = false;
            if (CurrentMap != null) {
                if (CurrentMap.Colors != null) {
                    finishedMapColorsIsShareable = false;
                    // The copy is parented to this component, forced visible and opaque, and moved
                    // to the finished-colors depth; only z is replaced, so x and y keep the
                    // instantiated values.
                    finishedMapColorsSprite = Toolkit.InstantiateAndLoad<AnySprite>(CurrentMap.Colors, transform);
                    finishedMapColorsSprite.gameObject.SetActive(true);
                    finishedMapColorsSprite.LocalTransparency = 1;
                    finishedMapColorsSprite.transform.localPosition = new Vector3(finishedMapColorsSprite.transform.localPosition.x, finishedMapColorsSprite.transform.localPosition.y, GameInfo.ZFinishedMapColors);
                    // Clamp stops edge sampling from wrapping to the opposite side, which matters
                    // because the border strips below are cut from this texture's outermost
                    // pixels.
                    finishedMapColorsSprite.SpriteTexture.wrapMode = TextureWrapMode.Clamp;
                    // Stored so the zoom and border code still have a size once the map itself is
                    // gone.
                    finishedMapColorsSize = CurrentMap.ColorsSize;
                }

                finsihedMapClearColor = CurrentMap.ClearColor;
                if (!CurrentMap.IsZSliding) {
                    // The masked clear layer is preferred over the plain one, and neither is built
                    // for Z-sliding maps.
                    var clearLayer = CurrentMap.ClearLayerMasked != null ? CurrentMap.ClearLayerMasked : CurrentMap.ClearLayer;
                    if (clearLayer != null) {
                        finishedMapClearSprite = Toolkit.InstantiateAndLoad<AnySprite>(clearLayer, transform);
                        finishedMapClearSprite.gameObject.SetActive(true);
                        finishedMapClearSprite.LocalTransparency = 1;
                        finishedMapClearSprite.transform.localPosition = new Vector3(finishedMapClearSprite.transform.localPosition.x, finishedMapClearSprite.transform.localPosition.y, GameInfo.ZFinishedMapClearLayer);
                    }
                }

                // The shared background sprite is reused rather than instantiated, so only its
                // visibility, opacity and depth are reset here.
                if (Game.FinishedMapBGSprite != null) {
                    Game.FinishedMapBGSprite.gameObject.SetActive(true);
                    Game.FinishedMapBGSprite.LocalTransparency = 1;
                    Game.FinishedMapBGSprite.transform.localPosition = new Vector3(Game.FinishedMapBGSprite.transform.localPosition.x, Game.FinishedMapBGSprite.transform.localPosition.y, GameInfo.ZFinishedMapBGLayer);
                }

                // Must run after the colors sprite exists, because it takes that sprite's position
                // as the original center. It must also run before SetMapBorderShader, which reads
                // the zoom scale and center it produces.
                SetFinishedMapZoom();

                if (!CurrentMap.IsZSliding) {
                    // The clear colour counts as white at brightness ≥ 0.85 and saturation ≤ 0.15.
                    // For example, b 0.9 with s 0.1 is white, but b 0.9 with s 0.2 is not.
                    var hsb = new HSBColor(finsihedMapClearColor);
                    isWhiteBG = hsb.b >= 0.85f && hsb.s <= 0.15f;
                }

                // The OR lets the map force the white effect but never turns off a white result
                // from the colour test.
                isWhiteBG |= CurrentMap.IsWhiteEffect;

                if (CurrentMap.IsZSliding) SetMapBorderShader();
            }

            // Falls back to the normal effect when no white variant is assigned.
            selectedCompletePx = isWhiteBG ? Game.CompleteWhitePx : Game.CompletePx;
            if (selectedCompletePx == null) selectedCompletePx = Game.CompletePx;
        }

        /// <summary>
        /// The original center and scale come from the live map's colors transform. When a finished
        /// copy exists, its position then replaces the center, while the scale stays the map's. The
        /// zoom target starts as the original center with a uniform scale equal to the smaller
        /// original axis. For example, an original scale of (2, 1.5) gives a zoom scale of 1.5.
        /// This default stands when there is no map or no orthographic main camera.
        /// </summary>
        void SetFinishedMapZoom() {
            var mapColorsSize = finishedMapColorsSprite == null || CurrentMap != null ? CurrentMap.ColorsSize : finishedMapColorsSize;
            if (CurrentMap != null && CurrentMap.Colors != null) {
                finishedMapColorsOriginalCenter = CurrentMap.Colors.transform.localPosition;
                finishedMapColorsOriginalScale = CurrentMap.Colors.transform.localScale;
            }

            if (finishedMapColorsSprite != null) {
                finishedMapColorsOriginalCenter = finishedMapColorsSprite.transform.localPosition;
            }

            finishedMapColorsZoomCenter = finishedMapColorsOriginalCenter;
            finishedMapColorsZoomScale = Mathf.Min(finishedMapColorsOriginalScale.x, finishedMapColorsOriginalScale.y);

            if (CurrentMap == null) return;
            var globalCamera = BsGlobals.Current.MainCamera as OrthoCamera;
            if (globalCamera == null) return;

            // Converts the colors texture's pixel size to world units, so it can be compared with
            // the camera's view rect.
            var textureSize = new Vector2(mapColorsSize.x, mapColorsSize.y) * GameInfo.PixelUnit;
            var viewRect = globalCamera.GetViewRectOfFullScreen();
            Vector2 zoomIndent;
            // The map writes the fitted scale straight into the zoom-scale field and returns a 2D
            // center. Assigning that center zeroes z, so the original z is copied back and the
            // zoom moves the sprite only in x and y.
            CurrentMap.CalcZoomIndentAndScale(out zoomIndent, out finishedMapColorsZoomScale, viewRect, textureSize);
            finishedMapColorsZoomCenter = zoomIndent;
            finishedMapColorsZoomCenter.z = finishedMapColorsOriginalCenter.z;

            // Printed only when logging is on and the Map category bit is set.
            if (xIsLog && ((xLog & xLogs.Map) != xLogs.None)) {
                xPrintLog(xLogs.Map, "SetFinishedMapZoom")
                .xPrintLog("scale:").xPrintLog(finishedMapColorsZoomScale)
                .xPrintLog(", center:").xPrintLog(finishedMapColorsZoomCenter)
                .xPrintLog(", view rect:").xPrintLog(viewRect)
                .xPrintLog(", texture:").xPrintLog(textureSize)
                .xPrintLog(", zoom:").xPrintLog(CurrentMap.ZoomFitting)
                .xPrintLog(", zoom center:").xPrintLog(CurrentMap.ZoomIndent)
                .xPrintLn();
            }
        }

        void SetMapBorderShader() {
            // All three border prefabs are required, even though each branch below uses only some
            // of them.
            if (Game.BorderShaderSprite == null || Game.BorderStretchSprite == null || Game.BorderHiderSprite == null) return;

            // Old border pieces are removed first, so calling this again does not stack new ones
            // on top.
            ClearMapBorderShader();

            AnySprite colorsSprite = null;
            // The finished copy is preferred as the parent and texture source, with the live map's
            // colors sprite as the fallback.
            if (finishedMapColorsSprite != null) colorsSprite = finishedMapColorsSprite;
            else if (CurrentMap != null) colorsSprite = CurrentMap.Colors;
            if (colorsSprite == null) return;

            var mapColorsSize = finishedMapColorsSprite == null || CurrentMap != null ? CurrentMap.ColorsSize : finishedMapColorsSize;
            var globalCamera = BsGlobals.Current.MainCamera as OrthoCamera;
            if (globalCamera == null) return;

            var viewRect = globalCamera.GetViewRectOfFullScreen();
            var textureSize = mapColorsSize;
            var textureRect = textureSize * GameInfo.PixelUnit;
            var originalRect = new Rect();
            // The zoomed footprint of the colors texture. For example, a 10×8 texture at zoom
            // scale 0.5 centered on (0, 0) spans (-2.5, -2) to (2.5, 2).
            originalRect.size = textureRect * finishedMapColorsZoomScale;
            originalRect.center = finishedMapColorsZoomCenter;

            var spriteContainer = colorsSprite;
            // When playing zoomed, the hiders go in their own container at the zoom center with
            // identity rotation and scale, so their sizes are in world units and are not
            // multiplied by the colors sprite's scale.
            if (IsMapPlayOnZoomed) { // Border hider
                if (mapBorderContainer == null) mapBorderContainer = Toolkit.CreateObject<AnySprite>("Border", transform);
                mapBorderContainer.gameObject.SetActive(true);
                mapBorderContainer.LocalTransparency = 1;
                mapBorderContainer.transform.localPosition = new Vector3(finishedMapColorsZoomCenter.x, finishedMapColorsZoomCenter.y, GameInfo.ZFinishedMapColors);
                mapBorderContainer.transform.localRotation = Quaternion.identity;
                mapBorderContainer.transform.localScale = Vector3.one;
                spriteContainer = mapBorderContainer;

                // Widens the view by 0.02 on each side, so the hiders overlap the screen edge
                // instead of leaving a hairline.
                viewRect.x -= 0.02f;
                viewRect.y -= 0.02f;
                viewRect.width += 0.04f;
                viewRect.height += 0.04f;

                var oneSize = new Vector2(Game.BorderHiderSprite.SpriteTexture.width, Game.BorderHiderSprite.SpriteTexture.height) * GameInfo.PixelUnit;
                var borderScale = Vector3.one;
                for (var dir = 0; dir < 4; dir++) {
                    // Each side gets its own depth step, (1 + dir) × BorderHiderZ, so the
                    // overlapping hiders never share a z.
                    var pos = new Vector3(0, 0, (1f + dir) * Game.BorderHiderZ);
                    float distance1, distance2, min, size2, zoomSize, size3, oneThickness, max;
                    var zoomScale = finishedMapColorsZoomScale;
                    // Sides 0 and 1 measure along x and span the view height, while sides 2 and 3
                    // measure along y and span the view width. The hider texture's length and
                    // thickness swap to match.
                    if (dir < 2) {
                        distance1 = textureRect.x;
                        min = originalRect.width;
                        size2 = viewRect.width;
                        size3 = viewRect.height;
                        zoomSize = oneSize.x;
                        oneThickness = oneSize.y;
                    } else {
                        distance1 = textureRect.y;
                        min = originalRect.height;
                        size2 = viewRect.height;
                        size3 = viewRect.width;
                        zoomSize = oneSize.y;
                        oneThickness = oneSize.x;
                    }
                    // For the right and top sides both edges are negated, so one subtraction gives
                    // a positive gap on every side. For example, on the right side with view xMax
                    // 5 and map xMax 3, distance2 is -3 and max is -5, giving a gap of 2.
                    switch (dir) { // Left, right, bottom, top
                        default:
                            distance2 = originalRect.xMin; max = viewRect.xMin; break;
                        case 1:
                            distance2 = -originalRect.xMax; max = -viewRect.xMax; break;
                        case 2:
                            distance2 = originalRect.yMin; max = viewRect.yMin; break;
                        case 3:
                            distance2 = -originalRect.yMax; max = -viewRect.yMax; break;
                    }
                    var borderSize = distance2 - max;
                    // A gap of 0.1 or less means the map reaches or passes that screen edge, so no
                    // piece is made for that side.
                    if (borderSize <= 0.1f) continue;
                    // b stretches the hider across the gap and d stretches it over the whole
                    // cross-axis view. d2 is the gap's midpoint in the side's sign-adjusted
                    // coordinate, which the next switch turns into a local position.
                    var b = borderSize / zoomSize;
                    var d = size3 / oneThickness;
                    var d2 = max + borderSize / 2f;
                    switch (dir) { // Left, right, bottom, top
                        default:
                            pos.x = -d2; borderScale = new Vector3(b, d, 1); break;
                        case 1:
                            pos.x = d2; borderScale = new Vector3(b, d, 1); break;
                        case 2:
                            pos.y = -d2; borderScale = new Vector3(d, b, 1); break;
                        case 3:
                            pos.y = d2; borderScale = new Vector3(d, b, 1); break;
                    }

                    var border = Toolkit.Instantiate(Game.BorderHiderSprite, spriteContainer.transform);
                    border.name = "border-" + dir + "-hider";
                    border.transform.localPosition = pos;
                    border.transform.localScale = borderScale;
                    // Stored by side index so ClearMapBorderShader can remove it on the next
                    // rebuild.
                    mapBorderShaderSprites[dir] = border;
                }
            } else { // Border shader
                var shaderRect = new Rect();
                // The unzoomed footprint, scaled per axis by the original scale and centered on
                // the original center. It is compared with the view to find how much of the map
                // already lies off-screen.
                shaderRect.size = Vector2.Scale(textureRect, finishedMapColorsOriginalScale); //  original
                shaderRect.center = finishedMapColorsOriginalCenter; // original

                var shaderTextureSize = new Vector2(Game.BorderShaderSprite.SpriteTexture.width, Game.BorderShaderSprite.SpriteTexture.height) * GameInfo.PixelUnit;
                // BorderShaderX0 pixels of the shader texture are set aside. The remaining width,
                // zoomShaderSize, is the unit used to stretch the shader across the gap.
                var shaderSize = Game.BorderShaderX0 * GameInfo.PixelUnit;
                var zoomShaderSize = shaderTextureSize.x - shaderSize;
                var shaderRatio = shaderTextureSize.x;
                var shaderRatio2 = shaderTextureSize.y;

                var borderScale = Vector3.one;
                for (var dir = 0; dir < 4; dir++) { // Left, right, bottom, top
                    // Starts as the full colors texture in pixels, and the switch below narrows it
                    // to a strip at the matching edge.
                    var stretchedSpriteRect = new Rect(0, 0, textureSize.x, textureSize.y);
                    var shaderPos = new Vector3(0, 0, Game.BorderShaderStepZ);
                    var stretchedSpriteScale = Vector3.one;
                    var shaderRotation = Quaternion.identity;
                    // The edge strip sits one z step out and the shader two steps out, so the
                    // shader draws in a consistent order against the strip.
                    var stretchedSpritePos = new Vector3(0, 0, Game.BorderShaderStepZ * 2);

                    float distance, min, distance2, original, zoom, min2;
                    var zoomScale = finishedMapColorsZoomScale;
                    float size2, size3;
                    if (dir < 2) {
                        distance = textureRect.x; min = shaderRect.width; original = finishedMapColorsOriginalScale.x;
                        min2 = originalRect.width; size2 = viewRect.width; size3 = viewRect.height;
                    } else {
                        distance = textureRect.y; min = shaderRect.height; original = finishedMapColorsOriginalScale.y;
                        min2 = originalRect.height; size2 = viewRect.height; size3 = viewRect.width;
                    }
                    switch (dir) { // Left, right, bottom, top
                        default:
                            distance2 = shaderRect.xMin; min2 = originalRect.xMin; zoom = viewRect.xMin;
                            shaderRotation = Quaternion.identity;
                            break;
                        case 1:
                            distance2 = -shaderRect.xMax; min2 = -originalRect.xMax; zoom = -viewRect.xMax;
                            shaderRotation = Quaternion.Euler(0, 0, 180);
                            break;
                        case 2:
                            distance2 = shaderRect.yMin; min2 = originalRect.yMin; zoom = viewRect.yMin;
                            shaderRotation = Quaternion.Euler(0, 0, 90f);
                            break;
                        case 3:
                            distance2 = -shaderRect.yMax; min2 = -originalRect.yMax; zoom = -viewRect.yMax;
                            shaderRotation = Quaternion.Euler(0, 0, -90f);
                            break;
                    }
                    // The gap between the zoomed map edge and the view edge, using the same sign
                    // trick as the hider branch. Sides where the zoomed map already reaches the
                    // edge are skipped.
                    var borderSize = min2 - zoom;
                    if (borderSize <= 0.1f) continue;
                    var shaderBorderSize = 0f;
                    // How far the unzoomed map edge lies beyond the view edge. Overshoots of 0.1
                    // or less count as zero.
                    if (distance2 < zoom) {
                        shaderBorderSize = zoom - distance2;
                        if (shaderBorderSize <= 0.1f) shaderBorderSize = 0;
                    }
                    // Dividing by the original scale turns the overshoot into texture-local units,
                    // and PixelPerUnit turns that into the strip's pixel width. The gap grows by
                    // the overshoot at zoom scale, so the strip also covers the part that comes
                    // into view as the map shrinks.
                    var shaderOffset = shaderBorderSize / original;
                    var shaderSizeY = shaderOffset * GameInfo.PixelPerUnit;
                    borderSize += shaderOffset * zoomScale;

                    // The gap in the colors sprite's local units, capped at
                    // BorderShaderMaximumSize. For example, a 2-unit gap at zoom scale 0.5 gives
                    // 4.
                    var originalWidth = borderSize / zoomScale;
                    if (originalWidth > Game.BorderShaderMaximumSize) originalWidth = Game.BorderShaderMaximumSize;
                    // center is the strip's inner edge, measured from the texture center: half the
                    // texture minus the overshoot. center2 puts the strip's middle halfway across
                    // the capped width. ratio stretches the overshoot-wide strip to fill that
                    // width.
                    var center = distance / 2f - shaderOffset;
                    var center2 = center + originalWidth / 2;
                    var ratio = originalWidth / shaderOffset;
                    var ratio2 = originalWidth / zoomShaderSize;

                    // The shader covers 1.5 times the view's cross-axis size. Dividing by
                    // zoomScale keeps that size once the parent colors sprite reaches its zoomed
                    // scale.
                    var ratio3 = size3 * 1.5f / shaderRatio2 / zoomScale;
                    // The shader's middle is half of its stretched width out from the strip's
                    // inner edge.
                    var center3 = center + shaderRatio * ratio2 / 2;

                    switch (dir) { // Left, right, bottom, top
                        default:
                            stretchedSpriteRect.width = shaderSizeY;
                            shaderPos.x = -center2; stretchedSpriteScale.x = ratio; stretchedSpritePos.x = -center3; borderScale = new Vector3(ratio2, ratio3, 1);
                            break;
                        case 1:
                            // The right and top strips start at the far texture edge minus the
                            // strip width. The left and bottom strips keep their origin at 0.
                            stretchedSpriteRect.x = stretchedSpriteRect.width - shaderSizeY; stretchedSpriteRect.width = shaderSizeY;
                            shaderPos.x = center2; stretchedSpriteScale.x = ratio; stretchedSpritePos.x = center3; borderScale = new Vector3(ratio2, ratio3, 1);
                            break;
                        case 2:
                            stretchedSpriteRect.height = shaderSizeY;
                            shaderPos.y = -center2; stretchedSpriteScale.y = ratio; stretchedSpritePos.y = -center3; borderScale = new Vector3(ratio2, ratio3, 1);
                            break;
                        case 3:
                            stretchedSpriteRect.y = stretchedSpriteRect.height - shaderSizeY; stretchedSpriteRect.height = shaderSizeY;
                            shaderPos.y = center2; stretchedSpriteScale.y = ratio; stretchedSpritePos.y = center3; borderScale = new Vector3(ratio2, ratio3, 1);
                            break;
                    }
                    var border = Toolkit.Instantiate(Game.BorderStretchSprite, spriteContainer.transform);
                    border.name = "border-" + dir + "-stretch";
                    border.transform.localPosition = shaderPos;
                    border.transform.localRotation = Quaternion.identity;
                    border.transform.localScale = stretchedSpriteScale;
                    // The pivot is at the center, so the local position set above is the strip's
                    // middle. The rect is in texture pixels taken from the colors texture.
                    border.Sprite = Sprite.Create(colorsSprite.SpriteTexture, stretchedSpriteRect, Vector2.one / 2);

                    if (xIsLog && ((xLog & xLogs.Map) != xLogs.None)) {
                        xPrintLog(xLogs.Map, "SetFinishedMapBorderShader")
                        .xPrintLog("border dir ").xPrintLog(dir)
                        .xPrintLog(" at:").xPrintLog(shaderPos)
                        .xPrintLog(", scale:").xPrintLog(stretchedSpriteScale)
                        .xPrintLog(", texture:").xPrintLog(stretchedSpriteRect)
                        .xPrintLn();
                    }

                    mapBorderStretchedSprites[dir] = border;

                    var borderShader = Toolkit.Instantiate(Game.BorderShaderSprite, spriteContainer.transform);
                    borderShader.name = "border-" + dir + "-shader";
                    borderShader.transform.localPosition = stretchedSpritePos;
                    borderShader.transform.localRotation = shaderRotation;
                    borderShader.transform.localScale = borderScale;
                    // Shader and strip are kept in separate per-side arrays so
                    // ClearMapBorderShader can remove both.
                    mapBorderShaderSprites[dir] = borderShader;
                }
            }
        }

        void ClearMapBorderShader() {
            // Each slot is overwritten with Toolkit.Destroy's return value, so the arrays stay the
            // same length and can be refilled by side index.
            for (var i = 0; i < mapBorderStretchedSprites.Length; i++) mapBorderStretchedSprites[i] = Toolkit.Destroy(mapBorderStretchedSprites[i]);
            for (var i = 0; i < mapBorderShaderSprites.Length; i++) mapBorderShaderSprites[i] = Toolkit.Destroy(mapBorderShaderSprites[i]);
        }

        public void ResetCameraClearByColor(Color color) {
            // Test runs with depth clearing disabled leave the camera untouched.
            if (xIsGameTest && xNoDepthClearing) return;

            var camera = BsGlobals.Current.GlobalCamera as OrthoCamera;
            if (camera == null) return;
            // Writes only when the clear mode or colour actually differs, so repeated calls leave
            // the camera as it is.
            if (camera.Camera.clearFlags != CameraClearFlags.SolidColor || color != camera.Camera.backgroundColor) {
                camera.Camera.backgroundColor = color;
                camera.Camera.clearFlags = CameraClearFlags.SolidColor;
            }
            // In test mode a capture camera, if present, gets the same clear settings.
            if (xIsGameTest && xCaptureCamera != null) {
                if (xCaptureCamera.clearFlags != CameraClearFlags.SolidColor || color != xCaptureCamera.backgroundColor) {
                    xCaptureCamera.backgroundColor = color;
                    xCaptureCamera.clearFlags = CameraClearFlags.SolidColor;
                }
            }
        }

        public void SetCameraClearByDepth(Color color, bool isClearLayerSolid) {
            if (xIsGameTest && xNoDepthClearing) return;

            var camera = BsGlobals.Current.GlobalCamera as OrthoCamera;
            if (camera == null) return;
            // Solid colour clear is used when clearing is off, or when the layer is not solid
            // under DepthOnlyOnSolid or ClearFlagsImageEffect. A solid layer under
            // ClearFlagsImageEffect gets a solid clear with alpha 0. Every other case clears depth
            // only. For example, DepthOnlyOnSolid with a solid layer falls to the depth-only
            // branch.
            if (GameInfo.MapClearType == BsGameInfo.MapClearTypes.None ||
                ((GameInfo.MapClearType == BsGameInfo.MapClearTypes.DepthOnlyOnSolid || GameInfo.MapClearType == BsGameInfo.MapClearTypes.ClearFlagsImageEffect) && !isClearLayerSolid)) {
                if (camera.Camera.clearFlags != CameraClearFlags.SolidColor || color != camera.Camera.backgroundColor) {
                    camera.Camera.backgroundColor = color;
                    camera.Camera.clearFlags = CameraClearFlags.SolidColor;
                }
                if (xIsGameTest && xCaptureCamera != null) {
                    if (xCaptureCamera.clearFlags != CameraClearFlags.SolidColor || color != xCaptureCamera.backgroundColor) {
                        xCaptureCamera.backgroundColor = color;
                        xCaptureCamera.clearFlags = CameraClearFlags.SolidColor;
                    }
                }
            } else if (GameInfo.MapClearType == BsGameInfo.MapClearTypes.ClearFlagsImageEffect) {
                // Alpha is zeroed so the cleared background is transparent where the image effect
                // reads it.
                var pureColor = new Color(color.r, color.g, color.b, 0);
                if (camera.Camera.clearFlags != CameraClearFlags.SolidColor || pureColor != camera.Camera.backgroundColor) {
                    camera.Camera.backgroundColor = pureColor;
                    camera.Camera.clearFlags = CameraClearFlags.SolidColor;
                }
                if (xIsGameTest && xCaptureCamera != null) {
                    if (xCaptureCamera.clearFlags != CameraClearFlags.SolidColor || pureColor != xCaptureCamera.backgroundColor) {
                        xCaptureCamera.backgroundColor = pureColor;
                        xCaptureCamera.clearFlags = CameraClearFlags.SolidColor;
                    }
                }
            } else {
                var pureColor = new Color(color.r, color.g, color.b, 0);
                if (camera.Camera.clearFlags != CameraClearFlags.Depth || pureColor != camera.Camera.backgroundColor) {
                    camera.Camera.backgroundColor = pureColor;
                    camera.Camera.clearFlags = CameraClearFlags.Depth;
                }
                if (xIsGameTest && xCaptureCamera != null) {
                    if (xCaptureCamera.clearFlags != CameraClearFlags.Depth || pureColor != xCaptureCamera.backgroundColor) {
                        xCaptureCamera.backgroundColor = pureColor;
                        xCaptureCamera.clearFlags = CameraClearFlags.Depth;
                    }
                }
            }
        }

        public void RefreshBGColor() {
            // BGColor is read once, and any screen whose background sprite is unassigned is
            // skipped.
            var color = BGColor;
            if (Lobby.BGSprite != null) Lobby.BGSprite.Color = color;
            if (Lobby.PackageRate.BGSprite != null) Lobby.PackageRate.BGSprite.Color = color;
            if (Settings.BGSprite != null) Settings.BGSprite.Color = color;
            if (Trophies.BGSprite != null) Trophies.BGSprite.Color = color;
        }

        public void SetFaderColorByBG() {
            SetFaderColor(BGColor);
        }

        public void SetFaderColor(Color color) {
            // The colour is stored in the persistence globals, and both the fader's current and
            // default colours are set, so later resets keep it.
            BsPersistenceGlobals.FadeColor = color;
            Fader.Color = Fader.DefaultColor = color;
        }

        void ProcessFinishedMapZoom(float ratio) {
            // Idle is stopped on every step of the zoom animation.
            StopIdle();
            ratio = Toolkit.GetSmoothRatio(ratio);
            // Linear interpolation by the smoothed ratio, with each scale axis moving toward the
            // same uniform zoom scale. For example, a smoothed 0.5 with original scale (2, 2) and
            // zoom 1 gives scale 1.5. finishedMapColorsSprite must exist before this is called.
            finishedMapColorsSprite.transform.localPosition = ratio * (finishedMapColorsZoomCenter - finishedMapColorsOriginalCenter) + finishedMapColorsOriginalCenter;
            finishedMapColorsSprite.transform.localScale = new Vector3(
                ratio * (finishedMapColorsZoomScale - finishedMapColorsOriginalScale.x) + finishedMapColorsOriginalScale.x,
                ratio * (finishedMapColorsZoomScale - finishedMapColorsOriginalScale.y) + finishedMapColorsOriginalScale.y,
                1
            );
        }

        bool LoadBitmapFromMapPrefab(out Color32[] pixels, out int width, out int height, BsMap mapPrefab, int divider = 1, bool isShareableOnly = false) {
            pixels = null;
            width = 0;
            height = 0;

            BsMap map = null;
            // A loop that runs once, where each break is an early exit; the instance is then
            // destroyed below however the loop ended.
            while (true) {
                // When only shareable maps are asked for, prefabs that are not Z-sliding are
                // rejected before any instantiation.
                if (isShareableOnly && !mapPrefab.IsZSliding) break;

                map = Toolkit.Instantiate<BsMap>(mapPrefab, transform, false);
                if (map == null) break;

                if (map.Colors == null) break;

                var pix = new BsMapPixels(map, map.Colors, BsMapPixels.Settings.DontUpdateForSprite);
                // Integer division by the divider. For example, a 1024×768 map at divider 2 gives
                // 512×384, while a 1-pixel side drops to 0 and makes the call return false.
                width = pix.Width / divider;
                height = pix.Height / divider;
                pixels = pix.CopyPixels(null, width, height);
                pix.Flush(false);

                break;
            }

            if (map != null) Toolkit.Destroy(map);

            // Succeeds only with copied pixels and a positive width and height.
            return pixels != null && width > 0 && height > 0;
        }

        void ShareFinishedMapColors() {
            if (finishedLevelInfo == null) return;

            BsGlobals.PersistenceGlobals.TrackShareEvent(finishedLevelInfo.name);

            var stage = 0;
            // The texture quality picks a mip offset: 0 for full, 1 for half, 2 for quarter.
            if (Globals.PlatformQuality.QualityOnTexture == PlatformGlobalsQuality.QualityOnTextures.Half) stage = 1;
            else if (Globals.PlatformQuality.QualityOnTexture == PlatformGlobalsQuality.QualityOnTextures.Quarter) stage = 2;

            // One more level because the bitmap below is loaded at half size, so the logos are
            // read from a mip matching that scale.
            stage++;

            Color32[] pixels = null;
            int width, height;
            // Divider 2 loads the map bitmap at half resolution, and the share is abandoned if it
            // cannot be loaded.
            if (!LoadBitmapFromMapPrefab(out pixels, out width, out height, finishedLevelInfo.MapPrefab, 2)) return;

            for (var wi = 0; wi < 2; wi++) { // 0 = game logo, 1 = company logo
                AnySprite logo = null;
                if (wi == 0) logo = Game.ShareGameLogo;
                else logo = Game.ShareMGLogo;
                if (logo == null) continue;

                var tempLogoTexture = logo.SpriteTexture;
                if (tempLogoTexture == null) continue;
                var tempLogo = tempLogoTexture.GetPixels(stage);
                if (tempLogo == null) continue;
                // Matches the size of the mip level read above, never below 1. For example, a
                // 256-pixel logo at stage 2 is 64 wide.
                var logoWidth = Math.Max(1, tempLogoTexture.width >> stage);
                var logoHeight = Math.Max(1, tempLogoTexture.height >> stage);

                int logoX, logoY;
                if (wi == 0) {
                    // A non-negative offset is measured from the left or bottom. A negative one
                    // anchors from the right or top: width 512, logo 64 and offset -10 give x 438.
                    logoX = GameInfo.ShareGameLogoX >= 0 ? GameInfo.ShareGameLogoX : width - logoWidth + GameInfo.ShareGameLogoX;
                    logoY = GameInfo.ShareGameLogoY >= 0 ? GameInfo.ShareGameLogoY : height - logoHeight + GameInfo.ShareGameLogoY;
                } else {
                    logoX = GameInfo.ShareNorronoGamesLogoX >= 0 ? GameInfo.ShareNorronoGamesLogoX : width - logoWidth + GameInfo.ShareNorronoGamesLogoX;
                    logoY = GameInfo.ShareNorronoGamesLogoY >= 0 ? GameInfo.ShareNorronoGamesLogoY : height - logoHeight + GameInfo.ShareNorronoGamesLogoY;
                }
                for (var yi = 0; yi < logoHeight; yi++) {
                    for (var xi = 0; xi < logoWidth; xi++) {
                        var logoIndex = xi + yi * logoWidth;
                        var logoColor = tempLogo[logoIndex];
                        // Transparent logo pixels are skipped, and those falling outside the
                        // bitmap are clipped.
                        if (logoColor.a <= 0) continue;

                        var bitmapX = xi + logoX;
                        if (bitmapX < 0 || bitmapX >= width) continue;
                        var bitmapY = yi + logoY;
                        if (bitmapY < 0 || bitmapY >= height) continue;

                        var bitmapIndex = bitmapX + bitmapY * width;

                        Color color;
                        // Opaque pixels replace the bitmap pixel. Partly transparent ones are
                        // blended by their alpha, and the bitmap's own alpha is kept.
                        if (logoColor.a >= 1) color = logoColor;
                        else {
                            color = pixels[bitmapIndex];
                            logoColor = Color.Lerp(color, logoColor, logoColor.a);
                            color = new Color(logoColor.r, logoColor.g, logoColor.b, color.a);
                        }
                        pixels[bitmapIndex] = color;
                    }
                }
            }

            var result = TextureX.CreateTexture2D(width, height, true, false);
            result.SetPixels32(pixels);
            result.Apply();

            // Rescales only when the height exceeds 130% of the optimal height, keeping the aspect
            // ratio with integer math. For example, height 1000 with optimum 600 exceeds 780, so
            // the bitmap becomes 600 high and a width of 800 becomes 480.
            if (height > GameInfo.ShareOptimalHeight * 130 / 100) {
                var scaledHeight = GameInfo.ShareOptimalHeight;
                var scaledWidth = width * scaledHeight / height;

                TextureScale.Bilinear(result, scaledWidth, scaledHeight);
            }
            Toolkit.DestroyObject(result);
        }

        // Complete effect
        ParticleSprite ApplyCompleteEffectToFinishedMap(bool isPlay) {
            // Returns null when no effect was selected or no colors sprite exists. The clear layer
            // is preferred as the emission target when one exists, with the colors sprite as the
            // fallback.
            if (selectedCompletePx == null || finishedMapColorsSprite == null) return null;

            AnySprite spriteContainerToFind = null;
            if (finishedMapClearSprite == null) spriteContainerToFind = finishedMapColorsSprite;
            else spriteContainerToFind = finishedMapClearSprite;

            var scale = Vector3.one;
            var pos = Vector3.zero;

            // The shape module is a view onto the particle system, so the assignments below change
            // the live effect.
            var shapeModule = selectedCompletePx.Particle.shape;
            // Box shapes cover the full screen minus a border, centered on the view at the target
            // sprite's depth. Sprite and renderer shapes emit from the target sprite at its
            // position. Any other shape keeps position zero and scale one.
            if (shapeModule.shapeType == ParticleSystemShapeType.Box || shapeModule.shapeType == ParticleSystemShapeType.BoxEdge || shapeModule.shapeType == ParticleSystemShapeType.BoxShell) {
                var globalCamera = BsGlobals.Current.MainCamera as OrthoCamera;
                if (globalCamera != null) {
                    var viewRect = globalCamera.GetViewRectOfFullScreen();
                    scale.x = viewRect.width - GameInfo.CompleteEffectBorderToScreen;
                    scale.y = viewRect.height - GameInfo.CompleteEffectBorderToScreen;
                    pos = new Vector3(viewRect.center.x, viewRect.center.y, spriteContainerToFind.transform.localPosition.z);
                }
            } else if (shapeModule.shapeType == ParticleSystemShapeType.SpriteRenderer) {
                shapeModule.spriteRenderer = spriteContainerToFind.SpriteRenderer;
                pos = spriteContainerToFind.transform.localPosition;
            } else if (shapeModule.shapeType == ParticleSystemShapeType.Sprite) {
                shapeModule.sprite = spriteContainerToFind.Sprite;
                pos = spriteContainerToFind.transform.localPosition;
            }

            selectedCompletePx.transform.localPosition = pos;
            selectedCompletePx.transform.localScale = scale;
            if (isPlay) selectedCompletePx.Particle.Play();

            return selectedCompletePx;
        }

        bool IsCompleteEffectPlaying() {
            if (selectedCompletePx == null) return false;
            // IsAlive stays true while particles are still emitting or alive.
            return selectedCompletePx.Particle.IsAlive();
        }

        void StopCompleteEffect() {
            if (selectedCompletePx == null) return;
            // Stops emission but lets particles already on screen finish.
            selectedCompletePx.Particle.Stop();
        }

        void KillCompleteEffect() {
            if (selectedCompletePx == null) return;
            selectedCompletePx.Particle.Stop();
            // Also clears live particles and drops the reference, so the other effect helpers do
            // nothing until a new effect is selected.
            selectedCompletePx.Particle.Clear();
            selectedCompletePx = null;
        }
    }
}
