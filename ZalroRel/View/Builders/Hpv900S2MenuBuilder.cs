/*
 * Builds the navigation tree for an HPV900S2 drive: a root node labelled from the drive, three
 * groups beneath it, and fixed A and C submenus placed under their groups. BuildMenuStructure
 * takes the root label from GetRootNodeName and stores the finished tree in Root.
 */
using ParLib;
using ParLib.Drives;
using System;
using ZalroRel.ViewModels;

namespace ZalroRel.View.Builders
{
    public class Hpv900S2MenuBuilder : MenuBuilder
    {
        public Hpv900S2MenuBuilder()
        {
        }

        /// <summary>
        /// The label comes from the builder's Drive property. An Hpv900S2 gives "S2 " plus its
        /// release type and formatted version in parentheses. Any other drive gives its type name
        /// and Name, with " (version)" added only when TreeDisplayVersion is non-empty. With no
        /// Drive set, the label is "HPV900S2".
        /// </summary>
        protected override string GetRootNodeName(Drive drive)
        {
            string rootFormat = "{0}";
            string name = "HPV900S2";
            string version = "";
            if (Drive != null)
            {
                 Hpv900S2 s2Drive = Drive as Hpv900S2;
                if (s2Drive != null)
                {
                    return "S2 " + s2Drive.ReleaseTypeString + " (" + s2Drive.FormatedVersion + ")";
                }else{ 
                    rootFormat = String.IsNullOrEmpty(Drive.TreeDisplayVersion) ? "{0}" : "{0} ({1})";
                    name = String.Format("{0} {1}", Drive.GetType().Name, Drive.Name);
                    version = Drive.TreeDisplayVersion;
                }

            }
            return  String.Format(rootFormat, name, version);
        }


        public override void BuildMenuStructure()
        {
            this.Root = this.Build(this.GetRootNodeName(this.Drive), "");
            this.Root.IsExpanded = true;

            var groupA = this.Build("A0 Adjust", "A");
            var groupC = this.Build("C0 Configure", "C");
            var groupU = this.Build("U0 Utility", "U");

            var A1 = this.Build("A1 Drive", "A1");
            var A2 = this.Build("A2 S-Curves", "A2");
            var A3 = this.Build("A3 MultiStep Ref", "A3");
            var A4 = this.Build("A4 Power Convert", "A4");
            var A5 = this.Build("A5 Motor", "A5");

            var C1 = this.Build("C1 User Switches", "C1");
            var C2 = this.Build("C2 Logic Inputs", "C2");
            var C3 = this.Build("C3 Logic Outputs", "C3");
            var C4 = this.Build("C4 Analog Output", "C4");


            // All three groups and the root start expanded. The U group gets no children. A1 to A5
            // and C1 to C4 are added in array order.
            groupA.IsExpanded = true;
            groupC.IsExpanded = true;
            groupU.IsExpanded = true;
            this.Root.AddChild(groupA);
            this.Root.AddChild(groupC);
            this.Root.AddChild(groupU);

            foreach (var item in new TreeNodeViewModel[] { A1,A2, A3, A4, A5}) {
                groupA.AddChild(item);
            }
             foreach (var item2 in new TreeNodeViewModel[] { C1,C2,C3,C4}) {
                 groupC.AddChild(item2);
             }  
        }
    }
}
