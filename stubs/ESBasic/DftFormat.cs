// Stands in for the maker's default-format settings: the culture in which stored numbers and
// dates are written and read, whatever the culture of the machine.
using System.Globalization;

namespace ESBasic
{
    public static class DftFormat
    {
        public static readonly CultureInfo DftCulture = CultureInfo.InvariantCulture;
    }
}
