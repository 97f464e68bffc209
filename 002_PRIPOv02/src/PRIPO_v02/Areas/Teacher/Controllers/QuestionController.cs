/*
 * Lets users in the admin or teacher role list, search, create, edit, delete and inspect
 * questions. The correct answers of a question are kept as separate Answer records of type 1. Add
 * and Update rebuild them from a comma-separated "checkbox" form field, and Edit turns them back
 * into a letter list for the form. Each action builds its own DAO objects for the request.
 * Outcomes reach the index page as TempData messages under "message-success" or "message-error".
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using DataAccess.Dao;
using DataAccess.Model;

namespace PRIPO_v02.Areas.Teacher.Controllers
{
    [Authorize(Roles = "admin, teacher")]
    public class QuestionController : Controller
    {
        public ActionResult Index(int? page)
        {
            const int itemsOnPage = 10;
            // A missing page number falls back to the first page, and each page holds a fixed ten
            // items.
            var currentPage = page ?? 1;
            ViewBag.CurrentPage = currentPage;
            ViewBag.ItemsOnPage = itemsOnPage;

            var numberOfItems = 0;
            var list = new QuestionDao().GetQuestionsPaged(itemsOnPage, currentPage, out numberOfItems);

            // AJAX requests get only the partial view, so the list can be swapped in place, while
            // normal requests get the full page.
            return Request.IsAjaxRequest() ? this.PartialView(list) : View(list);
        }

        public JsonResult SearchRecords(string query)
        {
            var list = new QuestionDao().SearchQuestions(query);
            // Every search result must have its Chapter loaded, since its name is read here.
            var chapterNames = list.Select(question => question.Chapter.Name).ToList();

            IList<string> responses = new List<string>();
            // Where is evaluated lazily, so each name is checked against the entries added so far.
            // For example, ["Algebra", "Geometry", "Algebra"] becomes ["Algebra", "Geometry"].
            foreach (var name in chapterNames.Where(response => !responses.Contains(response)))
            {
                responses.Add(name);
            }
            return Json(responses, JsonRequestBehavior.AllowGet);
        }

        public ActionResult Search(string phrase)
        {
            var list = new QuestionDao().SearchQuestions(phrase);

            return Request.IsAjaxRequest() ? this.PartialView("Index", list) : View("Index", list);
        }

        public ActionResult Create()
        {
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
                var checkbox = Request.Form["checkbox"];
                // Checkbox helpers post "false" for unticked boxes, and a trailing comma leaves an
                // empty entry, so both are skipped below. The letters A to D are replaced by the
                // matching option text, and any other value is stored as the answer text
                // unchanged. For example, "A,false,C," stores the texts of options A and C.
                var answers = checkbox.Split(',');

                question.Chapter = chapter;

                // The question is saved before its answers, because each answer refers to it.
                questionDao.Create(question);

                foreach(var answer in answers)
                {
                    if (answer == "false" || answer == string.Empty) continue;
                    var newAnswer = new Answer
                    {
                        Type = 1,
                        Question = question,
                        
                        Text = answer == "A" ? question.A : answer == "B" ? question.B : answer == "C" ? question.C : answer == "D" ? question.D : answer
                    };

                    answerDao.Create(newAnswer);
                }

                TempData["message-success"] = "Otázka z Kapitoly " + question.Chapter.Name + " byla úspěšně vytvořena";
            } else
            {
                ViewBag.Chapters = new ChapterDao().GetAll();
                return View("Create", question);
            }

            // The question's properties are passed as route values for the redirect to the list.
            return RedirectToAction("Index", "Question", question);
        }

        public ActionResult Edit(int id)
        {
            var question = new QuestionDao().GetById(id);
            var answerDao = new AnswerDao();
            var answerList = answerDao.GetByQuestion(question);

            // Each stored answer is matched back to a letter by comparing its text with the
            // options in the order A, B, C, D. If two options share the same text, the earlier
            // letter wins. Text that matches no option is kept as it is.
            foreach(var answer in answerList)
            {
                if (answer.Text == question.A) {
                    // ViewBag.Answer starts as null, and appending a string to it yields just that
                    // string. Answers matching A and C therefore give "A,C,".
                    ViewBag.Answer += "A,";
                } else if (answer.Text == question.B) {
                    ViewBag.Answer += "B,";
                } else if (answer.Text == question.C) {
                    ViewBag.Answer += "C,";
                } else if (answer.Text == question.D) {
                    ViewBag.Answer += "D,";
                } else
                {
                    var text = answer.Text + ",";

                    ViewBag.Answer += text;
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
                // Only the type 1 answers are removed and then rebuilt from the form, so the given
                // answers of type 2 stay untouched.
                var answerList = answerDao.GetByQuestionAndType(question, 1);

                foreach (var answer in answerList)
                {
                    answerDao.Delete(answer);
                }

                var checkbox = Request.Form["checkbox"];
                var answers = checkbox.Split(',');

                question.Chapter = chapter;

                // The Chapter is set before the update, so the chapter chosen in the form is what
                // gets stored.
                questionDao.Update(question);

                foreach (var answer in answers)
                {
                    if (answer == "false" || answer == string.Empty) continue;
                    var newAnswer = new Answer
                    {
                        Type = 1,
                        Question = question,
                        Text =
                        answer == "A"
                            ? question.A
                            : answer == "B" ? question.B
                            : answer == "C" ? question.C
                            : answer == "D" ? question.D
                            : answer
                    };

                    answerDao.Create(newAnswer);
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
            var questionDao = new QuestionDao();
            var question = questionDao.GetById(id);
            var questionsOfTestsDao = new QuestionsOfTestDao();
            var questionList = questionsOfTestsDao.GetByQuestion(question);

            // A question used in any test is kept, and an error message is shown instead.
            if (questionList.Count == 0)
            {
                var answerDao = new AnswerDao();
                var answerList = answerDao.GetByQuestion(question);

                // The answers refer to the question, so they are deleted before it.
                foreach (var answer in answerList)
                {
                    answerDao.Delete(answer);
                }

                questionDao.Delete(question);
                TempData["message-success"] = "Otázka z Kapitoly " + question.Chapter.Name + " byla úspěšně smazána";
            } else
            {
                TempData["message-error"] = "Otázka z Kapitoly " + question.Chapter.Name + " je obsažena v testu";
            }

            return RedirectToAction("Index", "Question");
        }

        /// <summary>
        /// The id here is a QuestionsOfTest id, not a question id.
        /// </summary>
        public ActionResult Answer(int id)
        {
            var questionsOfTest = new QuestionsOfTestDao().GetById(id);
            var answerDao = new AnswerDao();

            // Type 1 answers are the correct answers of the question itself, while type 2 answers
            // belong to this particular test entry.
            ViewBag.RightAnswers = answerDao.GetByQuestionAndType(questionsOfTest.Question, 1);
            ViewBag.Answers = answerDao.GetByQuestionsOfTestsAndType(questionsOfTest, 2);

            return Request.IsAjaxRequest() ? this.PartialView(questionsOfTest) : View(questionsOfTest);
        }

        public ActionResult Detail(int id)
        {
            var question = new QuestionDao().GetById(id);
            // Only the correct answers (type 1) are shown with the question.
            ViewBag.Answers = new AnswerDao().GetByQuestionAndType(question ,1);

            return Request.IsAjaxRequest() ? this.PartialView(question) : View(question);
        }
    }
}
