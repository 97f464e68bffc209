/*
 * Manages chapters for the teacher area: a paged list, name search, detail, create and edit forms
 * with an optional presentation upload, download of that presentation, and cascading deletion.
 * Uploaded files are stored under ~/Uploads/Presentations, named after the chapter with an
 * extension chosen from the MIME type, and every path is built through PresentationPath. The
 * Presentation property holds either that file name or the placeholder text "Prezentace nebyla
 * přiložena" when nothing is attached. Update and Delete read this property to find the old file.
 * Deleting a chapter first removes the dependent answers, test questions, tests and questions,
 * children before parents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using DataAccess.Dao;
using DataAccess.Model;

namespace PRIPO_v02.Areas.Teacher.Controllers
{
    /// <summary>
    /// Restricts every chapter action to the admin and teacher roles.
    /// </summary>
    [Authorize(Roles = "admin, teacher")]
    public class ChapterController : Controller
    {
        // GET: Teacher/Chapter
        public ActionResult Index(int? page)
        {
            // A missing page means page one. Pages hold eight chapters, and ViewBag shares that
            // size with the view.
            int pageNumber = (page ?? 1);
            ViewBag.CurrentPage = pageNumber;
            ViewBag.ItemsOnPage = 8;
            int totalCount;
            ChapterDao chapterDao = new ChapterDao();
            IList<Chapter> chapters = chapterDao.GetChaptersPaged(8, pageNumber, out totalCount);
            if (Request.IsAjaxRequest())
                return PartialView(chapters);
            return View(chapters);
        }

        public JsonResult SearchRecords(string query)
        {
            ChapterDao chapterDao = new ChapterDao();
            IList<Chapter> searchResult = chapterDao.SearchChapters(query);
            IList<string> responses = searchResult.Select(chapter => chapter.Name).ToList();

            IList<string> uniqueResponses = new List<string>();
            // Removes duplicate names while keeping their order, as the article search does: names
            // X, Y, X give [X, Y].
            foreach (string response in responses.Where(response => !uniqueResponses.Contains(response)))
            {
                uniqueResponses.Add(response);
            }

            return Json(uniqueResponses, JsonRequestBehavior.AllowGet);
        }

        public ActionResult Search(string phrase)
        {
            ChapterDao chapterDao = new ChapterDao();
            IList<Chapter> searchResult = chapterDao.SearchChapters(phrase);
            if (Request.IsAjaxRequest())
                return PartialView("Index", searchResult);
            return View("Index", searchResult);
        }

        public ActionResult Detail(int id)
        {
            ChapterDao chapterDao = new ChapterDao();
            Chapter chapter = chapterDao.GetById(id);
            if (Request.IsAjaxRequest())
                return PartialView(chapter);
            return View(chapter);
        }

        public ActionResult Create()
        {
            return View();
        }

        [HttpPost, ValidateInput(false)]
        public ActionResult Add(Chapter chapter, HttpPostedFileBase presentation)
        {
            if (ModelState.IsValid)
            {
                ChapterDao chapterDao = new ChapterDao();
                // If no file is posted, the chapter gets the placeholder text instead of a file
                // name.
                if (presentation != null)
                {
                    // The MIME type sent with the upload picks the extension: a PDF for chapter
                    // "Intro" is saved as Intro.pdf, and that name is stored on the chapter. Any
                    // other type shows the form again with an error, and nothing is saved.
                    switch (presentation.ContentType)
                    {
                        case "application/pdf": //PDF
                            // The file name comes directly from chapter.Name. PresentationPath
                            // rejects a name that would resolve outside the upload folder.
                            presentation.SaveAs(PresentationPath(chapter.Name + ".pdf"));
                            chapter.Presentation = chapter.Name + ".pdf";
                            break;
                        case "application/vnd.openxmlformats-officedocument.presentationml.presentation": //PPTX
                            presentation.SaveAs(PresentationPath(chapter.Name + ".pptx"));
                            chapter.Presentation = chapter.Name + ".pptx";
                            break;
                        case "application/vnd.ms-powerpoint": //PPT
                            presentation.SaveAs(PresentationPath(chapter.Name + ".ppt"));
                            chapter.Presentation = chapter.Name + ".ppt";
                            break;
                        default:
                            TempData["message-error"] = "Pokoušíte se nahrát neznámý soubor pro prezentaci";
                            return View("Create", chapter);
                    }
                }
                else
                {
                    chapter.Presentation = "Prezentace nebyla přiložena";
                }

                // The chapter is stored only after any file has been saved and its name assigned.
                chapterDao.Create(chapter);
                TempData["message-success"] = "Kapitola " + chapter.Name + " byla úspěšně vytvořena";
            }
            else
            {
                return View("Create", chapter);
            }
            return RedirectToAction("Index", "Chapter");
        }

        public ActionResult Edit(int id)
        {
            ChapterDao chapterDao = new ChapterDao();
            Chapter chapter = chapterDao.GetById(id);

            return View(chapter);
        }

        [HttpPost, ValidateInput(false)]
        public ActionResult Update(Chapter chapter, HttpPostedFileBase presentation)
        {
            if (ModelState.IsValid)
            {
                ChapterDao chapterDao = new ChapterDao();
                // A new file is handled only when one was posted and the presentationControl form
                // field is not the placeholder text. A null or empty field also passes, because it
                // differs from the placeholder.
                if ((Request.Form["presentationControl"] != "Prezentace nebyla přiložena" || String.IsNullOrEmpty(Request.Form["presentationControl"])) && presentation != null)
                {
                    switch (presentation.ContentType)
                    {
                        case "application/pdf":
                            // The old file is deleted first because the new name may differ:
                            // replacing Intro.ppt with a PDF writes Intro.pdf, which would
                            // otherwise leave Intro.ppt behind. Here chapter.Presentation is the
                            // posted value, the name from before this update.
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
                        default:
                            TempData["message-error"] = "Pokoušíte se nahrát neznámý soubor pro prezentaci";
                            return View("Edit", chapter);
                    }
                }
                else
                {
                    // Without a usable upload, the field value "Nezměněno" keeps the current
                    // presentation. Any other value, including a missing field, deletes the old
                    // file and stores the placeholder. For example, if the field holds the
                    // placeholder and no file is posted, the old file is deleted and the
                    // placeholder is saved.
                    if (Request.Form["presentationControl"] != "Nezměněno")
                    {
                        if (System.IO.File.Exists(PresentationPath(chapter.Presentation)))
                        {
                            System.IO.File.Delete(PresentationPath(chapter.Presentation));
                        }
                        chapter.Presentation = "Prezentace nebyla přiložena";
                    }
                }
                // Saves whatever Presentation value the branches above have set.
                chapterDao.Update(chapter);
                TempData["message-success"] = "Kapitola " + chapter.Name + " byla úspěšně upravena";
            }
            else
            {
                return View("Edit", chapter);
            }
            return RedirectToAction("Index", "Chapter");
        }

        /// <summary>
        /// Sends the stored presentation. The MIME type is looked up from its extension, and the
        /// stored name is used as the download name.
        /// </summary>
        public FileResult Download(int id)
        {
            ChapterDao chapterDao = new ChapterDao();
            Chapter chapter = chapterDao.GetById(id);
            string path = PresentationPath(chapter.Presentation);

            return File(path, MimeMapping.GetMimeMapping(path), chapter.Presentation);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Delete(int id)
        {
            ChapterDao chapterDao = new ChapterDao();
            Chapter chapter = chapterDao.GetById(id);

            QuestionDao questionDao = new QuestionDao();
            IList<Question> questions = questionDao.GetByChapter(chapter);

            // The presentation file is deleted before any database rows, whichever branch follows.
            if (System.IO.File.Exists(PresentationPath(chapter.Presentation)))
            {
                System.IO.File.Delete(PresentationPath(chapter.Presentation));
            }

            // If the chapter has no questions, it is deleted at once, without looking up tests.
            if (questions.Count == 0)
            {
                chapterDao.Delete(chapter);
                TempData["message-success"] = "Kapitola " + chapter.Name + " byla úspěšně smazána";
                return RedirectToAction("Index", "Chapter");
            }
            // The chapter's tests go first. For each test, its type-2 answers are deleted, then
            // each QuestionsOfTest row, then the test itself, so children are removed before the
            // rows they belong to.
            TestDao testDao = new TestDao();
            IList<Test> tests = testDao.GetByChapter(chapter);
            AnswerDao answerDao = new AnswerDao();
            if (tests.Count != 0)
            {
                QuestionsOfTestDao questionsOfTestDao = new QuestionsOfTestDao();
                foreach (Test test in tests)
                {
                    IList<QuestionsOfTest> questionsOfTests = questionsOfTestDao.GetByTest(test);
                    if (questionsOfTests.Count != 0)
                    {
                        foreach (QuestionsOfTest questionsOfTest in questionsOfTests)
                        {
                            IList<Answer> answers = answerDao.GetByQuestionsOfTestsAndType(questionsOfTest, 2);
                            foreach (Answer answer in answers)
                            {
                                answerDao.Delete(answer);
                            }
                            questionsOfTestDao.Delete(questionsOfTest);
                        }
                        // Questions is cleared before the delete so the test no longer refers to
                        // the QuestionsOfTest rows just removed.
                        test.Questions = null;
                        testDao.Delete(test);
                    }
                    else
                    {
                        testDao.Delete(test);
                    }
                }
            }

            // Next come each question's type-1 answers and the question itself, and last the
            // chapter.
            foreach (Question question in questions)
            {
                IList<Answer> answers = answerDao.GetByQuestionAndType(question, 1);
                foreach (Answer answer in answers)
                {
                    answerDao.Delete(answer);
                }
                questionDao.Delete(question);
            }
            chapterDao.Delete(chapter);
            TempData["message-success"] = "Kapitola " + chapter.Name + " byla úspěšně smazána";

            return RedirectToAction("Index", "Chapter");
        }

        /// <summary>
        /// Maps a stored file name to a full path inside the upload folder. The folder gets a
        /// trailing separator so the prefix check cannot match a sibling folder such as
        /// Presentations2. GetFullPath resolves ".." segments, so "../Web.config" ends up outside
        /// the folder and is refused with HTTP 400. A null name becomes the folder itself, and the
        /// comparison ignores case.
        /// </summary>
        private string PresentationPath(string fileName)
        {
            string folder = System.IO.Path.GetFullPath(Server.MapPath("~/Uploads/Presentations/"));
            if (!folder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                folder += System.IO.Path.DirectorySeparatorChar;
            string path = System.IO.Path.GetFullPath(System.IO.Path.Combine(folder, fileName ?? String.Empty));
            if (!path.StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                throw new HttpException(400, "Neplatný název souboru prezentace");
            return path;
        }
    }
}
