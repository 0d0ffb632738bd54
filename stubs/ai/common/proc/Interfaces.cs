// Stand-in for the game's AI SDK: the four interfaces through which a player and the game talk.
// The game stand-in (stubs/newengine) implements them for each seat.
using System.Collections.Generic;
using com.zennedex.empire.ai.common.cevent;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.order;
using com.zennedex.empire.common.game.player;
using com.zennedex.empire.common.game.proc;
using com.zennedex.empire.common.game.unit;

namespace com.zennedex.empire.ai.common.proc {
    /// <summary>
    /// Events to the player, holds, and progress from it.
    /// </summary>
    public interface AIEventInterfaceI {
        List<CGameEvent> takeEvents(int position);
        bool holdRequested(int position);
        void ackHold(int position);
        void setProgress(int position, uint progress);
    }

    /// <summary>
    /// What a player does to the world.
    /// </summary>
    public interface AICommandInterfaceI {
        string executeOrder(int position, uint gid, COrder order);
        void setProduction(int position, uint cityGid, string utype);
        void disbandUnit(int position, uint gid);
        void sendMessage(int fromPosition, int toPosition, string text);
        void ejectFlyover(int position, uint gid);
    }

    /// <summary>
    /// What a player may know: the rules, the unit types and its own view of the world.
    /// </summary>
    public interface AIQueryI {
        string unitSetKey();
        List<string> getAllTypes();
        UnitQueryI unitQuery(string utype);
        int prodTime(uint cityGid, string utype, bool initial);
        int attackProbability(string attType, int attOwner, int attReadiness, int attDmg,
            string defType, int defOwner, int defReadiness, string terrain);
        CMap getMap(int position);
        CGameRules getGameRules();
        List<CPlayer> getPlayers();
        void fillLists(int position, List<CUnit> units, List<CProducerUnit> cities,
            List<CProducerUnit> knownCities, List<CUnit> spots);
        int drainWeight(int position);
        int mvCost(int position, CLoc loc, int level, uint gid);
        int randomSeed(int position);
    }

    /// <summary>
    /// What a player may ask beyond its own view.
    /// </summary>
    public interface AICheatI {
        void immuneToDrain(int position);
        CProducerUnit getCityByLocation(int position, CLoc loc);
        int getCityCount(int position, int player);
        CTerrain getTerrainType(int position, CLoc loc);
        List<CUnit> getUnitsInRange(int position, string code, CLoc loc, int range);
        bool is_path(int position, CLoc from, CLoc to, string lsaCode);
        int getLandMassId(int position, CLoc loc);
        int getCityLandMassCount(int position, int landMassId);
        CUnit getAnyUnit(int position, uint gid);
    }
}
