/*
 * Lazily builds one NHibernate session factory from Hibernate.cfg.xml in the application base
 * directory, then opens a new session from it on every read of Session.
 */
using System.IO;
using NHibernate;
using NHibernate.Cfg;

namespace DataAccess
{
    public class NHibernateHelper
    {
        private static volatile ISessionFactory _factory;

        private static readonly object FactoryLock = new object();

        public static ISession Session
        {
            get
            {
                // Double-checked locking: the volatile field lets this fast path see a finished
                // factory without taking the lock. The second null check inside the lock stops two
                // threads from both building a factory.
                if (_factory != null) 
                    return _factory.OpenSession();
                
                lock (FactoryLock)
                {
                    if (_factory == null)
                    {
                        Configuration configuration = new Configuration();
                        _factory = configuration.Configure(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Hibernate.cfg.xml")).BuildSessionFactory();
                    }
                }
                return _factory.OpenSession();
            }
        }
    }
}
