// Stand-in for the game's AI SDK: what a unit type is, and the production report of a city.
using System.Collections.Generic;

namespace com.zennedex.empire.common.game.proc {
    public interface UnitQueryI {
        string utype();
        string lsaCode();
        bool isLand();
        bool isAir();
        bool isCity();
        int mvs();
        int mvr();
        int maxHits();
        int damage();
        int capacity();
        int portage();
        int bombEff();
        string cityCombat();
        string morphAType();
        bool canCityCapture();
        bool canSeaBombardAttack();
        bool canTransport(string utype);
        bool canMove(string terrain);
        List<string> produceables();
        int initProduce(string utype);
        int contProduce(string utype);
    }

    public class CProductionReportData {
        public readonly string rtype_;
        public readonly uint pkey_;

        public CProductionReportData(string rtype, uint pkey) {
            rtype_ = rtype;
            pkey_ = pkey;
        }
    }
}
