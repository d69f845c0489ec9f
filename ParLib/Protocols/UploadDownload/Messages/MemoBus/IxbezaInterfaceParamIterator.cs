/*
 * Walks the parameters of an embedded JSON standard menu as a cursor over the properties of its
 * "parameters" object, and answers names and register numbers through the ParamIterator contract.
 * The resource is parsed once and the parsed object is shared by every instance, while each
 * instance keeps its own cursor and drive version. The constructor picks out the parameter,
 * control mode and firmware sections. It maps the drive version to a firmware-map key and then
 * puts the cursor on the first parameter. Control mode and firmware checks read the current
 * parameter's firmwareVersions value for that key, and the STT, unit and control members throw
 * NotSupportedException.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

using ParLib.Workers;

namespace ParLib.Protocols.UploadDownload.Messages.MemoBus {
	public class IxbezaInterfaceParamIterator : ParamIterator {

		/// <summary>
		/// The true flag makes the Lazy thread-safe, so concurrent first constructions parse the
		/// resource only once; a missing resource gives a null stream, which StreamReader rejects.
		/// </summary>
		private static Lazy<JObject> ixbezaDatabase = new Lazy<JObject>(() => {
			System.Reflection.Assembly assem = System.Reflection.Assembly.GetExecutingAssembly();
			string resourceName = "ParLib.StandardMenu.json";
			using(StreamReader reader = new StreamReader(assem.GetManifestResourceStream(resourceName))) {
				return JObject.Parse(reader.ReadToEnd());
			}
		}, true);

		/// <summary>
		/// These fields refer to the shared parsed object, so any change made through them is seen
		/// by all instances.
		/// </summary>
		private JObject parameterData;
		private JObject parameters;
		private JObject controlModes;
		private JObject firmwareMap;

		/// <summary>
		/// The cursor becomes null after nextParam moves past the last parameter or prevParam moves
		/// before the first.
		/// </summary>
		private JProperty currentParam;

		/// <summary>
		/// The letters g, i, j, k and m are absent, so names starting with them get submenu -1.
		/// </summary>
		public static readonly Dictionary<char, int> subMenus = new Dictionary<char, int> {
			//ixbeza letter to menu number based on indexing
			['a'] = 0, ['b'] = 1, ['c'] = 2, ['d'] = 3,
			['e'] = 4, ['f'] = 5, ['h'] = 6, ['l'] = 7,
			['n'] = 8, ['o'] = 9, ['p'] = 10, ['s'] = 11
		};

		//Constructors
		public IxbezaInterfaceParamIterator(string driveVersion) {
			this.driveVersion = driveVersion;

			parameterData = ixbezaDatabase.Value; //standard menu file as a whole

			// Other top-level properties are ignored, and each section stays null if its key is
			// absent.
			foreach(JProperty prop in parameterData.Children<JProperty>()) {
				switch(prop.Name) {
					case "parameters":
						parameters = (JObject)prop.First;
						break;
					case "control mode map":
						controlModes = (JObject)prop.First;
						break;
					case "firmware map":
						firmwareMap = (JObject)prop.First;
						break;
				}
			}

			// An exact key is kept as is; otherwise the base lookup replaces driveVersion with the
			// nearest lower key of the same drive type, e.g. map 1_260 and 1_266 with drive 1_270
			// (1270) gives 1_266.
			if(null == firmwareMap[driveVersion]) {
				getDriveVersionLookup(driveVersion, firmwareMap);
			}
			resetParams();
		}

		public override int getControl() {
			throw new NotSupportedException();
		}

		public override int getItemNo() {
			return 0;
		}

		/// <summary>
		/// Every parameter reports menu 4, whatever menuName is.
		/// </summary>
		public override int getMenuNo(string menuName = null) {
			return 4;
		}

		public override int getParamRegNum() {
			return currentParam.First["regNum"].Value<int>();
		}

		public override string getParamText() {
			return currentParam.Name;
		}

		public override string getStandardName() {
			return getParamText();
		}

		/// <summary>
		/// An unknown name or an entry without regNum yields null rather than an exception.
		/// </summary>
		public override int? this[string name] {
			get {
				var tmp = parameters[name]?["regNum"];
				if(tmp == null) {
					return null;
				}

				return tmp.Value<int>();
			}
		}

		/// <summary>
		/// Unlike the indexer, an unknown name throws here because parameters[name] is null.
		/// </summary>
		public override int getRegisterForName(string name) {
			return parameters[name]["regNum"].Value<int>();
		}

		public override string getParamTextFromStandardName(string name) {
			return name;
		}

		public override string getStandardNameFromParamText(string paramText, string menu, string subMenu) {
			return paramText;
		}

		/// <summary>
		/// Menu and submenu numbers are ignored; an unknown name returns false and leaves regNumber
		/// at -1.
		/// </summary>
		public override bool getRegisterForName(string name, out int regNumber, int menuNumber = -1, int submenuNumber = -1) {
			regNumber = -1;
			var result = parameters[name];
			if(result != null) {
				regNumber = result["regNum"].Value<int>();
				return true;
			}
			return false;
		}

		public override int getSubMenuNo() {
			// Only the first letter counts, case-insensitively, so a name starting with 'B' gives
			// 1; an empty name throws.
			char c = currentParam.Name.ToLower()[0];

			if(subMenus.ContainsKey(c)) {
				return subMenus[c];
			}
			return -1;
		}

		public static int getSubMenuNo(string registerName) {
			char c = registerName.ToLower()[0];

			if (subMenus.ContainsKey(c)) {
				return subMenus[c];
			}
			return -1;
		}

		/// <summary>
		/// This is a reverse scan of subMenus, and a number with no letter, including the default
		/// -1, gives "".
		/// </summary>
		public override string getMenuStringId(int menuNo = -1) {
			foreach(char i in subMenus.Keys) {
				if(subMenus[i] == menuNo) {
					return i.ToString();
				}
			}
			return "";
		}

		public override string getSubMenuStringID(int menuNo = -1, int submenuNo = -1) {
			throw new NotSupportedException();
		}

		public override int getUnit() {
			throw new NotSupportedException();
		}

		/// <summary>
		/// A typical walk is resetParams, then nextParam while hasNext is true, which stops on the
		/// last parameter without nulling the cursor.
		/// </summary>
		public override bool hasNext() {
			return currentParam.Next != null;
		}

		public override bool isInValidMenu() {
			return true;
		}

		/// <summary>
		/// Each mode ANDs the version value with that mode's mask, e.g. value 5 with a vhz mask of
		/// 1 gives 1, so Vf is valid. Unlike isValidFirmwareVersion, these reads have no fallback
		/// for a missing version entry.
		/// </summary>
		public override bool isValidControlMode(ControlMode mode) {
			switch(mode) {
				case ControlMode.Vf:
					return (currentParam.First["firmwareVersions"][driveVersion].Value<int>()
						& controlModes["vhz"].Value<int>()) != 0;
				case ControlMode.OLV:
					return (currentParam.First["firmwareVersions"][driveVersion].Value<int>()
						& controlModes["olv"].Value<int>()) != 0;
				case ControlMode.CLV:
					return (currentParam.First["firmwareVersions"][driveVersion].Value<int>()
						& controlModes["clv"].Value<int>()) != 0;
				case ControlMode.PM:
					return (currentParam.First["firmwareVersions"][driveVersion].Value<int>()
						& controlModes["pm"].Value<int>()) != 0;
				default:
					return false;
			}
		}

		public override bool isValidFirmwareVersion() {
			// A missing version entry counts as 0, so the parameter is invalid for this firmware;
			// any nonzero value makes it valid.
			return (currentParam.First["firmwareVersions"][driveVersion]?.Value<int>() ?? 0) != 0;

		}

		public override bool listHasNext() {
			throw new NotSupportedException();
		}

		public override void nextParam() {
			currentParam = (JProperty)currentParam.Next;
		}

		public override void prevParam() {
			currentParam = (JProperty)currentParam.Previous;
		}

		public override void resetParams() {
			// An empty parameters object leaves the cursor null.
			currentParam = (JProperty)parameters.First;
		}

		public override int getParamCount() {
			return parameters.Children().Count();
		}

		public override bool isText() {
			return false;
		}

		public override void setSTTTable() {
			throw new NotSupportedException();
		}

		public override void setSttToControl() {
			throw new NotSupportedException();
		}

		public override void setSttToUnits() {
			throw new NotSupportedException();
		}

		public override void sttNext() {
			throw new NotSupportedException();
		}

		public override string getCurrentSTTText() {
			throw new NotSupportedException();
		}

		public override int getCurrentSTTValue() {
			throw new NotSupportedException();
		}

		public override bool isSttValidControlMode(ControlMode mode) {
			throw new NotSupportedException();
		}

		public override bool isSttValidFirmwareVersion() {
			throw new NotSupportedException();
		}
	}
}
