/*
 * Reads chapters for paged listing, for search by name and for gathering keywords, using the
 * session opened by DaoBase.
 */
using System.Collections.Generic;
using System.Linq;
using DataAccess.Model;
using NHibernate.Criterion;

namespace DataAccess.Dao
{
    public class ChapterDao : DaoBase<Chapter>
    {
        /// <summary>
        /// Pages in ascending Id order, so a chapter keeps its place across pages. totalItems is
        /// the count of all chapters.
        /// </summary>
        public IList<Chapter> GetChaptersPaged(int count, int page, out int totalItems)
        {
            totalItems = Session
                .CreateCriteria<Chapter>()
                .SetProjection(Projections.RowCount())
                .UniqueResult<int>();

            return Session
                .CreateCriteria<Chapter>()
                .AddOrder(Order.Asc("Id"))
                .SetFirstResult((page - 1) * count)
                .SetMaxResults(count)
                .List<Chapter>();
        }

        public IList<Chapter> SearchChapters(string phrase)
        {
            return Session
                .CreateCriteria<Chapter>()
                .Add(Restrictions.Like("Name", string.Format("%{0}%", phrase)))
                .List<Chapter>();
        }

        /// <summary>
        /// Loads every chapter and joins their Keywords, each followed by a comma and a space.
        /// Chapters with "a" and "b" give "a, b, ", and no chapters give an empty string.
        /// </summary>
        public string GetAllKeywords()
        {
            var all = Session
                .QueryOver<Chapter>()
                .List<Chapter>();

            return all.Aggregate("", (current, chapter) => current + chapter.Keywords + ", ");
        }
    }
}
