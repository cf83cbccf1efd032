/*
 * Bundles human and evolved areas, points of interest, a grid and bank details keyed by string.
 */
using System.Collections.Generic;

namespace DrasaNia {
	public class BoundingBoxData {
		public List<Area> humanAreas;
		public List<Area> evolvedAreas;
		public List<PointOfInterestData> pointsOfInterest;

		public DictionaryGrid grid;

		public IDictionary<string,BankDetails> bankDetails;
	}
}
