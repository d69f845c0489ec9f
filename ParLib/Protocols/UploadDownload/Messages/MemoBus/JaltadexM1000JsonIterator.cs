using Newtonsoft.Json.Linq;
using ParLib.Protocols.Firmware.Messages;
using ParLib.Workers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace ParLib.Protocols.UploadDownload.Messages.MemoBus {
    /// <summary>
    /// WARNING: Function will use simplified Jaltadex database
    /// </summary>
    public class JaltadexM1000JsonIterator : ParamIterator {
        /*
         * This class provides an easier way of retrieving data from the json file
         */

        private static Lazy<JObject> m1000Database, hpv1000Database;

        /// <summary>
        /// Both tables load lazily, so an instance for one drive family never parses the other
        /// table's resource.
        /// </summary>
        static JaltadexM1000JsonIterator()
        {
            m1000Database = new Lazy<JObject>(() => dataBaseInitilization("m1000"));
            hpv1000Database = new Lazy<JObject>(() => dataBaseInitilization("hpv1000"));
        }


        /// <summary>
        /// The resource name is "ParLib." + filename + ".json"; an unknown name gives a null stream
        /// and the StreamReader constructor throws.
        /// </summary>
        private static JObject dataBaseInitilization(string filename)
        {
            filename = "ParLib." + filename + ".json";

            using (StreamReader r = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(filename)))
            {
                return JObject.Parse(r.ReadToEnd());
            }
        }


        /// <summary>
        /// Only the first character of driveVersion picks the table: '1' reads the m1000 table,
        /// anything else the hpv1000 table. An empty string throws IndexOutOfRangeException.
        /// </summary>
        public static void GetDBVersion(string driveVersion,out string hash, out string number)
        {

            JObject json;

            // Both lookups assume a "revision" object holding "Commit Hash" and "Number"; if
            // either is missing the indexer returns null and the call throws.
            if (driveVersion[0] == '1') json = m1000Database.Value;
            else json = hpv1000Database.Value;

            hash = json["revision"]["Commit Hash"].Value<string>();
            number = json["revision"]["Number"].Value<string>();


        }


        /// <summary>
        /// parxFileVersion stays null unless given, and null turns off the old-name mapping in
        /// getStandardNameFromParamText.
        /// </summary>
        public JaltadexM1000JsonIterator(string driveVersion, int? parxFileVersion = null) {
            this.parxFileVersion = parxFileVersion;
            this.driveVersion = driveVersion;

            if (driveVersion[0] == '1') //first digit of the version string determines whether it is a M1000 or HPV drive
                parameterData = m1000Database.Value;
            else
                parameterData = hpv1000Database.Value;

            // Top-level segments are matched by exact name. A segment that is absent leaves its
            // field null, and later calls that use it then throw NullReferenceException.
            foreach (JProperty jProperty in parameterData.Children<JProperty>()) { //set fields from json file
                switch (jProperty.Name) {
                    case "parameters":
                        parameters = (JObject)jProperty.First;
                        break;
                    case "control mode map":
                        controlModes = (JObject)jProperty.First;
                        break;
                    case "scrollText":
                        scrollText = (JObject)jProperty.First;
                        break;
                    case "firmware map":
                        firmwareMap = (JObject)jProperty.First;
                        break;
                    default:
                        Console.WriteLine("Unknown json segment found: " + jProperty.Name);
                        break;
                }
            }

            // This must run after "parameters" is assigned, because it reads parameters.First.
            resetParams(); //sets the first submenu/param

            // An unmapped drive version has a null entry, and the firmware-version checks then
            // fail on the (int) cast. getDriveVersionLookup is meant to handle that case.
            if (firmwareMap[driveVersion] == null)
                getDriveVersionLookup(driveVersion, firmwareMap);

        }

        private JObject parameterData;
        private JObject parameters;
        private JObject controlModes;
        private JObject scrollText;
        private JObject firmwareMap;

        private JProperty currentSubmenu;
        private JObject currentParam;
        private JObject currentTextFeild;

        private int? parxFileVersion = null;


        /// <summary>
        /// Searches the json file for the register # of parameter o1-26
        /// </summary>
        /// <returns>Register Number</returns>
        /// <exception cref="System.FormatException">Internal JSON database is corrupt</exception>
        private int contractMtrSpdReg = -1;
        /// <summary>
        /// The register is looked up once and cached; -1 marks "not yet found".
        /// </summary>
        public int getContractMtrSpd() {
            if (contractMtrSpdReg >= 0)
                return contractMtrSpdReg;
            
            // The menu is passed first here, which selects the (menu, name) overload rather than
            // the (name, JProperty) one.
            var par = getParameterForNameInMenu("A1", "o1-26");
            if (par != null) {
                contractMtrSpdReg = par["regNum"].Value<int>();
                return contractMtrSpdReg;
            }
            else
                throw new FormatException("JSON file database is corrupt, unable to find register number for contract mtr speed");
        }


        /// <summary>
        /// Searches the json file for the register # of parameter o1-25
        /// </summary>
        /// <returns>Register Number</returns>
        /// <exception cref="System.FormatException">Internal JSON database is corrupt</exception>
        private int contractCarSpdReg = -1;
        public int getContractCarSpd() {
            if (contractCarSpdReg >= 0)
                return contractCarSpdReg;
            
            var par = getParameterForNameInMenu("A1", "o1-25");
            if (par != null) { 
                contractCarSpdReg = par["regNum"].Value<int>();
                return contractCarSpdReg;
            }
            else
                throw new FormatException("JSON file database is corrupt, unable to find register number for contract car speed");
        }

        /// <summary>
        /// Searches the json file for the register # of parameter o1-03 which is display units
        /// </summary>
        /// <returns>Register Number</returns>
        /// <exception cref="System.FormatException">Internal JSON database is corrupt</exception>
        private int unitReg = -1;
        public override int getUnit() {
            if (unitReg >= 0)
                return unitReg;
            
            // Display units are looked up in submenu U3. setSttToUnits uses the same path, so the
            // two stay consistent.
            var par = getParameterForNameInMenu("U3", "o1-03");
            if (par != null) {
                unitReg = par["regNum"].Value<int>();
                return unitReg;
            }
            else
                throw new FormatException("JSON file database is corrupt, unable to find register number for units");
        }


        /// <summary>
        /// Sets the current STT textfeild to match paramter o1-03 (Display Units)
        /// </summary>
        public override void setSttToUnits() {
            // This throws NullReferenceException if o1-03 is missing from U3, unlike getUnit,
            // which throws FormatException.
            currentTextFeild = (JObject)scrollText[getParameterForNameInMenu("U3", "o1-03")["scrollText"].Value<string>()].First;
        }



        /// <summary>
        /// Searches the json file for the register # of parameter A1-02 which is control method
        /// </summary>
        /// <returns>Register Number</returns>
        /// <exception cref="System.FormatException">Internal JSON database is corrupt</exception>
        private int controlReg = -1;
        /// <summary>
        /// controlReg is checked but never assigned, so each call searches again.
        /// </summary>
        public override int getControl() {
            if (controlReg >= 0)
                return controlReg;
            

            // No name in this switch is "A1-02", so this reaches the generic search. It does not
            // recurse back into getControl.
            if (getRegisterForName("A1-02", out var val,-1,-1)) {
                return val;
            }

            else
                throw new FormatException("JSON file database is corrupt, unable to find register number for control method");
        }


        /// <summary>
        /// Sets the current STT textfeild to match paramter A1-02 (Control Method)
        /// </summary>
        public override void setSttToControl() {
            // The text table is looked up through submenu U8, while getControl searches every menu
            // for its register.
            currentTextFeild = (JObject)scrollText[getParameterForNameInMenu("U8", "A1-02")["scrollText"].Value<string>()].First;
        }
        /// <summary>
        /// Searches the json file for int val of a parameter
        /// </summary>
        /// <param name="name">ie: A1-02 (Control Method), o1-03 (Display Units)", etc</param>
        /// <returns>int val</returns>
        /// <exception cref="System.FormatException">Internal JSON database is corrupt</exception>
        public override int? this[string name] {
            get
            {
                // This returns null instead of throwing, except that the named cases inside still
                // throw FormatException when the table is corrupt.
                if (getRegisterForName(name, out int val,-1,-1))
                    return val;
                else
                    return null;
            }
        }

        /// <summary>
        /// WARNING: Returns the first occurance of that parameter.
        /// Parameters in the menus A1,A2,A3 and so on may reference the same parameter number.
        /// </summary>
        /// <returns>Parameter register number</returns>
        /// <exception cref="System.FormatException">Internal JSON database is corrupt</exception>
        public override int getRegisterForName(string name) {
            if (getRegisterForName(name, out var val,-1,-1)) {
                return val;
            }

            else
                throw new FormatException("JSON file database is either corrupt, or given parameter name is invalid. unable to find register number for " + name);
        }

        /// <summary>
        /// WARNING: A proper context should be supplied to avoid returning the first occurance of that parameter.
        /// Specifies the menu and submenu are required since the parameters A1,A2,A3 and so on may reference the same parameter number.
        /// </summary>
        /// <param name="menuNumber">ie: 1 for A1, A3, etc</param>
        /// <param name="submenuNumber">ie: 1 for o1, 3 for t1, 2-15, etc</param>
        /// <returns>Parameter register number</returns>
        public override bool getRegisterForName(string name, out int registerNumber, int menuNumber = -1, int submenuNumber = -1) {
            // These four friendly names map to fixed registers. A menu or submenu argument is
            // ignored for them.
            if (name != null) {
                switch (name) {
                    case "Control Method":
                        registerNumber = getControl();
                        return true;
                    case "Display Units":
                        registerNumber = getUnit();
                        return true;
                    case "Contract Car Spd":
                        registerNumber = getContractCarSpd();
                        return true;
                    case "Contract Mtr Spd":
                        registerNumber = getContractMtrSpd();
                        return true;
                    default:
                        break;
                }
            }

            else {
                registerNumber = -1;
                return false;
            }
            

           
            // A scoped search only happens when both numbers are given and map to IDs. If either
            // ID is null, the search falls back to the first match across all menus.
            if (menuNumber != -1 && submenuNumber!= -1) {
                // getMenuStringId returns "A0" or "C0" here, and it is used only as a non-null
                // check. The submenu ID is what selects the table.
                string menu = getMenuStringId(menuNumber);
                string subMenu = getSubMenuStringID(menuNumber, submenuNumber);
                if (menu != null && subMenu != null)
                    return getRegisterForNameAndMenu(name, out registerNumber, menu, subMenu);
            }

            // Menus are searched in table order, so a name shared by several menus resolves to the
            // first one.
            JObject par = getParameterForName(name);
            if (par != null) {
                registerNumber = par["regNum"].Value<int>();
                return true;
            }

            registerNumber = -1;
            return false;
        }


        /// <summary>
        /// Will search for the given parameter name.
        /// </summary>
        /// <param name="name">ie: o1-01, U3-01, etc</param>
        /// <returns>Json object containing param</returns>
        private JObject getParameterForName(string name) {
            /* This is the new streamlined way of doing this*/
            /* in this case name is the string that comes after the indexCode */
            foreach (JProperty menus in parameters.Children<JProperty>()) {
                JObject par = getParameterForNameInMenu(name, menus);
                if (par != null)
                    return par;
            
            }

            return null;
        }

        /// <summary>
        /// This will search for given paramName in the given menu
        /// </summary>
        /// <param name="menu">
        /// A1 - A4
        /// C1 - C4
        /// t1
        /// etc
        /// </param>
        /// <param name="name">ie: o1-01, U3-01, etc</param>
        /// <returns>Json object containing param</returns>
        private JObject getParameterForNameInMenu(string menu, string name) {
            JProperty par = parameters.Property(menu);

            return getParameterForNameInMenu(name, par);
        }

        /// <summary>
        /// This will search for given paramName in the given menu
        /// </summary>
        /// <param name="name">ie: o1-01, U3-01, etc</param>
        /// <returns>Json object containing param</returns>
        private JObject getParameterForNameInMenu(string name, JProperty menu) {

            // The name is compared ignoring case. A parameter without "indexCode" throws here, and
            // so does a menu property that is null.
            foreach (JObject par in menu.First.Children<JObject>())
            {
                if (par.GetValue("indexCode").Value<string>().Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return par;
                }

            }

            return null; //not found
        }

        private HashSet<string> NameChangesFor48 = new HashSet<string>()
        {
            "Accel Rate",
            "Decel Rate",
            "Accel Jerk",
            "Decel Jerk"
        };

        /// <summary>
        /// Searches the json file for the int register val of a parameter. This is faster than the "this[]" method.
        /// </summary>
        /// <param name="name">ie: o1-01, U3-01, A1-02</param>
        /// <param name="registerNumber">(out) val of parameter</param>
        /// <param name="menu">
        /// A1 - A4
        /// C1 - C4
        /// t1
        /// etc
        /// </param>
        /// <param name="subMenu">ie: o1, t1, etc</param>
        /// <returns>
        /// True if exists, or false if does not exists.
        /// If false, then the underling reference should be null
        /// </returns>
        private bool getRegisterForNameAndMenu(string name, out int registerNumber, string menu, string subMenu) {
            // Only the submenu key is used. If it is missing from the table, menuToken is null and
            // the loop throws.
            JToken menuToken = parameters[subMenu];
            JObject par = null;

            foreach (JObject parameter in menuToken.Children<JObject>()) {
                // This comparison is case-sensitive, unlike getParameterForNameInMenu.
                if (parameter["indexCode"].Value<string>().Equals(name))
                {
                    par = parameter;
                    break;
                }
            }
            if (par != null)
            {
                registerNumber = par["regNum"].Value<int>();

                return true;
            }
            
            else { 
                registerNumber = -1;
                return false;
            }

        }


        /// <summary>
        /// Gets the text of the STT feild(parameter short name)
        /// </summary>
        /// <returns>Text</returns>
        public override string getCurrentSTTText() {
            return currentTextFeild["text"].Value<string>();
        }

        /// <summary>
        /// Gets the int val of the STT feild(parameter short name)
        /// </summary>
        /// <returns>int val</returns>
        public override int getCurrentSTTValue() {
            return currentTextFeild["value"].Value<int>();
        }

        /// <summary>
        /// Returns 0 as this firmware does not contain ItemNums. Instead use getStandardName().
        /// </summary>
        /// <returns>0</returns>
        public override int getItemNo() {
            //Jaltadex firmware does not contain itemnums
            return 0;
        }

        /// <summary>
        /// Gets the string id of the menu
        /// </summary>
        /// <param name="menuNo">only leave blank to get current selected menu</param>
        /// <returns>ie: A0, d0, etc</returns>
        public override string getMenuStringId(int menuNo = -1) {
            switch (menuNo) {
                case 1:
                    return "A0";

                case 2:
                    return "C0";

                case 3:
                    return "U0";

                case -1:
                    //backwards compatible with old getMenuNo()
                    return currentSubmenu.Name[0] + "0";
            }

            return null;
        }

        /// <summary>
        /// Converts the given menu text to its corresponding menu number
        /// </summary>
        /// <returns>Menu number</returns>
        public override int getMenuNo(string menuName = null) {
            // With no argument, this uses the current submenu the same way getMenuStringId(-1)
            // does. Any menu other than A, C or U returns -1.
            switch (menuName ?? currentSubmenu.Name[0] + "0") { //Backwards compatible with the current getMenuNo() method
                case "A0":
                    return 1;
                case "C0":
                    return 2;
                case "U0":
                    return 3;

            }

            return -1;
        }

        /// <summary>
        /// Gets the current parameter's register num
        /// </summary>
        /// <returns>int val of register</returns>
        public override int getParamRegNum() {
            return currentParam["regNum"].Value<int>();

        }

        /// <summary>
        /// Gets the current parameter's standard name
        /// </summary>
        /// <returns>String (ie: "Hydro", "Soft Start Enable", etc)</returns>
        public override string getStandardName() {
            return currentParam["indexCode"].Value<string>();
        }

        /// <summary>
        /// Gets the current parameter's display name
        /// </summary>
        /// <returns>ie: o3-01, U1-23, etc (display names been shortened for keypad)</returns>
        public override string getParamText() {
            return currentParam["displayText"].Value<string>();
        }

        /// <summary>
        /// Searches all parameters for given standard name
        /// </summary>
        /// <param name="standardName">Text to search for - ie: "Hydro", "Soft Start Enable", etc</param>
        /// <returns>The display name of the parameter (ie: o3-01, U1-23, etc). Returns null if NOT found</returns>
        public override string getParamTextFromStandardName(string standardName) {

            foreach (JProperty submenu in parameters.Children<JProperty>()) //for each submenu
                foreach (JProperty parameter in submenu.First.Children<JProperty>()) { //for each parameter
                    // Each entry under a submenu is indexed by standardName. The first entry that
                    // has a child with that key wins.
                    JToken val = parameter.First[standardName];
                    if (val != null)
                        return val["displayText"].Value<string>();
                }

            return null;
        }

        /// <summary>
        /// This function is for backwards compatibility in the event that vendors provide a parx file for old firmware versions.
        /// </summary>
        /// <param name="value">Standard name of the given parameter</param>
        /// <param name="setItem"></param>
        /// <returns>True if the value contains a version specific parameter</returns>
        private bool setContainsPartOfValue(string value, out string setItem)
        {
            // Matching is by substring, and the set is iterated in an order that is not defined. A
            // text containing several of these names could match any one of them.
            foreach (var item in NameChangesFor48)
            {
                if (value.Contains(item))
                {
                    setItem = item;
                    return true;
                    
                }
            }

            setItem = null;
            return false;
        }

        /// <summary>
        /// Searches all parameters in the given menu/submenu for the given displayText (ie: o3-01, U1-23, etc)
        /// </summary>
        /// <param name="paramText">ie: o1-02, d3-15, etc</param>
        /// <param name="menu">String id of menu: A1, d3, t1, U8, etc</param>
        /// <param name="subMenu">For the menu U0 subMenu is required due to the follow exception ie: o1, U1, etc</param>
        /// <returns>Standard name of the parameter. Returns null if NOT found</returns>
        public override string getStandardNameFromParamText(string paramText, string menu, string subMenu) {
            if (parxFileVersion != null)
            {
                //convert to old standard name if -> component of paramText is in out dictonary and the given parxFileVersion is lower than the
                //required version
                string setName;

                // Old parx files (below version 48) number these parameters from 1 lower. For
                // example, "Accel Rate 2" becomes "Accel Rate 1".
                if (parxFileVersion < 48 && setContainsPartOfValue(paramText, out setName))
                {
                    
                    // Only the last single digit is captured. "Accel Rate 12" yields 2, giving
                    // "Accel Rate 1".
                    Regex r = new Regex(@"^.*(\d)$");
                    //match last digit
                    var m = r.Match(paramText);
                    if (m.Success)
                    {
                        int digit;
                        int.TryParse(m.Groups[1].Value, out digit);
                        //subtract one as the older standard starts at 1
                        paramText = string.Format("{0} {1}", setName, digit - 1);
                    }
                }
            }


            // For U0 the submenu argument is ignored and the first submenu under U0 is scanned.
            // Other menus are indexed by menu and then submenu.
            foreach (JProperty parameter in menu == "U0" ? parameters[menu].First.First : parameters[menu][subMenu]) //for each parameter
                if ((string)parameter["displayText"] == paramText)
                    return parameter.Name;

            return null;
        }

        /// <summary>
        /// Gets the string is for the given submenu. If both parameters are unspecified it will return the current submenu's id. If a parameter is 
        /// unspecified it will pull the other from the current submenu/menu
        /// </summary>
        /// <param name="menuNo">
        /// 1 for A1/A2/A3... menu
        /// 2 for C1/C2...menu
        /// </param>
        /// <param name="submenuNo">
        /// 1-5 depending on which submenu is selected (eg: A1,A2,A3,etc)
        /// </param>
        /// <returns>id of submenu (ie: o1, U1, d2, etc)</returns>
        public override string getSubMenuStringID(int menuNo = -1, int submenuNo = -1) {
            if (menuNo == -1 || submenuNo == -1)
                return currentSubmenu.Name;
            else {
                
                // Submenu numbers 0 to 4 map to IDs 1 to 5. For example, submenuNo 2 with menuNo 1
                // gives "A3".
                if (submenuNo > 4 || submenuNo < 0)
                    return null;
                else

                    switch (menuNo) {
                        case 1:
                            return string.Format("A{0}",submenuNo + 1);
                        case 2:
                            return string.Format("C{0}",submenuNo + 1);
                    }
            }

            return null;
        }

        /// <summary>
        /// Gets the submenu # for the current submenu (ie: A2 would return 1, A1 would return 0,A5 returns 4, etc)
        /// </summary>
        /// <returns>int val corresponding to submenu</returns>
        public override int getSubMenuNo() {
            switch (currentSubmenu.Name) {
                case "A1":
                case "C1":
                    return 0;

                case "A2":
                case "C2":
                    return 1;

                case "A3":
                case "C3":
                    return 2;

                case "A4":
                case "C4":
                    return 3;

                case "A5":
                case "C5":
                    return 4;
            }

            return -1; // didn't find submenu
        }

        /// <summary>
        /// Checks of the current parameter has a next param in the submenu, if not check to see if the current submenu has a submenu
        /// </summary>
        /// <returns></returns>
        public override bool hasNext() {
            // This is true while another submenu exists, even if that submenu is empty.
            return (currentParam.Next != null) || (currentSubmenu.Next != null);
        }

        /// <summary>
        /// Checks if currently selected param is in a valid menu
        /// 
        /// These include A and C parameters, and 4 specific U1 parameters (SW No. (Flash), SW No. (ROM), and Drive Firm Ver
        /// </summary>
        /// <returns>True if in valid menu or valid parameter</returns>
        public override bool isInValidMenu() {
            // Only submenus starting with A or C, plus U3, U6, U7 and U8, count. Three display
            // texts are excluded even inside those submenus.
            return ((currentSubmenu.Name[0] == 'A' || currentSubmenu.Name[0] == 'C' || currentSubmenu.Name == "U8" || currentSubmenu.Name == "U3" ||
                    currentSubmenu.Name == "U6" || currentSubmenu.Name == "U7") //U8 (tuning menu), U3(FaultHistory), U6/7 (read only) has editable parameters
                    && (getParamText() != "SW No. (Flash)" && getParamText() != "SW No. (ROM)" && getParamText() != "Drive Firm Ver")); // exclude these specific parameters
        }

        /// <summary>
        /// Checks if the currently selected STT item is valid in the given control mode.
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public override bool isSttValidControlMode(ControlMode mode) {
            switch (mode) {
                case ControlMode.Vf:
                    // The controlMode field is a bitmask. The item is valid when it shares any bit
                    // with the mode's mask from the control mode map.
                    return ((int)currentTextFeild["controlMode"] & (int)controlModes["vhz"]) != 0;

                case ControlMode.OLV:
                    return ((int)currentTextFeild["controlMode"] & (int)controlModes["olv"]) != 0;

                case ControlMode.CLV:
                    return ((int)currentTextFeild["controlMode"] & (int)controlModes["clv"]) != 0;

                case ControlMode.PM:
                    return ((int)currentTextFeild["controlMode"] & (int)controlModes["pm"]) != 0;
            }

            return false;
        }

        /// <summary>
        /// Checks if the currently selected STT item is valid in the given firmware map
        /// </summary>
        /// <returns></returns>
        public override bool isSttValidFirmwareVersion() {
            // The firmwareVersion field is a bitmask tested against this drive version's mask. The
            // cast throws if the drive version is not in the map.
            if (((int)currentTextFeild["firmwareVersion"] & (int)firmwareMap[this.driveVersion]) != 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Checks if the currently selected parameter is a text field
        /// </summary>
        /// <returns></returns>
        public override bool isText() {
            return ((string)currentParam["scrollText"]) != "NONE";
        }

        /// <summary>
        /// Checks if the currently selected parameter is valid in the given firmware map
        /// </summary>
        /// <returns></returns>
        public override bool isValidFirmwareVersion() {
            if (((int)currentParam["firmwareVersion"] & (int)firmwareMap[this.driveVersion]) != 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Checks if the currently selected parameter is valid in the given control mode.
        /// </summary>
        /// <param name="mode"></param>
        /// <returns></returns>
        public override bool isValidControlMode(ControlMode mode) {
            switch (mode) {
                case ControlMode.Vf:
                    return ((int)currentParam["controlMode"] & (int)controlModes["vhz"]) != 0;

                case ControlMode.OLV:
                    return ((int)currentParam["controlMode"] & (int)controlModes["olv"]) != 0;

                case ControlMode.CLV:
                    return ((int)currentParam["controlMode"] & (int)controlModes["clv"]) != 0;

                case ControlMode.PM:
                    return ((int)currentParam["controlMode"] & (int)controlModes["pm"]) != 0;
            }

            return false;
        }

        /// <summary>
        /// Checks if currently selected STT param has a next STT param
        /// </summary>
        /// <returns></returns>
        public override bool listHasNext() {
            return (currentTextFeild.Next != null);
        }

        /// <summary>
        /// Checks if currently selected param has a next param. If so it will change the current selected param to the next param, otherwise it will
        /// stay the same
        /// </summary>
        public override void nextParam() {
            // Moving past the last param of the last submenu leaves both currentParam and
            // currentSubmenu null. Later calls then throw.
            currentParam = (JObject)currentParam.Next;
            if (currentParam == null) {
                currentSubmenu = (JProperty)currentSubmenu.Next;
                if (currentSubmenu == null)
                    return;
                currentParam = (JObject)currentSubmenu.First.First;
            }
        }

        /// <summary>
        /// Checks if currently selected param has a previous param. If so it will change the current selected param to the previous param, otherwise it will
        /// stay the same
        /// </summary>
        public override void prevParam() {
            // When stepping back into the previous submenu, this lands on that submenu's last
            // param.
            currentParam = (JObject)currentParam.Previous;
            if (currentParam == null) {
                currentSubmenu = (JProperty)currentSubmenu.Previous;
                if (currentSubmenu == null)
                    return;
                currentParam = (JObject)currentSubmenu.First.Last;
            }
        }

        /// <summary>
        /// Resets the current param to the beginning
        /// </summary>
        public override void resetParams() {
            currentSubmenu = (JProperty)parameters.First;
            currentParam = (JObject)currentSubmenu.First.First;
        }

        /// <summary>
        /// Sets the current STT table to match the scrollText of the current param
        /// </summary>
        public override void setSTTTable() {
            currentTextFeild = (JObject)scrollText[currentParam["scrollText"].Value<string>()].First;
        }

        /// <summary>
        /// Moves to the next STT item
        /// </summary>
        public override void sttNext() {
            // Past the last item this becomes null. Call listHasNext first.
            currentTextFeild = (JObject)currentTextFeild.Next;
        }

        /// <summary>
        /// Returns Total parameters in all menus and submenus
        /// </summary>
        public override int getParamCount()
        {
            var total = 0;
            // Each submenu entry's children are counted, so this gives the number of parameters
            // across every submenu.
            foreach (JProperty op in parameters.Children<JProperty>() )
                foreach (JProperty parameter in op.First.Children<JProperty>() )
                    total += parameter.First.Count(); //getting total count for each submenu

            return total;
        }
    }
}
