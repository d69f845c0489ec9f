/*
 * Turns library parameter models into the matching view-model type. Create tests the model against
 * each known type in turn and builds the first match. Anything else, including null, becomes a
 * NullParItem shown disabled as "Does not exist". NoDefaultException is a plain serializable
 * exception with the usual constructors.
 */
using ZalroRel.ViewModels;
using ParLib.Items;
using System;

namespace ZalroRel.ViewModels.Items
{
    [Serializable]
    class NoDefaultException : Exception
    {
        public NoDefaultException()
        {
        }

        public NoDefaultException(string message) : base(message)
        {
        }

        public NoDefaultException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected NoDefaultException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }

    public class NullParItem : ParItem
    {
        /// <summary>
        /// Has no value, so IsModified sees no value change.
        /// </summary>
        protected override int? iValue => null;
        public NullParItem(string DriveVersion) : base(DriveVersion)
        {
            Name = "Does not exist";
            SetColorPalette(PALETTE_DISABLED);
        }
    }

    public class ParItemFactory
    {
        protected string DriveVersion;
        /// <summary>
        /// Create is static, so no instance is needed to convert a model.
        /// </summary>
        protected ParItemFactory(string driveVersion) { DriveVersion = driveVersion; }

        public static ParItem Create(ParLib.Items.ParItem item, string DriveVersion)
        {
            ParItem output = null;
            // The first matching type check wins, so the order of the branches decides which
            // wrapper a model gets.
            if (item is NumericParItem num)
            {
                output = new NumericItem(DriveVersion, num);
            }
            else if (item is ListParItem lst)
            {
                output = new ListItem(DriveVersion, lst, true);
            }
            else if (item is LogicParItem log)
            {
                output = new LogicItem(DriveVersion, log);
            }
            else if (item is LogicConfParItem lgc)
            {
                output = new LogicConfItem(DriveVersion, lgc);
            }
            else if (item is LogicFuncParItem lgf)
            {
                output = new LogicFuncItem(DriveVersion, lgf);
            }
            else
            {
                // An `is` test is false for null, so a null model also lands here.
                output = new NullParItem(DriveVersion);
            }
            return output;
        }
    }
}
