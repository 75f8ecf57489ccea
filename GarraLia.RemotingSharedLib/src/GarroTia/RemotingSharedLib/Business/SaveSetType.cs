/*
 * Save set kinds; DEFAULT is 0, so an unset value reads as DEFAULT.
 */
namespace GarroTia.RemotingSharedLib.Business
{
    public enum SaveSetType
    {
        DEFAULT,
        BMR
    }
}
