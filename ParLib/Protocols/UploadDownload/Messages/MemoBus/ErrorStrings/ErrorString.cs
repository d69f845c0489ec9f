/*
 * Holds the parts of a register error message and joins them into one readable line. The setters
 * ignore null or empty input, so regName and regNum stay null and the three value fields keep
 * "---" unless real text is given. regName is wrapped in quotes and regNum gets a label prefix.
 * ToString leaves out "---" fields and labels the rest.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace ParLib.Protocols.UploadDownload.Messages.MemoBus.ErrorStrings {
    public class ErrorString {
        private string _regName;

        public string regName {
            get { return _regName; }
            set
            {
                if(value != null && value != "")
                    _regName = "\"" + value + "\""; //Add quotes around regname. This is needed to seperate the errormsg from the regname in the regex
            }
        }

        private string _regNum;
        public string regNum {
            get { return _regNum; }
            set
            {
                if (value != null && value != "")
                    _regNum = "Register Number: " + value; 
            }
        }

        private string _maxValue = "---";
        public string maxValue {
            get { return _maxValue; }
            set
            {
                if(value != null && value != "")
                    _maxValue = value ?? ""; //if { value==null } _maxValue "---" stays
            }
        }

        private string _minValue = "---";
        public string minValue {
            get { return _minValue; }
            set
            {
                if (value != null && value != "")
                    _minValue = value ?? ""; //if { value==null } _minValue "---" stays
            }
        }

        private string _value = "---";
        public string value {
            get { return _value; }
            set
            {
                if (value != null && value != "")
                    _value = value ?? ""; //if { value==null } _value "---" stays
            }
        }


        public string errorMsg { get; set; }

        /// <summary>
        /// All optional arguments default to null and pass through the setters, so any that are
        /// omitted keep the setter defaults.
        /// </summary>
        public ErrorString(string errorMsg, string regName = null, string regNum = null, string minValue = null, string value = null, string maxValue = null)
        {
            this.regName = regName;
            this.regNum = regNum;
            this.minValue = minValue;
            this.value = value;
            this.maxValue = maxValue;
            this.errorMsg = errorMsg;
        }

        /// <summary>
        /// Returns a user friendly error message. 
        /// Collapses any runs of whitespace into a single space
        /// </summary>
        public override string ToString() {
            Regex spaceSplitter = new Regex(@"\s+");

            // regName is only ever null or quoted, never "---", so it passes through unchanged; a
            // null regName concatenates as an empty string.
            string mRegName = (regName != "---") ? regName : "";
            string mMinValue = (minValue != "---") ? "Min: " + minValue : "";
            string mValue = (value != "---") ? "Value: " + value : "";
            string mMaxValue = (maxValue != "---") ? "Max: " + maxValue : "";

            // Missing parts leave doubled spaces, which get collapsed but not trimmed. For
            // example, regName "X", errorMsg "Too big" and minValue "0" give "\"X\" Too big Min: 0
            // " with one trailing space.
            return spaceSplitter.Replace((mRegName + " " + errorMsg + " " + mMinValue + " " + mValue + " " + mMaxValue), " ");
        }
    }
}
