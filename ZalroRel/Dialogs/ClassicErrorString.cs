namespace ZalroRel.Dialogs
{
    /// <summary>
    /// Pairs a parameter name with the error message reported for it.
    /// </summary>
    public class ClassicErrorString
    {
        public string ParameterName { get; private set; }
        public string ErrorMessage { get; private set; }

        public ClassicErrorString(string parameterName, string errorMessage)
        {
            ParameterName = parameterName;
            ErrorMessage = errorMessage;
        }

        /// <summary>
        /// The text shown in the classic upload log and copied from it.
        /// </summary>
        public override string ToString()
        {
            return "\"" + ParameterName + "\" " + ErrorMessage;
        }
    }
}
