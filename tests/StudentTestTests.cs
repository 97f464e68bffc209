/*
 * Exercises the student area through a signed-in Site: browsing, searching and downloading
 * chapters, generating a chapter test or the fifty-question final test, posting answers and
 * reading the graded result, and listing the student's own tests. Fixtures are built with the Site
 * helpers and the DAO classes. Results are checked both in the returned HTML and in the stored
 * Test and QuestionsOfTest rows. Each test signs in a new student through the Student helper, so
 * it works with a student of its own.
 */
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
        /// <summary>
        /// Refusal text shown when too few questions exist to build a test; both the chapter check
        /// and the final-test check expect it.
        /// </summary>
        private const string TooFew = "pro vytvoření testu nebyl zadán dostatečný počet otázek";

        /// <summary>
        /// Creates a role 3 user with a unique login and returns a session already signed in as
        /// that user, handing the stored user back through the out parameter.
        /// </summary>
        private static Site Student(out User user)
        {
            user = Site.CreateUser(Site.Unique("zak"), "heslo", 3);
            return Site.SignIn(user.Login, "heslo");
        }

        [Fact]
        public void ChaptersListDetailDownloadAndSearch()
        {
            // Points to the web project's presentation folder by climbing four levels up from the
            // test binaries; the chapter's file is written there so the download action can serve
            // it.
            var presentations = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "../../../../002_PRIPOv02/src/PRIPO_v02/Uploads/Presentations"));
            var chapter = Site.CreateChapter(3);
            chapter.Presentation = chapter.Name + ".pdf";
            new ChapterDao().Update(chapter);
            var file = Path.Combine(presentations, chapter.Presentation);
            // The bytes are arbitrary, because the test only compares the downloaded content with
            // what was written.
            File.WriteAllBytes(file, new byte[] { 37, 80, 68, 70, 1, 2, 3 });
            var bare = Site.CreateChapter(2);
            var site = Student(out _);

            // The test counts eight chapters per listing page, so the page holding this chapter is
            // the number of older ids divided by eight plus one. With 17 older chapters that gives
            // page 3.
            var before = new ChapterDao().GetAll().Count(c => c.Id < chapter.Id);
            var page = site.Get("/Student/Chapter?page=" + (before / 8 + 1));
            Assert.Contains(chapter.Name, page);
            Assert.Contains("href=\"/Student/Chapter/Detail/" + chapter.Id + "\"", page);

            page = site.Get("/Student/Chapter/Detail/" + chapter.Id);
            Assert.Contains("Obsah kapitoly", page);
            Assert.Contains("href=\"/Student/Test/Generate?chapterId=" + chapter.Id + "\"", page);
            Assert.Contains("href=\"/Student/Chapter/Download/" + chapter.Id + "\"", page);
            Assert.Equal(File.ReadAllBytes(file), site.Download("/Student/Chapter/Download/" + chapter.Id));
            // The written file is removed once the download is checked. The bare chapter has no
            // presentation, so its detail page must show no download link.
            File.Delete(file);
            Assert.DoesNotContain("/Student/Chapter/Download/", site.Get("/Student/Chapter/Detail/" + bare.Id));

            // A search by the unique name finds only this chapter, and SearchRecords returns the
            // name as a quoted string.
            page = site.Get("/Student/Chapter/Search?phrase=" + chapter.Name);
            Assert.Contains(chapter.Name, page);
            Assert.DoesNotContain(bare.Name, page);
            Assert.Contains("\"" + chapter.Name + "\"", site.Get("/Student/Chapter/SearchRecords?query=" + chapter.Name));
        }

        [Fact]
        public void TakeATestGradesTheAnswersAndShowsThem()
        {
            var chapter = Site.CreateChapter(3);
            var cities = Site.CreateQuestion(chapter, "Zaškrtávací", new[] { "Praha", "Brno", "Ostrava", "Plzeň" }, "Praha", "Brno");
            var yes = Site.CreateQuestion(chapter, "Zaškrtávací", new[] { "Ano", "Ne", "Možná", "Nevím" }, "Ano");
            Site.CreateQuestion(chapter, "Doplňovací", new string[0], "Plzeň");
            var site = Student(out _);

            // Generating a test redirects to the new test's Index page, and the test id is the
            // last segment of that address.
            var page = site.Get("/Student/Test/Generate?chapterId=" + chapter.Id);
            Assert.StartsWith("/Student/Test/Index/", site.Url);
            Assert.Contains(chapter.Name, page);
            var test = new TestDao().GetById(int.Parse(site.Url.Split('/').Last()));
            Assert.Contains("<form action=\"/Student/Test/Evaluate/" + test.Id + "\" method=\"post\">", page);

            var fields = new System.Collections.Generic.List<string>();
            foreach (var questionOfTest in new QuestionsOfTestDao().GetByTest(test))
            {
                // Each question's form fields are named by its number in the test, and the page
                // renders a false value under that name.
                var name = questionOfTest.Number.ToString();
                Assert.Contains("name=\"" + name + "\" value=\"false\"", page);
                // The answers are both right cities, the wrong choice Ne for the one-answer
                // question, and PLZEN typed in capitals without diacritics, which the typed
                // comparison accepts.
                if (questionOfTest.Question.Id == cities.Id)
                    fields.AddRange(new[] { name, "Praha", name, "Brno" });
                else if (questionOfTest.Question.Id == yes.Id)
                    fields.AddRange(new[] { name, "Ne" });
                else
                    fields.AddRange(new[] { name, "PLZEN" });
                // The false value the page renders for every question is posted as well, after the
                // chosen answers.
                fields.AddRange(new[] { name, "false" });
            }
            page = site.Post("/Student/Test/Evaluate/" + test.Id, fields.ToArray());

            Assert.Equal("/Student/Test/Evaluated/" + test.Id, site.Url);
            // Two of the three questions are right, so the stored grade must equal GetGrade(2/3).
            // The result page echoes the given answers and marks the wrong one.
            Assert.Equal(TestHelper.GetGrade(2 / 3f), new TestDao().GetById(test.Id).Grade);
            Assert.Contains("Brno", page);
            Assert.Contains("PLZEN", page);
            Assert.Contains("<td>Ne</td>", page);
            Assert.Contains("Špatně", page);
        }

        [Fact]
        public void TooFewQuestionsAreRefusedAndTheFinalTestTakesFifty()
        {
            var chapter = Site.CreateChapter(2);
            Site.CreateQuestion(chapter, "Doplňovací", new string[0], "Odpověď");
            var site = Student(out _);

            // One question is too few, so the student is sent back to the chapter detail with the
            // refusal.
            var page = site.Get("/Student/Test/Generate?chapterId=" + chapter.Id);
            Assert.Equal("/Student/Chapter/Detail/" + chapter.Id, site.Url);
            Assert.Contains(TooFew, page);

            var count = new QuestionDao().GetAll().Count;
            // The final test needs fifty questions across all chapters. While fewer exist, the
            // refusal sends the student to the chapter list. The loop then tops the total up to
            // exactly fifty, adding none when there are already that many.
            if (count < 50)
            {
                page = site.Get("/Student/Test/Generate?chapterId=100000");
                Assert.Equal("/Student/Chapter", site.Url);
                Assert.Contains(TooFew, page);
            }
            for (var i = count; i < 50; i++)
                Site.CreateQuestion(chapter, "Doplňovací", new string[0], "Odpověď");

            page = site.Get("/Student/Test/Generate?chapterId=100000");
            Assert.StartsWith("/Student/Test/Index/", site.Url);
            Assert.Contains("závěrečný test", page);
            // The generated final test belongs to no chapter and holds exactly fifty questions.
            var test = new TestDao().GetById(int.Parse(site.Url.Split('/').Last()));
            Assert.Null(test.Chapter);
            Assert.Equal(50, new QuestionsOfTestDao().GetByTest(test).Count);
        }

        [Fact]
        public void GradedAndOtherStudentsTestsAreRefused()
        {
            var chapter = Site.CreateChapter(1);
            var site = Student(out var user);
            var graded = Site.CreateTest(user, chapter, 2f);

            // The owner cannot reopen a graded test and lands on the list of own tests instead.
            var page = site.Get("/Student/Test/Index/" + graded.Id);
            Assert.Equal("/Student/Test/IndexAll", site.Url);
            Assert.Contains("Tento test již byl oznámkován", page);

            var other = Student(out _);
            // Another student is sent home or shown the permission message on every action for
            // this test, the post to Evaluate included.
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
            var first = Site.CreateChapter(1);
            var second = Site.CreateChapter(1);
            var site = Student(out var user);
            var good = Site.CreateTest(user, first, 1f);
            var bad = Site.CreateTest(user, second, 4f);
            Site.CreateTest(Site.CreateUser(Site.Unique("cizi"), "heslo", 3), first, 3f);

            var page = site.Get("/Student/Test/IndexAll?order=upGrade");
            // Ascending grade puts the grade 1 test before the grade 4 one, and descending grade
            // reverses the order.
            Assert.True(page.IndexOf(first.Name) < page.IndexOf(second.Name));
            Assert.Contains("href=\"/Student/Test/Evaluated/" + good.Id + "\"", page);
            // The chapter name appears exactly once, so the other student's test on the same
            // chapter is not listed.
            Assert.Single(page.Split(new[] { first.Name }, StringSplitOptions.None).Skip(1));
            page = site.Get("/Student/Test/IndexAll?order=downGrade");
            Assert.True(page.IndexOf(second.Name) < page.IndexOf(first.Name));
            Assert.Contains("href=\"/Student/Test/IndexAll?order=downDate\"", page);

            page = site.Get("/Student/Test/Search?phrase=" + second.Name);
            Assert.Contains("href=\"/Student/Test/Evaluated/" + bad.Id + "\"", page);
            Assert.DoesNotContain(first.Name, page);
            // SearchRecords answers with a JSON array holding only this chapter name.
            Assert.Equal("[\"" + first.Name + "\"]", site.Get("/Student/Test/SearchRecords?query=" + first.Name));
        }
    }
}
