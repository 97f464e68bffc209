/*
 * Queries articles: a newest-first page with a total count, every article of one user, and a
 * search for a substring of the title.
 */
using System.Collections.Generic;
using DataAccess.Model;
using NHibernate.Criterion;

namespace DataAccess.Dao
{
    public class ArticleDao : DaoBase<Article>
    {
        /// <summary>
        /// page is one-based, so with count 10 and page 3 the query skips (3 - 1) * 10 = 20 rows
        /// and returns rows 21 to 30, sorted by AddedDate descending. totalItems counts every
        /// article, so the caller can work out the number of pages.
        /// </summary>
        public IList<Article> GetArticlesPaged(int count, int page, out int totalItems)
        {
            totalItems = Session
                .CreateCriteria<Article>()
                .SetProjection(Projections.RowCount())
                .UniqueResult<int>();

            return Session
                .CreateCriteria<Article>()
                .AddOrder(Order.Desc("AddedDate"))
                .SetFirstResult((page - 1) * count)
                .SetMaxResults(count)
                .List<Article>();
        }

        public IList<Article> GetByUser(User user)
        {
            return Session
                .CreateCriteria<Article>()
                .Add(Restrictions.Eq("User", user))
                .List<Article>();
        }

        public IList<Article> SearchArticles(string phrase)
        {
            return Session
                .CreateCriteria<Article>()
                .Add(Restrictions.Like("Title", string.Format("%{0}%", phrase)))
                .List<Article>();
        }
    }
}
