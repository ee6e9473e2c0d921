/*
 * Shared base type for the mover components; it adds nothing to EffectAssistant.
 */
using UnityEngine;

namespace Union.Effects.Movers {
	public class MoverAssistant: EffectAssistant {
		public MoverAssistant() {
		}
	}

}
