/*
 * Marks a scene object as an ad icon spot. On Start it registers with AdvertIconManager if its
 * screen variant matches the aspect ratio, and on destroy it unregisters. Its DrawBounds bounds
 * give the icon size.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(DrawBounds))]
public class AdvertIconPlacement : MonoBehaviour
{
	public IconPlacementVariant iconVariant;
	public AdIconScreenVariant iconScreenVariant;
	public int priority = 0;
	public int PositionX { get; set; }
	public int PositionY { get; set; }

	private DrawBounds drawBounds;

	private DrawBounds DrawBounds
	{
		get
		{
			if (drawBounds == null)
			{
				drawBounds = GetComponent<DrawBounds>();
			}
			return drawBounds;
		}
	}

	public Bounds Bounds
	{
		get
		{
			return DrawBounds.bounds;
		}
	}

	
	void Start()
	{
		if(AdvertIconManager.Instance.ScreenVariantMatch(iconScreenVariant))
		{
			AdvertIconManager.Instance.RegisterClient(this);
		}
	}

	void OnDestroy () 
	{
		AdvertIconManager.Instance.RemoveClient(this);
	}
}
