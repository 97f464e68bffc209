/*
 * Serves the teacher and admin test pages: paged test lists for one user or for everyone,
 * chapter-name suggestions, search results, a test's questions, and deletion. Each action builds
 * its own DAO objects, so no state is shared between requests. Both list actions call
 * TestHelper.ClearTests before loading. Page actions return a partial view for AJAX requests and a
 * full view otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using PRIPO_v02.Class;
using DataAccess.Dao;
using DataAccess.Model;

namespace PRIPO_v02.Areas.Teacher.Controllers
{
    /// <summary>
    /// Only users in the admin or teacher role can reach any action here.
    /// </summary>
    [Authorize(Roles = "admin, teacher")]
    public class TestController : Controller
    {
        // GET: Teacher/test
        public ActionResult Index(int? page, int id, string order)
        {
            // A missing page number means the first page, and the page size is fixed at 10.
            var pageIndex = page ?? 1;
            // id is a user's id, not a test's, and only that user's tests are listed.
            var user = new UserDao().GetById(id);
            TestHelper.ClearTests(user.Id);
            int totalItems;
            var tests = new TestDao().GetTestsByUserAndOrderPaged(10, pageIndex, out totalItems, order, user);
            ViewBag.CurrentPage = pageIndex;
            ViewBag.ItemsOnPage = 10;
            ViewBag.Order = order;
            ViewBag.User = user.Name + " " + user.Surname;

            if (Request.IsAjaxRequest())
                return PartialView(tests);
            return View(tests);
        }

        public ActionResult IndexAll(int? page, string order)
        {
            var pageIndex = page ?? 1;
            // Passes null where Index passes the user's id.
            TestHelper.ClearTests(null);
            int totalItems;
            var tests = new TestDao().GetTestsByOrderPaged(10, pageIndex, out totalItems, order);
            ViewBag.CurrentPage = pageIndex;
            ViewBag.ItemsOnPage = 10;
            ViewBag.Order = order;

            if (Request.IsAjaxRequest())
                return PartialView(tests);
            return View(tests);
        }

        public JsonResult SearchRecords(string query)
        {
            IList<Test> tests = new TestDao().SearchTests(query);
            IList<string> responses = tests.Select(test => test.Chapter.Name).ToList();
            IList<string> uniqueResponses = new List<string>();
            // The Where filter runs lazily while the loop adds names, so each name is checked
            // against the names already kept. For example, chapters A, B, A yield A, B in
            // first-seen order.
            foreach (var response in responses.Where(response => !uniqueResponses.Contains(response)))
            {
                uniqueResponses.Add(response);
            }
            return Json(uniqueResponses, JsonRequestBehavior.AllowGet);
        }

        public ActionResult Search(string phrase)
        {
            IList<Test> tests = new TestDao().SearchTests(phrase);
            if(Request.IsAjaxRequest())
                return PartialView("IndexAll", tests);
            return View("IndexAll", tests);
        }

        public ActionResult Detail(int id)
        {
            var test = new TestDao().GetById(id);
            IList<QuestionsOfTest> questionsOfTests = new QuestionsOfTestDao().GetByTest(test);
            ViewBag.test = test;

            if (Request.IsAjaxRequest())
                return PartialView(questionsOfTests);
            return View(questionsOfTests);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Delete(int id)
        {
            TestDao testDao = new TestDao();
            Test test = testDao.GetById(id);
            AnswerDao answerDao = new AnswerDao();
            QuestionsOfTestDao questionsOfTestDao = new QuestionsOfTestDao();
            IList<QuestionsOfTest> questionsOfTests = questionsOfTestDao.GetByTest(test);

            if (questionsOfTests.Count != 0)
            {
                foreach (QuestionsOfTest questionsOfTest in questionsOfTests)
                {
                    // For each question link, the answers fetched with type 2 are deleted first,
                    // then the link itself.
                    IList<Answer> answers = answerDao.GetByQuestionsOfTestsAndType(questionsOfTest, 2);
                    foreach (Answer answer in answers)
                    {
                        answerDao.Delete(answer);
                    }
                    questionsOfTestDao.Delete(questionsOfTest);
                }

                // Both branches delete the test. With no question links, nothing else is removed
                // first.
                testDao.Delete(test);
            }
            else
            {
                testDao.Delete(test);
            }
            TempData["message-success"] = "Test uživatele " + test.User.Name + " " + test.User.Surname + " byl úspěšně smazán";
            // After the POST, the user is sent to the full list, where the TempData message is
            // shown once.
            return RedirectToAction("IndexAll", "Test");
        }
    }
}
