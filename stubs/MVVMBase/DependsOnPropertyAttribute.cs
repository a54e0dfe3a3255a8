// Stand-in for MVVMBase.DependsOnPropertyAttribute: a change of any named property also raises
// the change of the property that carries this attribute.
using System;

namespace MVVMBase
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class DependsOnPropertyAttribute : Attribute
    {
        public DependsOnPropertyAttribute(params string[] propertyNames) => PropertyNames = propertyNames;

        public string[] PropertyNames { get; }
    }
}
