/*
 * Plain data holder for a mail store's id, profile, name and path, with no logic.
 */
using System;

namespace GarroTia.Common.Utils.MailAndFavorites
{
    public class MailStore
    {
        public String StoreId { get; set; }
        public String Profile { get; set; }
        public String Name { get; set; }
        public String Path { get; set; }
    }
}
