/*
 * Lets admins and teachers manage user accounts. Listing and search cover users of the role
 * fetched by Id 3; detail, edit, password change, activation, deactivation and deletion work on
 * any user Id. Each action creates fresh DAO instances, loads the stored user and writes changes
 * back with Merge, passing status messages to the next view through TempData. Before it lists
 * users, Index deletes stale deactivated accounts by calling Delete directly. Delete removes a
 * user's articles, then each test's answers and question links, then the tests, then the user, and
 * signs the caller out when the deleted account is their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

using PRIPO_v02.Class;

using DataAccess.Model;
using DataAccess.Dao;

namespace PRIPO_v02.Areas.Teacher.Controllers {

    [Authorize(Roles = "admin, teacher")]
    public class UserController : Controller {
        // GET: Teacher/User/index
        public ActionResult Index(int? page, string order) {

            // A missing page parameter means the first page.
            int currentpage = page ?? 1;
            int totalItems;

            UserDao userdao = new UserDao();
            // Passes null here, where the student chapter list passes the current user's Id.
            TestHelper.ClearTests(null);
            IList<User> notactivatedusers = userdao.GetAllDeactivated();
            foreach (User user in notactivatedusers)
            {
                // Age is measured from the registration date to the server's local time, so it
                // includes the time since the account was deactivated.
                TimeSpan timepassedfromregister = DateTime.Now - user.RegistrationDate;
                // Accounts in state 2 are kept for 360 days and every other state in this list for
                // 30. For example, an account registered 45 days ago survives in state 2 but is
                // deleted in any other state.
                switch (user.State)
                {
                    case 2:
                        if (timepassedfromregister.TotalDays > 360)
                        {
                            // Delete is called here as a plain method, so its HttpPost and
                            // anti-forgery filters do not run. Its redirect result is discarded,
                            // and the loop goes on to the next account.
                            Delete(user.Id);
                            // Set once for each deleted account, so the message appears if at
                            // least one account was purged.
                            TempData["message-success"] = "Uživatelské účty byly úspěšně vyčištěny";
                        }
                        break;

                    default:
                        if (timepassedfromregister.TotalDays > 30)
                        {
                            Delete(user.Id);
                            TempData["message-success"] = "Uživatelské účty byly úspěšně vyčištěny";
                        }
                        break;
                }
            }
            // The role with Id 3 limits which users the listing and the search return.
            Role role = new RoleDao().GetById(3);

            // The page size 10 passed here must match ViewBag.ItemsOnPage below.
            IList<User> users = userdao.GetUsersByOrderAndRolePaged(10, currentpage, out totalItems, order, role);

                ViewBag.CurrentPage = currentpage;
                ViewBag.ItemsOnPage = 10;
                // The sort order is stored so that the pager links can keep it.
                ViewBag.Order = order;

            if (Request.IsAjaxRequest()) {
                return PartialView("Index", users);
            }

            return View("Index", users);
        }

        public JsonResult SearchRecords(string query)
        {
            // The source, the number of records in JSON not important

            Role role = new RoleDao().GetById(3);
            // The autocomplete source is limited to the same role as the listing and returns only
            // surnames.
            IList<User> users = new UserDao().SearchUsersByRole(query,role);
            IList<string> responses = users
                            .Select(user => user.Surname)
                            .ToList();

            // To keep the response unique
            IList<string> uniqueResponses = new List<string>();

            // If you have to break the loop, use foreach loop as LINQ would iterate over entire collection
            foreach(var response in responses.Where(response => !uniqueResponses.Contains(response))) {
            	uniqueResponses.Add(response);
            }

            // AllowGet is required for the autocomplete's GET call, because MVC refuses JSON to
            // GET by default.
            return Json(uniqueResponses, JsonRequestBehavior.AllowGet);
        }

        // GET : Teacher/user/search
        public ActionResult Search(string phrase)
        {
            Role role = new RoleDao().GetById(3);
            // Search results are not paged and are rendered with the Index view without setting
            // the ViewBag paging values.
            IList<User> userlist = new UserDao().SearchUsersByRole(phrase, role);

            if (Request.IsAjaxRequest()) {
                return PartialView("Index", userlist);
            }

            return View("Index", userlist);
        }

        // GET: Teacher/User/detail
        public ActionResult Detail(int id) {

            User user = new UserDao().GetById(id);

            if (Request.IsAjaxRequest()) {
                return PartialView(user);
            }

            return View(user);
        }

        // GET: Teacher/User/edit
        public ActionResult Edit(int id) {

            User user = new UserDao().GetById(id);

            return View("Edit", user);
        }

        public ActionResult EditPassword(int id)
        {
            User user = new UserDao().GetById(id);

            return View("EditPassword", user);
        }


        [HttpPost]
        public ActionResult Update(User user) {

            if (ModelState.IsValid) {
                UserDao userdao = new UserDao();

                User currentuser = userdao.GetById(user.Id);
                // The role is taken from the stored record and not from the form, so an edit keeps
                // the user's existing role.
                user.Role = new RoleDao().GetById(currentuser.Role.Id);
                // check if login is not in database
                if (userdao.GetByLogin(user.Login) != null && user.Login != currentuser.Login)
                {
                    TempData["message-error"] = "Uživatelské jméno " + user.Login + " již je v databázi";
                    return View("Edit", user);
                }
                userdao.Merge(user);
                TempData["message-success"] = "Váš účet byl úspěšně upraven";
            } else {
                return View("Edit", user);
            }

            // Renders the Detail view directly with the submitted object instead of redirecting.
            return View("Detail", user);
        }

        [HttpPost]
        public ActionResult UpdatePassword(User user)
        {

            if (ModelState.IsValid)
            {
                UserDao userdao = new UserDao();
                User currentuser = userdao.GetById(user.Id);
                // As in Update, the role comes from the stored record.
                user.Role = new RoleDao().GetById(currentuser.Role.Id);
                // compare current password with stored hash
                if (PasswordHash.ValidatePassword(user.CurrentPassword, currentuser.Password))
                {
                    // The new hash is built from ConfirmPassword, while CurrentPassword is checked
                    // against the stored hash.
                    user.Password = PasswordHash.CreateHash(user.ConfirmPassword);
                    userdao.Merge(user);
                    TempData["message-success"] = "Heslo bylo úspěšně změněno";
                }
                else {
                    TempData["message-error"] = "Heslo nesouhlasí";
                    // A redirect is used so that the error stored in TempData shows on the
                    // password form for the same Id.
                    return RedirectToAction("EditPassword", "User", new { id = user.Id });
                }
                userdao.Merge(user);
                TempData["message-success"] = "Heslo bylo úspěšně změněno";
            }
            else
            {
                return View("EditPassword", user);
            }

            return View("Detail", user);
        }

        [HttpPost]
        public ActionResult ActivateAcount(int userId)
        {
            // if modelstate isnt valid return to index action
            if (!ModelState.IsValid)
                return RedirectToAction("Index");
            
            UserDao userdao = new UserDao();
            User user = userdao.GetById(userId);
            // Activation only changes State and merges the record; the success message names the
            // user by full name.
            user.State = State.Active;
            userdao.Merge(user);
            TempData["message-success"] = "Studentský účet " + user.Name + " " + user.Surname + " byl úspěšně aktivován";

            return RedirectToAction("Index");
        }

        [HttpPost]
        public ActionResult DeactivateAcount(int userId)
        {
            // if modelstate isnt valid return to index action
            if (!ModelState.IsValid)
                return RedirectToAction("Index");
            UserDao userdao = new UserDao();
            User user = userdao.GetById(userId);
            // Deactivation sets state 2, which Index keeps for 360 days before purging the
            // account.
            user.State = 2;
            userdao.Merge(user);
            TempData["message-success"] = "Uživatelský účet " + user.Name + " " + user.Surname + " byl úspěšně deaktivován";
            return RedirectToAction("Index");
        }

        [HttpPost]
        public ActionResult ActivateAllRegisteredAcounts()
        {
            // if modelstate isnt valid return to index action
            if (!ModelState.IsValid)
                return RedirectToAction("Index");

            UserDao userdao = new UserDao();
            IList<User> users = userdao.GetAllRegistered();
            // When no registered accounts are found, the action reports an error and writes
            // nothing.
            if (users.Count == 0)
            {
                TempData["message-error"] = "Nebyl nalezen žádný neaktivovaný účet";
                return RedirectToAction("Index");
            }
            // Each account is merged separately, so a failure partway through leaves the earlier
            // accounts activated.
            foreach (User user in users)
            {
                user.State = State.Active;
                userdao.Merge(user);
            }

            TempData["message-success"] = "Všichni registrovaní uživatelé byli úspěšně aktivováni";
            return RedirectToAction("Index");
        }
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Delete(int id)
        {
            // Records that belong to the user are deleted before the records they belong to:
            // articles first, then for each test its answers and question links, then the test,
            // and the user last.
            UserDao userdao = new UserDao();
            User user = userdao.GetById(id);

            ArticleDao articledao = new ArticleDao();
            IList<Article> articlesforuser = articledao.GetByUser(user);
            if (articlesforuser.Count != 0)
            {
                foreach (Article article in articlesforuser)
                {
                    articledao.Delete(article);
                }
            }
            TestDao testdao = new TestDao();
            IList<Test> userstestlist = testdao.GetByUser(user);
            if (userstestlist.Count != 0)
            {
                AnswerDao answerdao = new AnswerDao();
                QuestionsOfTestDao QOTdao = new QuestionsOfTestDao();
                foreach (Test test in userstestlist)
                {
                    IList<QuestionsOfTest> questionListOfCurrentTest = QOTdao.GetByTest(test);
                    if (questionListOfCurrentTest.Count != 0)
                    {
                        foreach (QuestionsOfTest questionOfTest in questionListOfCurrentTest)
                        {
                            // Only answers fetched with type 2 are deleted here, before their
                            // QuestionsOfTest row.
                            IList<Answer> answerListForCurrentQOT = answerdao.GetByQuestionsOfTestsAndType(questionOfTest, 2);
                            foreach (Answer answer in answerListForCurrentQOT)
                            {
                                answerdao.Delete(answer);
                            }
                            QOTdao.Delete(questionOfTest);
                        }
                        // The test's Questions reference is cleared after its question links are
                        // deleted and before the test itself is deleted.
                        test.Questions = null;
                        testdao.Delete(test);
                    }
                    else {
                        testdao.Delete(test);
                    }
                }
            }

            userdao.Delete(user);
            // logout after self-deactivation
            if (user.Login != User.Identity.Name) { TempData["message-success"] = "Účet byl úspěšně smazán"; return RedirectToAction("Index", "User"); }
            // Execution reaches here only when the deleted account is the caller's own, so the
            // forms-authentication cookie and the session are cleared before the redirect.
            System.Web.Security.FormsAuthentication.SignOut();
            Session.Clear();
            TempData["message-success"] = "Váš účet byl úspěšně smazán";
            return RedirectToAction("Index", "Home", new { name = "" });
        }
    }
}
