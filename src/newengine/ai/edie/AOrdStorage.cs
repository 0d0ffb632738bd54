/*
 * Keeps every AOrd in three indexes at once: a list in insertion order, a map keyed by unit gid,
 * and one list per AIOrderType. addAOrd and removeAOrd update all three, and setOrder moves an
 * order between type lists when its type changes, so each stored order sits in exactly one type
 * list. locate_aorder returns the stored order or creates and registers one. checkOrders drops
 * orders whose unit the player no longer returns.
 */
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.util.log;
using System.Collections.Generic;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.common.util.xml;

namespace com.zennedex.empire.newengine.ai.edie
{
	public class AOrdStorage
	{
		readonly List<AOrd> aordVec = new List<AOrd> ();
		readonly Dictionary<uint, AOrd> aordMap = new Dictionary<uint, AOrd> ();
		readonly Dictionary<AIOrderType, List<AOrd>> byOrderType = new Dictionary<AIOrderType, List<AOrd>> ();

		public AOrdStorage ()
		{
			// A list is created for every type in indexedList_ so that byOrderType[type] lookups
			// later never throw for those types.
			AIOrderType[] types = AIOrderType.indexedList_.ToArray ();
			for (int i = 0; i < types.Length; ++i) {
				byOrderType.Add (types[i], new List<AOrd> ());
			}

		}

		public AOrd locate_aorder (uint gid)
		{
			if (aordMap.ContainsKey (gid))
				return aordMap [gid];

			// A missing gid gets a fresh order registered in all indexes, so later calls return
			// this same instance.
			AOrd no = new AOrd (gid);
			addAOrd (no);
			return no;
		}

		/// <summary>
		/// The gid must not already be stored, since Dictionary.Add throws on a duplicate key.
		/// </summary>
		public void addAOrd(AOrd no)
		{
			aordVec.Add (no);
			aordMap.Add (no.gid_, no);
			byOrderType [no.otype_].Add (no);
		}
		
		public void removeAOrd(AOrd aOrd)
		{
			// Orders are matched by gid_, not by reference, and only the first match is removed.
			for (int i = 0; i < aordVec.Count; ++i) {
				if (aordVec [i].gid_ == aOrd.gid_) {
					aordVec.RemoveAt (i);
					break;
				}
			}
			
			aordMap.Remove (aOrd.gid_);
			
			removeFromList (byOrderType [aOrd.otype_], aOrd.gid_);
		}

		void removeFromList(List<AOrd> vector, uint gid)
		{
			for (int i = 0; i < vector.Count; ++i) {
				if (vector [i].gid_ == gid) {
					vector.RemoveAt (i);
					return;
				}
			}
		}
		
		public void checkOrders(EDIEPlayer player)
		{
			List<AOrd> toRemove = null;
			
			// Dead orders are collected first and removed afterwards, because removing from
			// aordVec inside this index loop would skip the element after each removal.
			for (int i = 0; i < aordVec.Count; ++i) {
				AOrd aOrd = aordVec [i];
				CUnit unit = player.getUnit (aOrd.gid_);
				if (unit == null) {
					if(toRemove == null)
						toRemove = new List<AOrd>();
					toRemove.Add(aOrd);
				}
			}
			
			if(toRemove != null) {
				for(int i = 0; i < toRemove.Count; ++i) {
					removeAOrd(toRemove[i]);		
				}
			}
		}
		
		
		public AOrd getAOrdNoAdd(uint gid) 
		{
			if (aordMap.ContainsKey (gid))
				return aordMap [gid];

			return null;
		}

		public AOrd setOrder(uint gid, AOrd tnaord)
		{
			
			AOrd aord_ptr = locate_aorder(gid);

			// The stored order's type is compared before set is applied, so it leaves its old type
			// list and joins the list for tnaord's type.
			if (aord_ptr.otype_ != tnaord.otype_) {
				removeFromList(byOrderType [aord_ptr.otype_], gid);
				byOrderType[tnaord.otype_].Add(aord_ptr);
			}
			
			aord_ptr.set(tnaord);
			return aord_ptr;

		}
		
		public List<AOrd> getExplorers ()
		{
			List<AOrd> tnvec = new List<AOrd> ();
			List<AOrd> explorers = byOrderType [AIOrderType.ARD_EXPLORE];
			for(int i = 0; i < explorers.Count; ++i) 
				tnvec.Add (explorers[i].copy());
			
			return tnvec;
		}

		
		/// <summary>
		/// Side effect: every matched order has its pidx reset to AProj.NO_PROJ.
		/// </summary>
		public List<AOrd> pullProjAOrd(int pidx)
		{
			List<AOrd> active_orders = new List<AOrd> ();

			for (int i = 0; i < aordVec.Count; i++) {
				AOrd aOrd = aordVec[i];
				if(aOrd.pidx == pidx) {
					aOrd.pidx = AProj.NO_PROJ;
					active_orders.Add(aOrd);
				}
			}
			
			return active_orders;
		}

		public List<AOrd> getListForWalk ()
		{
			// The live list is returned, not a copy; adding or removing orders while walking it
			// shifts the indexes.
			return aordVec;
		}

		public List<AOrd> getOrderList(AIOrderType otype)
		{
			// Returns the live stored list; a type missing from indexedList_ throws
			// KeyNotFoundException.
			return byOrderType [otype];
		}


		public List<AOrd> getFoursome ()
		{
			List<AOrd> aords = new List<AOrd> ();

			// The four type lists are appended in the fixed order ARD_ATTCITY, ARD_ATTUNIT,
			// ARD_MOVEUNI, ARD_TR_TGT.
			for (int i = 0; i < 4; ++i) {
				AIOrderType otype = null;
				switch (i) {
				case 0:
					otype = AIOrderType.ARD_ATTCITY;
					break;
				case 1:
					otype = AIOrderType.ARD_ATTUNIT;
					break;
				case 2:
					otype = AIOrderType.ARD_MOVEUNI;
					break;
				case 3:
					otype = AIOrderType.ARD_TR_TGT;
					break;
				}


				List<AOrd> ord_aords = getOrderList (otype);
				for (int j = 0; j < ord_aords.Count; ++j)
					aords.Add (ord_aords [j]);

			}

			return aords;

		}


		
		
	}
}
