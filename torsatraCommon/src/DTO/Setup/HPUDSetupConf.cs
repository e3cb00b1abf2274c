/*
 * Settings object holding input and output paths with their user and password, a rule string, a
 * process name and a batch size. Every field starts with a non-null default, so a fresh instance
 * returns no nulls.
 */
using System;


namespace torsatra.Common.DTO.Setup
{
    [Serializable]
    public class HPUDSetupConf
    {
        /// <summary>
        /// Strings default to "" rather than null, so callers can use them without null checks
        /// until a setter stores null.
        /// </summary>
        private string _outPath = "";
        private string _inPath = "";
        private string _InputUser = "";
        private string _InputPassword = "";
        /// <summary>
        /// Default that Rule returns until it is set; the setter takes any string without checking
        /// it.
        /// </summary>
        private string _rules = "UPDATE";
        /// <summary>
        /// Default that ProcessName returns until it is set.
        /// </summary>
        private string _processName = "HU XSF";
        private string _OutputUser = "";
        private string _OutputPassword = "";
        /// <summary>
        /// Default batch size; the setter takes any int, including zero or negatives, without
        /// checking it.
        /// </summary>
        private int _batchSize = 2000;
        /// <summary>
        /// Like every property here, it passes straight through to its field with no validation or
        /// trimming.
        /// </summary>
        public string OutputPath
        {
            get
            {
                return this._outPath;
            }
            set
            {
                this._outPath = value;
            }
        }
        public string InputPath
        {
            get
            {
                return this._inPath;
            }
            set
            {
                this._inPath = value;
            }
        }
        public string InputUser
        {
            get
            {
                return this._InputUser;
            }
            set
            {
                this._InputUser = value;
            }
        }
        public string InputPassword
        {
            get
            {
                return this._InputPassword;
            }
            set
            {
                this._InputPassword = value;
            }
        }

        public string OutputUser
        {
            get
            {
                return this._OutputUser;
            }
            set
            {
                this._OutputUser = value;
            }
        }

        public string OutputPassword
        {
            get
            {
                return this._OutputPassword;
            }
            set
            {
                this._OutputPassword = value;
            }
        }

        public string Rule
        {
            get
            {
                return this._rules;
            }
            set
            {
                this._rules = value;
            }
        }
        public int BatchSize
        {
            get
            {
                return this._batchSize;
            }
            set
            {
                this._batchSize = value;
            }
        }
        public string ProcessName 
        {
            get 
            {
                return this._processName; 
            }
            set 
            {
                this._processName = value; 
            }
        }
    }
}
