/*
 * Offers the LicencePeriodOption enum members as bindable items, either all of them or only those
 * matching given integer values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBBEBEX.Model;
using Telerik.Windows.Data;

namespace Routing
{
    public class LicencePeriodOptions : IEnumerable<EnumMemberViewModel>
    {
        private IEnumerable<EnumMemberViewModel> options;

        public LicencePeriodOptions()
        {
            options = EnumDataSource.FromType<LicencePeriodOption>();
        }

        /// <summary>
        /// The queries are lazy, so values is read again on each enumeration. Undefined integers
        /// are dropped, duplicates add nothing, and results follow enum member order rather than
        /// input order.
        /// </summary>
        public LicencePeriodOptions(IEnumerable<int> values)
        {
            var result = from value in values
                where Enum.IsDefined(typeof(LicencePeriodOption), value)
                select ((LicencePeriodOption)value).ToString();

            // Members are matched by name, so a value of a defined member keeps exactly that
            // member.
            options = from option in EnumDataSource.FromType<LicencePeriodOption>()
                where result.Contains(option.Name)
                select option;
        }

        public IEnumerator<EnumMemberViewModel> GetEnumerator()
        {
            return options.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
