using System;
using System.Linq;
using DataAccess;
using DataAccess.Dao;
using DataAccess.Model;
using NHibernate.Criterion;
using Xunit;

namespace Tests
{
    /// <summary>The DataAccess calls that no page reaches, straight on the real database</summary>
    public class DataAccessTests
    {
        private static Question NewQuestion(Chapter chapter) => Site.CreateQuestion(chapter, "Doplňovací", new string[0]);

        private static QuestionsOfTest NewQuestionOfTest(Test test, Question question, int number)
        {
            var item = new QuestionsOfTest { Test = test, Question = question, Number = number, State = true };
            new QuestionsOfTestDao().Create(item);
            return item;
        }

        [Fact]
        public void GetByLoginAndPasswordComparesTheStoredString()
        {
            var user = Site.CreateUser(Site.Unique("dao"), "heslo", 3);
            var dao = new UserDao();

            Assert.Equal(user.Id, dao.GetByLoginAndPassword(user.Login, user.Password).Id);
            Assert.Null(dao.GetByLoginAndPassword(user.Login, "heslo"));
            Assert.Null(dao.GetByLoginAndPassword(Site.Unique("nikdo"), user.Password));
        }

        [Fact]
        public void TestsArePagedBySurnameAndOneUsersTestsNewestFirst()
        {
            var chapter = Site.CreateChapter();
            var earlier = Site.CreateUser(Site.Unique("dao"), "heslo", 3);
            var user = Site.CreateUser(earlier.Login + "z", "heslo", 3);
            var day = DateTime.Now.Date;
            var oldest = Site.CreateTest(user, chapter, 3, day.AddDays(-2));
            var middle = Site.CreateTest(user, chapter, 1, day.AddDays(-1));
            var newest = Site.CreateTest(user, chapter, 2, day);
            for (var i = 0; i < 3; i++)
                Site.CreateTest(earlier, chapter, 4);

            // every test whose user's surname comes before ours (at least the 3 of "earlier"),
            // counted by the database itself: a page of that size ends right before ours
            var before = NHibernateHelper.Session.CreateCriteria<Test>().CreateAlias("User", "us")
                .Add(Restrictions.Lt("us.Surname", user.Surname)).List<Test>().Select(t => t.Id).OrderBy(id => id);
            var size = before.Count();

            int total;
            var first = new TestDao().GetTestsPaged(size, 1, out total);
            Assert.Equal(new TestDao().GetAll().Count, total);
            Assert.Equal(before, first.Select(t => t.Id).OrderBy(id => id));
            var ours = new TestDao().GetTestsPaged(size, 2, out total).Take(3).Select(t => t.Id).OrderBy(id => id);
            Assert.Equal(new[] { oldest.Id, middle.Id, newest.Id }, ours);

            first = new TestDao().GetByUserPaged(user, 2, 1, out total);
            var second = new TestDao().GetByUserPaged(user, 2, 2, out total);
            Assert.Equal(3, total);
            Assert.Equal(new[] { newest.Id, middle.Id }, first.Select(t => t.Id));
            Assert.Equal(new[] { oldest.Id }, second.Select(t => t.Id));
        }

        [Fact]
        public void ResultByChapterAndScoreAverageTheGrades()
        {
            var algebra = Site.CreateChapter();
            var geometry = Site.CreateChapter();
            var user = Site.CreateUser(Site.Unique("dao"), "heslo", 3);
            var other = Site.CreateUser(Site.Unique("dao"), "heslo", 3);
            Assert.Equal(0f, user.Score);

            Site.CreateTest(user, algebra, 1);
            Site.CreateTest(user, algebra, 2);
            Site.CreateTest(user, algebra, 4);
            Site.CreateTest(user, geometry, 5);
            Site.CreateTest(other, algebra, 5);

            var result = new TestDao().GetResultForUserByChapter(user, algebra);
            Assert.Equal(7.0 / 3, result.Item1, 4);
            Assert.Equal(3, result.Item2);
            result = new TestDao().GetResultForUserByChapter(user, geometry);
            Assert.Equal(5f, result.Item1);
            Assert.Equal(1, result.Item2);

            Assert.Equal(12.0 / 4, user.Score, 4);
            Assert.Equal(5f, other.Score);
        }

        [Fact]
        public void QuestionsOfTestsArePagedByNumberAndFoundByNumberAndTest()
        {
            var chapter = Site.CreateChapter();
            var question = NewQuestion(chapter);
            var test = Site.CreateTest(Site.CreateUser(Site.Unique("dao"), "heslo", 3), chapter, 2);
            // numbers below every number stored so far: ours come first
            var all = new QuestionsOfTestDao().GetAll();
            var lowest = all.Count == 0 ? 1 : all.Min(q => q.Number);
            var second = NewQuestionOfTest(test, question, lowest - 1);
            var first = NewQuestionOfTest(test, question, lowest - 2);

            int total;
            var page1 = new QuestionsOfTestDao().GetQuestionsOfTestsPaged(2, 1, out total);
            var page2 = new QuestionsOfTestDao().GetQuestionsOfTestsPaged(2, 2, out total);
            Assert.Equal(new QuestionsOfTestDao().GetAll().Count, total);
            Assert.Equal(new[] { first.Id, second.Id }, page1.Select(q => q.Id));
            Assert.Equal(Math.Min(2, total - 2), page2.Count);
            Assert.All(page2, q => Assert.True(q.Number >= second.Number));
            Assert.True(page2.Count < 2 || page2[0].Number <= page2[1].Number);

            var dao = new QuestionsOfTestDao();
            Assert.Equal(second.Id, dao.GetByNumberAndTest(test, lowest - 1).Id);
            Assert.Equal(first.Id, dao.GetByNumberAndTest(test, lowest - 2).Id);
            Assert.Null(dao.GetByNumberAndTest(test, lowest));
        }

        [Fact]
        public void KeywordsOfEveryChapterAndEnoughQuestions()
        {
            var chapter = Site.CreateChapter(3);
            var other = Site.CreateChapter();

            var keywords = new ChapterDao().GetAllKeywords();
            Assert.Contains(chapter.Keywords + ", ", keywords);
            Assert.Contains(other.Keywords + ", ", keywords);
            Assert.All(new ChapterDao().GetAll(), c => Assert.Contains(c.Keywords + ", ", keywords));

            Assert.Equal(0, chapter.ActualQuestions);
            NewQuestion(chapter);
            NewQuestion(chapter);
            NewQuestion(other);
            Assert.Equal(2, chapter.ActualQuestions);
            Assert.False(chapter.Enought);
            NewQuestion(chapter);
            Assert.Equal(3, chapter.ActualQuestions);
            Assert.True(chapter.Enought);
            NewQuestion(chapter);
            Assert.True(chapter.Enought);
        }

        [Fact]
        public void WorthyNeedsFiveTestsAveraging25OrBetterInEveryChapter()
        {
            var worthy = Site.CreateUser(Site.Unique("dao"), "heslo", 3);
            var short1 = Site.CreateUser(Site.Unique("dao"), "heslo", 3);
            var chapters = new ChapterDao().GetAll();
            foreach (var chapter in chapters)
                foreach (var grade in new[] { 1f, 2f, 3f, 3f, 3.5f })
                {
                    Site.CreateTest(worthy, chapter, grade);
                    if (chapter.Id != chapters[0].Id || grade != 3.5f)
                        Site.CreateTest(short1, chapter, grade);
                }
            Assert.True(worthy.Worthy);
            // four tests in one chapter are one short of five
            Assert.False(short1.Worthy);
            // five tests there now, but averaging 2.6
            Site.CreateTest(short1, chapters[0], 4f);
            Assert.False(short1.Worthy);
        }
    }
}
