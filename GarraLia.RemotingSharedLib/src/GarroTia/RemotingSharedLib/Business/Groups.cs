/*
 * Serializable enum of predefined content groups, numbered from zero in declaration order.
 */
using System;
using GarraLia.Localization;

namespace GarroTia.RemotingSharedLib.Business
{
    [Serializable]
    public enum Groups
    {
        Desktop,
        MyDocuments,
        MyMusic,
        MyPictures,
        Favorites,
        Mails,
        DatabaseSQLServer,
        MicrosoftExchange
    }
}
