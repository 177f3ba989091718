/*
 * Each frame, while a marker is assigned, copies its colour and scale onto this image.
 */
using UnityEngine;
using pellaNo.UI;
using pellaNo.Objects;


public class gtMarkerImage : gtImage
{
	[HideInInspector]
	public gtMarker	marker;

	private void Update()
	{
		if(marker != null)
		{
			color = marker.markerColour;
			transform.localScale = marker.MarkerScale;
		}
	}
}
