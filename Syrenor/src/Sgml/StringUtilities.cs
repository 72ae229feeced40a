/*
 * Tests two strings for equality, ignoring case under the invariant culture.
 */
using System;

namespace Syrenor.Sgml
{
    internal class StringUtilities
    {
        public static bool EqualsIgnoreCase(String a, String b) { return String.Compare(a, b, true, System.Globalization.CultureInfo.InvariantCulture) == 0; }
    }
}
