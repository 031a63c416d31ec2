/*
 * Builds a late-game level as an in-memory XML "level" element from a level number, picking an
 * asteroid, planet or saucer layout. Each generator writes the level's attributes and parses the
 * "groups" text resource into candidate waves, each with a calorie value. It then draws waves at
 * random until the level's calorie target is roughly reached. Finally it appends those waves as
 * "wave" children in random order, spaced evenly from range 100 across about 1700 units.
 * UnityEngine.Random drives every choice, so repeated calls for the same level give different
 * layouts.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Xml;

public static class LateGameLevel {
	
	public static int TYPE_ASTEROID = 1;
	public static int TYPE_PLANET = 2;
	public static int TYPE_SAUCER = 3;
	
	/// <summary>
	/// Dispatches on the decimal form of the level: 42 is even and gives a planet level, 39 and 49
	/// are odd and end in 9 and give saucer levels, and 41 gives an asteroid level.
	/// </summary>
	public static XmlNodeList Generate(int level) {
		if( level % 2 == 0 ) { // even, planet levels
			return GeneratePlanetLevel(level);
		} else if( level.ToString().EndsWith("9")) { // non-even ending with a 9 - saucer levels
			return GenerateSaucerLevel(level);
		} else { // non-even asteroid levels
			return GenerateAsteroidLevel(level);
		}
	}
	
	/// <summary>
	/// Difficulty rises 0.01 per level from 1.5 at level 30: level 45 gives 1.65, and level 20
	/// gives 1.4.
	/// </summary>
	private static float GetDifficulty(int level) {
		level-= 30;
		return 1.5f + (0.01f) * level;
	}
	
	
	/// <summary>
	/// One candidate wave: prefab name, calorie value, and, for planet levels only, its source
	/// group and a flag that removes the rest of that group once picked.
	/// </summary>
	private class WaveData {
		public string group;
		public string wave;
		public int value;
		public bool norepeat;
	}
	
	
	private static XmlNodeList GenerateAsteroidLevel(int level) {
		
		XmlDocument doc = new XmlDocument();
		XmlNode newLevel = doc.CreateNode(XmlNodeType.Element, "level", "");
		doc.AppendChild(newLevel);
		XmlAttribute newIndex = doc.CreateAttribute("index");
		XmlAttribute newType = doc.CreateAttribute("type");
		XmlAttribute newDifficulty = doc.CreateAttribute("difficulty");
		XmlAttribute newDistance = doc.CreateAttribute("distance");
		XmlAttribute newIntro = doc.CreateAttribute("intro");
		XmlAttribute newDropTarget = doc.CreateAttribute("dropTarget");
		
		newIndex.InnerText = level.ToString();
		newType.InnerText = "ASTEROID";
		newDifficulty.InnerText = GetDifficulty(level).ToString();
		newDistance.InnerText = "2000";
		newIntro.InnerText = "";
		// level/10 is already integer division, so level 37 gives (3+1)*1000 = 4000.
		newDropTarget.InnerText = ((Mathf.FloorToInt(level/10)+1)*1000).ToString();
		
		newLevel.Attributes.Append(newIndex);
		newLevel.Attributes.Append(newType);
		newLevel.Attributes.Append(newDifficulty);
		newLevel.Attributes.Append(newDistance);
		newLevel.Attributes.Append(newIntro);
		newLevel.Attributes.Append(newDropTarget);
	
		// Level 37 aims for 350 + 74 = 424 calories.
		int targetCalories = (350) + 2*level;
		
		// The groups resource is reparsed on every call; here only "asteroids" elements are read,
		// each needing "wave" and "value" attributes.
		TextAsset xmlAsset = (TextAsset) Resources.Load("groups");
		XmlReader reader = XmlReader.Create( new StringReader( xmlAsset.text ) );
		XmlDocument groupsFile = new XmlDocument();
		groupsFile.Load(reader);
		XmlNodeList asteroids = groupsFile.GetElementsByTagName("asteroids");
		ArrayList wavesData = new ArrayList();
		int f = -1;
		while( ++f < asteroids.Count ) {
			WaveData data = new WaveData();
			data.wave = asteroids[f].Attributes.GetNamedItem("wave").InnerText;
			data.value = int.Parse(asteroids[f].Attributes.GetNamedItem("value").InnerText);
			wavesData.Add(data);
		}
		
		ArrayList levelWaves = new ArrayList();
		int levelCalories = 0;
		int q = 100;
		// At most 99 draws. Only the first draw, made while nothing is counted, must be worth more
		// than 9. Later draws must be worth strictly less than what remains, so after the first
		// wave the total never reaches the target. The loop ends when no fitting wave is found in
		// the picker's tries, or when the budget runs out.
		while(--q>0&&levelCalories<targetCalories) {
			int valueRemaining = targetCalories - levelCalories;
			WaveData wave;
			if( valueRemaining==targetCalories ) {
				wave = GetRandomWaveOver(wavesData, 9);
			} else {
				wave = GetRandomWaveUnder(wavesData, valueRemaining);
			}
			if( wave==null ) {//if there are no waves fitting to the target value, just stop
				levelCalories = targetCalories;
			} else {
				levelCalories += wave.value;
				levelWaves.Add(wave);
			}
		}
		
		int spacing = 100;
		// Integer spacing between waves, for example 5 waves give 340, placing them at 100, 440,
		// 780, 1120 and 1460.
		int increment = 1700/levelWaves.Count;
		q = 100;
		while(--q>0&&levelWaves.Count>0) {
			XmlNode newWave = doc.CreateNode(XmlNodeType.Element, "wave", "");
			WaveData wave;
			// Waves placed below range 500 prefer one worth more than 9. With 5 waves, the ones at
			// 100 and 440 get this treatment. If no such wave is found in the picker's tries, any
			// remaining wave is used.
			if(spacing<500) {
				wave = ExtractRandomWaveOver(levelWaves, 9);
			} else {
				wave = ExtractRandomWave(levelWaves);
			}
			if(wave==null) {
				wave = ExtractRandomWave(levelWaves);
			}
			XmlAttribute newRange = doc.CreateAttribute("range");
			XmlAttribute newPrefab = doc.CreateAttribute("prefab");
			newRange.InnerText = spacing.ToString();
			newPrefab.InnerText = wave.wave;
			newWave.Attributes.Append(newRange);
			newWave.Attributes.Append(newPrefab);
			
			newLevel.AppendChild(newWave);
			spacing += increment;
		}
		
		return doc.GetElementsByTagName("level");
	}
	private static XmlNodeList GeneratePlanetLevel(int level) {
		
		XmlDocument doc = new XmlDocument();
		XmlNode newLevel = doc.CreateNode(XmlNodeType.Element, "level", "");
		doc.AppendChild(newLevel);
		bool frantic = false;
		// Levels ending in 6 (36, 46, ...) are frantic: a fixed threshold of 20, basic
		// reinforcements and only small waves.
		if(level%10==6) {
			frantic = true;
		}
		XmlAttribute newIndex = doc.CreateAttribute("index");
		XmlAttribute newType = doc.CreateAttribute("type");
		XmlAttribute newDifficulty = doc.CreateAttribute("difficulty");
		XmlAttribute newDistance = doc.CreateAttribute("distance");
		XmlAttribute newIntro = doc.CreateAttribute("intro");
		XmlAttribute newThreshold = doc.CreateAttribute("threshold");
		XmlAttribute newReinforce = doc.CreateAttribute("reinforce");
		
		newIndex.InnerText = level.ToString();
		newType.InnerText = "PLANET";
		newDifficulty.InnerText = GetDifficulty(level).ToString();
		newDistance.InnerText = "2000";
		newIntro.InnerText = "";
		// Threshold is a quarter of the level rounded down, so level 44 gives 11; the frantic
		// branch below overrides it.
		newThreshold.InnerText = Mathf.FloorToInt(level/4).ToString();
		if(frantic) {
			newReinforce.InnerText = "Pursuit5";
			newThreshold.InnerText = "20";
		} else if( level < 40 ) {
			newReinforce.InnerText = "Pursuit5";
		} else if( level < 50 ) {
			newReinforce.InnerText = "PursuitElite5";
		} else {
			newReinforce.InnerText = "PursuitSuperElite5";
		}
		
		newLevel.Attributes.Append(newIndex);
		newLevel.Attributes.Append(newType);
		newLevel.Attributes.Append(newDifficulty);
		newLevel.Attributes.Append(newDistance);
		newLevel.Attributes.Append(newIntro);
		newLevel.Attributes.Append(newThreshold);
		newLevel.Attributes.Append(newReinforce);
		
		if(frantic) {
			XmlAttribute newFrantic = doc.CreateAttribute("frantic");
			newFrantic.InnerText = "true";
			newLevel.Attributes.Append(newFrantic);
		}
	
		// Level 40 aims for 60 + 120 = 180 calories.
		int targetCalories = 60 + 3*level;
		
		TextAsset xmlAsset = (TextAsset) Resources.Load("groups");
		XmlReader reader = XmlReader.Create( new StringReader( xmlAsset.text ) );
		XmlDocument groupsFile = new XmlDocument();
		groupsFile.Load(reader);
		XmlNodeList groups = groupsFile.GetElementsByTagName("group");
		ArrayList groupNames = new ArrayList();
		int f = -1;
		while( ++f < groups.Count ) {
			// Each "group" element names a tag. The waves of that group are read below from
			// elements with that tag name.
			groupNames.Add(groups[f].Attributes.GetNamedItem("name").InnerText);
		}
		// Each extraction removes the name from the list, so the three groups drawn are distinct.
		string group1 = ExtractRandomGroup(groupNames);
		string group2 = ExtractRandomGroup(groupNames);
		string group3 = ExtractRandomGroup(groupNames);
		
		ArrayList wavesData = new ArrayList();
		bool norepeats = false;
		groups = groupsFile.GetElementsByTagName(group1);
		f = -1;
		while( ++f < groups.Count ) {
			WaveData data = new WaveData();
			data.group = group1;
			data.wave = groups[f].Attributes.GetNamedItem("wave").InnerText;
			data.value = int.Parse(groups[f].Attributes.GetNamedItem("value").InnerText);
			if(groups[f].Attributes.GetNamedItem("norepeat")!=null && groups[f].Attributes.GetNamedItem("norepeat").InnerText=="true") {
				norepeats = true;
				data.norepeat = true;
			}
			wavesData.Add(data);
		}
		groups = groupsFile.GetElementsByTagName(group2);
		f = -1;
		while( ++f < groups.Count ) {
			WaveData data = new WaveData();
			data.group = group2;
			data.wave = groups[f].Attributes.GetNamedItem("wave").InnerText;
			data.value = int.Parse(groups[f].Attributes.GetNamedItem("value").InnerText);
			if(groups[f].Attributes.GetNamedItem("norepeat")!=null && groups[f].Attributes.GetNamedItem("norepeat").InnerText=="true") {
				norepeats = true;
				data.norepeat = true;
			}
			wavesData.Add(data);
		}
		groups = groupsFile.GetElementsByTagName(group3);
		f = -1;
		while( ++f < groups.Count ) {
			WaveData data = new WaveData();
			data.group = group3;
			data.wave = groups[f].Attributes.GetNamedItem("wave").InnerText;
			data.value = int.Parse(groups[f].Attributes.GetNamedItem("value").InnerText);
			if(groups[f].Attributes.GetNamedItem("norepeat")!=null && groups[f].Attributes.GetNamedItem("norepeat").InnerText=="true") {
				norepeats = true;
				data.norepeat = true;
			}
			wavesData.Add(data);
		}
		
		ArrayList levelWaves = new ArrayList();
		int levelCalories = 0;
		int q = 500;
		
		// In roughly one level in five, a SmartMine24 wave is placed at range 1, before every
		// spaced wave. It counts as 10 calories toward the target.
		if(Random.value >= 0.8f) {
			levelCalories = 10;
			XmlNode newWarp = doc.CreateNode(XmlNodeType.Element, "wave", "");
			XmlAttribute newRange = doc.CreateAttribute("range");
			XmlAttribute newPrefab = doc.CreateAttribute("prefab");
			newRange.InnerText = "1";
			newPrefab.InnerText = "SmartMine24";
			newWarp.Attributes.Append(newRange);
			newWarp.Attributes.Append(newPrefab);
			newLevel.AppendChild(newWarp);
		}
		
		// Besides the draw budget and the target, the loop also stops once norepeat removals have
		// emptied the pool.
		while(--q>0&&levelCalories<targetCalories&&wavesData.Count>0) {
			
			int valueRemaining = targetCalories - levelCalories;
			WaveData wave;
			// Frantic levels always draw waves worth under 7, so they fill the target with many
			// small waves. Otherwise the first draw must be worth over 18 and later draws under
			// the remaining calories.
			if(frantic) {
				wave = GetRandomWaveUnder(wavesData, 7);
			} else if( valueRemaining==targetCalories ) {
				wave = GetRandomWaveOver(wavesData, 18);
			} else {
				wave = GetRandomWaveUnder(wavesData, valueRemaining);
			}
			
			if( wave==null ) {//if there are no waves fitting to the target value, just stop
				levelCalories = targetCalories;
			} else {
				
				levelCalories += wave.value;
				levelWaves.Add(wave);
				
				// Picking a norepeat wave drops its whole group from the pool, so that group
				// supplies only this one wave. The scan runs backward so RemoveAt does not shift
				// entries still to be checked. It also consumes the shared draw budget q.
				if(wave.norepeat) {
					string g = wave.group;
					f = wavesData.Count;
					while(--f>=0&&--q>0) {
						if(((WaveData)wavesData[f]).group.Equals(g)) {
							wavesData.RemoveAt(f);
						}
					}
				}
			}
			
		}
		
		// add the warship mid-level for every tenth level up to 50
		string warShip = "none";
		// Only levels 10, 20, 30, 40 and 50 get a warship, named after the level, for example
		// "Warship40".
		if(level%10==0 && level<=50) {
			warShip = "Warship"+level;
		}
		
		int spacing = 100;
		// Mathf.Max keeps the divisor at least 1 when no waves were drawn.
		int increment = 1700/Mathf.Max(1, levelWaves.Count);
		q = 100;
		while(--q>0&&levelWaves.Count>0) {
			XmlNode newWave = doc.CreateNode(XmlNodeType.Element, "wave", "");
			WaveData wave = ExtractRandomWave(levelWaves);
			XmlAttribute newRange = doc.CreateAttribute("range");
			XmlAttribute newPrefab = doc.CreateAttribute("prefab");
			newRange.InnerText = spacing.ToString();
			newPrefab.InnerText = wave.wave;
			newWave.Attributes.Append(newRange);
			newWave.Attributes.Append(newPrefab);
			newLevel.AppendChild(newWave);
			spacing += increment;
			
			// place the warship right after the first wave
			if(spacing>150 && warShip!="none") {
				newWave = doc.CreateNode(XmlNodeType.Element, "wave", "");
				newRange = doc.CreateAttribute("range");
				newPrefab = doc.CreateAttribute("prefab");
				newRange.InnerText = (spacing-1).ToString();
				newPrefab.InnerText = warShip;
				newWave.Attributes.Append(newRange);
				newWave.Attributes.Append(newPrefab);
				newLevel.AppendChild(newWave);
				warShip = "none";
			}
		}
		return doc.GetElementsByTagName("level");
	}
	private static XmlNodeList GenerateSaucerLevel(int level) {
		
		XmlDocument doc = new XmlDocument();
		XmlNode newLevel = doc.CreateNode(XmlNodeType.Element, "level", "");
		doc.AppendChild(newLevel);
		XmlAttribute newIndex = doc.CreateAttribute("index");
		XmlAttribute newType = doc.CreateAttribute("type");
		XmlAttribute newDifficulty = doc.CreateAttribute("difficulty");
		XmlAttribute newDistance = doc.CreateAttribute("distance");
		XmlAttribute newIntro = doc.CreateAttribute("intro");
		XmlAttribute newThreshold = doc.CreateAttribute("threshold");
		XmlAttribute newReinforce = doc.CreateAttribute("reinforce");
		
		newIndex.InnerText = level.ToString();
		newType.InnerText = "SAUCER";
		newDifficulty.InnerText = GetDifficulty(level).ToString();
		newDistance.InnerText = "1800";
		newIntro.InnerText = "ALIEN ENCOUNTER";
		// Level 59 gives a threshold of 5.
		newThreshold.InnerText = Mathf.FloorToInt(level/10).ToString();
		newReinforce.InnerText = "UFOFighter3";
		
		newLevel.Attributes.Append(newIndex);
		newLevel.Attributes.Append(newType);
		newLevel.Attributes.Append(newDifficulty);
		newLevel.Attributes.Append(newDistance);
		newLevel.Attributes.Append(newIntro);
		newLevel.Attributes.Append(newThreshold);
		newLevel.Attributes.Append(newReinforce);
		
		TextAsset xmlAsset = (TextAsset) Resources.Load("groups");
		XmlReader reader = XmlReader.Create( new StringReader( xmlAsset.text ) );
		XmlDocument groupsFile = new XmlDocument();
		groupsFile.Load(reader);
		ArrayList wavesData = new ArrayList();
		// Saucer levels draw from "saucer" elements only, and the first wave must be worth more
		// than 30.
		XmlNodeList saucers = groupsFile.GetElementsByTagName("saucer");
		int f = -1;
		while( ++f < saucers.Count ) {
			WaveData data = new WaveData();
			data.wave = saucers[f].Attributes.GetNamedItem("wave").InnerText;
			data.value = int.Parse(saucers[f].Attributes.GetNamedItem("value").InnerText);
			wavesData.Add(data);
		}
		
		ArrayList levelWaves = new ArrayList();
		int levelCalories = 0;
		// Level 39 aims for 75 + 117 = 192 calories.
		int targetCalories = 75 + 3*level;
		int q = 100;
		while(--q>0&&levelCalories<targetCalories) {
			int valueRemaining = targetCalories - levelCalories;
			WaveData wave;
			if( valueRemaining==targetCalories ) {
				wave = GetRandomWaveOver(wavesData, 30);
			} else {
				wave = GetRandomWaveUnder(wavesData, valueRemaining);
			}
			if( wave==null ) {//if there are no waves fitting to the target value, just stop
				levelCalories = targetCalories;
			} else {
				levelCalories += wave.value;
				levelWaves.Add(wave);
			}
		}
		
		XmlNode newWave = doc.CreateNode(XmlNodeType.Element, "wave", "");
		XmlAttribute newRange = doc.CreateAttribute("range");
		XmlAttribute newPrefab = doc.CreateAttribute("prefab");
		// A fixed weak opener at range 95 comes just before the first spaced wave at 100. Its
		// prefab gets tougher at levels 40 and 50.
		newRange.InnerText = "95";
		if( level < 40 ) {
			newPrefab.InnerText = "WeakAsteroids5";
		} else if( level < 50 ) {
			newPrefab.InnerText = "WeakIronoids3";
		} else {
			newPrefab.InnerText = "WeakDiamondoids3";
		}
		newWave.Attributes.Append(newRange);
		newWave.Attributes.Append(newPrefab);
		newLevel.AppendChild(newWave);
		
		int spacing = 100;
		int increment = 1700/levelWaves.Count;
		q = 100;
		while(--q>0&&levelWaves.Count>0) {
			newWave = doc.CreateNode(XmlNodeType.Element, "wave", "");
			WaveData wave = ExtractRandomWave(levelWaves);
			newRange = doc.CreateAttribute("range");
			newPrefab = doc.CreateAttribute("prefab");
			newRange.InnerText = spacing.ToString();
			newPrefab.InnerText = wave.wave;
			newWave.Attributes.Append(newRange);
			newWave.Attributes.Append(newPrefab);
			newLevel.AppendChild(newWave);
			spacing += increment;
		}
		
		// The document holds a single level element, so the returned list has one node.
		return doc.GetElementsByTagName("level");
	}
	
	
	/// <summary>
	/// Random.value can return exactly 1, which would index one past the end; the clamp maps that
	/// case to the last entry. The chosen entry is removed so later calls cannot repeat it.
	/// </summary>
	private static string ExtractRandomGroup(ArrayList list) {
		int i = Mathf.FloorToInt(Random.value*list.Count);
		i = i>=list.Count?list.Count-1:i;
		string n = (string)list[i];
		list.RemoveAt(i);
		return n;
	}
	/// <summary>
	/// Same clamped random index, then removes the entry. The spacing loops use this to emit each
	/// drawn wave exactly once in shuffled order.
	/// </summary>
	private static WaveData ExtractRandomWave(ArrayList list) {
		int i = Mathf.FloorToInt(Random.value*list.Count);
		i = i>=list.Count?list.Count-1:i;
		WaveData w = (WaveData)list[i];
		list.RemoveAt(i);
		return w;
	}
	private static WaveData GetRandomWave(ArrayList list) {
		int i = Mathf.FloorToInt(Random.value*list.Count);
		i = i>=list.Count?list.Count-1:i;
		return (WaveData)list[i];
	}
	/// <summary>
	/// Tries up to 99 random indexes for a wave worth strictly more than min, and removes the
	/// match. Remove drops the first matching reference, and the same WaveData object may appear
	/// several times in the list. It returns null if no try succeeds.
	/// </summary>
	private static WaveData ExtractRandomWaveOver(ArrayList list, int min) {
		WaveData result = null;
		int q = 100;
		while(--q>0&&result==null) {
			int i = Mathf.FloorToInt(Random.value*list.Count);
			i = i>=list.Count?list.Count-1:i;
			if(((WaveData)list[i]).value>min) {
				result = (WaveData)list[i];
				list.Remove(result);
			}
		}
		return result;
	}
	/// <summary>
	/// Returns without removing, so the same wave can be drawn again and again. It gives up with
	/// null after 99 tries that fail the strict less-than test, even if a fitting wave exists.
	/// </summary>
	private static WaveData GetRandomWaveUnder(ArrayList list, int max) {
		WaveData result = null;
		int q = 100;
		while(--q>0&&result==null) {
			int i = Mathf.FloorToInt(Random.value*list.Count);
			i = i>=list.Count?list.Count-1:i;
			if(((WaveData)list[i]).value<max) {
				result = (WaveData)list[i];
			}
		}
		return result;
	}
	/// <summary>
	/// Mirror of GetRandomWaveUnder with a strict greater-than test. Callers use it only for a
	/// level's opening draw, to force a substantial first wave.
	/// </summary>
	private static WaveData GetRandomWaveOver(ArrayList list, int min) {
		WaveData result = null;
		int q = 100;
		while(--q>0&&result==null) {
			int i = Mathf.FloorToInt(Random.value*list.Count);
			i = i>=list.Count?list.Count-1:i;
			if(((WaveData)list[i]).value>min) {
				result = (WaveData)list[i];
			}
		}
		return result;
	}
	
}
