namespace SyraTro.Placement
{
    /// <summary>
    /// A PLC parameter's value text and its unit, as PLCParameters.ToDictionary hands them out.
    /// </summary>
    public class ConfigValue
    {
        public ConfigValue(string value, string unit)
        {
            ValString = value;
            UnitString = unit;
        }

        public string ValString { get; }

        public string UnitString { get; }
    }
}
