/*
 * Queries test results for listings, per-user views, search and grade statistics. Each paged
 * method first runs a row-count query for totalItems, then runs a second query that sorts, skips
 * (page - 1) * count rows and takes count rows. The two order-driven methods turn a sort-key
 * string into a property and a direction. Any other key, null included, falls back to ascending
 * Grade. The user-scoped methods add the User restriction to both the count and the page query, so
 * the total matches the filtered list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAccess.Model;
using NHibernate.Criterion;

namespace DataAccess.Dao
{
    public class TestDao : DaoBase<Test>
    {
        /// <summary>
        /// Sorts by the surname of the test's user, which needs the User association joined under
        /// the alias us. Tests whose users share a surname come back in no set order among
        /// themselves.
        /// </summary>
        public IList<Test> GetTestsPaged(int count, int page, out int totalItems)
        {
            totalItems = Session
                .CreateCriteria<Test>()
                .SetProjection(Projections.RowCount())
                .UniqueResult<int>();

            return Session
                .CreateCriteria<Test>()
                .CreateAlias("User", "us")
                .AddOrder(Order.Asc("us.Surname"))
                .SetFirstResult((page - 1) * count)
                .SetMaxResults(count)
                .List<Test>();
        }

        /// <summary>
        /// The switch on order is case-sensitive, so "UpGrade" falls to the default. totalItems
        /// counts all tests whatever the order.
        /// </summary>
        public IList<Test> GetTestsByOrderPaged(int count, int page, out int totalItems, string order)
        {
            totalItems = Session
                .CreateCriteria<Test>()
                .SetProjection(Projections.RowCount())
                .UniqueResult<int>();

            switch (order)
            {
                case "upGrade":
                    return Session
                         .CreateCriteria<Test>()
                         .AddOrder(Order.Asc("Grade"))
                         .SetFirstResult((page - 1) * count)
                         .SetMaxResults(count)
                         .List<Test>();
                case "downGrade":
                    return Session
                         .CreateCriteria<Test>()
                         .AddOrder(Order.Desc("Grade"))
                         .SetFirstResult((page - 1) * count)
                         .SetMaxResults(count)
                         .List<Test>();
                // upDate sorts ExecutionDate descending (newest first) and downDate oldest first,
                // while upGrade sorts Grade ascending.
                case "upDate":
                    return Session
                       .CreateCriteria<Test>()
                       .AddOrder(Order.Desc("ExecutionDate"))
                       .SetFirstResult((page - 1) * count)
                       .SetMaxResults(count)
                       .List<Test>();
                case "downDate":
                    return Session
                       .CreateCriteria<Test>()
                       .AddOrder(Order.Asc("ExecutionDate"))
                       .SetFirstResult((page - 1) * count)
                       .SetMaxResults(count)
                       .List<Test>();
                // Only the surname cases join User, because the other sort keys are columns of
                // Test itself.
                case "upSurname":
                    return Session
                .CreateCriteria<Test>()
                .CreateAlias("User", "us")
                .AddOrder(Order.Asc("us.Surname"))
                .SetFirstResult((page - 1) * count)
                .SetMaxResults(count)
                .List<Test>();
                case "downSurname":
                    return Session
                .CreateCriteria<Test>()
                .CreateAlias("User", "us")
                .AddOrder(Order.Desc("us.Surname"))
                .SetFirstResult((page - 1) * count)
                .SetMaxResults(count)
                .List<Test>();
                // Any unlisted key gives the same ascending Grade order as upGrade.
                default:
                    return Session
                        .CreateCriteria<Test>()
                        .AddOrder(Order.Asc("Grade"))
                        .SetFirstResult((page - 1) * count)
                        .SetMaxResults(count)
                        .List<Test>();
            }
        }

        public IList<Test> GetByChapter(Chapter chapter)
        {
            return Session
                .CreateCriteria<Test>()
                .Add(Restrictions.Eq("Chapter", chapter))
                .List<Test>();
        }

        public IList<Test> GetByUser(User user)
        {
            return Session
                .CreateCriteria<Test>()
                .Add(Restrictions.Eq("User", user))
                .List<Test>();
        }

        /// <summary>
        /// Parameters come user first, then chapter. The result is every attempt of that user at
        /// that chapter, and User.Worthy averages these.
        /// </summary>
        public IList<Test> GetByChapterAndUser(User user, Chapter chapter)
        {
            return Session
                .CreateCriteria<Test>()
                .Add(Restrictions.Eq("User", user))
                .Add(Restrictions.Eq("Chapter", chapter))
                .List<Test>();
        }

        /// <summary>
        /// Returns the test only if it belongs to user, and null otherwise, so a caller can look up
        /// by id and check ownership in one query.
        /// </summary>
        public Test GetByIdAndUser(int id, User user)
        {
            return Session
                .CreateCriteria<Test>()
                .Add(Restrictions.Eq("User", user))
                .Add(Restrictions.Eq("Id", id))
                .UniqueResult<Test>();
        }

        /// <summary>
        /// Returns the mean grade and the number of the user's tests in the chapter. For example,
        /// grades 1, 2 and 3 give (6 / 3 = 2, 3). With no tests, the conditional gives 0 instead of
        /// dividing by zero, so the result is (0, 0).
        /// </summary>
        public Tuple<float, int> GetResultForUserByChapter(User user, Chapter chapter)
        {
            var tests = Session
                .CreateCriteria<Test>()
                .Add(Restrictions.Eq("User", user))
                .Add(Restrictions.Eq("Chapter", chapter))
                .List<Test>();

            var all = tests.Aggregate((float)0, (current, test) => current + test.Grade);

            return Tuple.Create(tests.Count == 0 ? 0 : all / tests.Count, tests.Count);
        }

        /// <summary>
        /// Returns one user's tests, newest first. With count 5 and page 2 it returns that user's
        /// tests 6 to 10, and totalItems counts only that user's tests.
        /// </summary>
        public IList<Test> GetByUserPaged(User user, int count, int page, out int totalItems)
        {
            totalItems = Session
                .CreateCriteria<Test>()
                .Add(Restrictions.Eq("User", user))
                .SetProjection(Projections.RowCount())
                .UniqueResult<int>();

            return Session
                .CreateCriteria<Test>()
                .Add(Restrictions.Eq("User", user))
                .AddOrder(Order.Desc("ExecutionDate"))
                .SetFirstResult((page - 1) * count)
                .SetMaxResults(count)
                .List<Test>();
        }

        /// <summary>
        /// Takes the same sort keys as GetTestsByOrderPaged except the surname ones, which fall to
        /// the default here. Every branch repeats the User restriction, so the page agrees with
        /// totalItems.
        /// </summary>
        public IList<Test> GetTestsByUserAndOrderPaged(int count, int page, out int totalItems, string order, User user)
        {
            totalItems = Session
                .CreateCriteria<Test>()
                .Add(Restrictions.Eq("User", user))
                .SetProjection(Projections.RowCount())
                .UniqueResult<int>();

            switch (order)
            {
                case "upGrade":
                    return Session
                         .CreateCriteria<Test>()
                         .Add(Restrictions.Eq("User", user))
                         .AddOrder(Order.Asc("Grade"))
                         .SetFirstResult((page - 1) * count)
                         .SetMaxResults(count)
                         .List<Test>();
                case "downGrade":
                    return Session
                         .CreateCriteria<Test>()
                         .Add(Restrictions.Eq("User", user))
                         .AddOrder(Order.Desc("Grade"))
                         .SetFirstResult((page - 1) * count)
                         .SetMaxResults(count)
                         .List<Test>();
                case "upDate":
                    return Session
                       .CreateCriteria<Test>()
                       .Add(Restrictions.Eq("User", user))
                       .AddOrder(Order.Desc("ExecutionDate"))
                       .SetFirstResult((page - 1) * count)
                       .SetMaxResults(count)
                       .List<Test>();
                case "downDate":
                    return Session
                       .CreateCriteria<Test>()
                       .Add(Restrictions.Eq("User", user))
                       .AddOrder(Order.Asc("ExecutionDate"))
                       .SetFirstResult((page - 1) * count)
                       .SetMaxResults(count)
                       .List<Test>();
                default:
                    return Session
                        .CreateCriteria<Test>()
                         .Add(Restrictions.Eq("User", user))
                        .AddOrder(Order.Asc("Grade"))
                        .SetFirstResult((page - 1) * count)
                        .SetMaxResults(count)
                        .List<Test>();
            }
        }

        /// <summary>
        /// Matches on the chapter name through the chap alias, not on anything stored on the test.
        /// </summary>
        public IList<Test> SearchTests(string phrase)
        {
            return Session
                .CreateCriteria<Test>()
                .CreateAlias("Chapter", "chap")
                .Add(Restrictions.Like("chap.Name", string.Format("%{0}%", phrase)))
                .List<Test>();
        }

        /// <summary>
        /// Combines the owner restriction with the LIKE on chapter name; both conditions must hold.
        /// </summary>
        public IList<Test> SearchTestsByUser(string phrase, User user)
        {
            return Session
                .CreateCriteria<Test>()
                .Add(Restrictions.Eq("User", user))
                .CreateAlias("Chapter", "chap")
                .Add(Restrictions.Like("chap.Name", string.Format("%{0}%", phrase)))
                .List<Test>();
        }
    }
}
