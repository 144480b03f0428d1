using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace SyraTro.Placement
{
    /*--------------------------------------------------------------------------------------
     *
     * Class to store a PLC parameter - eg from config
     * 
     * ------------------------------------------------------------------------------------*/
    public class PLCParameter : INotifyPropertyChanged
    {
        private string _name;
        private string _value;
        private string _type;
        private bool _isVisible;
        private string _unit;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get { return _name; }
            set 
            { 
                _name = value; 
                Changed("Name"); 
            }
        }

        public string Value
        {
            get { return _value; }
            set 
            { 
                _value = value; 
                Changed("Value"); 
            }
        }
        public string Type
        {
            get { return _type; }
            set 
            { 
                _type = value; 
                Changed("Type"); 
            }
        }
        public bool IsVisible
        {
            get { return _isVisible; }
            set 
            { 
                _isVisible = value; 
                Changed("IsVisible");
            }
        }
        public string Unit
        {
            get { return _unit; }
            set
            {
                _unit = value;
                Changed("Unit");
            }
        }

        private void Changed(string propertyName)
        {
            // Checking for null first keeps setters from throwing when nobody has subscribed yet,
            // which is the case during the constructor.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /////////////////////////////
        // CTor: create PLC parameter instance

        public PLCParameter(string name, string value, string type, bool isVisible, string unit)
        {
            // The property setters run here, so the constructor raises PropertyChanged once per
            // property if a handler is already attached.
            Name = name;
            Value = value;
            Type = type;
            IsVisible = isVisible;
            Unit = unit;
        }
    }

    /*--------------------------------------------------------------------------------------
     *
     * Class to store a list of PLC parameter - eg from config
     * 
     * ------------------------------------------------------------------------------------*/
    public class PLCParameters
    {
        private List<PLCParameter> _parameterList;

        /////////////////////////////
        // Function list of parameter

        public PLCParameters()
        {
            _parameterList = new List<PLCParameter>();
        }

        ///////////////////////////
        // property parameter list

        public List<PLCParameter> ParameterList
        {
            get { return _parameterList; }
            // Replacing the list bypasses the duplicate check done in AddDefault.
            set { _parameterList = value; }
        }

        ////////////////////////////////////
        // Function: Add default parameter

        public void AddDefault(PLCParameter DefaultParameter)
        {
            bool ElementAlreadyExistent = false;

            // Check whether name already exists and add if not
            foreach (PLCParameter param in ParameterList)
            {
                // Names are matched case-insensitively here, so "Speed" and "SPEED" count as the
                // same parameter and the first one added wins; a null name in either entry throws.
                if (param.Name.ToUpper() == DefaultParameter.Name.ToUpper())
                {
                    ElementAlreadyExistent = true;
                    break;
                }
            }

            // Defaults never overwrite an entry already in the list, so values loaded earlier take
            // precedence over later defaults.
            if (!ElementAlreadyExistent)
                ParameterList.Add(DefaultParameter);
        }

        /// <summary>
        /// Create dictionary containing PLC parameters as key and respective values.
        /// </summary>
        /// <remarks>
        /// This dictionary can be used directly to get all necessary information for
        /// the PMService (e.g. PLC-Parameters(pre-alert-length)).
        /// </remarks>
        public Dictionary<string, ConfigValue> ToDictionary()
        {
            var res = new Dictionary<string, ConfigValue>();

            foreach (PLCParameter param in _parameterList)
            {
                // The check here is case-sensitive, unlike AddDefault, so names differing only in
                // case can both become keys; for an exact duplicate name the first entry in list
                // order wins and later ones are dropped.
                if (!res.ContainsKey(param.Name))
                    res.Add(param.Name, new ConfigValue(param.Value, param.Unit));
            }
            return res;
        }

        /// <summary>
        /// Returns the unit(string) of the parameter param.
        /// </summary>
        /// <param name="name">The name of the PLC parameter.</param>
        /// <returns>The unit of the parameter.</returns>
        public string GetParameterUnit(string name)
        {
            foreach (PLCParameter param in _parameterList)
            {
                // Exact, case-sensitive match; the first matching entry in the list is used.
                if (param.Name == name)
                {
                    return param.Unit;
                }
            }
            // An unknown name yields an empty string rather than null, so callers cannot tell a
            // missing parameter from one whose unit is empty.
            return "";
        }
    }
}
