/*
 * Rules for how a command-line option takes values, as combinable flags.
 */
using System;

namespace GarraLia.IOSystem.ShadowCopy
{
    [Flags]
    public enum OptionType
    {
        ValueProhibited       = 0, // /option
        SingleValueAllowed    = 1, // /option:<value>
        MultipleValuesAllowed = 2, // /option:<value>,<value>,...
        /// <summary>
        /// Required is 16, so this is 17 and the next member is 18.
        /// </summary>
        SingleValueRequired   = Required | SingleValueAllowed,
        MultipleValuesRequired= Required | MultipleValuesAllowed,
        Required              = 16
    }
}
