/*
 * Links a component to a WindGenerator and exposes its current, minimum and maximum speed, each
 * reading 0 while no generator is set. On loading, an unset Wind is filled from
 * Toolkit.GetAnyParent for the transform.
 */
using UnityEngine;

using Union.Common;

namespace Union.Effects.Movers {
	public class WindAssistant: MoverAssistant {
		public WindGenerator Wind;

		public WindAssistant() {
		}

		public float WindSpeed {
			get {
				if (Wind==null) {
					return 0;
				}
				return Wind.CurrentSpeed;
			}
		}

		public float WindMinSpeed {
			get {
				if (Wind==null) {
					return 0;
				}
				return Wind.MinSpeed;
			}
		}

		public float WindMaxSpeed {
			get {
				if (Wind==null) {
					return 0;
				}
				return Wind.MaxSpeed;
			}
		}

		protected override void OnComponentIsLoading() {
			base.OnComponentIsLoading();

			if (Wind==null && transform.parent!=null) {
				Wind = Toolkit.GetAnyParent<WindGenerator>(transform);
			}
		}
	}

}
