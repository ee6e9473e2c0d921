/*
 * Holds the trophies screen's UI references and the finish sequence's texts, particle effect and
 * wait time, with no behaviour of its own.
 */
#region Usings

using UnityEngine;
using Union.Common;
using Union.Visuals;

#endregion

namespace Bs
{
	public class BsTrophiesProperties: LoadableComponent
	{
	#region Public Fields

		public BsFrameCanvas Canvas;
		public AnySprite ContainerSprite;
		public AnySprite BGSprite;
		public BsTextButton TopText;
		public BsImageButton BackButton;

		public BsTextButton FinishTopText;
		public BsTextButton FinishOKText;
		public ParticleSprite FinishCompletePx;
		public float FinishWaitTime = 10f;

		#endregion
	}
}
