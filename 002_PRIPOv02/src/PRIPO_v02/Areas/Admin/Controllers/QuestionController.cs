/*
 * Admin pages for multiple-choice questions: paged listing, search, create, edit, delete, detail,
 * and a view of how one question in a test was answered. Each question carries four option texts A
 * to D, and its right answers are stored as separate Answer records of Type 1, whose Text is
 * copied from a chosen option or taken verbatim from the posted value. Add and Update first save
 * the question, then turn the comma-separated "checkbox" form field into those Type 1 answers.
 * Edit rebuilds that comma-separated string from the stored answers so the form can pre-check it.
 * Each action builds its own DAO objects, and only TempData messages carry state across a
 * redirect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using DataAccess.Dao;
using DataAccess.Model;

namespace PRIPO_v02.Areas.Admin.Controllers
{
    /// <summary>
    /// Every action in this controller needs the "admin" role.
    /// </summary>
    [Authorize(Roles = "admin")]
    public class QuestionController : Controller
    {
        public ActionResult Index(int? page)
        {
            // A missing page number falls back to the first page.
            var currentPage = page ?? 1;
            ViewBag.CurrentPage = currentPage;
            ViewBag.ItemsOnPage = 10;
            int totalItems;
            var dao = new QuestionDao();
            // The page size passed here is the same 10 as ItemsOnPage above, so the view's paging
            // matches the rows returned; the DAO fills totalItems.
            IList<Question> questions = dao.GetQuestionsPaged(10, currentPage, out totalItems);
            // Ajax requests get the list without the layout, and normal requests get the full
            // page.
            if (Request.IsAjaxRequest())
                return PartialView(questions);
            return View(questions);
        }

        /// <summary>
        /// Returns the distinct chapter names of the questions matching the query, as JSON that GET
        /// may fetch; matches in chapters X, X and Y give ["X","Y"].
        /// </summary>
        public JsonResult SearchRecords(string query)
        {
            var dao = new QuestionDao();
            var searchedQuestions = dao.SearchQuestions(query);
            IList<string> responses = searchedQuestions.Select(question => question.Chapter.Name).ToList();
            IList<string> uniqueResponses = new List<string>();
            // The Where filter runs lazily for each element, so it checks against the list as it
            // grows, and each name is kept once, in the order first met.
            foreach (var response in responses.Where(response => !uniqueResponses.Contains(response)))
            {
                uniqueResponses.Add(response);
            }
            return Json(uniqueResponses, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Shows the results in the Index view, but sets none of the paging values that Index puts
        /// in ViewBag.
        /// </summary>
        public ActionResult Search(String phrase)
        {

            var dao = new QuestionDao();
            var questions = dao.SearchQuestions(phrase);

            if (Request.IsAjaxRequest())
                return PartialView("Index", questions);
            return View("Index", questions);
        }

        public ActionResult Create()
        {
            // The chapter list fills the chapter selector; a failed Add or Update loads it again
            // before showing the form.
            ViewBag.Chapters = new ChapterDao().GetAll();
            return View();
        }

        [HttpPost]
        public ActionResult Add(Question question, int chapterId)
        {
            if (ModelState.IsValid)
            {
                var questionDao = new QuestionDao();
                var answerDao = new AnswerDao();
                var chapter = new ChapterDao().GetById(chapterId);

                //get arguments from post method
                var checkBox = Request.Form["checkbox"];
                // A posted value "A,false,C" becomes ["A","false","C"]; the loop below skips the
                // "false" and empty entries.
                var args = checkBox.Split(',');

                // The chapter is set before saving, so the question is created with it.
                question.Chapter = chapter;
                // create question
                questionDao.Create(question);
                // Answers are created after the question is saved, so each one refers to the
                // stored question.
                foreach (var arg in args)
                {
                    //skip non-checked
                    if (arg == "false" || arg == string.Empty)
                        continue;

                    // Type 1 marks a right answer; the Answer action reads Type 2 answers
                    // separately as the answers given in a test.
                    var answer = new Answer { Type = 1, Question = question };
                    switch (arg)
                    {
                        case "A":
                            answer.Text = question.A;
                            break;
                        case "B":
                            answer.Text = question.B;
                            break;
                        case "C":
                            answer.Text = question.C;
                            break;
                        case "D":
                            answer.Text = question.D;
                            break;
                        // Any value other than a letter is stored as the answer text as it is.
                        default:
                            answer.Text = arg;
                            break;
                    }
                    answerDao.Create(answer);
                }

                // TempData keeps the message through the redirect below.
                TempData["message-success"] = "Otázka z Kapitoly " + question.Chapter.Name + " byla úspěšně vytvořena";
            }
            else
            {
                ViewBag.Chapters = new ChapterDao().GetAll();
                return View("Create", question);
            }
            // The question object is passed as route values for the redirect.
            return RedirectToAction("Index", "Question", question);
        }

        public ActionResult Edit(int id)
        {
            var dao = new QuestionDao();
            var question = dao.GetById(id);
            var daoAns = new AnswerDao();
            var answers = daoAns.GetByQuestion(question);
            // Turns each stored answer back into the form's format by comparing texts: answers
            // equal to question.A and question.C give "A,C,". When two options share a text, the
            // earlier letter in A to D order wins.
            foreach (var answer in answers)
            {
                if (answer.Text == question.A)
                {
                    if (ViewBag.Answer != null)
                    {
                        ViewBag.Answer += "A,";
                    }
                    else
                    {
                        ViewBag.Answer = "A,";
                    }
                }
                else if (answer.Text == question.B)
                {
                    if (ViewBag.Answer != null)
                    {
                        ViewBag.Answer += "B,";
                    }
                    else
                    {
                        ViewBag.Answer = "B,";
                    }
                }
                else if (answer.Text == question.C)
                {
                    if (ViewBag.Answer != null)
                    {
                        ViewBag.Answer += "C,";
                    }
                    else
                    {
                        ViewBag.Answer = "C,";
                    }
                }
                else if (answer.Text == question.D)
                {
                    if (ViewBag.Answer != null)
                    {
                        ViewBag.Answer += "D,";
                    }
                    else
                    {
                        ViewBag.Answer = "D,";
                    }
                }
                else
                {
                    // An answer text that matches no option is added verbatim, followed by a
                    // comma.
                    var text = answer.Text + ",";
                    if (ViewBag.Answer != null)
                    {
                        ViewBag.Answer += text;
                    }
                    else
                    {
                        ViewBag.Answer = text;
                    }
                }
                
            }
            ViewBag.Chapters = new ChapterDao().GetAll();
            return View(question);
        }

        [HttpPost]
        public ActionResult Update(Question question, int chapterId)
        {
            if (ModelState.IsValid)
            {
                var questionDao = new QuestionDao();
                var answerDao = new AnswerDao();
                var chapter = new ChapterDao().GetById(chapterId);

                //delete all old answers
                var answers = answerDao.GetByQuestionAndType(question, 1);
                // Only Type 1 answers are removed before being rebuilt from the form, so Type 2
                // answers already given in tests stay in place.
                foreach (var answer in answers)
                {
                    answerDao.Delete(answer);
                }

                //get arguments from post method
                var checkBox = Request.Form["checkbox"];
                // The same split as in Add; "false" and empty entries are skipped below.
                var args = checkBox.Split(',');

                // The chapter chosen in the form replaces the old one before the update.
                question.Chapter = chapter;
                // update question
                questionDao.Update(question);
                foreach (var arg in args)
                {
                    //skip non-checked
                    if (arg == "false" || arg == string.Empty)
                        continue;
                    
                    var answer = new Answer { Type = 1, Question = question };
                    switch (arg)
                    {
                        case "A":
                            answer.Text = question.A;
                            break;
                        case "B":
                            answer.Text = question.B;
                            break;
                        case "C":
                            answer.Text = question.C;
                            break;
                        case "D":
                            answer.Text = question.D;
                            break;
                        default:
                            answer.Text = arg;
                            break;
                    }
                    answerDao.Create(answer);
                }

                TempData["message-success"] = "Otázka z Kapitoly " + question.Chapter.Name + " byla úspěšně upravena";
            }
            else
            {
                ViewBag.Chapters = new ChapterDao().GetAll();
                return View("Edit", question);
            }
            return RedirectToAction("Index", "Question", question);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Delete(int id)
        {
            var dao = new QuestionDao();
            var question = dao.GetById(id);
            var questionsOfTestDao = new QuestionsOfTestDao();
            var allQuestionsOfTests = questionsOfTestDao.GetByQuestion(question);
            // The question is deleted only when no test contains it; otherwise only an error
            // message is set.
            if (allQuestionsOfTests.Count == 0)
            {
                var answerDao = new AnswerDao();
                // All of the question's answers are removed before the question itself, whatever
                // their type.
                var answers = answerDao.GetByQuestion(question);
                foreach (var answer in answers)
                {
                    answerDao.Delete(answer);
                }
                dao.Delete(question);
                TempData["message-success"] = "Otázka z Kapitoly " + question.Chapter.Name + " byla úspěšně smazána";
            }
            else
            {
                TempData["message-error"] = "Otázka z Kapitoly " + question.Chapter.Name + " je obsažena v testu";
            }
            
            return RedirectToAction("Index", "Question");
        }

        /// <summary>
        /// The id here belongs to a QuestionsOfTest record, not to a question.
        /// </summary>
        public ActionResult Answer(int id)
        {
            var dao = new QuestionsOfTestDao();
            var questionsOfTest = dao.GetById(id);
            var answerDao = new AnswerDao();
            // The question's right answers (Type 1) are shown beside the answers given for this
            // test entry (Type 2).
            ViewBag.RightAnswers = answerDao.GetByQuestionAndType(questionsOfTest.Question, 1);
            ViewBag.Answers = answerDao.GetByQuestionsOfTestsAndType(questionsOfTest, 2);
            if (Request.IsAjaxRequest())
                return PartialView(questionsOfTest);
            return View(questionsOfTest);
        }

        public ActionResult Detail(int id)
        {
            var dao = new QuestionDao();
            var question = dao.GetById(id);
            // Only the right answers (Type 1) are loaded for the detail view.
            ViewBag.Answers = new AnswerDao().GetByQuestionAndType(question, 1);
            if (Request.IsAjaxRequest())
                return PartialView(question);
            return View(question);
        }
    }
}
