/*
 * Serializable team record: name, id, avatar name, member count and faction.
 */
using System;
using UnityEngine;

namespace DrasaNia
{
    [Serializable]
	public class TeamData
	{
		public string avatarName;
		public int memberCount;
		public string name;
		public string teamID;
        public Faction faction;

	}
}
