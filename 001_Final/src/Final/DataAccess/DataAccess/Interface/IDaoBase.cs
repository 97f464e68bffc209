/*
 * Generic data-access contract of create, update, delete and lookup operations for an entity type,
 * plus an interface exposing an integer Id.
 */
using System.Collections.Generic;
using DataAccess.Dao;

namespace DataAccess.Interface
{
    public interface IDaoBase<T>
    {
        IList<T> GetAll();
        object Create(T entity);
        void Update(T entity);
        void Merge(T entity);
        void SaveOrUpdate(T entity);
        void Save(T entity);
        void Delete(T entity);
        T GetById(int id);
    }

    public interface IEntity
    {
        int Id { get; set; }
    }
}
