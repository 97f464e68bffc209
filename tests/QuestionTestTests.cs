using System;
using System.Linq;
using DataAccess.Dao;
using DataAccess.Model;
using Xunit;

namespace Tests
{
    /// <summary>Questions (job 7) and tests (job 10) of the Admin and Teacher areas</summary>
    public class QuestionTestTests
    {
        /// <summary>The admin in /Admin and a teacher in /Teacher</summary>
        private static (Site, string)[] Areas() => new[]
        {
            (Site.SignIn("admin", "admin"), "/Admin"),
            (Site.SignIn(Site.CreateUser(Site.Unique("ucitel"), "heslo", 2).Login, "heslo"), "/Teacher")
        };

        private static User Student() => Site.CreateUser(Site.Unique("student"), "heslo", 3);

        private static Question NewQuestion(Chapter chapter, params string[] rightAnswers) =>
            Site.CreateQuestion(chapter, "Zaškrtávací", new[] { "Praha", "Brno", "Pha", "Ostrava" }, rightAnswers);

        private static QuestionsOfTest NewTest(User user, Chapter chapter, Question question, float grade, DateTime date, bool state, params string[] given)
        {
            var test = Site.CreateTest(user, chapter, grade, date);
            var questionsOfTest = new QuestionsOfTest { Number = 1, State = state, Test = test, Question = question };
            new QuestionsOfTestDao().Create(questionsOfTest);
            foreach (var text in given)
                new AnswerDao().Create(new Answer { Text = text, Type = 2, QuestionsOfTest = questionsOfTest });
            return questionsOfTest;
        }

        private static string[] RightAnswers(Question question) =>
            new AnswerDao().GetByQuestionAndType(question, 1).Select(a => a.Text).OrderBy(t => t).ToArray();

        [Fact]
        public void CreateStoresTickedOptionsOrTypedAnswerAndListsDetailsAndSearches()
        {
            foreach (var (site, area) in Areas())
            {
                var chapter = Site.CreateChapter();
                var ticked = Site.Unique("Zaskrt");
                var page = site.Post(area + "/Question/Add", "chapterId", chapter.Id.ToString(), "Task", ticked, "Type", "Zaškrtávací",
                    "A", "Praha", "B", "Brno", "C", "Pha", "D", "Ostrava", "checkbox", "A", "checkbox", "C", "checkbox", "", "checkbox", "false");
                Assert.Contains("Otázka z Kapitoly " + chapter.Name + " byla úspěšně vytvořena", page);
                var typed = Site.Unique("Dopln");
                site.Post(area + "/Question/Add", "chapterId", chapter.Id.ToString(), "Task", typed, "Type", "Doplňovací",
                    "checkbox", "", "checkbox", "Plzeň", "checkbox", "false");

                var questions = new QuestionDao().GetByChapter(chapter);
                var first = questions.Single(q => q.Task == ticked);
                Assert.Equal(new[] { "Pha", "Praha" }, RightAnswers(first));
                Assert.Equal(new[] { "Plzeň" }, RightAnswers(questions.Single(q => q.Task == typed)));

                page = site.Get(area + "/Question/Detail/" + first.Id);
                Assert.Contains("<li>Pha</li>", page);
                Assert.DoesNotContain("<li>Brno</li>", page);
                Assert.Contains("class=\"pager\"", site.Get(area + "/Question"));

                page = site.Get(area + "/Question/Search?phrase=" + chapter.Name);
                Assert.Contains(ticked, page);
                Assert.Contains(typed, page);
                Assert.Equal("[\"" + chapter.Name + "\"]", site.Get(area + "/Question/SearchRecords?query=" + chapter.Name));
            }
        }

        [Fact]
        public void CreateAndEditRefuseAnotherType()
        {
            foreach (var (site, area) in Areas())
            {
                var chapter = Site.CreateChapter();
                var question = NewQuestion(chapter, "Praha");
                var page = site.Post(area + "/Question/Add", "chapterId", chapter.Id.ToString(), "Task", "Jiná", "Type", "Jiný", "checkbox", "false");
                Assert.Contains("Zadejte typ otázky ze seznamu!", page);
                page = site.Post(area + "/Question/Update", "Id", question.Id.ToString(), "chapterId", chapter.Id.ToString(),
                    "Task", "Jiná", "Type", "Jiný", "checkbox", "B", "checkbox", "false");
                Assert.Contains("Zadejte typ otázky ze seznamu!", page);

                Assert.Equal(question.Task, new QuestionDao().GetByChapter(chapter).Single().Task);
                Assert.Equal(new[] { "Praha" }, RightAnswers(question));
            }
        }

        [Fact]
        public void EditPreTicksRightAnswersAndUpdateReplacesThem()
        {
            foreach (var (site, area) in Areas())
            {
                var chapter = Site.CreateChapter();
                var question = NewQuestion(chapter, "Praha", "Pha");
                var page = site.Get(area + "/Question/Edit/" + question.Id);
                Assert.Contains("value=\"A\" checked", page);
                Assert.Contains("value=\"C\" checked", page);
                Assert.DoesNotContain("value=\"B\" checked", page);

                var task = Site.Unique("Upraveno");
                page = site.Post(area + "/Question/Update", "Id", question.Id.ToString(), "chapterId", chapter.Id.ToString(), "Task", task,
                    "Type", "Zaškrtávací", "A", "Praha", "B", "Brno", "C", "Pha", "D", "Ostrava", "checkbox", "B", "checkbox", "", "checkbox", "false");
                Assert.Contains("byla úspěšně upravena", page);
                Assert.Equal(task, new QuestionDao().GetById(question.Id).Task);
                Assert.Equal(new[] { "Brno" }, RightAnswers(question));
                Assert.Contains("value=\"B\" checked", site.Get(area + "/Question/Edit/" + question.Id));
            }
        }

        [Fact]
        public void DeleteIsRefusedWhileATestHoldsTheQuestionElseDeletesItsAnswers()
        {
            var student = Student();
            foreach (var (site, area) in Areas())
            {
                var chapter = Site.CreateChapter();
                var held = NewQuestion(chapter, "Praha");
                NewTest(student, chapter, held, 2, DateTime.Now, true, "Praha");
                var page = site.Submit(area + "/Question/Detail/" + held.Id, area + "/Question/Delete/" + held.Id);
                Assert.Contains("Otázka z Kapitoly " + chapter.Name + " je obsažena v testu", page);
                Assert.NotNull(new QuestionDao().GetById(held.Id));

                var free = NewQuestion(chapter, "Praha", "Pha");
                site.Get(area + "/Question/Delete/" + free.Id);
                Assert.NotNull(new QuestionDao().GetById(free.Id));
                page = site.Submit(area + "/Question/Search?phrase=" + chapter.Name, area + "/Question/Delete/" + free.Id);
                Assert.Contains("byla úspěšně smazána", page);
                Assert.Null(new QuestionDao().GetById(free.Id));
                Assert.Empty(new AnswerDao().GetByQuestion(free));
            }
        }

        [Fact]
        public void AnswerShowsRightAnswersBesideTheGivenOnes()
        {
            var chapter = Site.CreateChapter();
            var question = NewQuestion(chapter, "Praha", "Pha");
            var questionsOfTest = NewTest(Student(), chapter, question, 3, DateTime.Now, false, "Ostrava");
            foreach (var (site, area) in Areas())
            {
                var page = site.Get(area + "/Question/Answer/" + questionsOfTest.Id);
                Assert.Contains(question.Task, page);
                Assert.Contains("<li>Pha</li>", page);
                Assert.Contains("<li>Ostrava</li>", page);
                Assert.Contains("špatně", page);
            }
        }

        [Fact]
        public void TestsAreListedSortedAndPerUser()
        {
            var student = Student();
            var chapter = Site.CreateChapter();
            var question = NewQuestion(chapter, "Praha");
            var chapterTest = "/Test/Detail/" + NewTest(student, chapter, question, 1, DateTime.Now.AddYears(5), true, "Praha").Test.Id + "\"";
            var finalTest = "/Test/Detail/" + NewTest(student, null, question, 4, DateTime.Now.AddYears(5).AddMinutes(1), false, "Brno").Test.Id + "\"";
            foreach (var (site, area) in Areas())
            {
                var page = site.Get(area + "/Test/IndexAll?order=upDate");
                Before(page, finalTest, chapterTest);
                Assert.Contains(area + "/Test/Index/" + student.Id, page);

                page = site.Get(area + "/Test/Index/" + student.Id + "?order=downGrade");
                Assert.Contains("Testy uživatele Jan " + student.Surname, page);
                Before(page, finalTest, chapterTest);
                page = site.Get(area + "/Test/Index/" + student.Id + "?order=upGrade");
                Before(page, chapterTest, finalTest);
                Assert.Contains(area + "/Test/Index/" + student.Id + "?order=downDate", page);
            }
        }

        private static void Before(string page, string first, string second)
        {
            Assert.Contains(first, page);
            Assert.Contains(second, page);
            Assert.True(page.IndexOf(first) < page.IndexOf(second));
        }

        [Fact]
        public void TestDetailSearchAndDeleteWithItsAnswers()
        {
            var student = Student();
            foreach (var (site, area) in Areas())
            {
                var chapter = Site.CreateChapter();
                var question = NewQuestion(chapter, "Praha");
                var questionsOfTest = NewTest(student, chapter, question, 1, DateTime.Now, true, "Praha");
                var test = questionsOfTest.Test;

                var page = site.Get(area + "/Test/Detail/" + test.Id);
                Assert.Contains(question.Task, page);
                Assert.Contains("správně", page);
                Assert.Contains(area + "/Question/Answer/" + questionsOfTest.Id, page);

                Assert.Contains(student.Surname, site.Get(area + "/Test/Search?phrase=" + chapter.Name));
                Assert.Equal("[\"" + chapter.Name + "\"]", site.Get(area + "/Test/SearchRecords?query=" + chapter.Name));

                site.Get(area + "/Test/Delete/" + test.Id);
                Assert.NotNull(new TestDao().GetById(test.Id));
                page = site.Submit(area + "/Test/Detail/" + test.Id, area + "/Test/Delete/" + test.Id);
                Assert.Contains("Test uživatele Jan " + student.Surname + " byl úspěšně smazán", page);
                Assert.Null(new TestDao().GetById(test.Id));
                Assert.Null(new QuestionsOfTestDao().GetById(questionsOfTest.Id));
                Assert.Empty(new AnswerDao().GetByQuestionsOfTestsAndType(questionsOfTest, 2));
            }
        }
    }
}
