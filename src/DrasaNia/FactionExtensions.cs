/*
 * Maps each Faction to its GUI color, player icon and faction sprite, and converts factions to and
 * from lower-case names. The tables are filled once, from Managers.GUIManager, when the class is
 * first used, so that manager must be reachable by then.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using Managers = DrasaNia.Managers;

namespace DrasaNia 
{
	public static class FactionExtensions
	{
		/// <summary>
		/// Holds the values read at first use; later reassignment of those GUIManager fields is not
		/// seen here.
		/// </summary>
		private static readonly Dictionary<Faction, Color> FactionColorMap = new Dictionary<Faction, Color>()
		{
			{Faction.Human, Managers.GUIManager.humanFactionColor},
			{Faction.Evolved, Managers.GUIManager.evolvedFactionColor}
		};
		
		private static readonly Dictionary<Faction, Texture> FactionPlayerIcon = new Dictionary<Faction, Texture>()
		{
			{Faction.Human, Managers.GUIManager.humanPlayerICon},
			{Faction.Evolved, Managers.GUIManager.evolvedPlayerIcon}
		};
		
		private static readonly Dictionary<Faction, Sprite> FactionIconMap = new Dictionary<Faction, Sprite>()
		{
			{Faction.Human, Managers.GUIManager.humanFactionIcon},
			{Faction.Evolved, Managers.GUIManager.evolvedFactionIcon}
		};
		
		public static string ToParameterString(this Faction faction)
		{
			return faction.ToString().ToLower();
		}
		
		public static Color FactionColor(this Faction faction)
		{
			// A faction missing from the table throws KeyNotFoundException.
			return FactionColorMap[faction];
		}
		
		public static Texture PlayerIcon(this Faction faction)
		{
			return FactionPlayerIcon[faction];
		}
		
		public static Sprite FactionIcon(this Faction faction)
		{
			return FactionIconMap[faction];
		}

		/// <summary>
		/// Matching is case-sensitive against the ToParameterString forms, so "Human" is rejected
		/// while "human" is accepted.
		/// </summary>
		public static Faction ParseFaction(this string factionName)
		{
			if (factionName == Faction.Human.ToParameterString())
			{
				return Faction.Human;
			}
			
			if (factionName == Faction.Evolved.ToParameterString())
			{
				return Faction.Evolved;
			}
			
			// Null, empty or unknown names all fall through to this exception.
			throw new ArgumentException("Invalid faction", "factionName");
		}
	}
}
