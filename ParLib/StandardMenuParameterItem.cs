using System.Collections.Generic;

namespace ParLib
{
    /// <summary>
    ///     Format of a parameter in the standard menu. 
    /// </summary>
    public struct StandardMenuParameterItem
    {
        /// <summary>
        ///     Name of the parameter.
        /// </summary>
        public string name;     // decriptive name of menu item

        /// <summary>
        ///     Parameter registry. 
        /// </summary>
        public string register;

        /// <summary>
        ///     Flag that specifices that the parameter is a list.
        /// </summary>
        public bool list;       // flag that specifies a list parameter 

        /// <summary>
        ///     The menu number the parameter belongs to.
        /// </summary>
        public int menuNo;      // The menu number

        /// <summary>
        ///     The submenu number the parameter belongs to.
        /// </summary>
        public int subMenuNo;   // The submenu number

        /// <summary>
        ///     The item number the parameter belongs to.
        /// </summary>
        public int itemNo;      // The item number under submenu
        
        /// <summary>
        ///     The drive mode(s) the parameter is visible in.
        /// </summary>
        public List<string> modes;      // Array describing drive operating modes for which this parameter is visible
    }
}
