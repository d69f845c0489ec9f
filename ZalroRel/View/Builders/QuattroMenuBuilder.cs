/*
 * Builds the Quattro parameter tree: a root titled from the drive, with A0 Adjust, C0 Configure
 * and U0 Utility groups. A0 holds six sub-menus and C0 holds four. No extra roots are exposed, so
 * a caller shows Root alone.
 */
using ParLib.Drives;
using ZalroRel.ViewModels;

namespace ZalroRel.View.Builders
{
    public class QuattroMenuBuilder : MenuBuilder
    {
        public QuattroMenuBuilder()
        {
        }

        /// <summary>
        /// Reads the Drive property, not the argument, and puts the version in parentheses. A drive
        /// named "X" with version "1" gives "Quattro X (1)". An empty version gives "Quattro X",
        /// and no Drive gives "Quattro".
        /// </summary>
        protected override string GetRootNodeName(Drive drive)
        {
            string rootFormat = "{0}";
            string name = "Quattro";
            string version = "";

            if (Drive != null)
            {
                if (string.IsNullOrEmpty(Drive.TreeDisplayVersion))
                {
                    rootFormat = "{0}";
                }
                else
                {
                    rootFormat = "{0} ({1})";
                }
                name = "Quattro " + Drive.Name;
                version = Drive.TreeDisplayVersion;
            }

            return string.Format(rootFormat, name, version);
        }

        public override void BuildMenuStructure()
        {
            Root = Build(GetRootNodeName(Drive), "");
            
            Root.IsExpanded = true;

            TreeNodeViewModel A0 = Build("A0 Adjust", "A");
            TreeNodeViewModel C0 = Build("C0 Configure", "C");
            TreeNodeViewModel U0 = Build("U0 Utility", "U");

            TreeNodeViewModel A1 = Build("A1 Drive", "A1");
            TreeNodeViewModel A2 = Build("A2 S-Curves", "A2");
            TreeNodeViewModel A3 = Build("A3 MultiStep Ref", "A3");
            TreeNodeViewModel A4 = Build("A4 MS Pwr Convert", "A4");
            TreeNodeViewModel A5 = Build("A5 LS Pwr Convert", "A5");
            TreeNodeViewModel A6 = Build("A6 Motor", "A6");

            TreeNodeViewModel C1 = Build("C1 User Switches", "C1");
            TreeNodeViewModel C2 = Build("C2 Logic Inputs", "C2");
            TreeNodeViewModel C3 = Build("C3 Logic Outputs", "C3");
            TreeNodeViewModel C4 = Build("C4 Analog Output", "C4");

            A0.IsExpanded = true;
            C0.IsExpanded = true;
            U0.IsExpanded = true;
           
            // This order makes MenuNo 1 map to A0, 2 to C0 and 3 to U0. Valid SubMenuNo values are
            // 0 to 5 under A0 and 0 to 3 under C0, and base PlaceInTree drops items outside these
            // ranges. U0 gets no sub-menus because its items are added to it directly.
            Root.AddChild(A0);
            Root.AddChild(C0);
            Root.AddChild(U0);
                   
            foreach (TreeNodeViewModel child in new TreeNodeViewModel[] { A1, A2, A3, A4, A5, A6 })
                A0.AddChild(child);

            foreach (TreeNodeViewModel child in new TreeNodeViewModel[] { C1, C2, C3, C4 })
                C0.AddChild(child);

        }


    }
}
