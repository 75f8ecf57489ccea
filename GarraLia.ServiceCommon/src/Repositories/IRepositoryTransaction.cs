/*
 * Disposable wrapper giving an IDbTransaction with Commit and Rollback.
 */
using System;
using System.Data;

namespace GarraLia.ServiceCommon.Repositories
{
    public interface IRepositoryTransaction : IDisposable
    {
         IDbTransaction Transaction { get; }

         void Commit();

         void Rollback();
    }
}
