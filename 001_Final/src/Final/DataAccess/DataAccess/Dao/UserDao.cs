/*
 * Queries User records through NHibernate criteria on the Session inherited from DaoBase:
 * single-user lookups, lists filtered by role or state, surname substring searches and paged,
 * sorted listings. Both paged methods follow one pattern. They first fill totalItems with a row
 * count, then pick a sort from the order string, and unrecognised strings fall back to ascending
 * login. Login, Surname and RegistrationDate sorts are done by the database with offset and limit.
 * The two Score sorts instead load every matching user, sort them in memory with LINQ and copy the
 * page out by index.
 */
using System.Collections.Generic;
using DataAccess.Dao;
using DataAccess.Model;
using NHibernate.Criterion;
using System.Linq;

namespace DataAccess.Dao
{
    /// <summary>
    /// Adds User-specific queries on top of DaoBase&lt;User&gt;, each built from a new criteria on
    /// the shared Session.
    /// </summary>
    public class UserDao : DaoBase<User>
    {
        /// <summary>
        /// Matches Login and Password by exact equality on the values passed in; UniqueResult gives
        /// null when no row matches, and NHibernate throws if more than one row does.
        /// </summary>
        public User GetByLoginAndPassword(string login, string password)
        {
            return Session.CreateCriteria(typeof(User))
                .Add(Restrictions.Eq("Login", login))
                .Add(Restrictions.Eq("Password", password))
                .UniqueResult<User>();
        }

        /// <summary>
        /// Same single-result lookup on Login alone, so duplicate logins in the table make this
        /// call throw rather than pick one.
        /// </summary>
        public User GetByLogin(string login)
        {
            return Session.CreateCriteria(typeof(User))
                .Add(Restrictions.Eq("Login", login))
                .UniqueResult<User>();
        }

        /// <summary>
        /// Single-result lookup on Email with the same null-or-throw behaviour as the login
        /// lookups.
        /// </summary>
        public User GetByEmail(string email)
        {
            return Session.CreateCriteria(typeof(User))
                .Add(Restrictions.Eq("Email", email))
                .UniqueResult<User>();
        }

        /// <summary>
        /// Returns every user whose Role equals the given value, unordered and unpaged.
        /// </summary>
        public IList<User> GetByRole(Role role)
        {
            return Session.CreateCriteria(typeof(User)).Add(Restrictions.Eq("Role", role)).List<User>();
        }
        /// <summary>
        /// Returns users whose State is anything other than Active.
        /// </summary>
        public IList<User> GetAllDeactivated()
        {
            return Session.CreateCriteria(typeof(User)).Add(Restrictions.Not(Restrictions.Eq("State", State.Active))).List<User>();
        }
        /// <summary>
        /// Returns only users whose State is exactly Registered.
        /// </summary>
        public IList<User> GetAllRegistered()
        {
            return Session.CreateCriteria(typeof(User)).Add(Restrictions.Eq("State", State.Registered)).List<User>();
        }

        /// <summary>
        /// Returns one page of users with the given role, sorted by the order key; page is 1-based,
        /// so with count 10 page 1 skips 0 rows and page 3 skips 20.
        /// </summary>
        public IList<User> GetUsersByOrderAndRolePaged(int count, int page, out int totalItems, string order, Role role)
        {
            // The total is taken over every User row; this count query has no Role restriction
            // added to it.
            totalItems = Session.CreateCriteria<User>()
                                    .SetProjection(Projections.RowCount())
                                    .UniqueResult<int>();

            // String keys are matched exactly and case-sensitively, and anything else, including
            // null, goes to the default case.
            switch (order)
            {
                case "upLogin":
                    {
                        // SetFirstResult and SetMaxResults make the database return only this
                        // page; page must be at least 1 for the offset (page - 1) * count to be
                        // non-negative.
                        return Session.CreateCriteria<User>()
                            .Add(Restrictions.Eq("Role", role))
                            .AddOrder(Order.Asc("Login"))
                            .SetFirstResult((page - 1) * count)
                            .SetMaxResults(count)
                            .List<User>();
                    }
                case "downLogin":
                    {
                        return Session.CreateCriteria<User>()
                            .Add(Restrictions.Eq("Role", role))
                            .AddOrder(Order.Desc("Login"))
                            .SetFirstResult((page - 1) * count)
                            .SetMaxResults(count)
                            .List<User>();
                    }
                case "upSurname":
                    {
                        return Session.CreateCriteria<User>()
                            .Add(Restrictions.Eq("Role", role))
                            .AddOrder(Order.Asc("Surname"))
                            .SetFirstResult((page - 1) * count)
                            .SetMaxResults(count)
                            .List<User>();
                    }
                case "downSurname":
                    {
                        return Session.CreateCriteria<User>()
                            .Add(Restrictions.Eq("Role", role))
                            .AddOrder(Order.Desc("Surname"))
                            .SetFirstResult((page - 1) * count)
                            .SetMaxResults(count)
                            .List<User>();
                    }
                // upDate sorts RegistrationDate descending and downDate ascending, the reverse of
                // the Asc/Desc pairing used by the Login and Surname keys.
                case "upDate":
                    {
                        return Session.CreateCriteria<User>()
                            .Add(Restrictions.Eq("Role", role))
                            .AddOrder(Order.Desc("RegistrationDate"))
                            .SetFirstResult((page - 1) * count)
                            .SetMaxResults(count)
                            .List<User>();
                    }
                case "downDate":
                    {
                        return Session.CreateCriteria<User>()
                            .Add(Restrictions.Eq("Role", role))
                            .AddOrder(Order.Asc("RegistrationDate"))
                            .SetFirstResult((page - 1) * count)
                            .SetMaxResults(count)
                            .List<User>();
                    }
                // Score ordering happens in memory: all users of the role are loaded, sorted by
                // Score with LINQ, and the page is copied out by index.
                case "upScore":
                    {
                        var items = from s in
                                    Session.CreateCriteria<User>()
                                    .Add(Restrictions.Eq("Role", role))
                                    .List<User>()
                                    select s;
                        // ToList materialises the sorted order, so ElementAt below indexes a list
                        // instead of re-running the sort.
                        IList<User> vl = items.OrderBy(s => s.Score).ToList();
                        IList<User> result = new List<User>();
                        // When count exceeds the number of loaded users, vl.Count is used as the
                        // page size: page 1 copies every user, while for page 2 the start index (2
                        // - 1) * vl.Count equals vl.Count, so the loop stops at once and the page
                        // is empty.
                        if (count > vl.Count)
                        {
                            int k = 0;
                            // k walks forward from the page start; the first condition caps the
                            // page size and the second stops at the end of the list.
                            while (result.Count < vl.Count && (page - 1) * vl.Count + k < vl.Count)
                            {
                                result.Add(vl.ElementAt((page - 1) * vl.Count + k));
                                k++;
                            }
                        }
                        else
                        {
                            // Copies up to count items starting at (page - 1) * count and stops at
                            // the list end; with 25 users and count 10, page 3 starts at 20 and
                            // returns 5 users, and page 4 starts at 30 and returns none.
                            int k = 0;
                            while (result.Count < count && (page - 1) * count + k < vl.Count)
                            {
                                result.Add(vl.ElementAt((page - 1) * count + k));
                                k++;
                            }
                        }
                        return result;
                    }
                // Same in-memory paging as upScore, with the list sorted by descending Score.
                case "downScore":
                    {
                        var items = from s in
                                    Session.CreateCriteria<User>()
                                    .Add(Restrictions.Eq("Role", role))
                                    .List<User>()
                                    select s;
                        IList<User> vl = items.OrderByDescending(s => s.Score).ToList();
                        IList<User> result = new List<User>();
                        if (count > vl.Count)
                        {
                            int k = 0;
                            while (result.Count < vl.Count && (page - 1) * vl.Count + k < vl.Count)
                            {
                                result.Add(vl.ElementAt((page - 1) * vl.Count + k));
                                k++;
                            }
                        }
                        else
                        {
                            int k = 0;
                            while (result.Count < count && (page - 1) * count + k < vl.Count)
                            {
                                result.Add(vl.ElementAt((page - 1) * count + k));
                                k++;
                            }
                        }
                        return result;
                    }
                // Unrecognised keys get the same ascending-login query as upLogin.
                default:
                    {
                        return Session.CreateCriteria<User>()
                            .Add(Restrictions.Eq("Role", role))
                            .AddOrder(Order.Asc("Login"))
                            .SetFirstResult((page - 1) * count)
                            .SetMaxResults(count)
                            .List<User>();
                    }
            }
        }

        /// <summary>
        /// Same sort keys and paging as GetUsersByOrderAndRolePaged, but no Role restriction is
        /// applied, so totalItems counts the same set that is paged.
        /// </summary>
        public IList<User> GetUsersByOrderPaged(int count, int page, out int totalItems, string order)
        {
            totalItems = Session.CreateCriteria<User>()
                                    .SetProjection(Projections.RowCount())
                                    .UniqueResult<int>();

            switch (order)
            {
                case "upLogin":
                    {
                        // Database-side sorting and paging as in the role variant; page 1 with
                        // count 20 fetches rows 0 through 19 of the sorted result.
                        return Session.CreateCriteria<User>()
                            .AddOrder(Order.Asc("Login"))
                            .SetFirstResult((page - 1) * count)
                            .SetMaxResults(count)
                            .List<User>();
                    }
                case "downLogin":
                    {
                        return Session.CreateCriteria<User>()
                            .AddOrder(Order.Desc("Login"))
                            .SetFirstResult((page - 1) * count)
                            .SetMaxResults(count)
                            .List<User>();
                    }
                case "upSurname":
                    {
                        return Session.CreateCriteria<User>()
                            .AddOrder(Order.Asc("Surname"))
                            .SetFirstResult((page - 1) * count)
                            .SetMaxResults(count)
                            .List<User>();
                    }
                case "downSurname":
                    {
                        return Session.CreateCriteria<User>()
                            .AddOrder(Order.Desc("Surname"))
                            .SetFirstResult((page - 1) * count)
                            .SetMaxResults(count)
                            .List<User>();
                    }
                // Here too upDate puts the latest RegistrationDate first and downDate puts the
                // earliest first.
                case "upDate":
                    {
                        return Session.CreateCriteria<User>()
                            .AddOrder(Order.Desc("RegistrationDate"))
                            .SetFirstResult((page - 1) * count)
                            .SetMaxResults(count)
                            .List<User>();
                    }
                case "downDate":
                    {
                        return Session.CreateCriteria<User>()
                            .AddOrder(Order.Asc("RegistrationDate"))
                            .SetFirstResult((page - 1) * count)
                            .SetMaxResults(count)
                            .List<User>();
                    }
                // Loads every user to sort by Score in memory; the slicing below follows the same
                // rules as the role variant, including the empty later pages when count exceeds
                // the user count.
                case "upScore":
                    {
                        var items = from s in
                                    Session.CreateCriteria<User>()
                                    .List<User>()
                                    select s;
                        // LINQ OrderBy is a stable sort, so users with equal Score keep the order
                        // in which NHibernate returned them.
                        IList<User> vl = items.OrderBy(s => s.Score).ToList();
                        IList<User> result = new List<User>();
                        if (count > vl.Count)
                        {
                            int k = 0;
                            while (result.Count < vl.Count && (page - 1) * vl.Count + k < vl.Count)
                            {
                                result.Add(vl.ElementAt((page - 1) * vl.Count + k));
                                k++;
                            }
                        }
                        else
                        {
                            int k = 0;
                            while (result.Count < count && (page - 1) * count + k < vl.Count)
                            {
                                result.Add(vl.ElementAt((page - 1) * count + k));
                                k++;
                            }
                        }
                        return result;
                    }
                case "downScore":
                    {
                        var items = from s in
                                    Session.CreateCriteria<User>()
                                    .List<User>()
                                    select s;
                        IList<User> vl = items.OrderByDescending(s => s.Score).ToList();
                        IList<User> result = new List<User>();
                        if (count > vl.Count)
                        {
                            int k = 0;
                            while (result.Count < vl.Count && (page - 1) * vl.Count + k < vl.Count)
                            {
                                result.Add(vl.ElementAt((page - 1) * vl.Count + k));
                                k++;
                            }
                        }
                        else
                        {
                            int k = 0;
                            while (result.Count < count && (page - 1) * count + k < vl.Count)
                            {
                                result.Add(vl.ElementAt((page - 1) * count + k));
                                k++;
                            }
                        }
                        return result;
                    }
                // The default case again sorts ascending by Login.
                default:
                    {
                        return Session.CreateCriteria<User>()
                            .AddOrder(Order.Asc("Login"))
                            .SetFirstResult((page - 1) * count)
                            .SetMaxResults(count)
                            .List<User>();
                    }
            }
        }

        /// <summary>
        /// Surname substring match: the phrase is wrapped as %phrase% for SQL LIKE, so a % or _
        /// inside the phrase also acts as a wildcard.
        /// </summary>
        public IList<User> SearchUsers(string phrase)
        {
            return Session.CreateCriteria(typeof(User)).
                Add(Restrictions.Like("Surname",
                string.Format("%{0}%", phrase))).List<User>();
        }

        /// <summary>
        /// Same surname LIKE match, and the user's Role must also equal the given value.
        /// </summary>
        public IList<User> SearchUsersByRole(string phrase, Role role)
        {
            return Session.CreateCriteria(typeof(User)).
                Add(Restrictions.Eq("Role", role)).
                Add(Restrictions.Like("Surname",
                string.Format("%{0}%", phrase))).List<User>();
        }
    }

}
