/*
 * Builds the parameter menu tree for M1000 and HPV1000 drives. It makes a root titled from the
 * drive, with A0 Adjust, C0 Configure and U0 Utility groups; A0 and C0 each hold five numbered
 * sub-menus. It also makes two nodes outside Root: a "Standard Menu" of twelve single-letter
 * groups and a "Modified Parameters" node, both exposed through properties so a caller can show
 * them as extra roots. Every node comes from the base Build, so NodeCreated subscribers see each
 * one.
 */
using System;
using ZalroRel.ViewModels;
using ZalroRel.ViewModels.Items;
using ParLib;
using ParLib.Drives;
using ParLib.Items;

namespace ZalroRel.View.Builders
{
    public class M1000MenuBuilder : MenuBuilder
    {

        /// <summary>
        /// Null until BuildMenuStructure runs, and not a child of Root.
        /// </summary>
        public TreeNodeViewModel StandardMenu { get; protected set; }
        /// <summary>
        /// Created empty by BuildMenuStructure and never attached to Root or filled here.
        /// </summary>
        public TreeNodeViewModel ModifiedList { get; protected set; }

        /// <summary>
        /// Reads the Drive property, not the argument. For a drive of type M1000 named "X" with
        /// TreeDisplayVersion "2" this yields "M1000 X 2". With an empty version it yields "M1000
        /// X", and with no Drive it yields "M1000". The first word is the runtime type name, so an
        /// HPV1000 drive shows "HPV1000".
        /// </summary>
        protected override String GetRootNodeName(Drive drive)
        {
            string rootFormat = "{0}";
            string name = "M1000";
            string version = "";
            if (Drive != null)
            {
                if (String.IsNullOrEmpty(Drive.TreeDisplayVersion))
                {
                    rootFormat = "{0}";
                }
                else
                {
                    rootFormat = "{0} {1}";
                }
                name = String.Format("{0} {1}", Drive.GetType().Name, Drive.Name);
                version = Drive.TreeDisplayVersion;
            }

            return String.Format(rootFormat, name, version);
        }

        public override void BuildMenuStructure()
        {
            // Root must exist before the Drive setter can rename it on later drive changes.
            Root = Build(GetRootNodeName(Drive), "");

            TreeNodeViewModel standard = Build("Standard Menu", "");
            ModifiedList = Build("Modified Parameters", "");

            Root.IsExpanded = true;

            TreeNodeViewModel ga0 = Build("A0 Adjust", "A");
            TreeNodeViewModel gc0 = Build("C0 Configure", "C");
            TreeNodeViewModel gu0 = Build("U0 Utility", "U");

            TreeNodeViewModel A1 = Build("A1 Drive", "A1");
            TreeNodeViewModel A2 = Build("A2 S-Curves", "A2");
            TreeNodeViewModel A3 = Build("A3 MultiStep Ref", "A3");
            TreeNodeViewModel A4 = Build("A4 Power Convert", "A4");
            TreeNodeViewModel A5 = Build("A5 Motor", "A5");

            TreeNodeViewModel C1 = Build("C1 User Switches", "C1");
            TreeNodeViewModel C2 = Build("C2 Logic Inputs", "C2");
            TreeNodeViewModel C3 = Build("C3 Logic Outputs", "C3");
            TreeNodeViewModel C4 = Build("C4 Analog Output", "C4");
            TreeNodeViewModel C5 = Build("C5 Analog Input", "C5");

            //Shortcut menu
            TreeNodeViewModel A = Build("A", "A");
            TreeNodeViewModel b = Build("b", "b");
            TreeNodeViewModel C = Build("C", "C");
            TreeNodeViewModel d = Build("d", "d");
            TreeNodeViewModel E = Build("E", "E");
            TreeNodeViewModel F = Build("F", "F");
            TreeNodeViewModel H = Build("H", "H");
            TreeNodeViewModel L = Build("L", "L");
            TreeNodeViewModel n = Build("n", "n");
            TreeNodeViewModel o = Build("o", "o");
            TreeNodeViewModel P = Build("P", "P");
            TreeNodeViewModel S = Build("S", "S");
            
            //Set expanding defaults
            ga0.IsExpanded = true;
            gc0.IsExpanded = true;
            gu0.IsExpanded = true;

            //Standard menu
            Root.AddChild(ga0);
            // The order of these three AddChild calls, starting with ga0 just above, fixes the
            // one-based MenuNo used by PlaceInTree: 1 is A0 Adjust, 2 is C0 Configure and 3 is U0
            // Utility.
            Root.AddChild(gc0);
            Root.AddChild(gu0);

            StandardMenu = standard;

            // Sub-menu positions are the zero-based SubMenuNo values, so under MenuNo 1, SubMenuNo
            // 0 lands in A1 and 4 lands in A5.
            foreach (TreeNodeViewModel child in new TreeNodeViewModel[] { A1, A2, A3, A4, A5 })
                ga0.AddChild(child);

            foreach (TreeNodeViewModel child in new TreeNodeViewModel[] { C1, C2, C3, C4, C5 })
                gc0.AddChild(child);

            // These groups hang under the standard node, outside Root, so base PlaceInTree never
            // adds parameters to them.
            foreach (TreeNodeViewModel child in new TreeNodeViewModel[] { A, b, C, d, E, F, H, L, n, o, P, S })
                standard.AddChild(child);

        }

    }
}
