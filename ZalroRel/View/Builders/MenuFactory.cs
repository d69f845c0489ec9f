/*
 * Chooses the MenuBuilder subclass for a parameter file's drive type and returns it with Drive
 * already set, so the root name is ready when BuildMenuStructure runs.
 */
using ParLib;
using ParLib.Drives;
using ZalroRel.ViewModels;

namespace ZalroRel.View.Builders
{
    public class MenuFactory
    {
        protected MenuFactory()
        {
        }

        public static MenuBuilder Create(ParFile par)
        {
            MenuBuilder builder = null;

            // A null file or drive raises UnknownDriveException, and any drive type not matched
            // below raises UnsupportedDriveException.
            if (par == null || par.Drive == null) throw new UnknownDriveException("Drive cannot be determined");
            if (par.Drive is Quattro)
            {
                builder = new QuattroMenuBuilder();
                builder.Drive = par.Drive;
            }
            else if (par.Drive is Hpv600 || par.Drive is Hpv900S1 || par.Drive is Hpv900S2)
            {
                builder = new Hpv900S2MenuBuilder();
                builder.Drive = par.Drive;
            } else if (par.Drive is M1000 || par.Drive is HPV1000)
            {
                builder = new M1000MenuBuilder();
                builder.Drive = par.Drive;
            } else
            {
                throw new UnsupportedDriveException("Drive is not supported");
            }
            return builder;
        }
    }
}
