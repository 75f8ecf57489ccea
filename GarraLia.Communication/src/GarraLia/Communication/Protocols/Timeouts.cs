/*
 * Three timeout constants; read as milliseconds they are 5 minutes, 20 minutes and 20 hours.
 */
namespace GarraLia.Communication.Protocols
{
    internal static class Timeouts
    {
        public const int Short = 300_000;
        public const int Long = 1_200_000;
        public const int Transfert = 72_000_000;
    }
}
