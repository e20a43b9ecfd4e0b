using System;

namespace HoudiniLite
{
    /// <summary>
    /// This needs to be attached to every compiled parameter that should be drawn in the inspector
    /// </summary>
    [AttributeUsage(System.AttributeTargets.Field)]
    public class RegisterParameterAttribute : Attribute
    {
        /// <summary>
        /// Both fields start empty, so Description reads "" when the constructor is given none.
        /// </summary>
        string m_Name = "";
        string m_Description = "";

        /// <summary>
        ///  Every value must have a name and a description. The operator (e.g. create box) will display the name of the field and the description as tooltip
        /// </summary>
        /// <param name="name"></param>
        /// <param name="description"></param>
        public RegisterParameterAttribute(string name, string description = "")
        {
            // The name is taken as given; null or empty is not rejected here.
            Name = name;
            Description = description;
        }

        /// <summary>
        /// This name is used to store the value and will be displayed in the inspector
        /// </summary>
        public string Name
        {
            get { return m_Name; }
            // Private setters: name and description are fixed once the attribute is constructed.
            private set { m_Name = value; }
        }

        /// <summary>
        /// Tooltip that helps the user to understand the parameter
        /// </summary>
        public string Description
        {
            get { return m_Description; }
            private set { m_Description = value; }
        }
    }
}
