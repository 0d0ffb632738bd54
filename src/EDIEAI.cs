using System.Collections.Generic;

using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.ai.common.proc;
using com.zennedex.empire.common.game.hints;
using com.zennedex.empire.common.util.xml;
using com.zennedex.empire.newengine.ai.edie;

using com.zennedex.empire.common.util.random;

/// <summary>
/// Factory for EDIEPlayer opponents. The leader-name pool belongs to this factory instance, so
/// every player it creates draws from the same pool.
/// </summary>
public class EDIEAI:AIPlayerFactory {
    private readonly List<string> aiGroup_ = new List<string>();
    private readonly CMTRandom random_ = new CMTRandom();
    private static readonly string[] leaders_ = new string[]{"Aetius","Auchinleck","Beatty",
            "Belisarius","Blucher","Caesar","de Coligny","Crassus","Custer",
            "de Ruyter","Dewey","Doria",
            "Falkenhayn","Foch",
            "Genghis","Grant","Guiscard",
            "Houston","Hulegu",
            "Jackson","Jellicoe","Joffre",
            "Kitchener","Kublai","Kuropatkin","Kutuzov",
            "Lawrence","Lee","Ludendorff",
            "Marmont","von Moltke","Mongke",
            "Nelson",
            "Ogodei","Pakenham","Pasha","Pisani",
            "Roosevelt",
            "Santa Ana","von Scheer","Sherman",
            "Togo","Travis","Turenne",
            "Washington","Wolfe",
			"Ozymandias"};
	public override List<string> bestBuildSets() {
		List<string> retVal = new List<string>();
		retVal.Add("EBUNITS");
		retVal.Add("ESUNITS");
		retVal.Add("EAUNITS");
		retVal.Add("EEUNITS");
		return retVal;
	}

	/// <returns>
	/// a hints object that determines how the game instance works
	/// </returns>
	public override CDLLHints getHints() {
		return EDIEPlayer.getHints();
	}

	///  <param name="aiEvent">
	/// the interface with which newengine communicates with player (events)
	/// </param>
	///  <param name="command">
	/// the interface with which player does command actions
	/// </param>
	///  <param name="query">
	/// the interface with which player does query actions.
	/// </param>
	public override AIPlayer createAIPlayer(int position, string logpath, string logname,
		CDLLHints hints,AIEventInterfaceI aiEvent,
		AICommandInterfaceI command,AIQueryI query, AICheatI cheat,
		int logLevel) {
		// The pool is refilled only when it is empty. A leader can therefore repeat only after
		// every name has been handed out once.
		if (aiGroup_.Count==0) {
			for (int i=0;i<leaders_.Length;i++) aiGroup_.Add(leaders_[i]);
		}
		
		// The name is taken from the first source that gives one: a random name from the file
		// named in the hints, then the GENERAL_NAME hint, then the leader pool. A null result or
		// the literal "NULL" both mean no name.
		string genFileName = hints.getValue(AIPlayerData.GENERAL_FILE_NAME);
		string genName = AIPlayerData.getRandomNameFromFile(genFileName);
		if (genName==null || genName.Equals("NULL")) genName = hints.getValue(AIPlayerData.GENERAL_NAME);
		if (genName==null || genName.Equals("NULL")) {
			int ind = random_.nextInt(aiGroup_.Count);
			genName = aiGroup_[ind];
			// Removing the chosen entry keeps two opponents from this factory from sharing a
			// leader until the pool is refilled.
			aiGroup_.RemoveAt(ind);
		}
		return new EDIEPlayer(position, genName, logpath, logname, hints, aiEvent, command,
				query, cheat, logLevel);		
	}
	
	 ///<param name="position">
	 /// the gameworld position this player takes
	 ///</param>
	 ///<param name="aiEvent">
	 /// the interface with which newengine communicates with player (events)
	 ///</param>
	 ///<param name="command">
	 /// the interface with which player does command actions
	 ///</param>
	 ///<param name="query">
	 /// the interface with which player does query actions.
	 ///</param>
	public override AIPlayer reloadAIPlayer(int position, CEncodedObjectInputBufferI bin, string logpath, string logname,
		AIEventInterfaceI aiEvent, 
		AICommandInterfaceI command,AIQueryI query, AICheatI cheat,
		int logLevel) {
		// A reloaded player restores its own state from the buffer and draws no name, so the
		// leader pool is left untouched on reload.
		Dictionary<string,string> attributes = bin.getAttributes(); 
		return new EDIEPlayer(position, attributes, bin, logpath, logname, aiEvent, command, query, cheat, logLevel);
	}
}
