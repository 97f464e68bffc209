using System;
using System.IO;
using System.Linq;
using DataAccess.Dao;
using DataAccess.Model;
using Xunit;

namespace Tests
{
    public class ArticleChapterTests
    {
        private const string None = "Prezentace nebyla přiložena";

        private static readonly string Presentations = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "../../../../002_PRIPOv02/src/PRIPO_v02/Uploads/Presentations"));

        /// <summary>Admin signed in to /Admin, a new teacher signed in to /Teacher</summary>
        private static Tuple<string, Site, string>[] Areas()
        {
            var teacher = Site.CreateUser(Site.Unique("ucitel"), "heslo", 2);
            return new[]
            {
                Tuple.Create("/Admin", Site.SignIn("admin", "admin"), "admin"),
                Tuple.Create("/Teacher", Site.SignIn(teacher.Login, "heslo"), teacher.Login)
            };
        }

        private static byte[] Pdf(string text)
        {
            return System.Text.Encoding.UTF8.GetBytes("%PDF-1.4 " + text).Concat(new byte[] { 0, 1, 255 }).ToArray();
        }

        [Fact]
        public void ArticlesAreListedCreatedShownEditedSearchedAndDeleted()
        {
            var newest = Site.Unique("Nejnovejsi");
            new ArticleDao().Create(new Article { Title = newest, Text = "T", AddedDate = DateTime.Now.AddYears(100) });
            foreach (var area in Areas())
            {
                var site = area.Item2;
                var page = site.Get(area.Item1 + "/Article");
                Assert.Contains(newest, page);
                Assert.Contains("Strana:", page);

                var title = Site.Unique("Clanek");
                page = site.Post(area.Item1 + "/Article/Add", "Title", title, "Text", "Obsah článku");
                Assert.Equal(area.Item1 + "/Article", site.Url);
                Assert.Contains("Článek byl úspěšně přidán", page);
                var article = new ArticleDao().SearchArticles(title).Single();
                Assert.Equal(area.Item3, article.User.Login);
                Assert.True((DateTime.Now - article.AddedDate).TotalMinutes < 5);
                Assert.Contains("Obsah článku", site.Get(area.Item1 + "/Article/Detail/" + article.Id));
                Assert.Contains("value=\"" + title + "\"", site.Get(area.Item1 + "/Article/Edit/" + article.Id));

                page = site.Post(area.Item1 + "/Article/Update", "Id", article.Id.ToString(), "Title", title + "x", "Text", "Nový");
                Assert.Contains("Článek " + title + "x byl úspěšně upraven", page);
                Assert.Equal("Nový", new ArticleDao().GetById(article.Id).Text);

                page = site.Get(area.Item1 + "/Article/Search?phrase=" + title);
                Assert.Contains(area.Item1 + "/Article/Detail/" + article.Id, page);
                Assert.Equal("[\"" + title + "x\"]", site.Get(area.Item1 + "/Article/SearchRecords?query=" + title));

                site.Get(area.Item1 + "/Article/Delete/" + article.Id);
                Assert.NotNull(new ArticleDao().GetById(article.Id));
                page = site.Submit(area.Item1 + "/Article/Detail/" + article.Id, area.Item1 + "/Article/Delete/" + article.Id);
                Assert.Contains("Článek " + title + "x byl úspěšně smazán", page);
                Assert.Null(new ArticleDao().GetById(article.Id));
            }
        }

        [Fact]
        public void ArticleWithoutTitleIsRefused()
        {
            var site = Site.SignIn("admin", "admin");
            var title = Site.Unique("Prazdny");
            var page = site.Post("/Admin/Article/Add", "Title", "", "Text", title);
            Assert.Contains("Titulek článku je vyžadován!", page);
            Assert.DoesNotContain(new ArticleDao().GetAll(), a => a.Text == title);

            var id = (int)new ArticleDao().Create(new Article { Title = title, Text = "T", AddedDate = DateTime.Now });
            page = site.Post("/Admin/Article/Update", "Id", id.ToString(), "Title", "", "Text", "Jiný");
            Assert.Contains("Titulek článku je vyžadován!", page);
            Assert.Contains("Úprava článku", page);
            Assert.Contains("action=\"/Admin/Article/Update\"", page);
            Assert.Equal("T", new ArticleDao().GetById(id).Text);
        }

        [Fact]
        public void ChaptersAreListedCreatedWithPresentationDownloadedSearchedAndDeleted()
        {
            foreach (var area in Areas())
            {
                var site = area.Item2;
                var name = Site.Unique("Kapitola");
                var pdf = Pdf(name);
                var page = site.PostFile(area.Item1 + "/Chapter/Add", pdf, "slides.pdf", "application/pdf", "Name", name,
                    "Keywords", "klic", "Description", "Popis", "ChapterContent", "Obsah kapitoly", "NumberOfQuestions", "3");
                Assert.Contains("Kapitola " + name + " byla úspěšně vytvořena", page);
                var chapter = new ChapterDao().SearchChapters(name).Single();
                Assert.Equal(name + ".pdf", chapter.Presentation);
                Assert.Equal(3, chapter.NumberOfQuestions);

                var position = new ChapterDao().GetAll().OrderBy(c => c.Id).ToList().FindIndex(c => c.Id == chapter.Id);
                Assert.Contains(name, site.Get(area.Item1 + "/Chapter?page=" + (position / 8 + 1)));
                page = site.Get(area.Item1 + "/Chapter/Detail/" + chapter.Id);
                Assert.Contains("Obsah kapitoly", page);
                Assert.Contains(area.Item1 + "/Chapter/Download/" + chapter.Id, page);
                Assert.Equal(pdf, site.Download(area.Item1 + "/Chapter/Download/" + chapter.Id));

                Assert.Contains(area.Item1 + "/Chapter/Detail/" + chapter.Id, site.Get(area.Item1 + "/Chapter/Search?phrase=" + name));
                Assert.Equal("[\"" + name + "\"]", site.Get(area.Item1 + "/Chapter/SearchRecords?query=" + name));

                site.Get(area.Item1 + "/Chapter/Delete/" + chapter.Id);
                Assert.NotNull(new ChapterDao().GetById(chapter.Id));
                page = site.Submit(area.Item1 + "/Chapter/Detail/" + chapter.Id, area.Item1 + "/Chapter/Delete/" + chapter.Id);
                Assert.Contains("Kapitola " + name + " byla úspěšně smazána", page);
                Assert.Null(new ChapterDao().GetById(chapter.Id));
                Assert.False(File.Exists(Path.Combine(Presentations, name + ".pdf")));
            }
        }

        [Fact]
        public void PresentationOfAnotherTypeIsRefused()
        {
            var site = Site.SignIn("admin", "admin");
            var name = Site.Unique("Spatna");
            var page = site.PostFile("/Admin/Chapter/Add", Pdf(name), "text.txt", "text/plain", "Name", name,
                "Keywords", "k", "ChapterContent", "c", "NumberOfQuestions", "1");
            Assert.Contains("Pokoušíte se nahrát neznámý soubor pro prezentaci", page);
            Assert.Empty(new ChapterDao().SearchChapters(name));
            Assert.False(File.Exists(Path.Combine(Presentations, name + ".pdf")));
        }

        [Fact]
        public void ChapterEditKeepsReplacesAndRemovesThePresentation()
        {
            foreach (var area in Areas())
            {
                var site = area.Item2;
                var name = Site.Unique("Uprava");
                site.PostFile(area.Item1 + "/Chapter/Add", Pdf("prvni"), "a.pdf", "application/pdf", "Name", name,
                    "Keywords", "k", "ChapterContent", "c", "NumberOfQuestions", "1");
                var id = new ChapterDao().SearchChapters(name).Single().Id.ToString();
                Assert.Contains("value=\"" + name + ".pdf\"", site.Get(area.Item1 + "/Chapter/Edit/" + id));
                string[] fields = { "Id", id, "Presentation", name + ".pdf", "Name", name, "Keywords", "k2",
                    "ChapterContent", "c", "NumberOfQuestions", "2", "presentationControl", "Nezměněno" };

                var page = site.PostFile(area.Item1 + "/Chapter/Update", null, null, null, fields);
                Assert.Contains("Kapitola " + name + " byla úspěšně upravena", page);
                Assert.Equal("k2", new ChapterDao().GetById(int.Parse(id)).Keywords);
                Assert.Equal(Pdf("prvni"), site.Download(area.Item1 + "/Chapter/Download/" + id));

                page = site.PostFile(area.Item1 + "/Chapter/Update", Pdf("druha"), "b.pdf", "application/pdf", fields);
                Assert.Equal(Pdf("druha"), site.Download(area.Item1 + "/Chapter/Download/" + id));

                page = site.PostFile(area.Item1 + "/Chapter/Update", Pdf("x"), "b.txt", "text/plain", fields);
                Assert.Contains("Pokoušíte se nahrát neznámý soubor pro prezentaci", page);
                Assert.Equal(Pdf("druha"), site.Download(area.Item1 + "/Chapter/Download/" + id));

                fields[fields.Length - 1] = None;
                site.PostFile(area.Item1 + "/Chapter/Update", null, null, null, fields);
                Assert.Equal(None, new ChapterDao().GetById(int.Parse(id)).Presentation);
                Assert.False(File.Exists(Path.Combine(Presentations, name + ".pdf")));
                Assert.DoesNotContain("/Chapter/Download/", site.Get(area.Item1 + "/Chapter/Detail/" + id));
            }
        }

        [Fact]
        public void ChapterDeleteTakesItsQuestionsTestsAndAnswers()
        {
            var chapter = Site.CreateChapter();
            var question = Site.CreateQuestion(chapter, "Doplňovací", new string[0]);
            var right = new Answer { Text = "2", Type = 1, Question = question };
            new AnswerDao().Create(right);
            var student = Site.CreateUser(Site.Unique("zak"), "heslo", 3);
            var test = Site.CreateTest(student, chapter, 1);
            var ofTest = new QuestionsOfTest { Number = 1, State = true, Test = test, Question = question };
            new QuestionsOfTestDao().Create(ofTest);
            var given = new Answer { Text = "2", Type = 2, QuestionsOfTest = ofTest };
            new AnswerDao().Create(given);

            var page = Site.SignIn("admin", "admin").Submit("/Admin/Chapter/Detail/" + chapter.Id, "/Admin/Chapter/Delete/" + chapter.Id);
            Assert.Contains("Kapitola " + chapter.Name + " byla úspěšně smazána", page);
            Assert.Null(new ChapterDao().GetById(chapter.Id));
            Assert.Null(new QuestionDao().GetById(question.Id));
            Assert.Null(new TestDao().GetById(test.Id));
            Assert.Null(new QuestionsOfTestDao().GetById(ofTest.Id));
            Assert.Null(new AnswerDao().GetById(right.Id));
            Assert.Null(new AnswerDao().GetById(given.Id));
        }
    }
}
