/*
 * FrenchCardSource builds a playing card by cloning the template card held in CardSource under its
 * own transform. It then fills the clone with copies of a base, a shadow, a back, rank text, suit
 * signs and an ace or face picture, each chosen by suit and rank. Sign copies take their local
 * position, rotation and scale from placeholder objects that exist only for layout. RefreshCard
 * turns the card's Position, RotationAngle and RotationDirection into transforms and
 * transparencies. A flip is shown by squashing one axis by the cosine of the angle, and height
 * toward the camera by perspective scaling and a shadow that drifts and fades.
 * FrenchCardKindSource holds one suit's prefabs.
 */
using System;
using UnityEngine;

namespace Union.Visuals
{
    /// <summary>
    /// Scene component that owns the card prefabs and layout parameters, and creates cards as its
    /// own children.
    /// </summary>
    [AddComponentMenu("Union/Visuals/French Card Source")]
    public class FrenchCardSource : Union.Common.LoadableComponent
    {
        #region Definations

        /// <summary>
        /// Suits accepted by CreateCard; Length is a count marker, and passing it makes CreateCard
        /// return null because no case selects a suit source.
        /// </summary>
        public enum Kinds
        {
            Pikes,
            Clovers,
            Hearts,
            Tiles,

            Length,
        }

        /// <summary>
        /// Ranks accepted by CreateCard; Length is a count marker that yields an empty rank text
        /// and so a null card, and J, Q and K have no sign-place arrays.
        /// </summary>
        public enum Letters
        {
            A,
            N2,
            N3,
            N4,
            N5,
            N6,
            N7,
            N8,
            N9,
            N10,
            J,
            Q,
            K,

            Length,
        }

        #endregion

        #region Sources

        /// <summary>
        /// One prefab set per suit, picked by the kind switch in CreateCard; an unassigned one
        /// makes CreateCard return null for that suit.
        /// </summary>
        public FrenchCardKindSource Pikes;
        public FrenchCardKindSource Clovers;
        public FrenchCardKindSource Hearts;
        public FrenchCardKindSource Tiles;
        /// <summary>
        /// Every AnySprite under this object, inactive ones included, marks a spot where a suit
        /// sign is placed on every rank.
        /// </summary>
        public GameObject FixSignPlaces; 
        /// <summary>
        /// Placeholder groups for rank-specific sign layouts; N1 serves the ace, and the AnySprite
        /// descendants of each element give the local transform of one sign copy.
        /// </summary>
        public GameObject[] N1SignPlaces;
        public GameObject[] N2SignPlaces;
        public GameObject[] N3SignPlaces;
        public GameObject[] N4SignPlaces;
        public GameObject[] N5SignPlaces;
        public GameObject[] N6SignPlaces;
        public GameObject[] N7SignPlaces;
        public GameObject[] N8SignPlaces;
        public GameObject[] N9SignPlaces;
        public GameObject[] N10SignPlaces;
        /// <summary>
        /// Its local transform is copied onto jack, queen and king pictures; it must be set before
        /// creating those ranks, since CreateCard reads its transform without a check.
        /// </summary>
        public GameObject ActorPicturePlace;
        /// <summary>
        /// Back designs matched by GameObject name against the backName argument of CreateCard,
        /// with element 0 as the fallback.
        /// </summary>
        public AnySprite[] BackSprites = new AnySprite[0];
        /// <summary>
        /// Used only when the template card has no base sprite of its own; the same rule applies to
        /// BaseShadowSprite.
        /// </summary>
        public AnySprite BaseSprite;
        public AnySprite BaseShadowSprite;

        #endregion

        #region Creation

        /// <summary>
        /// Returns null, creating nothing, when CardSource is missing, the suit has no source, the
        /// rank is Length, or neither the template nor this component has a base sprite; e.g.
        /// (Hearts, N3) clones the template, writes "3" into every rank text and places the heart
        /// sign at FixSignPlaces plus N3SignPlaces.
        /// </summary>
        public FrenchCardSprite CreateCard(Kinds kind, Letters letter, String backName = null)
        {
            if (CardSource == null) {
                return null;
            }

            FrenchCardKindSource iconSource = null; // "Pikes", "Clovers", "Hearts", "Tiles"

            switch (kind) {

                case Kinds.Pikes: {
                    iconSource = Pikes;
                    break;
                }

                case Kinds.Clovers: {
                    iconSource = Clovers;
                    break;
                }

                case Kinds.Hearts: {
                    iconSource = Hearts;
                    break;
                }

                case Kinds.Tiles: {
                    iconSource = Tiles;
                    break;
                }
            }

            if (iconSource == null) {
                return null;
            }


            String lettersName = string.Empty; //"A", "2", "3", "4", "5", "6", "7", "8", "9", "10", "J", "Q", "K"

            switch (letter) {
                case Letters.A: {
                    lettersName += "A";
                    break;
                }
                case Letters.N2: {
                    lettersName += "2";
                    break;
                }
                case Letters.N3: {
                    lettersName += "3";
                    break;
                }
                case Letters.N4: {
                    lettersName += "4";
                    break;
                }
                case Letters.N5: {
                    lettersName += "5";
                    break;
                }
                case Letters.N6: {
                    lettersName += "6";
                    break;
                }
                case Letters.N7: {
                    lettersName += "7";
                    break;
                }
                case Letters.N8: {
                    lettersName += "8";
                    break;
                }
                case Letters.N9: {
                    lettersName += "9";
                    break;
                }
                case Letters.N10: {
                    lettersName += "10";
                    break;
                }
                case Letters.J: {
                    lettersName += "J";
                    break;
                }
                case Letters.Q: {
                    lettersName += "Q";
                    break;
                }
                case Letters.K: {
                    lettersName += "K";
                    break;
                }
            }

            if (String.IsNullOrEmpty(lettersName)) {
                return null;
            }

            // Required because the front and back parents below fall back to
            // card.BaseSprite.transform when containers are absent.
            if (CardSource.BaseSprite == null && BaseSprite == null) {
                return null;
            }

            // card

            GameObject cardPrefab = GameObject.Instantiate(CardSource.gameObject, transform, true);
            // The clone keeps its world placement under this transform; the FrenchCardSprite on it
            // is the object returned to the caller.
            var card = LoadComponent<FrenchCardSprite>(cardPrefab);

            // Lets the card reach the source that built it, for example to have RefreshCard
            // applied again.
            card.Source = this;

            // base
            if (card.BaseSprite == null && BaseSprite != null) {
                // Parented to the card root, not to a container, so RefreshCard positions it on
                // its own with BaseOffset0.
                var spriteObj = GameObject.Instantiate(BaseSprite.gameObject, card.transform, false);
                spriteObj.SetActive(true);
                card.BaseSprite = LoadComponent<AnySprite>(spriteObj);
            }

            // Front content goes under ForwardContainer and back content under BackwardContainer,
            // so their transparencies can differ; without containers both follow the base sprite's
            // transform.
            Transform tt = card.ForwardContainer != null ? card.ForwardContainer.transform : card.BaseSprite.transform;
            Transform ttb = card.BackwardContainer != null ? card.BackwardContainer.transform : card.BaseSprite.transform;

            if (card.BaseShadowSprite == null && BaseShadowSprite != null) {
                var spriteObj = GameObject.Instantiate(BaseShadowSprite.gameObject, card.transform, false);
                spriteObj.SetActive(true);
                card.BaseShadowSprite = LoadComponent<AnySprite>(spriteObj);
            }


            // back
            if (BackSprites != null) {

                AnySprite sprite = null;

                // The first non-null entry whose name equals backName wins; null entries are
                // skipped.
                foreach (var checkingBackSprite in BackSprites) {
                    if (checkingBackSprite == null) {
                        continue;
                    }
                    if (checkingBackSprite.name == backName) {
                        sprite = checkingBackSprite;
                        break;
                    }
                }

                // Fallback when no name matches, including a null backName; if element 0 is itself
                // null, the card gets no back.
                if (sprite == null && BackSprites.Length > 0) {
                    sprite = BackSprites[0];
                }

                if (sprite != null) {
                    var spriteObj = GameObject.Instantiate(sprite.gameObject, ttb, false);
                    spriteObj.SetActive(true);
                    card.BackSprite = LoadComponent<AnySprite>(spriteObj);
                }
            }



            // letter
            if (iconSource.Letters != null) {
                // Every TextMeshProSprite under the suit's Letters object, inactive ones included,
                // is cloned, so a layout with several rank labels gets the same text in each.
                var letters = iconSource.Letters.GetComponentsInChildren<TextMeshProSprite>(true);
                foreach (var letter0 in letters) {
                    var spriteObj = GameObject.Instantiate(letter0.gameObject, tt, false);
                    spriteObj.SetActive(true);
                    TextMeshProSprite letterSprite = LoadComponent<TextMeshProSprite>(spriteObj);
                    letterSprite.Text = lettersName;
                    card.Letters.Add(letterSprite);
                }
            }

            // The suit sign is copied once per placeholder; with no Sign, neither fixed nor rank
            // signs are added.
            AnySprite iconSprite = iconSource.Sign;

            // sign

            if (iconSprite != null) {

                if (FixSignPlaces != null) {
                    var prefabs = FixSignPlaces.GetComponentsInChildren<AnySprite>(true);
                    foreach (var prefab in prefabs) {
                        var spriteObj = GameObject.Instantiate(iconSprite.gameObject, tt, false);
                        spriteObj.SetActive(true);
                        // Only local values are copied, and they are applied under the front
                        // parent, so placeholders laid out under a different parent keep their raw
                        // local numbers.
                        spriteObj.transform.localPosition = prefab.transform.localPosition;
                        spriteObj.transform.localRotation = prefab.transform.localRotation;
                        spriteObj.transform.localScale = prefab.transform.localScale;
                        AnySprite iconSprite0 = spriteObj.GetComponent<AnySprite>();
                        card.SignSprites.Add(iconSprite0);
                    }
                }

                // Stays null for J, Q and K, so face cards get only the fixed signs.
                GameObject[] gos = null;

                switch (letter) {
                    case Letters.A: {
                        gos = N1SignPlaces;
                        break;
                    }
                    case Letters.N2: {
                        gos = N2SignPlaces;
                        break;
                    }
                    case Letters.N3: {
                        gos = N3SignPlaces;
                        break;
                    }
                    case Letters.N4: {
                        gos = N4SignPlaces;
                        break;
                    }
                    case Letters.N5: {
                        gos = N5SignPlaces;
                        break;
                    }
                    case Letters.N6: {
                        gos = N6SignPlaces;
                        break;
                    }
                    case Letters.N7: {
                        gos = N7SignPlaces;
                        break;
                    }
                    case Letters.N8: {
                        gos = N8SignPlaces;
                        break;
                    }
                    case Letters.N9: {
                        gos = N9SignPlaces;
                        break;
                    }
                    case Letters.N10: {
                        gos = N10SignPlaces;
                        break;
                    }
                }

                if (gos != null) {
                    foreach (var go in gos) {
                        var prefabs = go.GetComponentsInChildren<AnySprite>(true);
                        foreach (var prefab in prefabs) {
                            var spriteObj = GameObject.Instantiate(iconSprite.gameObject, tt, false);
                            spriteObj.SetActive(true);
                            spriteObj.transform.localPosition = prefab.transform.localPosition;
                            spriteObj.transform.localRotation = prefab.transform.localRotation;
                            spriteObj.transform.localScale = prefab.transform.localScale;
                            AnySprite iconSprite0 = spriteObj.GetComponent<AnySprite>();
                            card.SignSprites.Add(iconSprite0);
                        }
                    }
                }
            }

            // inscrisption
            if (card.AdditionalSignSprite == null) {
                // Only face pictures get ActorPicturePlace's transform; an ace sign keeps the
                // transform stored in its prefab.
                AnySprite prefabSprite = null;
                Transform prefabTransform = null;
                // Ranks 2 to 10 match no case, so they get no additional picture.
                switch (letter) {
                    case Letters.A: {
                        prefabSprite = iconSource.AceSign;
                        break;
                    }
                    case Letters.J: {
                        prefabSprite = iconSource.JackPicture;
                        prefabTransform = ActorPicturePlace.transform;
                        break;
                    }
                    case Letters.Q: {
                        prefabSprite = iconSource.QueenPicture;
                        prefabTransform = ActorPicturePlace.transform;
                        break;
                    }
                    case Letters.K: {
                        prefabSprite = iconSource.KingPicture;
                        prefabTransform = ActorPicturePlace.transform;
                        break;
                    }
                }

                // Skipped entirely when the template already has an AdditionalSignSprite, or the
                // suit lacks the needed prefab.
                if (prefabSprite != null) {
                    var spriteObj = GameObject.Instantiate(prefabSprite.gameObject, tt, false);
                    spriteObj.SetActive(true);
                    card.AdditionalSignSprite = LoadComponent<AnySprite>(spriteObj);

                    if (prefabTransform != null) {
                        card.AdditionalSignSprite.transform.localPosition = prefabTransform.localPosition;
                        card.AdditionalSignSprite.transform.localRotation = prefabTransform.localRotation;
                        card.AdditionalSignSprite.transform.localScale = prefabTransform.localScale;
                    }
                }
            }


            // A new card starts face up at the origin, and the refresh writes the matching layout.
            card.Position = Vector3.zero;
            card.RotationAngle = 0F;
            RefreshCard(card);

            return card;
        }


        /// <summary>
        /// Computes the front and back scale and alpha from the flip angle, applies perspective
        /// when the card is raised toward the camera, then places the base and shadow; a null card
        /// is ignored.
        /// </summary>
        public void RefreshCard(FrenchCardSprite card)
        {
            if (card == null) {
                return;
            }


            Vector3 pos = card.Position;
            // Scale starts at one, so any scale on the template's containers or base is
            // overwritten.
            Vector3 scale = Vector3.one;

            Vector3 posBase = pos;
            Vector3 scaleBase = Vector3.one;

            Single transpForward = 1F;
            Single transpBackward = 1F;

            // Alpha of the back container; 0 shows only the front, 1 only the back.
            Single transparencyRotationRatio = 0F; 

            // At angle 0 the defaults stand: full size, front opaque, back hidden.
            if (card.RotationAngle != 0F) {         // if Rotation ...

                // Squashes y for rotation about X and x otherwise; s1 is 1 here since scale was
                // just set to one.
                Single s1 = card.RotationDirection == FrenchCardSprite.RotationDirections.X ? scale.y : scale.x;

                // ca0 keeps the raw cosine for the shadow, while ca may be altered below.
                Single ca = Mathf.Cos(card.RotationAngle * Mathf.PI / 180F);
                Single ca0 = ca;

                // With RotationScaleMin at zero or below, ca is used raw, so past 90 degrees the
                // scale turns negative and the front stays opaque.
                if (RotationScaleMin > 0F) {
                    
                    // Example with RotationScaleMin 0.2: at 180 degrees ca is -1, so the front is
                    // hidden, the back is shown and the width is restored to 1; at 30 degrees ca
                    // is 0.866, so the front stays.
                    if (ca <= -RotationScaleMin) {
                        transpForward = 0F;
                        transparencyRotationRatio = 1F;
                        ca = -ca;
                    }
                    else if (ca >= RotationScaleMin) {
                        transpForward = 1F;
                        transparencyRotationRatio = 0F;
                    }
                    else {
                        // Linear crossfade over the band: at 90 degrees ca is 0, the ratio is 0.5,
                        // both faces are half visible and the width is held at 0.2, never thinner.
                        transparencyRotationRatio = (ca + RotationScaleMin) / (2F * RotationScaleMin);
                        transpForward = 1F - transparencyRotationRatio;
                        ca = RotationScaleMin;
                    }

                    
                }

               

                // The shadow never flips: below -ShadowRotationScaleMin the cosine is mirrored,
                // and inside the band the width is floored at ShadowRotationScaleMin.
                if (ca0 <= -ShadowRotationScaleMin) {
                    ca0 = -ca0;
                }
                else if (ca0 <= ShadowRotationScaleMin) {
                    ca0 = ShadowRotationScaleMin;
                }

                if (card.RotationDirection == FrenchCardSprite.RotationDirections.X) {
                    scale.y = s1 * ca;
                    scaleBase.y = s1 * ca0;
                }
                else {
                    scale.x = s1 * ca;
                    scaleBase.x = s1 * ca0;
                }
            }


            // Perspective applies only for z strictly between -CameraFocus and 0, which keeps the
            // divisor cz positive; e.g. with focus 10 and z -5 the factor is 2, doubling the
            // offset from CameraOffset and the scale.
            if (CameraFocus > 0F) {
                if (pos.z > -CameraFocus && pos.z < 0) {

                    Single cx = pos.x - CameraOffset.x;
                    Single cy = pos.y - CameraOffset.y;
                    Single cs = scale.x;
                    Single cs1 = scale.y;

                    Single cz = pos.z + CameraFocus;

                    Single cx0 = cx * (CameraFocus / cz);
                    Single cy0 = cy * (CameraFocus / cz);
                    Single cs0 = cs * (CameraFocus / cz);
                    Single cs10 = cs1 * (CameraFocus / cz);

                    pos.x = cx0 + CameraOffset.x;
                    pos.y = cy0 + CameraOffset.y;
                    scale.x = cs0;
                    scale.y = cs10;
                }
            }
            

            // The shadow scale is not perspective-scaled; only its position follows the projected
            // pos.
            posBase = pos + ShadowOffset0;

            // Raising a card (negative z) pushes the shadow by ShadowOffsetByCameraZ per unit of
            // height and fades it; e.g. hiding 0.1 at z -3 gives alpha 0.7, floored at
            // ShadowTransparencyMin.
            if (pos.z < 0F) {
                posBase += (Vector3)(ShadowOffsetByCameraZ * (-pos.z));
                transpBackward = 1F - ShadowHidingByCameraZ * (-pos.z);
                if (transpBackward < ShadowTransparencyMin) {
                    transpBackward = ShadowTransparencyMin;
                }
            }

            // The shadow depth stays at ShadowOffset0.z while the card is at or above the table
            // plane, and follows the card when it is pushed below it.
            if (pos.z <= 0F) {
                posBase.z = ShadowOffset0.z;
            }
            else {
                posBase.z = pos.z + ShadowOffset0.z;
            }

            // Front and back share position and scale; only their alphas differ, which gives the
            // flip crossfade.
            if (card.ForwardContainer != null) {
                card.ForwardContainer.transform.localPosition = pos;
                card.ForwardContainer.transform.localScale = scale;

                card.ForwardContainer.LocalTransparency = transpForward;
            }

            if (card.BackwardContainer != null) {
                card.BackwardContainer.transform.localPosition = pos;
                card.BackwardContainer.transform.localScale = scale;

                card.BackwardContainer.LocalTransparency = transparencyRotationRatio;
            }

            // The base gets the same scale, offset by BaseOffset0, and no transparency change.
            if (card.BaseSprite != null) {
                card.BaseSprite.transform.localPosition = pos + BaseOffset0;
                card.BaseSprite.transform.localScale = scale;
            }

            if (card.BaseShadowSprite != null) {
                card.BaseShadowSprite.transform.localPosition = posBase;
                card.BaseShadowSprite.transform.localScale = scaleBase;

                card.BaseShadowSprite.LocalTransparency = transpBackward;
            }
        }

        #endregion

        #region Parameters: Camera Offset

        /// <summary>
        /// Template cloned by CreateCard; while null, no card can be created.
        /// </summary>
        public FrenchCardSprite CardSource;
        /// <summary>
        /// Centre point of the perspective scaling; positions scale away from it.
        /// </summary>
        public Vector2 CameraOffset = Vector2.zero;
        public Vector2 OffsetByCameraZ = Vector2.one;

        /// <summary>
        /// Assigned from a Vector2, so z starts at 0.
        /// </summary>
        public Vector3 BaseOffset0 = Vector2.zero;

        public Vector3 ShadowOffset0 = Vector2.zero;
        public Vector2 ShadowOffsetByCameraZ = Vector2.zero;

        /// <summary>
        /// Distance used as the perspective focus; zero or below turns perspective off.
        /// </summary>
        public Single CameraFocus;

        /// <summary>
        /// Half-width of the cosine band where the faces crossfade, and the thinnest a flipping
        /// card gets.
        /// </summary>
        public Single RotationScaleMin;
        /// <summary>
        /// Narrowest relative width the shadow reaches during a flip.
        /// </summary>
        public Single ShadowRotationScaleMin;
        /// <summary>
        /// Lowest alpha the shadow fades to as the card rises.
        /// </summary>
        public Single ShadowTransparencyMin;

        /// <summary>
        /// Shadow alpha lost per unit of negative z.
        /// </summary>
        public Single ShadowHidingByCameraZ;

        #endregion

        #region Component

        protected override void OnComponentIsAwaking()
        {
            base.OnComponentIsAwaking();
        }

        protected override void OnComponentIsLoading()
        {
            base.OnComponentIsLoading();
        }

        #endregion
    }

    /// <summary>
    /// Serializable so one suit's prefab set can be edited in the inspector as nested fields of
    /// FrenchCardSource.
    /// </summary>
    [Serializable]
    public class FrenchCardKindSource
    {
        #region Sources
        /// <summary>
        /// Its TextMeshProSprite descendants, inactive ones included, are the rank-text templates
        /// cloned onto each card.
        /// </summary>
        public GameObject Letters;
        /// <summary>
        /// Extra picture added to aces only, with its prefab's own transform.
        /// </summary>
        public AnySprite AceSign;
        /// <summary>
        /// Suit sign cloned at every fixed and rank-specific placeholder.
        /// </summary>
        public AnySprite Sign;
        /// <summary>
        /// Face pictures for J, Q and K, placed at ActorPicturePlace.
        /// </summary>
        public AnySprite JackPicture;
        public AnySprite QueenPicture;
        public AnySprite KingPicture;

        #endregion
    }
}
