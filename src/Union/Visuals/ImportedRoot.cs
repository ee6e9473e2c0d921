/*
 * Flattens an imported sprite hierarchy when the component loads: it first ensures a hidden junk
 * child exists, then walks the children recursively. Each SpriteRenderer object without a loaded
 * ImportedSprite is moved up to be a direct child, given the current z and a falling sorting
 * order, and gets an ImportedSprite. Emptied group objects are parked under the junk layer.
 * Command objects can reset z and order or keep order from stepping.
 */
using UnityEngine;

using Union.Common;

namespace Union.Visuals
{
	public class ImportedRoot : LoadableComponent
	{
		private static string junkLayerName = "_junk";

		public GameObject CameraObject;

		public bool IsBillboarding;
		public bool IsBillboardingAs2D;
		public Vector3 Offset = Vector3.zero;
		public float BillboardingOrderStep = 1;

		public Material DefaultMaterial;

		/// <summary>
		/// Stops a second flatten pass until RebuildSprites clears it.
		/// </summary>
		private bool areSpritesCreated = false;

		private GameObject junkLayer;

		private void RebuildSprites()
		{
			areSpritesCreated = false;
			
			// An existing junk child is reused, so repeated loads do not add another one.
			Transform junkT = Toolkit.FindChild(this.transform, junkLayerName, true, false);
			if(junkT == null)
			{
				junkLayer = new GameObject(junkLayerName);
				junkLayer.transform.parent = transform;

				// Inactive, so groups parked here are hidden along with their leftover children.
				junkLayer.SetActive(false);
			}
			else
			{
				junkLayer = junkT.gameObject;
			}
		}

		public void CreateImportedSprites()
		{
			if(areSpritesCreated)	return;
			areSpritesCreated = true;

			float throughZ, throughO;

			this.CreateImportedSprites(out throughZ, out throughO, transform, this.transform.position.z, 0, BillboardingOrderStep, true);
		}

		/// <summary>
		/// Recursive pass that hands back the final z and order, so later siblings continue the
		/// sequence after a nested group.
		/// </summary>
		private void CreateImportedSprites(out float resultZ, out float resultOrder, Transform parentT, float currentZ, float currentOrder, float currentOrderStep, bool currentIsFirstStep)
		{
			PureCamera camera = Globals.Current.MainCamera;

			bool isFixZ = false;

			// Children are copied first because the loop reparents them, which would shift the
			// live indices.
			Transform[] children = new Transform[parentT.childCount];

			for(int i = 0; i < children.Length; i++)
			{
				children[i] = parentT.GetChild(i);
			}

			foreach(Transform tr in children)
			{
				GameObject gameObject = tr.gameObject;

				if(gameObject.name == junkLayerName)	continue;

				ImportedSprite importedSprite = LoadableComponent.LoadComponent<ImportedSprite>(gameObject);

				if(importedSprite)
				{
					if(this.DefaultMaterial)
					{
						importedSprite.Material = this.DefaultMaterial;
					}
				}
				else
				{
					// Keeps the previous sibling's FixZ flag: order steps down unless both the
					// previous and the current object are FixZ. With step 1, sprites get 0, -1,
					// -2.
					bool popIsFixZ = isFixZ;
					isFixZ = false;

					ImportedCommands commands = ImportedCommands.ProcessCommands(gameObject);

					if(commands != null)
					{
						ImportedCommand commandZ = commands.GetCommand(ImportedCommands.Type_Z);

						if(commandZ != null)
						{
							float newZ = commandZ.FloatData;

							currentZ = newZ;

							// A Z command restarts order at 0, and the first-step flag keeps the
							// next object from stepping it.
							currentOrder = 0;

							currentIsFirstStep = true;
						}

						if(commands.IsCommand(ImportedCommands.Type_FixZ))
						{
							isFixZ = true;
						}
					}

					// Inactive objects still apply their commands but stay where they are.
					if(!tr.gameObject.activeInHierarchy)	continue;

					if(currentIsFirstStep)
					{
						currentIsFirstStep = false;
					}
					else
					{
						if(!isFixZ || !popIsFixZ)
						{
							currentOrder -= currentOrderStep;
						}
					}

					SpriteRenderer sprite = tr.gameObject.GetComponent<SpriteRenderer>();

					if(sprite == null)
					{
						// A FixZ group recurses with step 0, so all of its sprites share one
						// order.
						this.CreateImportedSprites(out currentZ, out currentOrder, tr, currentZ, currentOrder, isFixZ ? 0 : currentOrderStep, false);

						tr.parent = junkLayer.transform;

						isFixZ = false;
					}
					else
					{
						Vector3 pos = tr.position;
						pos.z = currentZ;
						tr.parent = this.transform;
						tr.position = pos;
						// Rounded because order steps may be fractional.
						sprite.sortingOrder = Mathf.RoundToInt(currentOrder);

						if(importedSprite == null)
						{
							importedSprite = tr.gameObject.AddComponent<ImportedSprite>();
						}

						if(this.DefaultMaterial)
						{
							importedSprite.Material = this.DefaultMaterial;
						}

						importedSprite.Material = this.DefaultMaterial;

						importedSprite.RefreshOnLateUpdate();
					}
				}
			}

			resultZ = currentZ;
			resultOrder = currentOrder;
		}

		protected override void OnComponentIsLoading()
		{
			base.OnComponentIsLoading();

			this.RebuildSprites();

			this.CreateImportedSprites();
		}
	}
}
