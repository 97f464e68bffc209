/*
 * Queries the rows that place a question into a test. Rows can be looked up by question, by test,
 * or by test together with the position Number, and there is also a paged listing.
 */
using System.Collections.Generic;
using DataAccess.Model;
using NHibernate.Criterion;

namespace DataAccess.Dao
{
    public class QuestionsOfTestDao : DaoBase<QuestionsOfTest>
    {
        /// <summary>
        /// Sorts by Number across all tests together, so rows with the same Number from different
        /// tests sit next to each other. totalItems counts every row.
        /// </summary>
        public IList<QuestionsOfTest> GetQuestionsOfTestsPaged(int count, int page, out int totalItems)
        {
            totalItems = Session
                .CreateCriteria<QuestionsOfTest>()
                .SetProjection(Projections.RowCount())
                .UniqueResult<int>();

            return Session
                .CreateCriteria<QuestionsOfTest>()
                .AddOrder(Order.Asc("Number"))
                .SetFirstResult((page - 1) * count)
                .SetMaxResults(count)
                .List<QuestionsOfTest>();
        }

        public IList<QuestionsOfTest> GetByQuestion(Question question)
        {
            return Session
                .CreateCriteria<QuestionsOfTest>()
                .Add(Restrictions.Eq("Question", question))
                .List<QuestionsOfTest>();
        }

        public IList<QuestionsOfTest> GetByTest(Test test)
        {
            return Session
                .CreateCriteria<QuestionsOfTest>()
                .Add(Restrictions.Eq("Test", test))
                .List<QuestionsOfTest>();
        }

        /// <summary>
        /// Returns null if the test has no question at that Number. UniqueResult throws when more
        /// than one row matches, so each Number is expected only once in a test.
        /// </summary>
        public QuestionsOfTest GetByNumberAndTest(Test test, int number)
        {
            return Session
                .CreateCriteria<QuestionsOfTest>()
                .Add(Restrictions.Eq("Test", test))
                .Add(Restrictions.Eq("Number", number))
                .UniqueResult<QuestionsOfTest>();
        }
    }
}
