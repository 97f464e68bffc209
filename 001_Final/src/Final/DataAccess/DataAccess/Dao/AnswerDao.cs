/*
 * Looks up answers through the session kept by DaoBase. Each method runs one criteria query that
 * filters by the owning Question, or by the QuestionsOfTest link, and optionally by the integer
 * Type, and returns every match as a list.
 */
using System.Collections.Generic;
using DataAccess.Model;
using NHibernate.Criterion;

namespace DataAccess.Dao
{
    public class AnswerDao : DaoBase<Answer>
    {
        public IList<Answer> GetByQuestion(Question question)
        {
            return Session
                .CreateCriteria<Answer>()
                .Add(Restrictions.Eq("Question", question))
                .List<Answer>();
        }

        public IList<Answer> GetByQuestionAndType(Question question, int type)
        {
            return Session.CreateCriteria<Answer>()
                .Add(Restrictions.Eq("Question", question))
                .Add(Restrictions.Eq("Type", type))
                .List<Answer>();
        }

        /// <summary>
        /// Filters on the QuestionsOfTest association instead of Question, so it finds the answers
        /// of one question as it was placed in a particular test.
        /// </summary>
        public IList<Answer> GetByQuestionsOfTestsAndType(QuestionsOfTest questionsOfTest, int type)
        {
            return Session
                .CreateCriteria<Answer>()
                .Add(Restrictions.Eq("QuestionsOfTest", questionsOfTest))
                .Add(Restrictions.Eq("Type", type))
                .List<Answer>();
        }
    }
}
