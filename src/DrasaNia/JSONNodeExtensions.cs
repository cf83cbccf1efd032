/*
 * Extends SimpleJSON nodes with a key-presence check.
 */
namespace DrasaNia {
  using System.Xml;

  using XNode = System.Xml.XmlNode;
  using XElem = System.Xml.XmlElement;
  using UnityEngine;
  using SimpleJSON;
	
	public static class JSONNodeExtensions {

		public static bool ContainsKey(this JSONNode json, string key) {
			// A key counts as present when the indexer's result does not compare equal to null.
			return json[key] != null;
		}
		
	} //end class

} //end namepsace
