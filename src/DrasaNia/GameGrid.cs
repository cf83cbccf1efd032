/*
 * Wraps the area lookup loaded from a bounding box and answers ownership queries against the local
 * player's data. Reset swaps in the bounding box's grid, so it must run before the indexer or any
 * filter is used. The filtered properties are lazy LINQ queries, evaluated again on each
 * enumeration, so they reflect current ownership. ClaimArea writes owner id, faction and nickname
 * onto the stored Area.
 */
using System.Collections.Generic;
using System.Linq;

namespace DrasaNia
{
    public class GameGrid : FIOGameObject
    {
        /// <summary>
        /// Null until Reset is called; replaced by each reset.
        /// </summary>
        private DictionaryGrid gameGrid;


        public Area this [string id]
        {
            get { return gameGrid[id]; }
        }

        public IEnumerable<Area> OwnAreas
        {
            get { return gameGrid.Values.Where(a => IsOwnCell(a)); }
        }

        public IEnumerable<Area> OwnFactionAreas
        {
            get { return gameGrid.Values.Where(a => IsOwnFactionCell(a)); }
        }

        public IEnumerable<Area> EnemyFactionAreas
        {
            get { return gameGrid.Values.Where(a => IsEnemyFactionCell(a)); }
        }

        public IEnumerable<Area> HumanFactionAreas
        {
            get { return gameGrid.Values.Where(a => IsHumanCell(a)); }
        }

        public IEnumerable<Area> EvolvedFactionAreas
        {
            get { return gameGrid.Values.Where(a => IsEvolvedCell(a)); }
        }

        public IEnumerable<Area> Areas
        {
            get { return gameGrid.Values; }
        }

        //Predicates

        static bool IsEnemyFactionCell(Area area)
        {
            // Each predicate checks Claimed first, so ownerFaction.Value is read only for claimed
            // areas.
            return area.Claimed && area.ownerFaction.Value != Managers.GameManager.PlayerData.Faction;
        }

        static bool IsOwnFactionCell(Area area)
        {
            return area.Claimed && area.ownerFaction.Value == GameManager.PlayerData.Faction;
        }

        static bool IsOwnCell(Area area)
        {
            return area.Claimed && area.ownerID == GameManager.PlayerData.ID;
        }

        static bool IsHumanCell(Area area)
        {
            return area.Claimed && area.ownerFaction.Value == Faction.Human;
        }

        static bool IsEvolvedCell(Area area)
        {
            return area.Claimed && area.ownerFaction.Value == Faction.Evolved;
        }

        /// <summary>
        /// Calls Clear on every area the grid enumerates.
        /// </summary>
        public void ClearClaimedAreas()
        {
            foreach(var p in gameGrid)
            {
                gameGrid[p].Clear();
            }
        }

        public void Reset(BoundingBoxData data)
        {
            gameGrid = data.grid;
        }

        /// <summary>
        /// Claims on behalf of the local player.
        /// </summary>
        public void ClaimArea(string areaID)
        {
            ClaimArea(areaID, GameManager.PlayerData);
        }

        public void ClaimArea(string areaID, PlayerData player)
        {
            gameGrid[areaID].ownerID = player.ID;
            gameGrid[areaID].ownerFaction = player.Faction;
            gameGrid[areaID].ownerNickName = player.nickName;
        }

        public bool HasArea(string areaID)
        {
            return gameGrid.Contains(areaID);
        }
    }
}
