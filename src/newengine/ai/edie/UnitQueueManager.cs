/*
 * Orders the player's units for a pass of orders and hands them out one at a time. buildUnitQueue
 * refills unitDeque_ in three groups: loaded "TR" units, then every other unit, then empty "TR"
 * units. It skips "AB" and "GE" and keeps units_ order within each group. processNextUnitInQueue
 * takes the front unit, runs do_aorder on it, and returns false once the queue is empty. The
 * remove methods and placeAtQueueEnd let callers drop or reorder units between calls.
 */
using com.zennedex.empire.common.game.unit;
using System.Collections.Generic;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.common.util.log;
namespace com.zennedex.empire.newengine.ai.edie {
	public class UnitQueueManager {
		private readonly CSubLog logger_;
		public readonly EDIEPlayer player_;
		public readonly List<CUnit> unitDeque_ = new List<CUnit>();
		public UnitQueueManager(EDIEPlayer ediePlayer) {
			this.player_ = ediePlayer;
			logger_ = new CSubLog("UnitQueueManager", player_.realLog_);
		}
		/// <summary>
		/// Removes only the first entry with this gid. If none matches, the queue is unchanged.
		/// </summary>
		public void removeUnit(uint gid) {
			for (var i = 0; i < unitDeque_.Count; i++) {
				if (unitDeque_[i].gid_ == gid) {
					unitDeque_.RemoveAt(i);
					break;
				}
			}
		}
		public void buildUnitQueue() {
			unitDeque_.Clear();
			var freightersWithNoCargo = new Queue<CUnit>();
			var freightersWithCargo = new Queue<CUnit>();
			var otherUnits = new Queue<CUnit>();
			for (var i = 0; i < player_.units_.Count; i++) {
				var u = player_.units_[i];
				if (u.utype_ == "AB" || u.utype_ == "GE") continue; // don't know how but these can exis
				if (u.utype_ == "TR") {
					if (u.hasLoad())
						freightersWithCargo.Enqueue(u);
					else
						freightersWithNoCargo.Enqueue(u);
				} else {
					otherUnits.Enqueue(u);
				}
			}
			while (freightersWithCargo.Count > 0)
				unitDeque_.Add(freightersWithCargo.Dequeue());
			while (otherUnits.Count > 0)
				unitDeque_.Add(otherUnits.Dequeue());
			while (freightersWithNoCargo.Count > 0)
				unitDeque_.Add(freightersWithNoCargo.Dequeue());
		}
		public bool processNextUnitInQueue() {
			if (unitDeque_.Count > 0) {
				CUnit u = unitDeque_[0];
				unitDeque_.RemoveAt(0);
				string uName = u.name_;
				logger_.info("Processing " + uName);
				// The per-unit counters are zeroed before the order runs and added to the
				// cumulative totals afterwards.
				player_.aord_.vecTotals = 0;
				player_.aord_.vecWalks = 0;
				player_.aord_.do_aorder(u);
				// If a foUnit_ is set during the order, it gets its own do_aorder; if it is still
				// set after that, it is ejected.
				if (player_.foUnit_ != null) {
					player_.aord_.do_aorder(player_.foUnit_);
					if (player_.foUnit_ != null) {
						player_.ejectFlyover();
					}
				}
				logger_.info(uName + " DONE: Walks = " + player_.aord_.vecWalks.ToString() + "  Totals = " + player_.aord_.vecTotals.ToString());
				player_.aord_.cumVecTotals += player_.aord_.vecTotals;
				player_.aord_.cumVecWalks += player_.aord_.vecWalks;
				return true;
			} else return false;
		}
		public bool inQueue(CUnit cu) {
			for (var i = 0; i < unitDeque_.Count; i++) {
				var u = unitDeque_[i];
				if (u.gid_ == cu.gid_) return true;
			}
			return false;
		}
		public void removeFromQueue(CUnit cu) {
			for (var i = 0; i < unitDeque_.Count; i++) {
				var u = unitDeque_[i];
				if (u.gid_ == cu.gid_) {
					unitDeque_.RemoveAt(i);
					break;
				}
			}
		}
		/// <summary>
		/// Moves cu to the back, matching by gid. A unit that is not already queued is simply
		/// appended.
		/// </summary>
		public void placeAtQueueEnd(CUnit cu) {
			removeFromQueue(cu);
			unitDeque_.Add(cu);
		}
	}
}
