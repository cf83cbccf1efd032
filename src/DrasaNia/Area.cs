/*
 * Serializable record of one map area: its owner, its coins and energy, its location and cell
 * outline, and optional raid data and points of interest.
 */
using System;
using System.Collections.Generic;

namespace DrasaNia {
	[Serializable]
	public class Area {
		public string id;
		public string ownerID;
		public Faction? ownerFaction;
		public string ownerNickName;
		public int coins;
		public int energy;

		public GeoLocation geoLocation;
		public List<GeoLocation> cellGeoVertices;

		public RaidData raidData = null;

		public bool Claimed {
			
			get {
				return !string.IsNullOrEmpty (ownerID);
			}
		}

		public List<PointOfInterestData> PointsOfInterest {
			get;set;
		}

		public bool IsBeingRaided {
			get;set;
		}

		/// <summary>
		/// Clears only the owner ID and faction, which makes Claimed false; the nickname, coins and
		/// energy keep their values.
		/// </summary>
		public void Clear() {
			ownerID = null;
			ownerFaction = null;
		}
	}
}
