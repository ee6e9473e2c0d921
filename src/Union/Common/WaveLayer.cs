using System.Collections.Generic;
using Union;
using UnityEngine;

namespace Union.Common {
	/// <summary>
	/// Wave Layer is a kind of method to draw circle or something like that on XZ panel.
	/// But you can project the result to other 2D panel also.
	/// </summary>
	/// <description>
	/// A wave worths only on Update, not on OnEnable. So don't worry its effect to others.
	/// </description>
	[AddComponentMenu("Union/Wave/Layer")]
	public class WaveLayer : LoadableComponent {

		/// <summary>
		/// Value picker for angle.
		/// <seealso cref="ValuePicker"/>
		/// </summary>
		[ValuePicker]
		public ValuePicker Angle = new ValuePicker(0, 360);

		/// <summary>
		/// Value picker for angle step while updating.
		/// It can be negative value to change wave direction.
		/// <seealso cref="ValuePicker"/>
		/// </summary>
		[ValuePicker]
		public ValuePicker AngleStep;

		/// <summary>
		/// Value picker for wave length.
		/// <seealso cref="ValuePicker"/>
		/// </summary>
		[ValuePicker]
		public ValuePicker Length;

		/// <summary>
		/// Value picker for wave radius.
		/// <seealso cref="ValuePicker"/>
		/// </summary>
		[ValuePicker]
		public ValuePicker Radius;

		/// <summary>
		/// Value picker for wave offset.
		/// <seealso cref="ValuePicker"/>
		/// </summary>
		[ValuePicker]
		public ValuePicker Offset;

		/// <summary>
		/// Value picker for wave following layer value.
		/// <seealso cref="ValuePicker"/>
		/// </summary>
		[ValuePicker]
		public ValuePicker FollowRatio;

		/// <summary>
		/// Does this wave is following another wave?
		/// </summary>
		[HideInInspector]
		public FollowingTypes FollowingType = FollowingTypes.Add;
		
		/// <summary>
		/// The following wave layer.
		/// If following game object is null, game object will be this.
		/// </summary>
		[HideInInspector]
		public GameObject FollowedLayerObject;

		/// <summary>
		/// Targeted following wave name.
		/// If it is empty, it will find the first wave as it is.
		/// </summary>
		[HideInInspector]
		public string FollowedLayer;

		/// <summary>
		/// Value picker for wave mixing wave layer value.
		/// <seealso cref="ValuePicker"/>
		/// </summary>
		[ValuePicker]
		public ValuePicker MixingRatio;
		
		/// <summary>
		/// The mixing wave layer.
		/// If mixing object is null, game object will be this.
		/// </summary>
		[HideInInspector]
		public GameObject MixingLayerObject;
		
		/// <summary>
		/// Targeted mixing wave name.
		/// If it is empty, it will find the first wave as it is.
		/// </summary>
		[HideInInspector]
		public string MixingLayer;
		
		/// <summary>
		/// Mixing type with outer mixed layer.
		/// </summary>
		[HideInInspector]
		public MixingTypes MixingType = MixingTypes.Add;
		
		/// <summary>
		/// Random can be used while loading.
		/// </summary>
		public RandomList Random;
		

		/// <summary>
		/// Wave ID for ease of managing.
		/// </summary>
		public string ID;

		
		/// <summary>
		/// Resolved once by LoadWave. A layer must never end up following itself, directly or
		/// through a chain, because GetComponents and GetValue would then recurse without end.
		/// </summary>
		private WaveLayer mFollowedLayer;
		private WaveLayer mMixingLayer;
		/// <summary>
		/// Sum of the angle changes since the last ClearCollectedAngle. It is reset to 0 on load.
		/// </summary>
		private float mAngleCollected;


		/// <summary>
		/// Gets component of wave length.
		/// Means of readers: X.
		/// </summary>
		public float LengthValue {
			// Each of these getters runs a full GetComponents pass, which walks the whole
			// following chain, so reading all five costs five passes.
			get {
				float length;
				float radius;
				float offset;
				float angle;
				float angleStep;
				GetComponents(
					out length, 
					out radius, 
					out offset, 
					out angle, 
					out angleStep);
				return length;
			}
		}

		/// <summary>
		/// Gets component of wave radius.
		/// Means of readers: Y.
		/// </summary>
		public float RadiusValue {
			get {
				float length;
				float radius;
				float offset;
				float angle;
				float angleStep;
				GetComponents(
					out length, 
					out radius, 
					out offset, 
					out angle, 
					out angleStep);
				return radius;
			}
		}

		/// <summary>
		/// Gets component of wave offset.
		/// Means of readers: Z.
		/// </summary>
		public float OffsetValue {
			get {
				float length;
				float radius;
				float offset;
				float angle;
				float angleStep;
				GetComponents(
					out length, 
					out radius, 
					out offset, 
					out angle, 
					out angleStep);
				return offset;
			}
		}

		/// <summary>
		/// Gets component of wave angle.
		/// Means of readers: Yaw.
		/// </summary>
		public float AngleValue {
			get {
				float length;
				float radius;
				float offset;
				float angle;
				float angleStep;
				GetComponents(
					out length, 
					out radius, 
					out offset, 
					out angle, 
					out angleStep);
				return angle;
			}
		}

		/// <summary>
		/// Gets component of wave angle step.
		/// Means of readers: Update yaw.
		/// </summary>
		public float AngleStepValue {
			get {
				float length;
				float radius;
				float offset;
				float angle;
				float angleStep;
				GetComponents(
					out length, 
					out radius, 
					out offset, 
					out angle, 
					out angleStep);
				return angleStep;
			}
		}

		/// <summary>
		/// Getting collected angle.
		/// </summary>
		public float AngleCollected {
			get {
				return mAngleCollected;
			}
		}

		/// <summary>
		/// Gets value.
		/// Means of readers: Y separately or Z separately.
		/// If Y, and offset is Y, and length not.
		/// </summary>
		public float Value {
			// Includes the following and mixing adjustments, so it walks both linked layers on
			// every read.
			get {
				float value;
				GetValue(out value);
				return value;
			}
		}


		/// <summary>
		/// Random is taken from the first source that is not null: this field, a RandomList on this
		/// object, the followed layer, then the mixing layer.
		/// </summary>
		private void LoadWave() {
			if(string.IsNullOrEmpty(ID)) {
				ID = gameObject.name;
			}
			if(Random == null) {
				Random = GetComponent<RandomList>();
			}
			mAngleCollected = 0;
			
			// Either an object or a name turns following on. An object without a name takes the
			// first WaveLayer on it. A name without an object searches this game object.
			if(FollowedLayerObject != null || !string.IsNullOrEmpty(FollowedLayer)) {
				if(FollowedLayerObject == null) {
					FollowedLayerObject = gameObject;
				}
				WaveLayer[] layers = FollowedLayerObject.GetComponents<WaveLayer>();
				string wName;
				foreach(WaveLayer layer in layers) {
					wName = layer.ID;
					// A layer whose ID is still empty is matched by its game object name, the same
					// fallback LoadWave gives its own ID.
					if(string.IsNullOrEmpty(wName)) {
						wName = layer.gameObject.name;
					}
					if(string.IsNullOrEmpty(FollowedLayer)) {
						mFollowedLayer = layer;
						break;
					} else if(wName == FollowedLayer) {
						mFollowedLayer = layer;
						break;
					}
				}
				if(mFollowedLayer != null) {
					// The target is loaded before its Random is borrowed below.
					mFollowedLayer.LoadComponent();
					if(Random == null) {
						Random = mFollowedLayer.Random;
					}
				}
			}

			if(MixingLayerObject != null || !string.IsNullOrEmpty(MixingLayer)) {
				if(MixingLayerObject == null) {
					MixingLayerObject = gameObject;
				}
				WaveLayer[] layers = MixingLayerObject.GetComponents<WaveLayer>();
				string wName;
				foreach(WaveLayer layer in layers) {
					wName = layer.ID;
					if(string.IsNullOrEmpty(wName)) {
						wName = layer.gameObject.name;
					}
					if(string.IsNullOrEmpty(MixingLayer)) {
						mMixingLayer = layer;
						break;
					} else if(wName == MixingLayer) {
						mMixingLayer = layer;
						break;
					}
				}
				if(mMixingLayer != null) {
					mMixingLayer.LoadComponent();
					if(Random == null) {
						Random = mMixingLayer.Random;
					}
				}
			}

			// When no Random is found, the pickers keep whatever Random they already had.
			if(Random != null) {
				Length.Random = Random;
				Radius.Random = Random;
				Offset.Random = Random;
				Angle.Random = Random;
				AngleStep.Random = Random;
				FollowRatio.Random = Random;
				MixingRatio.Random = Random;
			}

			// Picks happen after Random is assigned, so the first values are drawn from it.
			SetWave();
		}


		/// <summary>
		/// Sets random and re-pick values by new random.
		/// </summary>
		/// <param name="newRandom">New random.</param>
		public void SetRandom(RandomList newRandom) {
			// Passing the same instance returns without re-picking. Pass a different instance to
			// force new values.
			if(Random == newRandom) {
				return;
			}
			Random = newRandom;
			Length.Random = Random;
			Radius.Random = Random;
			Offset.Random = Random;
			Angle.Random = Random;
			AngleStep.Random = Random;
			FollowRatio.Random = Random;
			MixingRatio.Random = Random;
			SetWave();
		}

		/// <summary>
		/// Copies configuration to another.
		/// </summary>
		/// <param name="other">Other wave.</param>
		/// <param name="isParameterOnly">Just copies parameters or all of it?</param>
		public void CopyTo(WaveLayer other, bool isParameterOnly = false) {
			if(other == null) {
				return;
			}
			// The other layer is loaded before the copy, so everything written below comes after
			// its own load step.
			other.LoadComponent();
			if(!isParameterOnly) {
				other.ID = ID;
			}
			Length.CopyTo(other.Length);
			Radius.CopyTo(other.Radius);
			Offset.CopyTo(other.Offset);
			Angle.CopyTo(other.Angle);
			AngleStep.CopyTo(other.AngleStep);
			if(!isParameterOnly) {
				other.FollowedLayerObject = FollowedLayerObject;
				other.FollowedLayer = FollowedLayer;
				// Copies the resolved reference too, so the other layer follows the same layer
				// without searching. With isParameterOnly the other keeps its own links but still
				// takes the type and ratio.
				other.mFollowedLayer = mFollowedLayer;
			}
			other.FollowingType = FollowingType;
			FollowRatio.CopyTo(other.FollowRatio);
			if(!isParameterOnly) {
				other.MixingLayerObject = MixingLayerObject;
				other.MixingLayer = MixingLayer;
				other.mMixingLayer = mMixingLayer;
			}
			other.MixingType = MixingType;
			MixingRatio.CopyTo(other.MixingRatio);

			// The same RandomList instance is shared, not duplicated.
			other.Random = Random;
		}

		/// <summary>
		/// Sets up wave and its parameters.
		/// </summary>
		public void SetWave() {
			Length.Set();
			Radius.Set();
			Offset.Set();
			Angle.Set();
			AngleStep.Set();
			FollowRatio.Set();
			MixingRatio.Set();
		}


		/// <summary>
		/// Starts from this layer's own picker values, then adjusts them by the followed layer.
		/// Mathf.Lerp clamps the ratio to 0..1, so 0 leaves the value unchanged and 1 applies the
		/// full effect. With ratio 0.5 and a followed value of 4, Add adds 2 and Multiply scales by
		/// 2.5.
		/// </summary>
		protected void GetComponents(out float length, out float radius, out float offset, out float angle, out float angleStep) {
			length = Length.Value;
			radius = Radius.Value;
			offset = Offset.Value;
			angle = Angle.Value;
			angleStep = AngleStep.Value;

			// Add and Multiply match no case here. They act on the final value in GetValue
			// instead.
			if(mFollowedLayer != null) {
				float fLength = mFollowedLayer.LengthValue;
				float fRadius = mFollowedLayer.RadiusValue;
				float fOffset = mFollowedLayer.OffsetValue;
				float fAngle = mFollowedLayer.AngleValue;
				float fAngleStep = mFollowedLayer.AngleStepValue;
				float fValue = mFollowedLayer.Value;
				float ratio = FollowRatio.Value;
				switch(FollowingType) {
				
				// The single-component modes use the followed layer's final Value, not its
				// matching component.
				case FollowingTypes.LengthAdd:
					length += Mathf.Lerp(0, fValue, ratio);
					break;
				case FollowingTypes.LengthMultiply:
					length *= Mathf.Lerp(1, fValue, ratio);
					break;
				case FollowingTypes.RadiusAdd:
					radius += Mathf.Lerp(0, fValue, ratio);
					break;
				case FollowingTypes.RadiusMultiply:
					radius *= Mathf.Lerp(1, fValue, ratio);
					break;
				case FollowingTypes.OffsetAdd:
					offset += Mathf.Lerp(0, fValue, ratio);
					break;
				case FollowingTypes.OffsetMultiply:
					offset *= Mathf.Lerp(1, fValue, ratio);
					break;
				case FollowingTypes.AngleAdd:
					angle += Mathf.Lerp(0, fValue, ratio);
					break;
				case FollowingTypes.AngleMultiply:
					angle *= Mathf.Lerp(1, fValue, ratio);
					break;
				case FollowingTypes.AngleStepAdd:
					angleStep += Mathf.Lerp(0, fValue, ratio);
					break;
				case FollowingTypes.AngleStepMultiply:
					angleStep *= Mathf.Lerp(1, fValue, ratio);
					break;
				
				// These modes pair each component with the same component of the followed layer.
				case FollowingTypes.AddComponents:
					length += Mathf.Lerp(0, fLength, ratio);
					radius += Mathf.Lerp(0, fRadius, ratio);
					offset += Mathf.Lerp(0, fOffset, ratio);
					angle += Mathf.Lerp(0, fAngle, ratio);
					angleStep += Mathf.Lerp(0, fAngleStep, ratio);
					break;
				case FollowingTypes.MultiplyComponents:
					length *= Mathf.Lerp(1, fLength, ratio);
					radius *= Mathf.Lerp(1, fRadius, ratio);
					offset *= Mathf.Lerp(1, fOffset, ratio);
					angle *= Mathf.Lerp(1, fAngle, ratio);
					angleStep *= Mathf.Lerp(1, fAngleStep, ratio);
					break;
				
				// One followed component gives a ratio through its picker's GetRatio. That ratio
				// is fed to Pick on all five own pickers, and FollowRatio then blends from the own
				// value (0) to the picked value (1).
				case FollowingTypes.FollowLength:
				case FollowingTypes.FollowRadius:
				case FollowingTypes.FollowOffset:
				case FollowingTypes.FollowAngle:
				case FollowingTypes.FollowAngleStep:
					float vRatio = 0;
					switch(FollowingType) {
					case FollowingTypes.FollowLength:
						vRatio = mFollowedLayer.Length.GetRatio(fLength);
						break;
					case FollowingTypes.FollowRadius:
						vRatio = mFollowedLayer.Radius.GetRatio(fRadius);
						break;
					case FollowingTypes.FollowOffset:
						vRatio = mFollowedLayer.Offset.GetRatio(fOffset);
						break;
					case FollowingTypes.FollowAngle:
						vRatio = mFollowedLayer.Angle.GetRatio(fAngle);
						break;
					case FollowingTypes.FollowAngleStep:
						vRatio = mFollowedLayer.AngleStep.GetRatio(fAngleStep);
						break;
					}

					float fLength2 = Length.Pick(vRatio);
					float fRadius2 = Radius.Pick(vRatio);
					float fOffset2 = Offset.Pick(vRatio);
					float fAngle2 = Angle.Pick(vRatio);
					float fAngleStep2 = AngleStep.Pick(vRatio);
					
					length = Mathf.Lerp(length, fLength2, ratio);
					radius = Mathf.Lerp(radius, fRadius2, ratio);
					offset = Mathf.Lerp(offset, fOffset2, ratio);
					angle = Mathf.Lerp(angle, fAngle2, ratio);
					angleStep = Mathf.Lerp(angleStep, fAngleStep2, ratio);
					break;
				}
			}
		}


		protected void GetValue(out float value) {
			float length;
			float radius;
			float offset;
			float angle;
			float angleStep;
			GetComponents(
				out length, 
				out radius, 
				out offset, 
				out angle, 
				out angleStep);
			// The angle is in degrees. For angle 90, radius 2 and offset 1 the value is 3, and for
			// angle 270 it is -1.
			value = Mathf.Sin(angle * Mathf.PI / 180.0f) * radius + offset;

			// Only Add and Multiply act here. The other following types have already changed the
			// components, so no effect is applied twice.
			if(mFollowedLayer != null) {
				float fValue = mFollowedLayer.Value;
				float ratio = FollowRatio.Value;
				switch(FollowingType) {
				case FollowingTypes.Add:
					value += Mathf.Lerp(0, fValue, ratio);
					break;
				case FollowingTypes.Multiply:
					value *= Mathf.Lerp(1, fValue, ratio);
					break;
				}
			}

			// Mixing runs after following, so a Multiply mix also scales the following
			// contribution.
			if(mMixingLayer != null) {
				float mValue = mMixingLayer.Value;
				float ratio = MixingRatio.Value;
				switch(MixingType) {
				case MixingTypes.Add:
					value += Mathf.Lerp(0, mValue, ratio);
					break;
				case MixingTypes.Multiply:
					value *= Mathf.Lerp(1, mValue, ratio);
					break;
				}
			}

		}

		/// <summary>
		/// Updates wave components.
		/// </summary>
		/// <param name="deltaTime">Delta time.</param>
		public void UpdateWave(float deltaTime) {
			// Each picker that is neither linking nor fixed is started linking on every update.
			if(!Length.IsLinking && !Length.IsFix) {
				Length.LinkTo();
			}
			if(!Radius.IsLinking && !Radius.IsFix) {
				Radius.LinkTo();
			}
			if(!Offset.IsLinking && !Offset.IsFix) {
				Offset.LinkTo();
			}
			if(!Angle.IsLinking && !Angle.IsFix) {
				Angle.LinkTo();
			}
			if(!AngleStep.IsLinking && !AngleStep.IsFix) {
				AngleStep.LinkTo();
			}
			if(!FollowRatio.IsLinking && !FollowRatio.IsFix) {
				FollowRatio.LinkTo();
			}
			if(!MixingRatio.IsLinking && !MixingRatio.IsFix) {
				MixingRatio.LinkTo();
			}
			
			// Collected before Angle advances, using the current length.
			mAngleCollected += GetNextAngleChange(deltaTime);

			if(!Angle.IsLinking) {
				float length = LengthValue;
				
				if(length > 0) {
					// A non-linking angle makes one full turn per Length seconds. With length 2
					// and deltaTime 0.5 it advances 90. A length of 0 or less freezes it.
					Angle.Value = Toolkit.GetAngle360(Angle.Value + 360 * deltaTime / length);
				}
			}

			Length.UpdateValue(deltaTime);
			Radius.UpdateValue(deltaTime);
			Offset.UpdateValue(deltaTime);
			Angle.UpdateValue(deltaTime);
			AngleStep.UpdateValue(deltaTime);
			FollowRatio.UpdateValue(deltaTime);
			MixingRatio.UpdateValue(deltaTime);
		}

		/// <summary>
		/// Gets an angle change for next deltaTime.
		/// </summary>
		/// <param name="deltaTime">Delta time.</param>
		/// <returns>An angle changing for next deltaTime.</returns>
		public float GetNextAngleChange(float deltaTime) {
			// A linking angle reports its picker's next change instead of the turn rate from
			// Length.
			if(Angle.IsLinking) {
				return Angle.GetNextValue(deltaTime);
			} else {
				float length = LengthValue;
				
				if(length > 0) {
					return 360 * deltaTime / length;
				}
			}
			return 0;
		}

		/// <summary>
		/// Gets delta time for specific angle step per update.
		/// </summary>
		/// <returns>The move wave time by step.</returns>
		public float GetMoveWaveTimeByStep() {
			// Linking is stopped first, so the UpdateWave that uses this time advances the angle
			// by Length timing. With step 90, collected 30 and length 4, the time is 60*4/360,
			// about 0.667. When the step is already reached or passed, the time is 0.
			Angle.StopLinking();
			float step = AngleStepValue - AngleCollected;
			if(step < 0) {
				step = 0;
			}
			return step * LengthValue / 360.0f;
		}

		/// <summary>
		/// Moves wave by angle step.
		/// </summary>
		public void MoveWaveByStep() {
			UpdateWave(GetMoveWaveTimeByStep());
		}

		/// <summary>
		/// Calls this to clear collected angle, it will be called as soon as angle hitting step.
		/// </summary>
		public void ClearCollectedAngle() {
			mAngleCollected = 0;
		}

		/// <summary>
		/// Gets position of wave by direction vector and upvector.
		/// </summary>
		/// <param name="vDir">Direction vector.</param>
		/// <param name="vUp">Upvector.</param>
		/// <returns>The position.</returns>
		public Vector3 GetPosition(Vector3 vDir, Vector3 vUp) {
			// The circle lies in the plane perpendicular to vDir, and angle 0 points along vRight.
			// Offset and Length are not used. If vUp is parallel to vDir the cross product is
			// zero, normalized gives zero, and so does the result.
			Vector3 vRight = Vector3.Cross(vUp, vDir).normalized;
			Vector3 vFoward = Vector3.Cross(vDir, vRight).normalized;
			float angle = AngleValue * Mathf.PI / 180;
			float xComp = RadiusValue * Mathf.Cos(angle);
			float zComp = RadiusValue * Mathf.Sin(angle);
			return vRight * xComp + vFoward * zComp;
		}

		protected override void OnComponentIsLoading() {
			base.OnComponentIsLoading();
			LoadWave();
		}

		/// <summary>
		/// Following type for following wave onto mixing.
		/// </summary>
		public enum FollowingTypes {
			/// <summary>
			/// Adding value which no following.
			/// </summary>
			Add,

			/// <summary>
			/// Multiplying value which no following.
			/// </summary>
			Multiply,

			/// <summary>
			/// Adding length value.
			/// </summary>
			LengthAdd,

			/// <summary>
			/// Multipling length value.
			/// </summary>
			LengthMultiply,

			/// <summary>
			/// Adding radius value.
			/// </summary>
			RadiusAdd,

			/// <summary>
			/// Multipling radius value.
			/// </summary>
			RadiusMultiply,

			/// <summary>
			/// Adding offset value.
			/// </summary>
			OffsetAdd,

			/// <summary>
			/// Multipling offset value.
			/// </summary>
			OffsetMultiply,

			/// <summary>
			/// Adding angle value.
			/// </summary>
			AngleAdd,

			/// <summary>
			/// Multipling angle value.
			/// </summary>
			AngleMultiply,

			/// <summary>
			/// Adding angle step value.
			/// </summary>
			AngleStepAdd,

			/// <summary>
			/// Multipling angle step value.
			/// </summary>
			AngleStepMultiply,

			/// <summary>
			/// Adding all components.
			/// </summary>
			AddComponents, 

			/// <summary>
			/// Multipling all components.
			/// </summary>
			MultiplyComponents, 
			
			/// <summary>
			/// Setting length value by following wave value.
			/// </summary>
			FollowLength,

			/// <summary>
			/// Setting radius value by following wave value.
			/// </summary>
			FollowRadius, 
			
			/// <summary>
			/// Setting offset value by following wave value.
			/// </summary>
			FollowOffset, 
			
			/// <summary>
			/// Setting angle value by following wave value.
			/// </summary>
			FollowAngle, 
			
			/// <summary>
			/// Setting angle step value by following wave value.
			/// </summary>
			FollowAngleStep
		}

		/// <summary>
		/// Mixing value with mixed wave value.
		/// </summary>
		public enum MixingTypes {
			/// <summary>
			/// Adding another wave value by ratio.
			/// </summary>
			Add,

			/// <summary>
			/// Multiplying another wave value by ratio.
			/// </summary>
			Multiply
		}

	}
}
