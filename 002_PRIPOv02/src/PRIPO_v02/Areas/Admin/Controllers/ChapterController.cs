using DataAccess.Dao;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace PRIPO_v02.Areas.Admin.Controllers
{
    /// <summary>
    /// Controller for managing chapters
    /// </summary>
    [Authorize(Roles = "admin")]
    public class ChapterController : Controller
    {
        /// <summary>
        /// Sets pagination and triggers
        /// datatabase for chapters of given page
        /// </summary>
        /// 
        /// <param name="page">Number of active page</param>
        /// <returns>List of chapters according to number of active page</returns>
        public ActionResult Index(int? page)
        {
            var currentPage = page ?? 1;
            ViewBag.CurrentPage = currentPage;
            // Eight chapters per page. This must match the size passed to the dao below, so the
            // pager and the query agree.
            ViewBag.ItemsOnPage = 8;

            int totalItems;
            var chapters = new ChapterDao().GetChaptersPaged(
                8, currentPage,
                out totalItems);

            if (Request.IsAjaxRequest())
                return PartialView(chapters);
            return View(chapters);
        }

        /// <summary>
        /// Triggers chapters dao for list of chapters
        /// that is for JqueryUI autocomplete filled with records
        /// of all chapters in database
        /// </summary>
        /// 
        /// <param name="query">Entered phrase</param>
        /// <returns>List of found chapters</returns>
        public JsonResult SearchRecords(string query)
        {
            var daoChapter = new ChapterDao();

            var found = daoChapter.SearchChapters(query);
            var returnList = from chapter in found
                             select chapter.Name;

            IList<string> responses = returnList.ToList();

            // Drops repeated names and keeps the first-seen order, so the autocomplete lists each
            // chapter name once.
            IList<string> setFilter = new List<string>();
            foreach (var response in from response in responses
                                     where !setFilter.Contains(response)
                                     select response)
            {
                setFilter.Add(response);
            }

            // GET must be allowed for the autocomplete; JsonResult rejects GET otherwise.
            return Json(setFilter, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Triggers chapters dao for list of chapters
        /// that is filtered by given phrase,
        /// then passes it to Index view
        /// </summary>
        /// 
        /// <param name="phrase">Phrase for filtering chapters by name</param>
        /// <returns>Index view filled with chapters</returns>
        public ActionResult Search(string phrase)
        {
            var dao = new ChapterDao();
            var found = dao.SearchChapters(phrase);

            if (Request.IsAjaxRequest())
                return PartialView("Index", found);
            return View("Index", found);
        }

        /// <summary>
        /// Triggers chapter dao and 
        /// gets chapter for given id,
        /// which is then passed into
        /// detail view
        /// </summary>
        /// 
        /// <param name="id">Given id</param>
        /// <returns>Detail of chapter</returns>
        public ActionResult Detail(int id)
        {
            var dao = new ChapterDao();
            var chapter = dao.GetById(id);

            if (Request.IsAjaxRequest())
                return PartialView(chapter);
            return View(chapter);
        }

        /// <summary>
        /// Creates new chapter view
        /// </summary>
        /// 
        /// <returns>Empty new chapter view</returns>
        public ActionResult Create()
        {
            return View();
        }

        /// <summary>
        /// Checks if attched presentation
        /// is valid and proceeds to Add
        /// thats then under circumstances
        /// uploads it to app and send it
        /// to chapters dao for saving in
        /// the database
        /// </summary>
        /// 
        /// <param name="chapter">Inserted chapter</param>
        /// <param name="presentation">Attached presentation</param>
        /// <returns>Chapters index</returns>
        [HttpPost, ValidateInput(false)]
        public ActionResult Add(DataAccess.Model.Chapter chapter,
            HttpPostedFileBase presentation)
        {
            if (ModelState.IsValid)
            {
                var dao = new ChapterDao();

                if (presentation != null)
                {
                    // The content type decides the extension. The file is saved as chapter name
                    // plus extension, and that name is stored. For example, chapter "Intro" with a
                    // PDF gives "Intro.pdf".
                    switch (presentation.ContentType)
                    {
                        case "application/pdf":
                            presentation.SaveAs(PresentationPath(chapter.Name + ".pdf"));
                            chapter.Presentation = chapter.Name + ".pdf";
                            break;
                        case "application/vnd.openxmlformats-officedocument.presentationml.presentation":
                            presentation.SaveAs(PresentationPath(chapter.Name + ".pptx"));
                            chapter.Presentation = chapter.Name + ".pptx";
                            break;
                        case "application/vnd.ms-powerpoint":
                            presentation.SaveAs(PresentationPath(chapter.Name + ".ppt"));
                            chapter.Presentation = chapter.Name + ".ppt";
                            break;
                        // Unknown types return to the form before anything is saved or created.
                        default:
                            TempData["message-error"] = "Pokoušíte se nahrát neznámý soubor pro prezentaci";
                            return View("Create", chapter);
                    }
                }
                else
                {
                    // With no upload, Presentation holds this marker text instead of a file name.
                    // Update compares presentationControl against the same text, so both strings
                    // must stay identical.
                    chapter.Presentation = "Prezentace nebyla přiložena";
                }

                dao.Create(chapter);

                TempData["message-success"] = "Kapitola " + chapter.Name + " byla úspěšně vytvořena";
            }
            else
            {
                return View("Create", chapter);
            }

            return RedirectToAction("Index", "Chapter");
        }

        /// <summary>
        /// Triggers chapters dao and 
        /// gets chapter for given id,
        /// which is then passed into
        /// edit view
        /// </summary>
        /// 
        /// <param name="id">Given id</param>
        /// <returns>Detail of chapter</returns>
        public ActionResult Edit(int id)
        {
            var dao = new ChapterDao();
            var chapter = dao.GetById(id);

            return View(chapter);
        }

        /// <summary>
        /// Checks if attached presentation
        /// is valid and proceeds to Update
        /// thats then under circumstances
        /// uploads it to app and send it
        /// to dao for merging in the
        /// database
        /// </summary>
        /// <param name="chapter">Edited chapter</param>
        /// <param name="presentation">Attached presentation</param>
        /// <returns>Chapters index</returns>
        [HttpPost, ValidateInput(false)]
        public ActionResult Update(DataAccess.Model.Chapter chapter,
            HttpPostedFileBase presentation)
        {
            if (ModelState.IsValid)
            {
                var dao = new ChapterDao();

                // A posted file replaces the presentation unless presentationControl equals the
                // no-attachment marker. An empty presentationControl also lets the file through.
                if ((Request.Form["presentationControl"] != "Prezentace nebyla přiložena" || String.IsNullOrEmpty(Request.Form["presentationControl"])) && presentation != null)
                {
                    switch (presentation.ContentType)
                    {
                        case "application/pdf":
                            // The old file is removed first because the new one may have another
                            // extension and would otherwise leave the old file behind. For
                            // example, "Intro.ppt" replaced by a PDF deletes Intro.ppt and saves
                            // Intro.pdf.
                            if (System.IO.File.Exists(PresentationPath(chapter.Presentation)))
                            {
                                System.IO.File.Delete(PresentationPath(chapter.Presentation));
                            }

                            presentation.SaveAs(PresentationPath(chapter.Name + ".pdf"));
                            chapter.Presentation = chapter.Name + ".pdf";

                            break;
                        case "application/vnd.openxmlformats-officedocument.presentationml.presentation":
                            if (System.IO.File.Exists(PresentationPath(chapter.Presentation)))
                            {
                                System.IO.File.Delete(PresentationPath(chapter.Presentation));
                            }

                            presentation.SaveAs(PresentationPath(chapter.Name + ".pptx"));
                            chapter.Presentation = chapter.Name + ".pptx";

                            break;
                        case "application/vnd.ms-powerpoint":
                            if (System.IO.File.Exists(PresentationPath(chapter.Presentation)))
                            {
                                System.IO.File.Delete(PresentationPath(chapter.Presentation));
                            }

                            presentation.SaveAs(PresentationPath(chapter.Name + ".ppt"));
                            chapter.Presentation = chapter.Name + ".ppt";

                            break;
                        // An unknown type returns before any delete, so the previous presentation
                        // stays on disk and in the record.
                        default:
                            TempData["message-error"] = "Pokoušíte se nahrát neznámý soubor pro prezentaci";
                            return View("Edit", chapter);
                    }
                }
                else
                {
                    // Without a new file, "Nezměněno" keeps the stored presentation as it is. Any
                    // other value deletes the file and stores the no-attachment marker.
                    if (Request.Form["presentationControl"] != "Nezměněno")
                    {
                        if (System.IO.File.Exists(PresentationPath(chapter.Presentation)))
                        {
                            System.IO.File.Delete(PresentationPath(chapter.Presentation));
                        }

                        chapter.Presentation = "Prezentace nebyla přiložena";
                    }
                }

                dao.Update(chapter);

                TempData["message-success"] = "Kapitola "
                    + chapter.Name + " byla úspěšně upravena";
            }
            else
            {
                return View("Edit", chapter);
            }

            return RedirectToAction("Index", "Chapter");
        }

        /// <summary>
        /// Triggers dao, searches for
        /// presentation related to chapter
        /// by given id, prepares combined path 
        /// to the file, loads it, collects file 
        /// documentation and returns it to user
        /// </summary>
        /// 
        /// <param name="id">Chapter identificator</param>
        /// <returns>Found presentation file</returns>
        public FileResult Download(int id)
        {
            var dao = new ChapterDao();
            var chapter = dao.GetById(id);

            // The stored name goes through PresentationPath, so only files inside the
            // presentations folder can be served. The download name and MIME type come from that
            // stored name.
            string path = PresentationPath(chapter.Presentation);
            return File(path, MimeMapping.GetMimeMapping(path), chapter.Presentation);
        }

        /// <summary>
        /// Triggers chapters dao,
        /// tries to find chapter by given
        /// id, triggers question dao to get all
        /// questions that contains this chapter
        /// and contains types, if list of those
        /// questions contains no items, then chapter
        /// is deleted, else all tests, their questions,
        /// their answers and atached files are deleted
        /// recursively
        /// </summary>
        /// 
        /// <param name="id">Given identificator</param>
        /// <returns>Chapter index</returns>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Delete(int id)
        {
            // Records are removed from the most dependent upward: test answers, then test question
            // entries, then tests, then question answers, then questions, and last the chapter.
            var daoChapter = new ChapterDao();
            var chapter = daoChapter.GetById(id);

            var daoQuestion = new QuestionDao();

            var questions = daoQuestion.GetByChapter(chapter);

            // The presentation file is deleted before any record, on both the quick path and the
            // full path.
            if (System.IO.File.Exists(PresentationPath(chapter.Presentation)))
            {
                System.IO.File.Delete(PresentationPath(chapter.Presentation));
            }

            // With no questions, tests are not looked up and the chapter is deleted directly.
            if (questions.Count == 0)
            {
                daoChapter.Delete(chapter);

                TempData["message-success"] = "Kapitola " + chapter.Name
                    + " byla úspěšně smazána";

                return RedirectToAction("Index", "Chapter");
            }

            var daoTest = new TestDao();
            var tests = daoTest.GetByChapter(chapter);

            var daoAnswer = new AnswerDao();

            if (tests.Count != 0)
            {
                var daoQuestionsOfTest = new QuestionsOfTestDao();
                foreach (var test in tests)
                {
                    var questionsOfTest = daoQuestionsOfTest.GetByTest(test);

                    if (questionsOfTest.Count != 0)
                    {
                        foreach (var questionOfTest in questionsOfTest)
                        {
                            // Answers of type 2 belonging to this test entry are removed before
                            // the entry itself.
                            var answers = daoAnswer.GetByQuestionsOfTestsAndType(questionOfTest, 2);
                            foreach (var answer in answers)
                            {
                                daoAnswer.Delete(answer);
                            }
                            daoQuestionsOfTest.Delete(questionOfTest);
                        }

                        // The collection is cleared so the test is deleted without its already
                        // removed question entries still attached.
                        test.Questions = null;

                        daoTest.Delete(test);
                    }
                    else
                    {
                        daoTest.Delete(test);
                    }
                }
            }

            foreach (var question in questions)
            {
                // Answers of type 1 belonging to the question are removed before the question.
                var answers = daoAnswer.GetByQuestionAndType(question, 1);
                foreach (var answer in answers)
                {
                    daoAnswer.Delete(answer);
                }

                daoQuestion.Delete(question);
            }

            daoChapter.Delete(chapter);

            TempData["message-success"] = "Kapitola " + chapter.Name
                + " byla úspěšně smazána";

            return RedirectToAction("Index", "Chapter");
        }

        /// <summary>
        /// Maps a stored file name into ~/Uploads/Presentations and rejects any name that resolves
        /// outside that folder. A null name becomes the folder itself.
        /// </summary>
        private string PresentationPath(string fileName)
        {
            string folder = Path.GetFullPath(Server.MapPath("~/Uploads/Presentations/"));
            // The trailing separator stops the prefix check from accepting a sibling folder whose
            // name starts the same way.
            if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                folder += Path.DirectorySeparatorChar;
            string path = Path.GetFullPath(Path.Combine(folder, fileName ?? String.Empty));
            // Case is ignored so paths that differ only in letter case still count as inside the
            // folder. Names such as "..\x" escape the folder and get a 400.
            if (!path.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                throw new HttpException(400, "Neplatný název souboru prezentace");
            return path;
        }
    }
}
