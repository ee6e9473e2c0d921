using System.Collections.Generic;
using UnityEngine;

namespace Union.Common
{
	/// <summary>Holds the items of a scene, its game object is the parent of the items entered as children</summary>
	public class ItemContainer : MonoBehaviour
	{
		private List<Item> mItems = new List<Item>();

		/// <summary>Adds an item and re-parents it to this container</summary>
		public void AddItem(Item item)
		{
			// Adding an item to the container it already reports is a no-op, so the list never
			// holds one item twice.
			if (item.Container == this)
				return;

			item.RemoveFromContainer();
			item.transform.SetParent(transform, true);
			mItems.Add(item);
			item.OnContainerHasBeenChanged(this);
		}

		public void RemoveItem(Item item)
		{
			if (!mItems.Remove(item))
				return;

			item.OnContainerHasBeenChanged(null);
		}

		public void RemoveAllItems()
		{
			foreach (Item item in mItems)
			{
				// Items destroyed while listed compare equal to null in Unity; they are skipped
				// but still dropped by Clear.
				if (item != null)
					item.OnContainerHasBeenChanged(null);
			}
			mItems.Clear();
		}
	}
}
