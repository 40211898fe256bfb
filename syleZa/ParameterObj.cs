using TCX.Configuration;

namespace syleZa
{
    /// <summary>
    /// Represents a hotel application parameter. A parameter has a name, a description, a type and a default value
    /// </summary>
    public class ParameterObj
    {
        /// <summary>
        /// Initializes a new instance of a hotel parameter
        /// </summary>
        /// <param name="name">The name of the parameter</param>
        /// <param name="desc">The parameter description</param>
        /// <param name="prmType">The parameter type</param>
        /// <param name="defValue">The parameter default value</param>
        public ParameterObj(string name, string desc, ParameterType prmType, object defValue)
        {
            // Arguments are stored unchanged, with no null or type check. DefValue is an object,
            // so its runtime type is not tied to prmType. All four fields stay public and can be
            // reassigned later.
            Name = name;
            Description = desc;
            ParamType = prmType;
            DefValue = defValue;
        }

        /// <summary>
        /// The name of the parameter
        /// </summary>
        public string Name;

        /// <summary>
        /// The parameter description
        /// </summary>
        public string Description;

        /// <summary>
        /// The parameter type
        /// </summary>
        public ParameterType ParamType;

        /// <summary>
        /// The default parameter value
        /// </summary>
        public object DefValue;
    }
}
