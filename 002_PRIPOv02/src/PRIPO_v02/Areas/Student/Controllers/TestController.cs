/*
 * Serves a student's own tests: it builds a randomly drawn test, shows it for answering, grades
 * the submitted form, shows the graded result, and lists or searches the student's tests. Generate
 * stores a Test and its numbered QuestionsOfTest rows, then redirects to Index. The form posted
 * from there goes to Evaluate, which stores the answers as type 2, compares them per question with
 * the question's type 1 answers, writes a grade and redirects to Evaluated. Every action resolves
 * the current user from the login name and loads tests only through the user-scoped DAO methods. A
 * nonzero Grade marks a test as already evaluated.
 */
using DataAccess.Dao;
using DataAccess.Model;
using PRIPO_v02.Class;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace PRIPO_v02.Areas.Student.Controllers
{
    /// <summary>
    /// Controller pro testy
    /// </summary>
    [Authorize]
    public class TestController : Controller
    {
        /// <summary>
        /// Akce pro otevření detailu testu
        /// </summary>
        /// <param name="id">id testu</param>
        /// <returns></returns>
        public ActionResult Index(int id)
        {
            UserDao userDao = new UserDao();

            TestDao testDao = new TestDao();
            // The lookup is scoped to the logged-in user, so an unknown id or a test owned by
            // someone else both yield null and end in the redirect below.
            Test test = testDao.GetByIdAndUser(id, userDao.GetByLogin(User.Identity.Name));

            if (test == null)
            {
                TempData["message-error"] = "Nejspíš se pokoušíte vstoupit do oblasti, pro kterou nemáte dostatečné oprávnění.";
                return RedirectToAction("Index", "Home");
            }
            else if (Math.Abs(test.Grade) > 0)
            {
                // Any nonzero grade, positive or negative, counts as graded, so a graded test
                // cannot be opened for answering again; only a grade of zero lets it through.
                TempData["message-error"] = "Tento test již byl oznámkován";
                return RedirectToAction("IndexAll", "Test");
            }
            else
            {
                QuestionsOfTestDao questionOfTestDao = new QuestionsOfTestDao();
                IList<QuestionsOfTest> questionsOfTests = questionOfTestDao.GetByTest(test);

                // The null-conditional is needed because a test built from all questions is stored
                // with no chapter.
                ViewBag.Chapter = test.Chapter?.Name;
                ViewBag.Questions = questionsOfTests;

                // Ajax requests get the view without the layout, so the page can be swapped in
                // place.
                if (Request.IsAjaxRequest())
                {
                    return PartialView(test);
                }
                else
                {
                    return View(test);
                }
            }
        }

        /// <summary>
        /// Akce pro vykreslení stránkování testů
        /// </summary>
        /// <param name="page">stránka pro vykreslení</param>
        /// <param name="order">způsob řazení</param>
        /// <returns></returns>
        public ActionResult IndexAll(int? page, String order)
        {
            int currentPage = page ?? 1;
            int numberOfRows;

            UserDao userDao = new UserDao();
            User user = userDao.GetByLogin(User.Identity.Name);

            TestDao testDao = new TestDao();

            // ClearTests runs before the paged query, so whatever it changes for this user is
            // already reflected in the listed page.
            TestHelper.ClearTests(user.Id);

            // Page size 10 here must match ItemsOnPage below, because the paging partial computes
            // the page count as Ceiling(count / itemsOnPage), for example 23 tests / 10 gives 3
            // pages.
            IList<Test> tests = testDao.GetTestsByUserAndOrderPaged(10, currentPage, out numberOfRows, order, user);

            ViewBag.CurrentPage = currentPage;
            ViewBag.ItemsOnPage = 10;
            ViewBag.Order = order;

            if (Request.IsAjaxRequest())
            {
                return PartialView(tests);
            }
            else
            {
                return View(tests);
            }
        }

        /// <summary>
        /// Akce pro získání výsledků našeptávače vyhledávání testů
        /// </summary>
        /// <param name="query">hledaný výraz</param>
        /// <returns></returns>
        public JsonResult SearchRecords(string query)
        {
            UserDao userDao = new UserDao();
            User user = userDao.GetByLogin(User.Identity.Name);

            TestDao testDao = new TestDao();
            IList<Test> tests = testDao.SearchTestsByUser(query, user);

            // Suggestions are the chapter names of the matching tests, not the tests themselves.
            IList<String> responses = tests.Select(test => test.Chapter.Name).ToList();

            IList<String> uniqueResponses = new List<String>();

            // Where is lazy, so each Contains check sees the names added earlier in this loop;
            // this keeps the first occurrence in order, e.g. [A, B, A] becomes [A, B].
            foreach (string response in responses.Where(response => !uniqueResponses.Contains(response)))
            {
                uniqueResponses.Add(response);
            }

            // AllowGet is required because MVC refuses to return JSON to a GET request by default.
            return Json(uniqueResponses, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Akce pro vykreslení výsledků vyhledávání testů
        /// </summary>
        /// <param name="phrase">hledaný řetězec</param>
        /// <returns></returns>
        public ActionResult Search(string phrase)
        {
            UserDao userDao = new UserDao();
            User user = userDao.GetByLogin(User.Identity.Name);

            TestDao testDao = new TestDao();
            var tests = testDao.SearchTestsByUser(phrase, user);

            if (Request.IsAjaxRequest())
            {

                // Results reuse the IndexAll view; the paging values in ViewBag are not set on
                // this path.
                return PartialView("IndexAll", tests);
            }
            else
            {
                return View("IndexAll", tests);
            }
        }

        /// <summary>
        /// Akce pro detail vyhodnoceného testu
        /// </summary>
        /// <param name="id">id testu</param>
        /// <returns></returns>
        public ActionResult Evaluated(int id)
        {
            UserDao userDao = new UserDao();

            TestDao testDao = new TestDao();
            // Same ownership check as Index: a foreign or missing test gives null.
            Test test = testDao.GetByIdAndUser(id, userDao.GetByLogin(User.Identity.Name));

            if (test == null)
            {
                TempData["message-error"] = "Pokoušíte se vstoupit do oblasti, pro kterou nemáte dostatečné oprávnění.";
                return RedirectToAction("Index", "Home");
            }
            else
            {
                QuestionsOfTestDao questionOfTestDao = new QuestionsOfTestDao();
                IList<QuestionsOfTest> questionsOfTests = questionOfTestDao.GetByTest(test);

                IList<Answer> answers = new List<Answer>();

                // Collects the type 2 answers of every question into one flat list. Evaluate
                // stores the student's answers with that type.
                foreach (QuestionsOfTest questionOfTest in questionsOfTests)
                {
                    AnswerDao answerDao = new AnswerDao();
                    foreach (Answer answer in answerDao.GetByQuestionsOfTestsAndType(questionOfTest, 2))
                    {
                        answers.Add(answer);
                    }
                }

                ViewBag.Answers = answers;

                return View(test);
            }
        }


        /// <summary>
        /// Akce generování testu
        /// </summary>
        /// <param name="chapterId">id kapitoly (100000 pokud se jedná o celkový test ze všech otázek)</param>
        /// <returns></returns>
        public ActionResult Generate(int chapterId)
        {
            UserDao userDao = new UserDao();
            User user = userDao.GetByLogin(User.Identity.Name);

            Chapter chapter = new ChapterDao().GetById(chapterId);

            QuestionDao questionDao = new QuestionDao();
            IList<Question> questions;

            QuestionsOfTestDao questionsOfTestDao = new QuestionsOfTestDao();

            Random random = new Random();
            Test test = new Test()
            {
                ExecutionDate = DateTime.Now,
                User = user
            };


            TestDao testDao = new TestDao();
            var i = 0;
            // The value 100000 selects the overall test drawn from all questions instead of a
            // single chapter.
            switch (chapterId)
            {
                //všechny otázky
                case 100000:

                    questions = questionDao.GetAll();
                    // Exactly 50 distinct questions are drawn below, so fewer than 50 in the pool
                    // cannot fill the test.
                    if (questions.Count < 50)
                    {
                        TempData["message-error"] = "Omlouváme se, ale pro vytvoření testu nebyl zadán dostatečný počet otázek";
                        return RedirectToAction("Index", "Chapter");
                    }

                    test.Chapter = null;

                    IList<int> questionbyId = questions.Select(question => question.Id).ToList();

                    // The test is stored before the loop so each QuestionsOfTest row below links
                    // to a stored test and test.Id is there for the redirect.
                    testDao.Create(test);

                    while (i < 50)
                    {
                        i++;
                        // Drawing without replacement: a random index is taken and removed, so no
                        // question repeats. For example, ids [4, 7, 9] with index 1 give 7, and
                        // [4, 9] remain.
                        int index = random.Next(0, questionbyId.Count);
                        int questionId = questionbyId.ElementAt(index);
                        questionbyId.RemoveAt(index);
                        Question validquestion = questionDao.GetById(questionId);
                        // Number i runs from 1 up. Evaluate uses it as the name of the form field
                        // holding this question's answer.
                        QuestionsOfTest questionOfTest = new QuestionsOfTest()
                        {
                            Question = validquestion,
                            Number = i,
                            Test = test
                        };
                        questionsOfTestDao.Create(questionOfTest);
                    }

                    return RedirectToAction("Index", new { id = test.Id });

                //test pokrývající jednotlivé kapitoly
                default:
                    questions = questionDao.GetByChapter(chapter);
                    // The chapter sets how many questions its test holds. A pool smaller than that
                    // would run the draw out of ids.
                    if (questions.Count < chapter.NumberOfQuestions)
                    {
                        TempData["message-error"] = "Omlouváme se, ale pro vytvoření testu nebyl zadán dostatečný počet otázek";
                        return RedirectToAction("Detail", "Chapter", new { id = chapter.Id });
                    }

                    IList<int> questionsById = questions.Select(question => question.Id).ToList();

                    test.Chapter = chapter;
                    testDao.Create(test);

                    // Same draw-without-replacement loop as above, limited to the chapter's
                    // question count.
                    while (i < chapter.NumberOfQuestions)
                    {
                        i++;

                        int index = random.Next(0, questionsById.Count);
                        int questionId = questionsById.ElementAt(index);

                        questionsById.RemoveAt(index);
                        Question validquestion = questionDao.GetById(questionId);

                        QuestionsOfTest questionOfTest = new QuestionsOfTest()
                        {
                            Question = validquestion,
                            Number = i,
                            Test = test
                        };

                        questionsOfTestDao.Create(questionOfTest);
                    }
                    return RedirectToAction("Index", new { id = test.Id });
            }
        }

        /// <summary>
        /// Akce pro vyhodnocení testu
        /// </summary>
        /// <param name="id">id testu</param>
        /// <returns></returns>
        public ActionResult Evaluate(int id)
        {
            UserDao userDao = new UserDao();

            TestDao testDao = new TestDao();
            Test test = testDao.GetByIdAndUser(id, userDao.GetByLogin(User.Identity.Name));

            if (test == null)
            {
                TempData["message-error"] = "Pokoušíte se vstoupit do oblasti, pro kterou nemáte dostatečné oprávnění.";
                return RedirectToAction("Index", "Home");
            }

            // A test that is already graded is shown as a result instead of being evaluated a
            // second time.
            if (Math.Abs(test.Grade) > 0)
            {
                return RedirectToAction("Evaluated", "Test", new { id = test.Id });
            }

            AnswerDao answerDao = new AnswerDao();
            QuestionsOfTestDao questionOfTestDao = new QuestionsOfTestDao();
            IList<QuestionsOfTest> questionsOfTests = questionOfTestDao.GetByTest(test);
            float good = 0;

            IList<Answer> answers = new List<Answer>();

            foreach (QuestionsOfTest questionOfTest in questionsOfTests)
            {
                // The form field named after the question Number can carry several values, which
                // Request.Form joins with commas.
                string studentAnswer = Request.Form[questionOfTest.Number.ToString()];
                // The list is reused per question and cleared, so Compare sees only this
                // question's answers.
                answers.Clear();
                foreach (string studentAnswerString in studentAnswer.Split(','))
                {
                    // Values equal to "false" are skipped, so they are neither stored nor
                    // compared.
                    if (studentAnswerString == "false")
                    {
                        continue;
                    }
                    Answer answer = new Answer()
                    {
                        Text = studentAnswerString,
                        Type = 2,
                        QuestionsOfTest = questionOfTest
                    };
                    answerDao.Create(answer);
                    answers.Add(answer);
                }
                // The student's answers are compared with the type 1 answers stored for the
                // question, using the question's type. The boolean result is saved as the
                // question's State.
                questionOfTest.State = TestHelper.Compare(answerDao.GetByQuestionAndType(questionOfTest.Question, 1), answers, questionOfTest.Question.Type);
                questionOfTestDao.Update(questionOfTest);
                if (questionOfTest.State)
                {
                    good++;
                }
            }

            // The share of correct questions, e.g. 40 correct out of 50 gives 0.8, is what
            // GetGrade turns into the stored grade.
            float result = good / questionsOfTests.Count;
            test.Grade = TestHelper.GetGrade(result);
            testDao.Update(test);

            return RedirectToAction("Evaluated", new { id = test.Id });
        }

    }
}
