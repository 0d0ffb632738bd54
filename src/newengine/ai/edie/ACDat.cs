/*
 * Keeps per-city planning records for the AI player, keyed by city gid, and saves and restores
 * them. ACDat holds one city's f data (load flag, wait count, threat) and its e counter, all
 * written as attributes of one ACDAT tag. ACDatManager creates records on demand through get,
 * refreshes them in recalcCities over the player's known cities, and drops records for cities no
 * longer known in verify. Saving writes every record inside an ACDATS tag, and the loading
 * constructor expects that same layout.
 */
using System;
using System.Collections.Generic;

using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.common.util.xml;
using com.zennedex.empire.common.util.log;
using com.zennedex.empire.ai.common.player;

namespace com.zennedex.empire.newengine.ai.edie {
    public class ACFDat {
        public int n_ar_load=0;
        public int n_tr_wait=0;
        public readonly Threat threat = new Threat(); 
    }
    
    public class ACEDat {
        public int t_bomb;
    }
    
    /// <summary>
    /// Holds the per-city planning data
    /// </summary>
    public class ACDat {
        public readonly uint gid_;
        public readonly ACFDat f = new ACFDat();
        public readonly ACEDat e = new ACEDat();

        private const string ACDAT_TAG="ACDAT";
        
        private const string ACDAT_N_AR_LOAD_ATTR = "NAR";
        private const string ACDAT_N_TR_WAIT_ATTR = "NTR";
        
        private const string ACDAT_FL_ATTR = "FL";
        private const string ACDAT_FS_ATTR = "FS";
        private const string ACDAT_ES_ATTR = "ES";
        private const string ACDAT_EL_ATTR = "EL";
    
        private const string ACDAT_TBOMB_ATTR = "TB";
        
        public const string ACDAT_TAGS="ACDATS";
        
        public ACDat(uint gid) {
            gid_ = gid;
        }

        /// <summary>
        /// Reads one ACDAT tag. Every attribute that encode writes must be present, since a missing
        /// key makes the dictionary indexer throw KeyNotFoundException.
        /// </summary>
        public ACDat(CEncodedObjectInputBufferI bin) {
            bin.nextTag(ACDAT_TAG);
            Dictionary<String,String> attributes = bin.getAttributes();
            
            gid_ = EncodeUtil.parseUInt(attributes["GID"]);
            
            f.n_ar_load = EncodeUtil.parseInt(attributes[ACDAT_N_AR_LOAD_ATTR]);
            f.n_tr_wait = EncodeUtil.parseInt(attributes[ACDAT_N_TR_WAIT_ATTR]);
            
            f.threat.fl = EncodeUtil.parseInt(attributes[ACDAT_FL_ATTR]);
            f.threat.el = EncodeUtil.parseInt(attributes[ACDAT_EL_ATTR]);
            f.threat.fs = EncodeUtil.parseInt(attributes[ACDAT_FS_ATTR]);
            f.threat.es = EncodeUtil.parseInt(attributes[ACDAT_ES_ATTR]);
            
            e.t_bomb = EncodeUtil.parseInt(attributes[ACDAT_TBOMB_ATTR]);
          

            bin.endTag(ACDAT_TAG);
        }

        public void encode(CEncodedObjectOutputBufferI output) {
            output.openObject(ACDAT_TAG);
            
            output.addAttr(ACDAT_N_AR_LOAD_ATTR, Convert.ToString(f.n_ar_load));
            output.addAttr(ACDAT_N_TR_WAIT_ATTR, Convert.ToString(f.n_tr_wait));
            output.addAttr(ACDAT_FL_ATTR, Convert.ToString(f.threat.fl));
            output.addAttr(ACDAT_FS_ATTR, Convert.ToString(f.threat.fs));
            output.addAttr(ACDAT_EL_ATTR, Convert.ToString(f.threat.el));
            output.addAttr(ACDAT_ES_ATTR, Convert.ToString(f.threat.es));
            output.addAttr(ACDAT_TBOMB_ATTR, Convert.ToString(e.t_bomb));

            // Attributes are read back by name, so writing GID last does not affect loading.
            output.addAttr("GID",Convert.ToString(gid_));
            
            output.objectEnd();
        }
    }
    
    public class ACDatManager {
        public readonly EDIEPlayer player_;
        
        public Dictionary<uint,ACDat> cdat = new Dictionary<uint, ACDat>();
        
        private readonly CSubLog logger_;
        
        public ACDatManager(EDIEPlayer player) {
            player_ = player;
            logger_ = new CSubLog("ACDatManager",player_.realLog_);
        }
        
        /// <summary>
        /// Never returns null. An unknown city number gets a fresh zeroed record, which is stored
        /// so later calls return the same object.
        /// </summary>
        public ACDat get(uint cnum)
        {
            ACDat retVal = null;
            
            if (!cdat.ContainsKey(cnum)) {
                retVal = new ACDat(cnum);
                cdat.Add(cnum,retVal);
            } else retVal = cdat[cnum];
            return retVal;
        }
        
        /// <summary>
        /// Calls get for every known city, so this also creates records for newly seen cities.
        /// </summary>
        public void recalcCities() 
        {
            for (int i=0;i<player_.knownCitiesVec_.Count;i++) {
                CProducerUnit p = player_.knownCitiesVec_[i];
                ACDat cd = get(p.gid_);
                // For cities this player owns, threat is set from eval_threat at the city's
                // location, and the wait count is reset on every pass.
                if (p.owner_==player_.position_) {
                    cd.f.threat.set(player_.eval_threat(p.getLoc()));
                    
                    cd.f.n_tr_wait = 0;

                    // The producing_ check runs first, so unitQuery is never called for CNUT.
                    // n_ar_load is 1 only when the unit being built has lsaCode L and fewer than 3
                    // turns remain: 2 turns gives 1, and 3 turns gives 0.
                    if (p.producing_!="CNUT" && player_.query_.unitQuery(p.producing_).lsaCode()=="L" && p.turnsToCompletion_<3) cd.f.n_ar_load=1;
                    else cd.f.n_ar_load=0;
                } else {
                    // For cities not owned by this player the counter rises by one per pass and is
                    // capped at 50, so 49 becomes 50 and 50 stays 50.
                    cd.e.t_bomb = Math.Min(50,cd.e.t_bomb+1);
                }
        
            }
        }
        
        public void removeData(uint cnum) {
            if (cdat.ContainsKey(cnum)) cdat.Remove(cnum);
        }
        
        /// <summary>
        /// Each ACDat constructor consumes its own tag, which moves the buffer forward until the
        /// ACDATS end tag is reached. An empty ACDATS skips the loop. Two records with the same gid
        /// make Dictionary.Add throw.
        /// </summary>
        public ACDatManager(CEncodedObjectInputBufferI bin,EDIEPlayer player) {
            player_ = player;
            logger_ = new CSubLog("ACDatManager",player_.realLog_);

            bin.nextTag(ACDat.ACDAT_TAGS);
            if(bin.hasChildren()) {
                bin.firstChild();
                while(!bin.reachedEndTag(ACDat.ACDAT_TAGS)) {
                    ACDat cd = new ACDat(bin);
                    cdat.Add(cd.gid_,cd);
                }
            }
            bin.endTag(ACDat.ACDAT_TAGS);
        }
        
        public void encode(CEncodedObjectOutputBufferI output) {
            output.openObject(ACDat.ACDAT_TAGS);
            
            foreach(ACDat cd in cdat.Values) cd.encode(output);
            
            output.objectEnd();
        }
        
        /// <summary>
        /// Removes ACDat for any city for which we have no knowledge.
        /// </summary>
        public void verify() 
        {
            // Keys are collected first because removing from cdat while enumerating its Keys would
            // throw InvalidOperationException.
            List<uint> removals = new List<uint>();
            foreach (uint cnum in cdat.Keys)
            {
                bool found=false;
                // This is a linear scan per record, so the cost is records times known cities.
                for (int i=0;i<player_.knownCitiesVec_.Count;i++) {
                    if (player_.knownCitiesVec_[i].gid_==cnum) {found=true;break;}
                }
                if (!found) removals.Add(cnum);
			}
            for (int i=0;i<removals.Count;i++) {
                logger_.info("Removing city for lost record: "+Convert.ToString(removals[i]));
                removeData(removals[i]);
            }
        }
    }
}
