using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Reflection;

using ParLib.Workers;

namespace ParLib.Protocols.UploadDownload.Messages.MemoBus {
	/// <summary>
	/// This does not use the iterator pattern because the loop code wasn't revertable. Like it never returned to the actual index.
	/// It is an abstract class because there are different drive interfaces and versions. The class it needs to implement should be obvious.
	/// 
	/// The copying and pasting of code sections was done for efficiency otherwise the progress bar on the upload would be terrible.
	/// </summary>
	public abstract class ParamIterator {

		/// <summary>
		/// Rule list shared by every iterator, parsed once from the embedded resource when the type
		/// is first used.
		/// </summary>
		private static JArray SpecialRules;

		protected string driveVersion;

		/// <summary>
		/// Built lazily on the first ShouldUpload call from rules matching driveVersion; later
		/// version changes are not picked up.
		/// </summary>
		private HashSet<int> blackList;

		private HashSet<string> SpecialParameters;

		//Constructors
		static ParamIterator() {
			String resourceName = "ParLib.SpecialParameters.json";
			using(StreamReader reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))) {
				SpecialRules = JArray.Parse(reader.ReadToEnd());
			}
		}

		public abstract void nextParam();
		public abstract void prevParam();
		public abstract void resetParams();

		public abstract string getParamText();
		public abstract string getStandardName();
		public abstract int getParamRegNum();

		public abstract bool hasNext();

		public abstract bool isInValidMenu();
		public abstract bool isValidControlMode(ControlMode mode);
		public abstract bool isText ();

		public abstract int    getMenuNo(string menuName = null);
		public abstract int    getSubMenuNo();
		public abstract int    getItemNo();

		public abstract bool 	listHasNext();
		public abstract string 	getCurrentSTTText();
		public abstract int 	getCurrentSTTValue();


		public abstract bool isSttValidControlMode(ControlMode mode);
		public abstract bool isSttValidFirmwareVersion();
		public abstract bool isValidFirmwareVersion();


		public abstract void 	sttNext();
		public abstract void 	setSTTTable();

		public abstract int		getUnit();
		public abstract void 	setSttToUnits();

		public abstract int  	getControl();
		public abstract void 	setSttToControl();

		public abstract int  getRegisterForName(string name);

		//If there are two parameters with the same standard name. It's ambiguous.
		public abstract bool getRegisterForName(string name, out int regNumber, int menuNumber = -1, int submenuNumber = -1);

		public abstract string getStandardNameFromParamText(string paramText, string menu, string subMenu);
		public abstract string getParamTextFromStandardName(string name);
		/// <summary>
		/// Name is the standard name
		/// </summary>
		public abstract int? this[string name] { get; }

		public abstract int getParamCount();

		/// <summary>
		/// This gets the Ixbeza Interface Menu ID for the current parameter being iterated
		/// </summary>
		public abstract string getMenuStringId(int menuNo = -1);

		/// <summary>
		/// This gets the Ixbeza Interface Sub Menu ID for the current parameter being iterated
		/// </summary>
		public abstract string getSubMenuStringID(int menuNo = -1, int submenuNo = -1);

		/// <summary>
		/// This function splits the driveVersion and finds the index to the largest one that's less than or equal.
		/// linear search is needed becase the driveVersion might not be a expecactly matching versions. I had to find in the firmware map.
		/// Binary search doesn't work becaase I would need the index.
		/// </summary>
		/// <param name="driveVersion">Drive version "X_XXX" where X_XX can have more or less digits</param>
		protected void getDriveVersionLookup(string driveVersion, JObject firmwareMap) {
			//HPV1000 1_265 (drive version)
			//1_266 index of last entered lesser version (firmware map)
			SortedList sl = new SortedList(firmwareMap.Count);
			foreach(JProperty jp in firmwareMap.Children<JProperty>()) { //filter only same drive type
				if(jp.Name[0] == driveVersion[0]) { // only the same drive type
					string[] split = jp.Name.Split('_');
					if(split.Length == 1) {
						// A name with no underscore is treated as minor version zero, so "1"
						// becomes key 100.
						sl.Add(int.Parse(jp.Name + "00"), jp.Name);
					} else {
						// The minor part is padded to two digits, so "1_5" becomes 105 and "1_26"
						// becomes 126; a minor of three or more digits makes a longer key.
						sl.Add(int.Parse(string.Format("{0}{1:00}", split[0], int.Parse(split[1]))), jp.Name);
					}
				}
			}
			// The drive version is turned into the same key form as the map entries so the two
			// compare as plain integers.
			var driveN = 0;
			var split2 = driveVersion.Split('_');
			if(split2.Length == 1) {
				driveN = int.Parse(driveVersion + "00");
			} else {
				driveN = int.Parse(string.Format("{0}{1:00}", split2[0], int.Parse(split2[1])));
			}

			// Falls back to the smallest entry when the drive is older than every mapped version;
			// throws if no map entry shares the drive's first character.
			var res = (string)sl.GetByIndex(0);
			// The list is sorted by key, so the loop keeps the last entry not greater than the
			// drive. With entries 1_260 and 1_266, drive 1_265 (key 1265) resolves
			// by the same rule to the lower entry.
			foreach(DictionaryEntry de in sl) {
				if(driveN < (int)de.Key) {// Because dt is greater than lookup 'break' takes the prior index
					break;
				}
				res = (string)de.Value;
			}

			this.driveVersion = res;
		}

		/// <summary>
		/// This function checks if the param regnum should be uploaded / should even exist at all.
		/// 
		/// An example is 02ZZ should only be uploaded once not multiple times on the same register.
		/// </summary>
		public bool ShouldUpload(int regNum) {
			//If it's the first time executing run though the special paramerter rules
			if(blackList == null) {
				// Filled once; rules are only checked against the driveVersion at that moment.
				blackList = new HashSet<int>();

				foreach(JObject ruleData in SpecialRules.Children<JObject>()) {
					if(CheckCondition((JObject)ruleData["Condition"])) {    //If this rule satisfies conditions
						if(ruleData["Upload"]?["Blacklist"] != null) {        // If this rule has a blacklist
							foreach(var param in ((JArray)ruleData["Upload"]["Blacklist"]).Children()) { //Black is a list of strings
								string param_ = param.Value<string>().ToUpper();
								// Only five-character names are used: a letter, a digit, a skipped
								// character, then two more characters.
								if(param_.Length == 5) {
									// 33YJ = 42YJ = "B" + "YJ"
									int res = int.Parse(string.Format("{0}{1}{2}{3}", param_[0] - 64, param_[1], param_[3], param_[4]));
									// The letter becomes its alphabet position ('A' is 1), so "B"
									// + digit 3 + "YJ" gives the number built from "2", "3" and
									// the last two characters.
									blackList.Add(res);
								} else {
									Console.WriteLine("Invalid parameter in blacklise: " + param_);
								}
							}//for blacklist items
						}
					}
				}//for Rules
			}
			// Any register not on a matching rule's blacklist is allowed.
			return !blackList.Contains(regNum);
		}

		/// <summary>
		/// True as soon as one "Drive" entry matches; any other condition key is ignored, and a
		/// condition with no "Drive" never matches.
		/// </summary>
		private bool CheckCondition(JObject obj) {
			foreach(JProperty prop in obj.Children<JProperty>()) {
				string propName = prop.Name;
				switch(propName) {
					case "Drive":
						if(driveVersion.Length > 0 /*if driveversion is set it is not empty*/) {
							// A version starting with '1' is taken as M1000; every other version
							// is taken as HPV1000.
							var driveV = driveVersion[0] == '1' ? "M1000" : "HPV1000";
							foreach(var item in ((JArray)obj["Drive"]).Children()) {
								if(item.Value<string>() == driveV) {
									return true;
								}
							}
						}
						break;
					default:
						break;
				}
			}
			return false;
		}

		/// <summary>
		/// Gets a list of special parameters not in the menu structure
		/// </summary>
		public virtual string[] getSpecialParameters() {
			// Cached on first call like the blacklist; a HashSet drops duplicate names across
			// rules, and the returned order is not fixed.
			if(SpecialParameters == null) {
				SpecialParameters = new HashSet<string>();
				foreach(JObject ruleData in SpecialRules.Children<JObject>()) {
					if(CheckCondition((JObject)ruleData["Condition"])) {    //If this rule satisfies conditions
						if(ruleData["Upload"]?["Priority"] != null) {         //If this rule has a priorirty list
							foreach(var param in ((JArray)ruleData["Upload"]["Priority"]).Children()) { //Priority is a list of strings
								string res = param.Value<string>();
								SpecialParameters.Add(res);
							}//for priority items
						}
					}
				}//for Rules
			}
			return SpecialParameters.ToArray();
		}
	}
}
