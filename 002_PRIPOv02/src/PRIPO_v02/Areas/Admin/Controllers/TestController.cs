/*
 * Admin-only MVC controller for listing, searching, viewing and deleting tests. The list actions
 * fetch ten tests per page through TestDao and put the paging values and sort order into ViewBag.
 * AJAX requests get a partial view and other requests get the full view. Search reuses the
 * IndexAll view, and SearchRecords returns the distinct chapter names of matching tests as JSON.
 * Delete removes a test's answers and question records before the test itself, then redirects to
 * IndexAll.
 */
using DataAccess.Dao;
using DataAccess.Model;
using PRIPO_v02.Class;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace PRIPO_v02.Areas.Admin.Controllers
{
    /// <summary>
    /// Every action here requires the caller to be in the admin role.
    /// </summary>
    [Authorize(Roles = "admin")]
    public class TestController : Controller
    {
        /// <summary>
        /// Lists one user's tests; the user loaded from id supplies both the query filter and the
        /// display name in ViewBag.User.
        /// </summary>
        public ActionResult Index(int? page, int id, string order) //id uživatele
        {
            // A missing page number means the first page.
            int currentPage = page ?? 1;
            int numOfResults;
            User user = new UserDao().GetById(id);
            // Called with the loaded user's Id before the paged query runs.
            TestHelper.ClearTests(user.Id);

            // The page size of 10 is also stored in ViewBag.ItemsOnPage, so change both together.
            IList<Test> testsList = new TestDao().GetTestsByUserAndOrderPaged(10, currentPage, out numOfResults, order,user);
            ViewBag.CurrentPage = currentPage;
            ViewBag.ItemsOnPage = 10;
            ViewBag.Order = order;
            ViewBag.User = user.Name + " " + user.Surname;

            // AJAX requests get only the partial view, while other requests get the full view.
            if (Request.IsAjaxRequest())
            {
                return PartialView(testsList);
            }

            return View(testsList);
        }

        public ActionResult IndexAll(int? page, string order)
        {
            int currentPage = page ?? 1;
            int numOfResults;
            // Same flow as Index but across all users, so null is passed instead of a user id.
            TestHelper.ClearTests(null);

            IList<Test> testsList = new TestDao().GetTestsByOrderPaged(10, currentPage, out numOfResults,order);
            ViewBag.CurrentPage = currentPage;
            ViewBag.ItemsOnPage = 10;
            ViewBag.Order = order;

            if (Request.IsAjaxRequest())
            {
                return PartialView(testsList);
            }

            return View(testsList);
        }

        public JsonResult SearchRecords(string query)
        {
            IList<Test> testsList = new TestDao().SearchTests(query);
            // Only the chapter name of each matching test is kept.
            IList<string> responses = testsList.Select(test => test.Chapter.Name).ToList();
            IList<string> uniqueResponses = new List<string>();

            // Where is evaluated lazily, so each Contains check sees names added earlier in the
            // loop; chapters A, B, A give A, B in first-seen order.
            foreach (string response in responses.Where(response => !uniqueResponses.Contains(response)))
            {
                uniqueResponses.Add(response);
            }

            return Json(uniqueResponses, JsonRequestBehavior.AllowGet);
        }

        public ActionResult Search(string phrase)
        {
            // The results are shown with the IndexAll view, but no paging values are set in
            // ViewBag.
            IList<Test> testsList = new TestDao().SearchTests(phrase);

            if (Request.IsAjaxRequest())
            {
                return PartialView("IndexAll", testsList);
            }

            return View("IndexAll", testsList);
        }

        public ActionResult Detail(int id)
        {
            Test test = new TestDao().GetById(id);
            IList<QuestionsOfTest> resultsList = new QuestionsOfTestDao().GetByTest(test);
            // The model is the test's list of question records, so the test itself is passed in
            // ViewBag.
            ViewBag.test = test;

            if (Request.IsAjaxRequest())
            {
                return PartialView(resultsList);
            }

            return View(resultsList);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Delete(int id)
        {
            TestDao testDao = new TestDao();  
            Test test = testDao.GetById(id);
            AnswerDao answerDao = new AnswerDao();
            QuestionsOfTestDao questionsOfTestDao = new QuestionsOfTestDao();
            IList<QuestionsOfTest> questionsOfTestList = questionsOfTestDao.GetByTest(test);

            // Both branches delete the test. The loop first removes each question record's answers
            // of type 2 and then the record, so dependent rows go before the rows they belong to.
            if (questionsOfTestList.Count != 0)
            {
                foreach (QuestionsOfTest questionsOfTest in questionsOfTestList)
                {

                    IList<Answer> answerList = answerDao.GetByQuestionsOfTestsAndType(questionsOfTest, 2); // Vybrané odpovědi uživatele

                    foreach (Answer answer in answerList)
                    {
                        answerDao.Delete(answer);
                    }

                    questionsOfTestDao.Delete(questionsOfTest);
                }
                testDao.Delete(test);
            }
              else
            {

                testDao.Delete(test);
            }

            // The user's name is read from the test object that was loaded before deletion.
            TempData["message-success"] = "Test uživatele " + test.User.Name + " " + test.User.Surname + " byl úspěšně smazán";
            return RedirectToAction("IndexAll", "Test");

        }
    }
}
