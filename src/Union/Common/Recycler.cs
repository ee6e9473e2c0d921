using UnityEngine;
using System.Collections.Generic;

namespace Union.Common
{
	/// ///////////////////////////////////////////////////////////
	/// <summary>Recyles any object for generic purpose</summary>
	public class Recycler 
		:
		Union.Common.LoadableComponent
	{
		/// <summary>Tells if this instance is recycling</summary>
		public bool IsRecyclingStart = true;
		/// <summary>Tells if this instance after reused will be active from start</summary>
		public bool IsReusingAsActive = true;

		/// <summary>If after awake this recycler will be in recycling mode or not</summary>
		protected bool mIsRecycling = true;

		// References
		/// <summary>The recycler is set as a sub suject of another main recycler</summary>
		private Recycler recycler;

		/// <summary>The recycled instances is a list of instances waiting to be reused</summary>
		private StackList<Recycler> recycledInstances;

		// ///////////////////////////////////////////////////////////
		// Properties
		/// <summary>Tells if the instanced is recyclable or not</summary>
		public bool IsRecycling { get { return mIsRecycling; }}

		// ///////////////////////////////////////////////////////////
		// Engine methods
		
		/// <summary>Adjusts the object as recyclable on awake</summary>
		private void AwakeRecycling()
		{
			// set as a template and chain recyclable
			mIsRecycling = IsRecyclingStart;
		}

		
		/// <summary>Destroys recycled items</summary>
		private void DestroyAllRecycled()
		{
			// unparent
			transform.parent = null;

			// if it is a child instance then it dont recycle anything
			if (recycler != null)
			{
				// remove from the recycler list
				if (recycler.recycledInstances != null)
					recycler.recycledInstances.Remove(this);

				// A copy owns no pool; it only leaves its template's list and keeps the template's
				// recycling state.
				return;
			}

			// not recycling anymore
			mIsRecycling = false;

			// no recycled items
			if (recycledInstances == null)
				return;
		
			// find the not destroyed ones
			while (true)
			{
				// The loop ends at the first null from Pop, which is how an emptied stack is
				// detected.
				Recycler instance = recycledInstances.Pop();
				if (instance == null)
					break;

				Union.Common.Toolkit.Destroy(instance);
			}
		}

		/// <summary>Starts the yet not used instanche created in awake</summary>
		private void SetAsReused(Recycler recycler)
		{
			// renames
			gameObject.name = "(Re)" + recycler.name; 
			
			// keeps reference
			this.recycler = recycler;

			// start being a recyclable instance
			mIsRecycling = true;
		}

		/// <summary>Creates or Reuses one recycled instances</summary>
		/// <returns>The new created instance or recycled instance</returns>
		public Recycler ReuseInstance()
		{
			// it is no recycling mode, creates normally
			Recycler instanceRecyclable = null;

			// if it is set to recyclable and it is the template then it can get recyled items, otherwise it creates more items
			if (IsRecycling)
			{
				// template mode, uses the recycler to ask for an instance
				if (recycler != null)
				{
					// A copy forwards the request to the template that made it, so every copy
					// draws from one shared pool.
					return recycler.ReuseInstance();
				}
				// recycler mode, it tries to give one recycled instance first
				else if (recycledInstances != null)
				{
					// takes the first one
					instanceRecyclable = recycledInstances.Pop();
					
					// good to reuse
					if (instanceRecyclable != null)
					{
						// Unparent first so the local scale and rotation set below act as world
						// values.
						instanceRecyclable.transform.parent = null;
						instanceRecyclable.transform.position = transform.position;
						instanceRecyclable.transform.localScale = transform.lossyScale;
						instanceRecyclable.transform.localRotation = transform.localRotation;
						
						// unpack
						instanceRecyclable.SendRecyclerIsReused();
						return instanceRecyclable;
					}
				}
			}

			// tries to create a totally new instance
			GameObject instance = Instantiate(gameObject);
			instanceRecyclable = LoadableComponent.LoadComponent<Recycler>(instance);

			// started as recyclable
			if (IsRecycling)
			{
				// Links the copy to this template so RecycleIt later returns it to this pool
				// instead of destroying it.
				instanceRecyclable.SetAsReused(this);
			}
				
			// moves to proper local then call post instatiaon
			instanceRecyclable.transform.position = transform.position;
			// A fresh copy has no parent, so giving lossyScale as localScale reproduces the
			// template's world scale.
			instanceRecyclable.transform.localScale = transform.lossyScale;
			instanceRecyclable.transform.localRotation = transform.localRotation;

			// Post configuration
			instanceRecyclable.SendRecyclerIsCreated();
			return instanceRecyclable;
		}

		/// <summary>Asks to recycle this instane for later user</summary>
		public void RecycleIt()
		{
			// Without a template link or with recycling off there is nowhere to return to, so the
			// object is destroyed.
			if (IsRecycling && recycler != null)
			{
				// recyles it
				recycler.RecycleInstance(this);
			}
			else
			{
				// destroy it
				SendRecyclerIsRecycled();
				Union.Common.Toolkit.Destroy(gameObject);
			}
		}

		/// <summary>Recyles one instance so it can be use in the future later</summary>
		/// <param name="instance">One Recyclable, that was already created as a new instance</param>
		public void RecycleInstance(Recycler instance)
		{
			// objects is disabled
			if (instance == null)
				return;

			// recyclable and it is a recycler direct children
			if (IsRecycling && instance.recycler == this)
			{
				// create one new list
				if (recycledInstances == null)
					recycledInstances = new StackList<Recycler>();
			
					// disable
				instance.transform.parent = transform;
				// Only this template's own copies enter the pool; any other instance is destroyed
				// below.
				recycledInstances.Push(instance);
				instance.SendRecyclerIsRecycled();
			}
			// it needs to be simple destroyed
			else
			{
				instance.SendRecyclerIsRecycled();
					
				// disable
				instance.transform.parent = null;
				Union.Common.Toolkit.Destroy(instance.gameObject);
			}
		}

		#region CALLBACK

		private void SendRecyclerIsCreated()
		{
			// A new copy starts active only when IsReusingAsActive is set.
			gameObject.SetActive(IsReusingAsActive);
			gameObject.SendMessage("OnRecyclerIsCreated", SendMessageOptions.DontRequireReceiver);
		}

		private void SendRecyclerIsReused()
		{
			// SendMessage does not reach inactive objects, so the object is switched on for the
			// callback and then set to its reuse state.
			gameObject.SetActive(true);
			gameObject.SendMessage("OnRecyclerIsReused", SendMessageOptions.DontRequireReceiver);
			gameObject.SetActive(IsReusingAsActive);
		}

		private void SendRecyclerIsRecycled()
		{
			// Activated only so the callback is delivered, then left inactive while it waits in
			// the pool.
			gameObject.SetActive(true);
			gameObject.SendMessage("OnRecyclerIsRecycled", SendMessageOptions.DontRequireReceiver);
			gameObject.SetActive(false);
		}

		#endregion

		#region COMPONENT

		protected override void OnComponentIsAwaking()
		{
			// call parent
			base.OnComponentIsAwaking();

			AwakeRecycling();
		}

		#endregion
	}
}
