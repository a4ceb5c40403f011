// Stand-in for the control suite's enum binding helpers (namespace Telerik.Windows.Data): one view
// model per member of an enum type, for combo boxes and lists.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Telerik.Windows.Data
{
    /// <summary>One member of an enum: its name, value and display text.</summary>
    public class EnumMemberViewModel
    {
        public EnumMemberViewModel(object value, string name, string displayName, string description)
        {
            Value = value;
            Name = name;
            DisplayName = displayName;
            Description = description;
        }

        public object Value { get; }

        public string Name { get; }

        public string DisplayName { get; }

        public string Description { get; }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    /// <summary>Builds the member view models of an enum type, in declaration order, skipping non-browsable members.</summary>
    public static class EnumDataSource
    {
        public static IEnumerable<EnumMemberViewModel> FromType<T>()
        {
            return FromType(typeof(T));
        }

        public static IEnumerable<EnumMemberViewModel> FromType(Type enumType)
        {
            return enumType.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.GetCustomAttribute<BrowsableAttribute>()?.Browsable ?? true)
                .Select(f => new EnumMemberViewModel(
                    f.GetValue(null),
                    f.Name,
                    f.GetCustomAttribute<DescriptionAttribute>()?.Description ?? f.Name,
                    f.GetCustomAttribute<DescriptionAttribute>()?.Description))
                .ToList();
        }
    }
}
