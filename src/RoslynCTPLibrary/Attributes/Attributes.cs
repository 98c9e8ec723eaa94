/*
 * Declares two empty marker attributes, each allowed only on properties and carrying no data.
 */
using System;

namespace RoslynCTPLibrary.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class FiresEventOnChange : Attribute
    {
        
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class FiresEventOnQuery : Attribute
    {
        
    }
}
