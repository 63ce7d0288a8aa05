/*
 * Attribute allowed on fields only, carrying one name string that is fixed at construction.
 */
using System;

namespace Lanletro.Shared.Attributes
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ResourceNameAttribute : Attribute
    {
        public string Name { get; }
        public ResourceNameAttribute(string name)
        {
            Name = name;
        }
    }
}
