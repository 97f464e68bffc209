/*
 * Generic base for the data access classes. The constructor takes a session from NHibernateHelper
 * and keeps it for the object's lifetime. Reads go straight through that session, and each write
 * opens its own transaction and commits it before returning.
 */
using System.Collections.Generic;
using NHibernate;
using NHibernate.Criterion;

namespace DataAccess.Dao
{
    public class DaoBase<T> : Interface.IDaoBase<T> where T : class, Interface.IEntity
    {
        /// <summary>
        /// A session is opened once for each DAO instance. Two DAO objects therefore work in
        /// separate sessions, and an entity loaded by one is not tracked by the other.
        /// </summary>
        protected ISession Session;

        protected DaoBase()
        {
            Session = NHibernateHelper.Session;
        }

        public IList<T> GetAll()
        {
            return Session
                .QueryOver<T>()
                .List<T>();
        }

        /// <summary>
        /// Returns the identifier that Save generates for the new row; the Save method below does
        /// the same work but drops that identifier.
        /// </summary>
        public object Create(T entity)
        {
            object id;
            // If Save or Commit throws, disposing the uncommitted transaction rolls it back, so no
            // partial write is left pending.
            using (var transaction = Session.BeginTransaction())
            {
                id = Session.Save(entity);
                transaction.Commit();
            }
            return id;
        }

        public void Update(T entity)
        {
            using (var transaction = Session.BeginTransaction())
            {
                Session.Update(entity);
                transaction.Commit();
            }
        }

        public void SaveOrUpdate(T entity)
        {
            using (var transaction = Session.BeginTransaction())
            {
                Session.SaveOrUpdate(entity);
                transaction.Commit();
            }
        }

        public void Save(T entity)
        {
            using (var transaction = Session.BeginTransaction())
            {
                Session.Save(entity);
                transaction.Commit();
            }
        }

        public void Merge(T entity)
        {
            using (var transaction = Session.BeginTransaction())
            {
                Session.Merge(entity);
                transaction.Commit();
            }
        }

        public void Delete(T entity)
        {
            using (var transaction = Session.BeginTransaction())
            {
                Session.Delete(entity);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Returns null when no row has that Id.
        /// </summary>
        public T GetById(int id)
        {
            return Session
                .CreateCriteria<T>()
                .Add(Restrictions.Eq("Id", id))
                .UniqueResult<T>();
        }
    }
}
