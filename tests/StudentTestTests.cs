using System;
using System.IO;
using System.Linq;
using DataAccess.Dao;
using DataAccess.Model;
using PRIPO_v02.Class;
using Xunit;

namespace Tests
{
    /// <summary>Student area: chapters, taking and grading tests, own tests (jobs 12, 13, 14)</summary>
    public class StudentTestTests
    {
        private const string NoPresentation = "Prezentace nebyla přiložena";
        private const string TooFew = "pro vytvoření testu nebyl zadán dostatečný počet otázek";

        private static Site Student(out User user)
        {
            user = Site.CreateUser(Site.Unique("zak"), "heslo", 3);
            return Site.SignIn(user.Login, "heslo");
        }

        private static Chapter NewChapter(int numberOfQuestions, string presentation = NoPresentation)
        {
            var chapter = new Chapter
            {
                Name = Site.Unique("Kapitola"),
                Keywords = "klíč",
                Description = "Popis",
                ChapterContent = "<p>Obsah kapitoly</p>",
                Presentation = presentation,
                NumberOfQuestions = numberOfQuestions
            };
            new ChapterDao().Create(chapter);
            return chapter;
        }

        /// <summary>A question with its right answers (Answer Type 1)</summary>
        private static Question NewQuestion(Chapter chapter, string type, string[] options, params string[] right)
        {
            var question = new Question { Task = Site.Unique("Otázka"), Type = type, Chapter = chapter };
            if (options.Length == 4)
            {
                question.A = options[0]; question.B = options[1]; question.C = options[2]; question.D = options[3];
            }
            new QuestionDao().Create(question);
            foreach (var text in right)
                new AnswerDao().Create(new Answer { Text = text, Type = 1, Question = question });
            return question;
        }

        private static Test NewTest(User user, Chapter chapter, float grade)
        {
            var test = new Test { User = user, Chapter = chapter, Grade = grade, ExecutionDate = DateTime.Now };
            new TestDao().Create(test);
            return test;
        }

        [Fact]
        public void ChaptersListDetailDownloadAndSearch()
        {
            var presentations = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "../../../../002_PRIPOv02/src/PRIPO_v02/Uploads/Presentations"));
            var chapter = NewChapter(3);
            chapter.Presentation = chapter.Name + ".pdf";
            new ChapterDao().Update(chapter);
            var file = Path.Combine(presentations, chapter.Presentation);
            File.WriteAllBytes(file, new byte[] { 37, 80, 68, 70, 1, 2, 3 });
            var bare = NewChapter(2);
            var site = Student(out _);

            var before = new ChapterDao().GetAll().Count(c => c.Id < chapter.Id);
            var page = site.Get("/Student/Chapter?page=" + (before / 8 + 1));
            Assert.Contains(chapter.Name, page);
            Assert.Contains("href=\"/Student/Chapter/Detail/" + chapter.Id + "\"", page);

            page = site.Get("/Student/Chapter/Detail/" + chapter.Id);
            Assert.Contains("Obsah kapitoly", page);
            Assert.Contains("href=\"/Student/Test/Generate?chapterId=" + chapter.Id + "\"", page);
            Assert.Contains("href=\"/Student/Chapter/Download/" + chapter.Id + "\"", page);
            Assert.Equal(File.ReadAllBytes(file), site.Download("/Student/Chapter/Download/" + chapter.Id));
            File.Delete(file);
            Assert.DoesNotContain("/Student/Chapter/Download/", site.Get("/Student/Chapter/Detail/" + bare.Id));

            page = site.Get("/Student/Chapter/Search?phrase=" + chapter.Name);
            Assert.Contains(chapter.Name, page);
            Assert.DoesNotContain(bare.Name, page);
            Assert.Contains("\"" + chapter.Name + "\"", site.Get("/Student/Chapter/SearchRecords?query=" + chapter.Name));
        }

        [Fact]
        public void TakeATestGradesTheAnswersAndShowsThem()
        {
            var chapter = NewChapter(3);
            var cities = NewQuestion(chapter, "Zaškrtávací", new[] { "Praha", "Brno", "Ostrava", "Plzeň" }, "Praha", "Brno");
            var yes = NewQuestion(chapter, "Zaškrtávací", new[] { "Ano", "Ne", "Možná", "Nevím" }, "Ano");
            NewQuestion(chapter, "Doplňovací", new string[0], "Plzeň");
            var site = Student(out _);

            var page = site.Get("/Student/Test/Generate?chapterId=" + chapter.Id);
            Assert.StartsWith("/Student/Test/Index/", site.Url);
            Assert.Contains(chapter.Name, page);
            var test = new TestDao().GetById(int.Parse(site.Url.Split('/').Last()));
            Assert.Contains("<form action=\"/Student/Test/Evaluate/" + test.Id + "\" method=\"post\">", page);

            var fields = new System.Collections.Generic.List<string>();
            foreach (var questionOfTest in new QuestionsOfTestDao().GetByTest(test))
            {
                var name = questionOfTest.Number.ToString();
                Assert.Contains("name=\"" + name + "\" value=\"false\"", page);
                if (questionOfTest.Question.Id == cities.Id)
                    fields.AddRange(new[] { name, "Praha", name, "Brno" });
                else if (questionOfTest.Question.Id == yes.Id)
                    fields.AddRange(new[] { name, "Ne" });
                else
                    fields.AddRange(new[] { name, "PLZEN" });
                fields.AddRange(new[] { name, "false" });
            }
            page = site.Post("/Student/Test/Evaluate/" + test.Id, fields.ToArray());

            Assert.Equal("/Student/Test/Evaluated/" + test.Id, site.Url);
            Assert.Equal(TestHelper.GetGrade(2 / 3f), new TestDao().GetById(test.Id).Grade);
            Assert.Contains("Brno", page);
            Assert.Contains("PLZEN", page);
            Assert.Contains("<td>Ne</td>", page);
            Assert.Contains("Špatně", page);
        }

        [Fact]
        public void TooFewQuestionsAreRefusedAndTheFinalTestTakesFifty()
        {
            var chapter = NewChapter(2);
            NewQuestion(chapter, "Doplňovací", new string[0], "Odpověď");
            var site = Student(out _);

            var page = site.Get("/Student/Test/Generate?chapterId=" + chapter.Id);
            Assert.Equal("/Student/Chapter/Detail/" + chapter.Id, site.Url);
            Assert.Contains(TooFew, page);

            var count = new QuestionDao().GetAll().Count;
            if (count < 50)
            {
                page = site.Get("/Student/Test/Generate?chapterId=100000");
                Assert.Equal("/Student/Chapter", site.Url);
                Assert.Contains(TooFew, page);
            }
            for (var i = count; i < 50; i++)
                NewQuestion(chapter, "Doplňovací", new string[0], "Odpověď");

            page = site.Get("/Student/Test/Generate?chapterId=100000");
            Assert.StartsWith("/Student/Test/Index/", site.Url);
            Assert.Contains("závěrečný test", page);
            var test = new TestDao().GetById(int.Parse(site.Url.Split('/').Last()));
            Assert.Null(test.Chapter);
            Assert.Equal(50, new QuestionsOfTestDao().GetByTest(test).Count);
        }

        [Fact]
        public void GradedAndOtherStudentsTestsAreRefused()
        {
            var chapter = NewChapter(1);
            var site = Student(out var user);
            var graded = NewTest(user, chapter, 2f);

            var page = site.Get("/Student/Test/Index/" + graded.Id);
            Assert.Equal("/Student/Test/IndexAll", site.Url);
            Assert.Contains("Tento test již byl oznámkován", page);

            var other = Student(out _);
            page = other.Get("/Student/Test/Index/" + graded.Id);
            Assert.Equal("/Student/Home", other.Url);
            Assert.Contains("Nejspíš se pokoušíte vstoupit do oblasti, pro kterou nemáte dostatečné oprávnění.", page);
            page = other.Get("/Student/Test/Evaluated/" + graded.Id);
            Assert.Contains("Pokoušíte se vstoupit do oblasti, pro kterou nemáte dostatečné oprávnění.", page);
            page = other.Post("/Student/Test/Evaluate/" + graded.Id);
            Assert.Contains("Pokoušíte se vstoupit do oblasti, pro kterou nemáte dostatečné oprávnění.", page);
        }

        [Fact]
        public void MyTestsSortSearchAndLinkToTheResult()
        {
            var first = NewChapter(1);
            var second = NewChapter(1);
            var site = Student(out var user);
            var good = NewTest(user, first, 1f);
            var bad = NewTest(user, second, 4f);
            NewTest(Site.CreateUser(Site.Unique("cizi"), "heslo", 3), first, 3f);

            var page = site.Get("/Student/Test/IndexAll?order=upGrade");
            Assert.True(page.IndexOf(first.Name) < page.IndexOf(second.Name));
            Assert.Contains("href=\"/Student/Test/Evaluated/" + good.Id + "\"", page);
            Assert.Single(page.Split(new[] { first.Name }, StringSplitOptions.None).Skip(1));
            page = site.Get("/Student/Test/IndexAll?order=downGrade");
            Assert.True(page.IndexOf(second.Name) < page.IndexOf(first.Name));
            Assert.Contains("href=\"/Student/Test/IndexAll?order=downDate\"", page);

            page = site.Get("/Student/Test/Search?phrase=" + second.Name);
            Assert.Contains("href=\"/Student/Test/Evaluated/" + bad.Id + "\"", page);
            Assert.DoesNotContain(first.Name, page);
            Assert.Equal("[\"" + first.Name + "\"]", site.Get("/Student/Test/SearchRecords?query=" + first.Name));
        }
    }
}
