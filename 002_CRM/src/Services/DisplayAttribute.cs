/*
 * Attribute carrying a display name, set once through the constructor.
 */
using System;

namespace CRM.Services
{
    public class DisplayAttribute : Attribute
    {
        public string Name { get; private set; }

        public DisplayAttribute(string name)
        {
            this.Name = name;
        }
    }
}
