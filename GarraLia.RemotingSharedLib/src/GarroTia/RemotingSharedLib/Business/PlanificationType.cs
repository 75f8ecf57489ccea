using System;

namespace GarroTia.RemotingSharedLib.Business
{
    /// <summary>
    /// Kept only so older configurations can still be read during migration; new code should not
    /// depend on it.
    /// </summary>
    [Obsolete("Utilisé seulement pour la migration de la configuration")]
    public enum PlanificationType
    {
        Manual,
        OnComputerStart,    // au démarrage de l'application (equivalent au "a l'identification")
        Custom              // Planification personnalisée
    }
}
