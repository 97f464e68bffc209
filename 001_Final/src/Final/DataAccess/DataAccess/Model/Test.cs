/*
 * One attempt by a User at a Chapter, with its float Grade, its execution time and the
 * QuestionsOfTest rows it contains. TestDao sorts and averages on Grade and ExecutionDate.
 */
using System;
using System.Collections.Generic;
using DataAccess.Interface;

namespace DataAccess.Model
{
    public class Test : IEntity
    {
        public virtual int Id { get; set; }

        public virtual float Grade { get; set; }

        public virtual DateTime ExecutionDate { get; set; }

        public virtual User User { get; set; }

        public virtual Chapter Chapter { get; set; }

        public virtual IList<QuestionsOfTest> Questions { get; set; }
    }
}
