using com.zennedex.empire.common.game.map;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.common.util.log;
using System.Collections.Generic;
using System;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.common.util.xml;

namespace com.zennedex.empire.newengine.ai.edie
{
	/// <summary>
	/// Owns all projects. Indices come from a counter that is saved as NID, so they stay unique
	/// across save and load.
	/// </summary>
	public class AProjManager
	{
		public readonly EDIEPlayer player_; // Reference to the player
		public readonly AOrdManager aord_;  // Reference to the aord manager
		public readonly ACDatManager cdat_; // Reference to the city data manager

		public  List<AProj> projVec = new List<AProj>();
		
		readonly CSubLog logger_ = null;

		public AProjManager (EDIEPlayer player)
		{
			player_ = player;
			logger_ = new CSubLog ("AProjManager", player_.realLog_);
			aord_ = player_.aord_;
			cdat_ = player_.cdat_;
		}

		int getNextProjectIndex()
		{
			return nextProjId_++;
		}

		int nextProjId_ = 0;
		public const string PROJ_NEXT_ID_ATTR = "NID";

		// ----------------------------------------------------------
		// 							update_projs
		// Called after the city munition manager set's city 
		// munitions and the map has been updated.
		// Will need to recalc some current projects.
		// -----------------------------------------------------------

		public void update_projs ()
		{
			int i;


			// For every known city either create a new city defense/invasion project
			// or reevaluate it's status.
			for (int j = 0; j < player_.knownCitiesVec_.Count; ++j) {
				CProducerUnit city = player_.knownCitiesVec_ [j];
				AProj proj_ptr = find_cproj (city.gid_);
				CLoc cloc = city.getLoc ();
				if (proj_ptr == null) {
					if (city.owner_ == player_.position_)
						this.calc_proj (AProj.P_PROTECT, cloc, city);
					else
						this.calc_proj (AProj.P_CAPTURE, cloc, city);
				} 
				else {
					if (proj_ptr.type == AProj.P_PROTECT) {
						if (city.owner_ != player_.position_) {
							this.kill_proj (proj_ptr);
							this.calc_proj (AProj.P_CAPTURE, cloc, city);
						} 
						else
							recalc_proj (proj_ptr);
					} 
					else if (proj_ptr.type == AProj.P_INVADE || proj_ptr.type == AProj.P_CAPTURE) {
						if (city.owner_ == player_.position_) {
							this.kill_proj (proj_ptr);
							this.calc_proj (AProj.P_PROTECT, cloc, city);
						} 
						else
							recalc_proj (proj_ptr);
					}
				}
			}

			// Now for every owned unit that has a possibility of being destroyed make a protection project or
			// reevaluate it's status

			for (int j = 0; j < player_.units_.Count; ++j) {
				CUnit iunit = player_.units_ [j];
                // Units the table does not mark for protection still get one when they can capture
                // cities and currently hold an ARD_ATTCITY order.
                if (!player_.utmaps_.protectUnit(iunit.utype_) )
                {
                    if (!iunit.entry_.canCityCapture()) continue;

                    AOrd aord = aord_.readAOrd(iunit.gid_);

                    if (aord.otype_ != AIOrderType.ARD_ATTCITY) continue;
                }

                AProj proj_ptr = find_uproj(iunit.gid_);

				if (proj_ptr == null) {
					this.calc_proj (AProj.P_PROTUNI, iunit.getLoc (), iunit);
				} 
				else {
					recalc_proj (proj_ptr);
				}
			}

			// Now recalculate the squish project threats if their target is still alive or
			// remove the squish project if it is not.
			for (i = 0; i < projVec.Count; ) {
				AProj proj_ptr = projVec [i];
				if (proj_ptr.type == AProj.P_KILLUNI) {
					CUnit  hunit_ptr = player_.getSpot (proj_ptr.tnum);
					if (hunit_ptr == null) {
						this.kill_proj (proj_ptr);
						continue;
					} 
					else {
						if (!recalc_proj (proj_ptr))
							continue;
					}
				}
				++i;
			}

			// Finally, create squish projects for all enemy units that have friendlies around them.
			for (int j = 0; j < player_.spots_.Count; ++j) {
				CUnit iunit = player_.spots_ [j];
				// Only TR and AC spots get kill projects, and none within range 1 of an existing
				// kill target, so one project covers a cluster.
				if (iunit.utype_ == "TR" || iunit.utype_ == "AC") {
					bool nearproj = false; // Do not create project if there is already a project near it.
					CLoc iloc = iunit.getLoc ();
					for (int k = 0; k < projVec.Count; ++k) {
						AProj proj_ptr = projVec [k];
						if (proj_ptr.type == AProj.P_KILLUNI) {
							int range = player_.mapUtil_.getLocRange (proj_ptr.tloc, iloc);
							if (range <= 1) {
								nearproj = true;
								break;
							}
						}
					}

					if (nearproj == false)
						this.calc_proj (AProj.P_KILLUNI, iloc, iunit);
				}
			}

			// If there are any current orders with a project index of -1,
			// then the project has completed. Remove the orders.



			List<AOrd> remods = new List<AOrd>();
			// Values were just recomputed without assignments, so each assigned unit's cost is
			// subtracted again. Orders with no project are removed after the walk so the list is
			// not changed while being walked.
			List<AOrd> active_orders = aord_.storage_.getListForWalk();

			for (int j = 0; j < active_orders.Count; ++j) {
				AOrd aptr = active_orders[j];
				if (aptr.pidx != AProj.NO_PROJ) {
					AProj proj_ptr = getProj (aptr.pidx);
					CUnit unit = player_.getUnit (aptr.gid_);
					proj_ptr.value -= value_add_unit (proj_ptr, unit.utype_);
				} else {
					remods.Add(aptr);
				}
			}
			
			for(int j = 0; j < remods.Count; ++j)
				aord_.remove_order(remods[j].gid_);
		}

		// ------------------------------------------------------------------
		//  							calc_proj
		// Calculate and create a new project and add it to the
		// project list.

		public void calc_proj (int ptype, CLoc loc, CUnit uptr)
		{
			// Added to projVec before recalc_proj, because recalc_proj may kill it, and kill_proj
			// removes from projVec.
			AProj proj_ptr = new AProj(getNextProjectIndex());
			
			projVec.Add (proj_ptr);

			proj_ptr.type = ptype;
			proj_ptr.tloc.set(loc);
			proj_ptr.tnum = uptr.gid_;
			proj_ptr.rpad = player_.random_.nextInt (100);
			proj_ptr.n_asgn = 0;
			recalc_proj (proj_ptr);

			player_.elogger_.info("New Project For : " + uptr + " -> " + proj_ptr);
		}


		// ------------------------------------------------------------------
		//  							recalc_proj
		// Recalculate an existing project. Possibly using the cdat to get
		// the threat.


		bool recalc_proj (AProj proj)
		{
			// Types that find no threat keep value 0 and are killed at the end.
			bool proj_ok = true;
			proj.value = 0;
			proj.n_break = 0;

			if (proj.type == AProj.P_INVADE || proj.type == AProj.P_CAPTURE) {
				player_.elogger_.info("Looking for projeect target: " + proj.tnum + "  from project " + proj.pidx);
				CProducerUnit cunit = (CProducerUnit)player_.getSpot (proj.tnum);
				proj.threat.set(player_.eval_threat (cunit.getLoc ()));
				// Becomes invade unless one of our cities shares the target's land mass, in which
				// case it is capture.
				proj.type = AProj.P_INVADE;

				CLoc ploc = cunit.getLoc();
				int lm = player_.cheat_.getLandMassId(player_.position_, ploc);
				for (int i = 0; i < player_.cities_.Count; ++i) {

					int cityLm = player_.cheat_.getLandMassId(player_.position_, player_.cities_[i].getLoc());
					if(lm == cityLm) {
						proj.type = AProj.P_CAPTURE;
						break;
					}
				}


				// Example: fl 20, rpad 64 gives 100 + 10 + 2 = 112.
				proj.value = 100 + proj.threat.fl / 2 + proj.rpad / 32; 
				if (player_.query_.unitSetKey () == "EAUNITS" || player_.query_.unitSetKey () == "EEUNITS")
					proj.value += cunit.efficiency_ / 10 - 10;
				proj.n_break = 1 + proj.threat.el / 5;
				// An owned target (owner not -1) needs two more units and gains half the owner's
				// ival, less 5.
				if (cunit.owner_ != -1) {
					proj.n_break += 2; 
					proj.value += player_.ival [cunit.owner_] / 2 - 5;
				}
			} else if (proj.type == AProj.P_PROTECT) {
				ACDat acd = cdat_.get (proj.tnum);

				proj.threat.set(acd.f.threat);
				if (proj.threat.el != 0) {
					// Example: fl 8, el 12, es 4, rpad 48 gives 100 - 4 + 12 + 3 = 111 and n_break
					// (12 + 4) / 4 = 4.
					proj.value = 100 - proj.threat.fl / 2 + proj.threat.el + proj.rpad / 16;
					proj.n_break = (proj.threat.el + proj.threat.es) / 4;
				}
			} else if (proj.type == AProj.P_PROTUNI) {
				CUnit unit = player_.getUnit (proj.tnum);
				proj.tloc.set(unit.getLoc ());
				proj.threat.set(player_.eval_threat (proj.tloc));
				// Sea units weigh sea threat and the rest land threat; TR units get +20 and one
				// more break.
				if (unit.entry_.lsaCode() == "S") {
					if (proj.threat.es != 0) {
						proj.value = 80 - proj.threat.fs + proj.threat.es * 2 + proj.rpad / 8;
						proj.n_break = proj.threat.es / 4;
						if(unit.utype_ == "TR") {
							proj.value += 20;	
							proj.n_break += 1;
						}
					}
				}
				else {
					if (proj.threat.el != 0) {
						proj.value = 60 - proj.threat.fl + proj.threat.el * 2 + proj.rpad / 8;
						proj.n_break = proj.threat.el / 4;
					}
				}
			} else if (proj.type == AProj.P_KILLUNI) {
				CUnit unit = player_.getSpot (proj.tnum);
				proj.threat.set(player_.eval_threat (proj.tloc));
				if (proj.threat.es != 0 && unit.owner_ != -1) {
					proj.value = 50 + proj.rpad / 8;
					proj.n_break = proj.threat.es / 4;
					// Multiplying before dividing keeps integer precision: value 56 with ival 5
					// gives 28; ival 10 leaves it unchanged.
					proj.value = proj.value * player_.ival [unit.owner_] / 10;
				}
			}

			// Returns false after killing, so a caller walking projVec must not advance its index.
			if (proj.value <= 0) {
				player_.elogger_.info ("Valueless kill: " + proj);
				this.kill_proj (proj);
				proj_ok = false;
			}

			return proj_ok;
		}
		
	
		// ---------------------------------------------------------------------
		// This is a very important function. It return the pointer to a project
		// with a given pidx.

		public AProj getProj(int pidx)
		{
			for (int i = 0; i < projVec.Count; ++i) {
				AProj proj_ptr = projVec [i];
				if (proj_ptr.pidx == pidx)
					return proj_ptr;
			}
			return null;
		}
		
		// ------------------------------------------------------------------
		// 							find_uproj
		// Return the unit protection project for unit gid. Returns null if
		// none exists.

		public AProj find_uproj (uint gid)
		{
			for (int i = 0; i < projVec.Count; ++i) {
				AProj proj_ptr = projVec [i];
				if (proj_ptr.type == AProj.P_PROTUNI && proj_ptr.tnum == gid) {
					return proj_ptr;
				}
			}
			return null;
		}

		// -------------------------------------------------------------------
		//  	 					find_cproj
		// Find the first capture, invade or protect project whose target
		// is the city cid.

		public AProj find_cproj (uint cid)
		{

			for (int i = 0; i < projVec.Count; ++i) {
				AProj proj_ptr = projVec [i];
				if (proj_ptr.tnum == cid && (proj_ptr.type == AProj.P_CAPTURE || proj_ptr.type == AProj.P_INVADE || proj_ptr.type == AProj.P_PROTECT)) {
					return proj_ptr;
				}
			}
			return null;
		}

		// ------------------------------------------------------------------
		// 							find_proj
		// Finds any kind of project that corresponds to tnum.

		public AProj find_proj (uint tnum)
		{
			for (int i = 0; i < projVec.Count; ++i) {
				AProj proj_ptr = projVec [i];
				if (proj_ptr.tnum == tnum)
					return proj_ptr;
			}
			return null;
		}
		
		// ------------------------------------------------------------------
		// 							kill_proj
		// Destroy the referenced project and clear the orders assigned
		// to it.

		public void kill_proj (AProj proj)
		{
			for (int i = 0; i < projVec.Count; ++i) {
				if (projVec [i].pidx == proj.pidx) {
					projVec.RemoveAt (i);
					player_.elogger_.info ("Project killed: " + proj);
					break;
				}
			}
	
			// Orders pointing at this pidx are cleared even if the project was not found in the
			// list.
			aord_.clearOrdersForProject (proj.pidx);
		}

		public int value_add_unit (AProj pptr, string type)
		{
			// The project can have a value no larger then n_break.
			if (pptr.n_asgn <= pptr.n_break)
				return player_.utmaps_.up_value [pptr.type].valueOf (type);
			else {
				// Once more units are assigned than n_break, each extra unit doubles the cost,
				// capped at 2^8 = 256. Example: n_break 2, n_asgn 4 gives x4.
				int f = 1 << System.Math.Min (8, pptr.n_asgn - pptr.n_break);
				return player_.utmaps_.up_value [pptr.type].valueOf (type) * f;
			}
		}
		
		// Check to see if the given unit needs to change projects. A unit only
		// changes a project if there is small change that it can accomplish the 
		// new project status and if it's the best value for the unit.

		public void check_uproj (CUnit aiunit, AOrd aord_ptr)
		{
			int best_value = 0;
			int best_pidx = AProj.NO_PROJ;
			int load = player_.getLoad (aiunit);
			CUnit trans = player_.getObjectById (aiunit.host_);
			
			// Drops the project for empty TR units, land units carried by a non-city host, and
			// units with damage of at least (maxHits + 2) / 3; for maxHits 10 that is 4.
			if ((load == 0 && aiunit.utype_ == "TR") || (trans != null && !trans.entry_.isCity() && aiunit.entry_.lsaCode () == "L") || aiunit.dmg_ >= (aiunit.entry_.maxHits () + 2) / 3) {
				player_.elogger_.info (aiunit + " losing project due to no load clause");
				this.assign_uproj (aiunit, aord_ptr, AProj.NO_PROJ);
				return;
			}
			
			if (aord_ptr.pidx == AProj.NO_PROJ) {
				best_value = 0; best_pidx = AProj.NO_PROJ;
			}
			else {
				// The current project is scaled by 4/3, so switching needs a clear margin: an
				// evaluation of 30 counts as 40.
				best_value = 4*this.eval_uproj (aord_ptr.pidx, 0, aiunit, aord_ptr)/3;
				best_pidx = aord_ptr.pidx;
				if (best_value <= 0) {
					best_value = 0; best_pidx = AProj.NO_PROJ;
				}
			}
			
			
			for (int i = 0; i < projVec.Count; ++i) {
				AProj proj_ptr = projVec[i];
				if (proj_ptr.pidx != aord_ptr.pidx) {
					// The running best is passed in so weaker projects are cut off early.
					int w = this.eval_uproj (proj_ptr.pidx, best_value, aiunit, aord_ptr);
					
					if (w > best_value) {
						best_value = w;
						best_pidx = proj_ptr.pidx;
					}
				}
			}
			
			
			if (best_pidx != aord_ptr.pidx){
				player_.elogger_.info (aiunit + " changing to a better project");

				this.assign_uproj (aiunit, aord_ptr, best_pidx);
			}
		}


		int eval_uproj (int pidx, int best_value, CUnit aiunit, AOrd aord_ptr)
		{
			AProj proj_ptr = getProj (pidx);
			int value = 0;
			int type_value = player_.utmaps_.up_value [proj_ptr.type].valueOf (aiunit.utype_);

			// Compute the value of the project to the unit. The value is the project
			// value less the distance to the project, multiplied by the type value. If the unit can't
			// get to the opject the value is zero.

			// never consider projects of type P_DEAD.
			
			if (proj_ptr.type == AProj.P_DEAD || type_value == 0)
				return 0;

			int d = player_.mapUtil_.getLocRange (aiunit.getLoc (), proj_ptr.tloc);
			int project_value = proj_ptr.value;


			// For the unit's own project, the cost subtracted when it joined is added back so it
			// does not count against itself.
			if (aord_ptr.pidx == pidx) {
				project_value += this.value_add_unit (proj_ptr, aiunit.utype_);
			}

			// Cutoff: with value 50, best 60 and type value 3, d must be below 50 - 20 = 30.
			// type_value is already known to be nonzero.
			if (d >= project_value - best_value / type_value)
				return 0;

			switch (proj_ptr.type) {
			case AProj.P_INVADE:
			case AProj.P_CAPTURE:
				CProducerUnit cunit = (CProducerUnit)player_.getSpot (proj_ptr.tnum);
				if (cunit == null)
					return 0;
				if (!player_.cheat_.is_path (player_.position_, aiunit.getLoc (), cunit.getLoc (), aiunit.entry_.lsaCode ()))
					return 0;
				value = project_value - d;
				break;
			case AProj.P_PROTECT:
			case AProj.P_KILLUNI:
			case AProj.P_PROTUNI:
				if (proj_ptr.type == AProj.P_PROTUNI) {
					CUnit tp = player_.getUnit (proj_ptr.tnum);
					if (tp == null)
						return 0;
					// A land unit cannot protect a sea unit or the reverse; breaking here leaves
					// value 0.
					if (tp.entry_.lsaCode () == "L" && aiunit.entry_.lsaCode () == "S" || tp.entry_.lsaCode () == "S" && aiunit.entry_.lsaCode () == "L")
						break;
				}
				if (player_.cheat_.is_path (player_.position_, aiunit.getLoc (), proj_ptr.tloc, aiunit.entry_.lsaCode ()))
					value = project_value - d;
				break;
			}

			value *= type_value;
			player_.elogger_.info ("Unit " + aiunit + " Project Eval for " + proj_ptr + " ==> " + Convert.ToString (value));

			return System.Math.Max (0, value);
		}

		// Assign the aiunit to a new project identified by pidx. This might
		// change the new value of the project assigned to. 
		// This is also used to assign a value -1 when the unit can not 
		// successfully reach the project.

		void assign_uproj (CUnit aiunit, AOrd aord_ptr, int pidx)
		{
			if (aord_ptr.pidx == pidx)
				return;

			// Remove the unit from its current assigned project.

			if (aord_ptr.pidx != AProj.NO_PROJ) {
				AProj ptr = getProj (aord_ptr.pidx);
				// The cost is taken before n_asgn drops, matching the join step, which raises
				// n_asgn before subtracting, so leaving returns exactly what joining took.
				ptr.value += this.value_add_unit (ptr, aiunit.utype_);
				ptr.n_asgn -= 1;
			}

			// And add to the new project.


			aord_ptr.pidx = pidx;
			// aord_ptr may be a copy, so the stored order takes the new project too.
			this.aord_.readAOrd (aiunit.gid_).pidx = pidx;
			if (pidx != AProj.NO_PROJ) {
				AProj aptr = getProj (aord_ptr.pidx);
				aptr.n_asgn += 1;
				aptr.value -= this.value_add_unit (aptr, aiunit.utype_);

				// A new assignment clears the unit's current orders.
				this.aord_.clr_aorder_l (aiunit);
				logger_.info (aiunit + " ASSIGNED project:  " + aptr);
			} else {
				logger_.info (aiunit + " NOT ASSIGNED a project");
			}
		}

		/// <summary>
		/// Loading constructor: the NID attribute must be present; it reads AP children until the
		/// APS end tag.
		/// </summary>
		public AProjManager (Dictionary<string, string> caMap, CEncodedObjectInputBufferI bin, EDIEPlayer player)
		{
			player_ = player;
			logger_ = new CSubLog ("AProjManager", player_.realLog_);
			this.aord_ = player_.aord_;
			this.cdat_ = player_.cdat_;
			nextProjId_ = EncodeUtil.parseInt(caMap[PROJ_NEXT_ID_ATTR]);
			
			bin.nextTag (AProj.TAGS);
			if (bin.hasChildren ()) {
				bin.firstChild ();
				while (!bin.reachedEndTag (AProj.TAGS)) {
					AProj proj = new AProj (bin);
					projVec.Add (proj);
				}
			}
			bin.endTag (AProj.TAGS);
			

		}
		
		public void encodeAttr (CEncodedObjectOutputBufferI output)
		{
			output.addAttr (PROJ_NEXT_ID_ATTR, Convert.ToString (nextProjId_));
		}
		
		public void encodeChildren (CEncodedObjectOutputBufferI output)
		{
			
			output.openObject (AProj.TAGS);
			for (int i = 0; i < projVec.Count; i++)
				projVec [i].encode (output);
			output.objectEnd ();
		}
		
		
		/// <summary>
		/// Rebuilds projVec with only projects whose target object still exists and clears their
		/// orders. Then it clears orders whose pidx matches no remaining project.
		/// </summary>
		public void verify ()
		{

			List<AProj> valid = new List<AProj> ();
			List<int> toRemove = new List<int> ();

			while (projVec.Count > 0) {
				AProj proj = projVec [0];
				projVec.RemoveAt (0);
				valid.Add (proj);
			}

			for (int i = 0; i < valid.Count; ++i) {
				AProj proj = valid [i];
				CUnit unit = player_.getObjectById (proj.tnum);
				if (unit == null) {
					toRemove.Add (proj.pidx);
					logger_.info ("Removing order for lost tnum: " + proj.tnum);
				}
				else projVec.Add (proj);
			}
						
			aord_.removeProjects (toRemove);

			toRemove.Clear();

			List<AOrd> aordVec = aord_.storage_.getListForWalk();

			for (int i = 0; i < aordVec.Count; ++i) {
				AOrd aptr = aordVec [i];
				if (aptr.pidx == AProj.NO_PROJ)
					continue;
				AProj aProj = getProj (aptr.pidx);
				if(aProj == null )
					toRemove.Add (aptr.pidx);
			}
			
			aord_.removeProjects (toRemove);
		}
		
	}
}
