/*
 * Exposes one shared en-GB CultureInfo instance.
 */
using System.Globalization;

namespace RenraZo.Mobile.TalveTro.Framework
{
    public static class Culture
    {
        public static readonly CultureInfo GarrilixCulture = new CultureInfo("en-GB");
    }
}
