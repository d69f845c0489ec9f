/*
 * Static helpers for parameter files: reading an optional ignore list beside the assembly, finding
 * items by name, choosing a unit selection from a drive's units item, and building a typed diff
 * for two items of the same kind. A JSON alias map, copied from an embedded resource when the user
 * file is missing, assigns each name an id string; names sharing an id are aliases. LoadAliasMap
 * must run before Find on an Hpv900S2 drive, or before AddAlias or SaveAliasMap, since those reach
 * the map without a null check. AddAlias takes its ids from a counter that LoadAliasMap sets.
 */
using System;
using System.Collections.Generic;
using ParLib.Drives;
using ParLib.Items;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using System.Text.RegularExpressions;
using ParLib.Compare.Results;

namespace ParLib
{
    public static class ParUtilities
    {
        /// <summary>
        /// Name-to-id map, compared case-insensitively under the current culture; null until
        /// LoadAliasMap runs.
        /// </summary>
        static Dictionary<string, string> _aliasMap = null;
        /// <summary>
        /// Manifest resource name copied to the user file when that file does not exist.
        /// </summary>
        const string EmbededAliasMapFile = "ParLib.Aliases.json";

        /// <summary>
        /// The Conditional attribute removes calls to this method unless DEBUG is defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        static void DumpFileDirectoryList(string path)
        {
            // Strips a leading "file:" and the backslashes after it, so the path can go to
            // Directory.GetFiles.
            var x = new System.Text.RegularExpressions.Regex("^file:\\\\+");
            path = x.Replace(path, string.Empty);

            Console.WriteLine("Ignore list file not found. Files in directory: ");
            foreach (var file in Directory.GetFiles(path))
                Console.WriteLine(file);
        }

        /// <summary>
        /// Reads a file that contains descriptions and parameter numbers.
        /// </summary>
        public static Dictionary<string, int?> IgnoreParameterRanges
        {
            // Re-reads the file on every access; returns null when the file is absent, so callers
            // can tell a missing file from an empty one.
            get
            {
                var ret = new Dictionary<string, int?>();
                string assemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase);
                var urlFixer = new System.Text.RegularExpressions.Regex("^file:\\\\+");
                // The directory taken from CodeBase keeps its "file:" prefix, which this regex
                // removes before File.Exists.
                string fileName = urlFixer.Replace(Path.Combine(assemblyFolder, "ignore_parameter_range.txt"), string.Empty);

                if (!File.Exists(fileName))
                {
                    return null;
                }

                using (StreamReader reader = new StreamReader(fileName))
                {
                    // Expects a quoted description, optionally followed by digits, '|' or '-'.
                    // "'Motor Speed' 12" gives "motor speed" → 12, while "'Motor Speed' 10-20"
                    // matches but fails int.TryParse, so its value is null.
                    var regex = new Regex(@"^\s*'(.*)'\s*([\d|\-]+)?\s*$");
                    var line = reader.ReadLine();
                    while (line != null)
                    {
                        // Only a '#' in the first column marks a comment; empty lines are skipped.
                        if (0 < line.Length && line[0] != '#')
                        {
                            var match = regex.Match(line);
                            if (match.Success)
                            {
                                // Keys are trimmed and lower-cased, so lookups must lower-case
                                // too; a repeated description overwrites the earlier entry.
                                string desc = match.Groups[1].Value.Trim().ToLower();
                                int? paramRange = null;
                                int range;
                                if (match.Groups[2].Success && int.TryParse(match.Groups[2].Value, out range))
                                    paramRange = range;
                                ret[desc] = paramRange;
                            }
                        }

                        line = reader.ReadLine();
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// On IsIxbeza drives, "Display Units" values 0 to 8 map to units. On other drives, "Units
        /// Selection" yields Metric or English. Any missing item, other item type or unmapped value
        /// returns defaultUnit.
        /// </summary>
        public static UnitSelection FindUnitSelect(ParxFile parx, UnitSelection defaultUnit = UnitSelection.NONE)
        {
            if (parx.Drive.IsIxbeza)
            {
                var item = Find("Display Units",parx);
                if (item != null && item is M1000ListParItem) {
                    switch ((item as M1000ListParItem) .Value) {
                        case 0:
                            return UnitSelection.Hz;
                        case 1:
                            return UnitSelection._0001;
                        case 2:
                            return UnitSelection.RPM;
                        case 3:
                            return UnitSelection.UserUnits;
                        case 4:
                            return UnitSelection.MPS;
                        case 5:
                            return UnitSelection.MPS_MPS2;
                        case 6:
                            return UnitSelection.FPM_FTPS2;
                        case 7:
                            return UnitSelection.ContractMPS;
                        case 8:
                            return UnitSelection.ContractFPM;
                    }
                }
            }
            else
            {
                var item = Find("Units Selection", parx);
                if (item != null)
                {
                    var lst = item as ListParItem;
                    if (lst != null)
                    {
                        // The loop only confirms that the value is one of the listed positions: 1
                        // gives Metric and any other listed value gives English, while an unlisted
                        // value falls through to defaultUnit.
                        foreach (var option in lst.Positions)
                        {
                            if (option.Value == lst.Value)
                                return (option.Value == 1) ? UnitSelection.Metric : UnitSelection.English;
                        }
                    }
                }
            }

            return defaultUnit;
        }

        /// <summary>
        /// Returns null for null input or when nothing matches; the first matching item wins.
        /// </summary>
        public static ParItem Find(string name, ParxFile parx)
        {
            if (name == null || parx == null || parx.Items == null)
                return null;

            if (parx.Drive is Hpv900S2)
            {
                // On Hpv900S2 drives, names match by alias id, so "Speed" finds an item named by
                // any alias of it; a name missing from the map finds nothing.
                string paramId = GetParamID(name);

                if (paramId != null)
                {
                    foreach(var x in parx.Items)
                    {
                        string xid = GetParamID(x.Name);
                        if (xid != null && paramId == xid)
                            return x;
                    }
                }
            }
            else
            {
                foreach (var x in parx.Items)
                {
                    // Other drives compare trimmed names ordinally, ignoring case.
                    if (x.Name.Trim().Equals(name.Trim(), StringComparison.OrdinalIgnoreCase))
                        return x;
                }
            }

            return null;
        }

        /// <summary>
        /// Checks each pair of types in turn and builds the first result whose types both items
        /// have; mixed or unlisted types give null.
        /// </summary>
        public static DiffResult Diff(ParItem left, ParItem right)
        {
            if (left is NumericParItem && right is NumericParItem)
                return new NumericResult(left as NumericParItem, right as NumericParItem);

            if (left is ListParItem && right is ListParItem)
                return new ListResult(left as ListParItem, right as ListParItem, false);

            if (left is LogicParItem && right is LogicParItem)
                return new LogicResult(left as LogicParItem, right as LogicParItem);

            if (left is LogicConfParItem && right is LogicConfParItem)
                return new LogicConfResult(left as LogicConfParItem, right as LogicConfParItem);

            if (left is LogicFuncParItem && right is LogicFuncParItem)
                return new LogicFuncResult(left as LogicFuncParItem, right as LogicFuncParItem);

            return null;
        }

        /// <summary>
        /// Keeps only LogicFuncParItem entries, in the order of the input.
        /// </summary>
        public static List<LogicFuncParItem> CollectLogicFuncParItems(ICollection<ParItem> list)
        {
            var lfList = new List<LogicFuncParItem>();

            foreach(var item in list)
            {
                if (item is LogicFuncParItem)
                    lfList.Add((LogicFuncParItem)item);
            }

            return lfList;
        }

        /// <summary>
        /// Set by LoadAliasMap to the number of id lists read, then raised by GenerateNewId;
        /// SaveAliasMap sizes its array as this plus one.
        /// </summary>
        static int LargestValueInAliasMap = -1;

        public static void LoadAliasMap()
        {
            // When a name appears in two lists, the later list's id wins.
            _aliasMap = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
    
            MakeAliasFileIfNotExists();

            // The map is read from the user's file, made from the embedded resource when missing;
            // the file is read whole and closed, so the recovery below can delete it.
            using (var parStream = new MemoryStream(File.ReadAllBytes(aliasMapFile)))
            using (var sr = new StreamReader(parStream))
            {
                var ser = new JsonSerializer();
                try
                {
                    // [["A","B"],["C"]] gives A→"0", B→"0", C→"1" and sets the counter to 2.
                    var li = (List<List<string>>)ser.Deserialize(sr, typeof(List<List<string>>));

                    int pos;
                    for (pos = 0; pos < li.Count; pos++)
                    {
                        // SaveAliasMap writes null for an id no name holds.
                        foreach (var x in li[pos] ?? new List<string>())
                        {
                            _aliasMap[x] = $@"{pos}";
                        }
                    }

                    LargestValueInAliasMap = pos;
                }
                catch (JsonSerializationException)
                {
                    //file is break
                    File.Delete(aliasMapFile);
                    MakeAliasFileIfNotExists();
                    // Recovery deletes the user file and reloads from a fresh copy of the embedded
                    // resource, so a resource that keeps failing to parse would recurse without end.
                    LoadAliasMap();
                }
            }
        }
        /// <summary>
        /// Expanded once, when the type is initialized.
        /// </summary>
        static readonly string aliasMapFile = Environment.ExpandEnvironmentVariables("%LOCALAPPDATA%/jaltadex/zalrorel/s2aliasMap");

        /// <summary>
        /// Inverts the map into an array indexed by id and overwrites the file. With A→0, B→0, C→1
        /// and counter 2, it writes [["A","B"],["C"],null].
        /// </summary>
        public static void SaveAliasMap()
        {

            List<string>[] ret = new List<string>[LargestValueInAliasMap + 1];
            foreach (var x in _aliasMap)
            {
                int pos = int.Parse(x.Value);
                if (ret[pos] == null)
                    ret[pos] = new List<string>() { x.Key };
                else
                    ret[pos].Add(x.Key);
            }

            using (var file = File.Create(aliasMapFile))
            using (var sr = new StreamWriter(file))
            {
                var ser = new JsonSerializer();
                ser.Serialize(sr, ret);
            }
        }

        /// <summary>
        /// Creating the directory is harmless when it exists; an existing file is never replaced.
        /// </summary>
        static void MakeAliasFileIfNotExists()
        {
            FileInfo fileinfo = new FileInfo(aliasMapFile);
            fileinfo.Directory.Create();

            if (!File.Exists(aliasMapFile))
            {
                using (var file = File.Create(aliasMapFile))
                using(var parStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(EmbededAliasMapFile))
                {
                    parStream.CopyTo(file);
                }
            }
        }

        /// <summary>
        /// False before loading; a prefix such as "A123 " is stripped first, so "A123 Speed" is
        /// looked up as "Speed". Unlike GetParamID, the name is not trimmed here.
        /// </summary>
        public static bool IsAlias(string name)
        {
            if (_aliasMap == null)
                return false;

            if (IsAlphanumericParameter(name))
                name = name.Substring(5);

            if (_aliasMap.ContainsKey(name))
                return true;

            return false;

        }

        /// <summary>
        /// Returns every name with the same id, the given name included; empty when the map is not
        /// loaded or the name is unknown.
        /// </summary>
        public static List<string> GetAliases(string name)
        {
            var ret = new List<string>();
            if (_aliasMap == null)
                return ret;

            if (IsAlphanumericParameter(name))
                name = name.Substring(5);

            string paramId = GetParamID(name);

            foreach (var kvp in _aliasMap)
                if (paramId == kvp.Value)
                    ret.Add(kvp.Key);

            return ret;
        }

        /// <summary>
        /// The raw item name gets a fresh id, forming its own alias group. GenerateNewId runs
        /// before the check, so the counter advances even when the name is already mapped.
        /// </summary>
        public static void AddAlias(ParItem item)
        {
            string desc = item.Name;

            string newid = GenerateNewId();
            if (!_aliasMap.ContainsKey(desc))
            {
                _aliasMap.Add(desc, newid);
            }
        }

        static string GenerateNewId()
        {
            // After loading two lists the counter is 2, so the first new id is "3".
            return $"{++LargestValueInAliasMap}";
        }

        static string GetParamID(string name)
        {
            // Trimming applies only when there is no prefix; with a prefix, the untrimmed name is
            // cut after its fifth character.
            string desc = name.Trim();

            if (IsAlphanumericParameter(name))
                desc = name.Substring(5);

            if (_aliasMap.ContainsKey(desc))
                return _aliasMap[desc];

            return null;
        }

        static bool ContainsId(string id)
        {
            if (_aliasMap.ContainsValue(id))
                return true;

            return false;
        }

        /// <summary>
        /// Needs a letter, three digits, a space and at least two more characters: "A123 XY"
        /// qualifies, "A123 X" does not.
        /// </summary>
        public static bool IsAlphanumericParameter(string param)
        {
            if (param.Length > 6
                && Char.IsLetter(param[0])
                && Char.IsDigit(param[1])
                && Char.IsDigit(param[2])
                && Char.IsDigit(param[3])
                && param[4] == ' '
                )
                return true;

            return false;
        }
    }
}
