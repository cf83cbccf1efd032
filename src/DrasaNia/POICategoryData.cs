/*
 * Serializable record pairing a point-of-interest category with its name and icon sprite.
 */
using System;
using UnityEngine;


namespace DrasaNia{
	[Serializable]
	public class POICategoryData{
		public string name;
		public PointOfInterestCategory category;
		public Sprite icon;
	}
}
