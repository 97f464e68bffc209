/*
 * Holds an answer text with an integer Type, linked to a Question and to a QuestionsOfTest;
 * AnswerDao filters on all three.
 */
using DataAccess.Interface;

namespace DataAccess.Model
{
    public class Answer : IEntity
    {
        public virtual int Id { get; set; }

        public virtual string Text { get; set; }

        public virtual int Type { get; set; }

        public virtual Question Question { get; set; }

        public virtual QuestionsOfTest QuestionsOfTest { get; set; }
    }
}
