/*
 * Queries questions: a page in Id order with the total count, every question of one chapter, and a
 * search by chapter name.
 */
using System.Collections.Generic;
using DataAccess.Model;
using NHibernate.Criterion;

namespace DataAccess.Dao
{
    public class QuestionDao : DaoBase<Question>
    {
        public IList<Question> GetQuestionsPaged(int count, int page, out int totalItems)
        {
            totalItems = Session
                .CreateCriteria<Question>()
                .SetProjection(Projections.RowCount())
                .UniqueResult<int>();

            return Session
                .CreateCriteria<Question>()
                .AddOrder(Order.Asc("Id"))
                .SetFirstResult((page - 1) * count)
                .SetMaxResults(count)
                .List<Question>();
        }

        /// <summary>
        /// The chapter is matched by its identity, so an instance loaded in another session still
        /// works.
        /// </summary>
        public IList<Question> GetByChapter(Chapter chapter)
        {
            return Session
                .CreateCriteria<Question>()
                .Add(Restrictions.Eq("Chapter", chapter))
                .List<Question>();
        }

        /// <summary>
        /// Joins the Chapter association under the alias chap, so the LIKE applies to the chapter's
        /// Name and not to the question text. The phrase "alg" matches every question whose chapter
        /// name contains "alg" anywhere.
        /// </summary>
        public IList<Question> SearchQuestions(string phrase)
        {
            return Session
                .CreateCriteria<Question>()
                .CreateAlias("Chapter", "chap")
                .Add(Restrictions.Like("chap.Name", string.Format("%{0}%", phrase)))
                .List<Question>();
        }
    }
}
