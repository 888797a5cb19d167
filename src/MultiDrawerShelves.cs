/*
 * Lays out a row of drawer shelves chosen at runtime and sizes one back shadow behind them.
 * Callers run Step1ActivateShelves first: it resets everything, then enables the requested shelves
 * and chains each active drawer under the previous one at a fixed offset. Step2PopulateShelf then
 * either aims a shelf's fixed buttons at a receiver or lays out the given buttons, resizing the
 * shelf's container and its drawer's travel to fit. LateUpdate stretches the shadow to the last
 * active shelf each frame. Clicking a shelf toggles it and retracts the other active shelves.
 */
using UnityEngine;
using System;


public class MultiDrawerShelves : MonoBehaviour
{

	public enum ShelfType
	{
		Cargo = 1,
		Devices = 2,
		Modes = 3,
		ForwardGuns = 10,
	}

	/// <summary>
	/// Links one shelf type to its drawer, its background and frame transforms and its optional
	/// fixed buttons; the state properties read straight from the drawer.
	/// </summary>
	[Serializable]
	public sealed class ShelfData
	{
		// Inspector assigned
		public ShelfType TypeShelf;
		public DrawerShelf Drawer;
		public Transform ContainerBack;
		public Transform ContainerFrame;
		[Space(5)]
		public ButtonGeneric[] FixedBttns;
		[Space(5)]
		public int DepthBttnsBack;


		public Transform Trans
		{
			get { return Drawer.transform; }
		}

		/// <summary>
		/// The container that Step2PopulateShelf moves and fills is the parent of ContainerBack, so
		/// ContainerBack must sit directly under it.
		/// </summary>
		public Transform BttnsContainer
		{
			get { return ContainerBack.parent; }
		}

		public bool IsExtended
		{
			get { return Drawer.IsExtended; }
		}

		public bool IsRetracted
		{
			get { return Drawer.IsRetracted; }
		}

		public bool IsActive
		{
			get { return Drawer.gameObject.activeSelf; }
		}


		/// <summary>
		/// Fixed buttons lose their message target whenever the shelf is shown or hidden, so they
		/// only send messages after Step2PopulateShelf assigns a receiver again.
		/// </summary>
		public void SetActive(bool active)
		{
			foreach (ButtonGeneric bttn in FixedBttns)
			{
				bttn.BttnMessage.target = null;
			}
			Drawer.gameObject.SetActive(active);
		}

		public void SetAsChildOf(Transform parent)
		{
			Drawer.transform.parent = parent;
		}

		public void SetAsChildOf(ShelfData shelf)
		{
			Drawer.transform.parent = shelf.Trans;
		}
	}


	// Inspector assigned
	[Space(5)]
	public ShelfData[] Shelves;
	[Space(5)]
	public ButtonGeneric[] GenericBttns;
	[Space(5)]
	public Transform BackShadow;
	[Space(5)]
	public float SignDeployDirection = -1f;
	public float DrawerBttnHalfDim = 27f;
	public float ContainerBackBorder = 13f;
	public float ContainerFrameBorder = 3f;
	public float GenericBttnHalfDim = 55f;
	public float BackShadowBorder = 7f;


	//
	// Methods
	//

	private void LateUpdate()
	{
		// If no shelf is active, lastShelfPos stays at the world origin and is converted to local
		// space like any other point.
		if (BackShadow != null && BackShadow.gameObject.activeSelf)
		{
			// Stretch the shadow up to the last active shelf
			Vector3 lastShelfPos = Vector3.zero;
			for (int shelfIdx = Shelves.Length - 1; shelfIdx >= 0; shelfIdx--)
			{
				if (Shelves[shelfIdx].IsActive)
				{
					lastShelfPos = Shelves[shelfIdx].Trans.position;
					break;
				}
			}
			lastShelfPos = transform.InverseTransformPoint(lastShelfPos);

			// With the defaults and a last shelf at local x = -108, extent = 108, posX = -1 * (108
			// + 54) * 0.5 = -81 and scaleX = 108 + 54 + 14 = 176.
			float extent = SignDeployDirection * lastShelfPos.x;
			float posX = SignDeployDirection * (extent + DrawerBttnHalfDim + DrawerBttnHalfDim) * 0.5f;
			float scaleX = extent + DrawerBttnHalfDim * 2f + BackShadowBorder * 2f;
			Useful.ChangeTransformLocalPos(BackShadow, Useful.ElemName.X, posX);
			Useful.ChangeTransformLocalScale(BackShadow, Useful.ElemName.X, scaleX);
		}
	}


	/// <summary>
	/// Returns the first shelf of that type, or null; the Step methods use the result without a
	/// check, so every requested type must exist in Shelves.
	/// </summary>
	public ShelfData FindDrawerShelf(ShelfType shelfType)
	{
		return Array.Find(Shelves, (ShelfData sd) => { return sd.TypeShelf == shelfType; });
	}


	public void Step1ActivateShelves(ArrayR<ShelfType> shelvesTypes)
	{
		// Starts from a clean state: pooled buttons reclaimed, every shelf hidden and parented
		// back under this object.
		DeactivateAllShelves();

		foreach (ShelfType shelfType in shelvesTypes)
		{
			ShelfData shelf = FindDrawerShelf(shelfType);
			shelf.SetActive(true);
			shelf.Drawer.Reset(true);
		}

		// Chain the active shelves one after another
		Transform parent = transform;
		foreach (ShelfData shelf in Shelves)
		{
			if (shelf.IsActive)
			{
				shelf.SetAsChildOf(parent);
				Useful.ChangeTransformLocalPos(shelf.Trans, Useful.ElemName.X, SignDeployDirection * DrawerBttnHalfDim * 2f);
				parent = shelf.Trans;
			}
		}

		// With an empty request the shadow stays hidden, as DeactivateAllShelves left it.
		if (shelvesTypes.Count > 0)
		{
			BackShadow.gameObject.SetActive(true);
		}
	}


	public void Step2PopulateShelf(ShelfType shelfType, GameObject eventReceiver, ArrayR<ButtonGeneric> buttons)
	{
		ShelfData shelf = FindDrawerShelf(shelfType);
		// A shelf with fixed buttons ignores the buttons argument and only needs their receiver
		// set.
		if (shelf.FixedBttns.Length > 0)
		{
			foreach (ButtonGeneric bttn in shelf.FixedBttns)
			{
				bttn.BttnMessage.target = eventReceiver;
			}
		}
		else
		{
			Transform bttnsContainer = shelf.BttnsContainer;
			int bttnsCount = buttons.Count;
			// With three buttons and the defaults: 3 * 110 + 13 = 343. The container is placed at
			// +(171.5 + 27) = 198.5, and the frame is scaled to 343 - 13 + 3 = 333.
			float containerWidth = bttnsCount * (GenericBttnHalfDim * 2f) + ContainerBackBorder;

			Useful.ChangeTransformLocalPos(bttnsContainer, Useful.ElemName.X, -SignDeployDirection * (containerWidth * 0.5f + DrawerBttnHalfDim));
			Useful.ChangeTransformLocalScale(shelf.ContainerBack, Useful.ElemName.X, containerWidth);
			Useful.ChangeTransformLocalScale(shelf.ContainerFrame, Useful.ElemName.X, containerWidth - ContainerBackBorder + ContainerFrameBorder);

			// Centres the row: for three buttons the X positions are -110, 0 and 110.
			float bttnPosX = -(bttnsCount - 1) * GenericBttnHalfDim;
			for (int bttnIdx = 0; bttnIdx < bttnsCount; bttnIdx++)
			{
				ButtonGeneric bttn = buttons[bttnIdx];
				bttn.transform.parent = bttnsContainer;
				Useful.ChangeTransformLocalPos(bttn.transform, Useful.ElemName.X, bttnPosX);
				bttn.SetInteraction(eventReceiver, string.Empty, string.Empty);
				bttn.SetDepths(shelf.DepthBttnsBack);

				bttnPosX += GenericBttnHalfDim * 2f;
			}

			// Adjust the drawer's travel to the container's width
			TweenPosition tweener = shelf.Drawer.Tweener as TweenPosition;
			// With the defaults and the 343-wide container, the tween runs from x = -54 to x =
			// -397, so the drawer slides out by exactly the container width.
			tweener.from = Useful.ChangeVector3(tweener.from, Useful.ElemName.X, SignDeployDirection * DrawerBttnHalfDim * 2f);
			tweener.to = Useful.ChangeVector3(tweener.to, Useful.ElemName.X, SignDeployDirection * (DrawerBttnHalfDim * 2f + containerWidth));
		}
	}


	public void DeactivateAllShelves()
	{
		// Pulls the pooled buttons out of the shelf containers and clears their receivers before
		// the shelves are hidden and unchained.
		foreach (ButtonGeneric bttn in GenericBttns)
		{
			bttn.transform.parent = transform;
			bttn.SetInteraction(null, string.Empty, string.Empty);
		}

		foreach (ShelfData shelf in Shelves)
		{
			shelf.SetActive(false);
			shelf.SetAsChildOf(transform);
		}

		BackShadow.gameObject.SetActive(false);
	}


	//
	// Callbacks
	//

	private void OnExtendRetractShelf(GameObject sender)
	{
		// Finds the clicked shelf by the sender being a direct child of its drawer transform; a
		// sender from anywhere else matches nothing and is ignored.
		ShelfData clickedShelf = Array.Find(Shelves, (ShelfData sd) => { return sd.Trans == sender.transform.parent; });
		if (clickedShelf != null)
		{
			clickedShelf.Drawer.OnExtendRetract();

			// Retract the other shelves
			foreach (ShelfData shelf in Shelves)
			{
				if (shelf != clickedShelf && shelf.IsActive)
				{
					shelf.Drawer.ExtendRetract(false, false);
				}
			}
		}
	}
}
