/*
 * Plain data holder for a mail client's name, version and default flag.
 */
using System;

namespace GarroTia.Common.Utils.MailAndFavorites
{
    public class MailClient
    {
        public String Name { get; set; }
        public String Version { get; set; }
        public bool Default { get; set; }
    }
}
