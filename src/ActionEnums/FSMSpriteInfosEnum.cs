/*
 * Defines two selector enums: InfoSelector, whose single values are distinct bits combined with |
 * into sets such as Transform or All, and ModifierSelector, a plain numbered list of operations.
 */
using UnityEngine;

namespace ActionEnums {
	public class FSMSpriteInfosEnum {
		public FSMSpriteInfosEnum() {
		}

		public enum InfoSelector {
			/// <summary>
			/// No member is zero, so a test for one property should check its bit rather than
			/// compare the whole value.
			/// </summary>
			Position = 2,
			Rotation = 4,
			Scale = 8,
			Transparency = 16,
			Colors = 32,

			MoveAndRotate = Position | Rotation,

			Transform = Position | Rotation | Scale,
			ColorsAndTransparency = Colors | Transparency,
			TransformAndTransparency = Transform | Transparency,
			All = Transform | Colors | Transparency,
		}

		public enum ModifierSelector {
			Set = 0,
			Add = 1,
			Sub = 2,
			Multiply = 3,
			Divide = 4,
			Transform = 5,
			TransformBack = 6
		}
	}

}
