/*
 * Pairs a component type with reflected properties and fields, each mapped to a value. Both
 * dictionaries stay null until assigned, and ToString shows only the type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

public class ComponentInfo {
    public Type ComponentType
    {
        get;
        set;
    }

    public Dictionary<PropertyInfo, object> Properties
    {
        get;
        set;
    }

    public Dictionary<FieldInfo, object> Fields
    {
        get;
        set;
    }

    public override string ToString() {
        return string.Format("[ComponentInfo] {0}", ComponentType);
    }
}
