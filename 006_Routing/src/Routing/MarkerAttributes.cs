/*
 * Declares three attribute types whose constructors do nothing; MarkerAttribute and FlagAttribute
 * are themselves tagged with MarkerAttribute.
 */
using System;
namespace Routing
{
    [MarkerAttribute]
    internal sealed class MarkerAttribute : Attribute
    {
        public MarkerAttribute()
        {
        }
    }
    
    internal class KeyAttribute : Attribute
    {
        public KeyAttribute(string a)
        {
        }
    }
    
    [MarkerAttribute]
    internal sealed class FlagAttribute : Attribute
    {
        public FlagAttribute()
        {
        }
    }
        
}
