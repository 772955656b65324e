/*
 * Holds settings version numbers; Latest aliases Version535, so both equal 535.
 */
using System;

namespace Analysis.XTab
{
    public static class XTabSettingsVersion
    {
        public const Int32 Version535 = 535;
        //the latest one
        public const Int32 Latest = Version535;
    }
}
