/*
 * Admin pages for managing user accounts, built on the UserDao, RoleDao and content DAOs, with
 * every action creating its own DAO instances rather than sharing state. Index purges expired
 * deactivated accounts before listing a sorted page of users, and Search and SearchRecords drive
 * lookups and surname autocompletion. The edit, role and state actions load the stored user,
 * change fields and write back with Merge. Delete removes a user's articles and tests before the
 * user row, and Add creates accounts with hashed passwords and a registration date that the purge
 * in Index later reads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using System.Web.Security;
using DataAccess.Dao;
using DataAccess.Model;
using PRIPO_v02.Class;

namespace PRIPO_v02.Areas.Admin.Controllers
{
    /// <summary>
    /// The role filter applies to every action below, including the JSON and AJAX endpoints.
    /// </summary>
    [Authorize(Roles = "admin")]
    public class UserController : Controller
    {
        // GET: Admin/User
        public ActionResult Index(int? page, string order)
        {
            var currentPage = page ?? 1;

            var userDao = new UserDao();
            // Runs on every listing request, before the account purge.
            TestHelper.ClearTests(null);

            // Purges deactivated accounts by age since RegistrationDate. Users whose State is 2
            // (the value DeactivateAcount sets) are kept for 360 days, and any other deactivated
            // state for 30 days. For example, a State 2 account registered 45 days ago survives,
            // while another deactivated account of the same age is deleted.
            var deactivatedUsers = userDao.GetAllDeactivated();
            foreach (var user in deactivatedUsers)
            {
                var age = System.DateTime.Now - user.RegistrationDate;
                if (user.State == 2)
                {
                    if (age.TotalDays > 360)
                    {
                        // Calling Delete directly bypasses its HttpPost and anti-forgery
                        // attributes, and the redirect it returns is discarded. Its TempData
                        // success message is overwritten with the same key.
                        Delete(user.Id);
                        TempData["message-success"] = "Uživatelské účty byly úspěšně vyčištěny";
                    }
                }
                else if (age.TotalDays > 30)
                {
                    Delete(user.Id);
                    TempData["message-success"] = "Uživatelské účty byly úspěšně vyčištěny";
                }
            }

            // The page size passed here must stay equal to ViewBag.ItemsOnPage so the view's pager
            // matches the data.
            var users = new UserDao().GetUsersByOrderPaged(10, currentPage, out var total, order);

            ViewBag.CurrentPage = currentPage;
            ViewBag.ItemsOnPage = 10;
            ViewBag.Roles = new RoleDao().GetAll();
            ViewBag.Order = order;

            // AJAX calls get only the partial, so the list can be swapped in place when the user
            // changes page or order.
            if (Request.IsAjaxRequest())
                return PartialView("Index", users);

            return View("Index", users);
        }

        public JsonResult SearchRecords(string query)
        {
            IList<User> users = new UserDao().SearchUsers(query);

            // Feeds autocompletion with surnames only, not full user records.
            var responses = users.Select(user => user.Surname).ToList();

            ViewBag.Roles = new RoleDao().GetAll();

            IList<string> uniqueResponses = new List<string>();

            // Where is evaluated lazily, so Contains sees names added on earlier iterations and
            // drops repeats while keeping first-seen order. For example, Novák, Svoboda, Novák
            // becomes Novák, Svoboda.
            foreach (string response in responses.Where(response => !uniqueResponses.Contains(response)))
            {
                uniqueResponses.Add(response);
            }

            // AllowGet is required because MVC refuses JSON responses to GET requests by default.
            return Json(uniqueResponses, JsonRequestBehavior.AllowGet);
        }

        public ActionResult Search(string phrase)
        {
            // Returns every match without paging, reusing the Index view.
            var users = new UserDao().SearchUsers(phrase);
            ViewBag.Roles = new RoleDao().GetAll();
            if (Request.IsAjaxRequest())
                return PartialView("Index", users);
            return View("Index", users);
        }

        public ActionResult Detail(int id)
        {
            var user = new UserDao().GetById(id);
            if (Request.IsAjaxRequest())
                return PartialView(user);
            return View(user);
        }

        public ActionResult Edit(int id)
        {
            var user = new UserDao().GetById(id);
            ViewBag.Roles = new RoleDao().GetAll();
            return View("Edit", user);
        }

        public ActionResult EditPassword(int id)
        {
            var user = new UserDao().GetById(id);
            return View("EditPassword", user);
        }

        [HttpPost]
        public ActionResult Update(User user, int? roleId)
        {
            if (ModelState.IsValid)
            {
                var userDao = new UserDao();
                // Loads the stored record only to learn the login before the edit.
                var userMerged = userDao.GetById(user.Id);
                // When no role is posted, the Role bound from the form is kept as is.
                if (roleId != null)
                {
                    user.Role = new RoleDao().GetById((int)roleId);
                }

                var login = userMerged.Login;

                var userByLogin = userDao.GetByLogin(user.Login);

                // A login counts as taken only if it differs from the stored one. Keeping login
                // "a" passes even though GetByLogin finds the same user, but renaming to an
                // existing "b" is rejected.
                if (userByLogin != null && user.Login != login)
                {
                    TempData["message-error"] = "Uživatelské jméno " + user.Login + " již je v databázi";
                    return View("Edit", user);
                }

                userDao.Merge(user);
                TempData["message-success"] = "Účet uživatele " + user.Name + " " + user.Surname + " byl úspěšně upraven";
            }
            else
            {
                ViewBag.Roles = new RoleDao().GetAll();
                return View("Edit", user);
            }
            return RedirectToAction("Index", "User");
        }

        [HttpPost]
        public ActionResult UpdatePassword(User user)
        {
            if (ModelState.IsValid)
            {
                var userDao = new UserDao();
                // Distinguishes an admin changing their own password from one resetting someone
                // else's.
                var currentUser = userDao.GetByLogin(User.Identity.Name);
                if (currentUser != null && currentUser.Id == user.Id)
                {
                    var userMerged = userDao.GetById(user.Id);
                    // The role is reloaded from the stored user so the merge does not overwrite it
                    // with whatever the password form bound.
                    user.Role = new RoleDao().GetById(userMerged.Role.Id);
                    // Only for the signed-in user's own account must the current password match
                    // the stored hash.
                    if (PasswordHash.ValidatePassword(user.CurrentPassword, userMerged.Password))
                    {
                        user.Password = PasswordHash.CreateHash(user.ConfirmPassword);
                        userDao.Merge(user);
                        TempData["message-success"] = "Heslo bylo úspěšně změněno";
                    }
                    else
                    {
                        TempData["message-error"] = "Heslo nesouhlasí";
                        return RedirectToAction("EditPassword", "User", new { id = user.Id });
                    }

                }
                else
                {
                    // Resetting another user's password needs no current password.
                    var userMerged = userDao.GetById(user.Id);
                    user.Role = new RoleDao().GetById(userMerged.Role.Id);
                    user.Password = PasswordHash.CreateHash(user.ConfirmPassword);
                    userDao.Merge(user);
                    TempData["message-success"] = "Heslo bylo úspěšně změněno";
                }
            }
            else
            {
                return View("EditPassword", user);
            }
            // Renders Detail with the posted user rather than redirecting.
            return View("Detail", user);
        }

        [HttpPost]
        public ActionResult UpdateRole(int userId, int roleId)
        {
            // The parameters are plain integers, so both branches end in the same redirect.
            if (ModelState.IsValid)
            {
                var userDao = new UserDao();
                var user = userDao.GetById(userId);
                user.Role = new RoleDao().GetById(roleId);

                userDao.Merge(user);
                TempData["message-success"] = "Role uživatele " + user.Name + " " + user.Surname + " byla úspěšně změněna";
                return RedirectToAction("Index");
            }
            return RedirectToAction("Index");
        }

        [HttpPost]
        public ActionResult ActivateAcount(int userId)
        {
            if (ModelState.IsValid)
            {
                var userDao = new UserDao();
                var user = userDao.GetById(userId);
                // Reactivation overwrites any state, including 2, which also removes the account
                // from the age-based purge in Index.
                user.State = State.Active;

                userDao.Merge(user);
                TempData["message-success"] = "Uživatelský účet " + user.Name + " " + user.Surname + " byl úspěšně aktivován";
                return RedirectToAction("Index");
            }
            return RedirectToAction("Index");
        }

        [HttpPost]
        public ActionResult DeactivateAcount(int userId)
        {
            if (ModelState.IsValid)
            {
                var userDao = new UserDao();
                var user = userDao.GetById(userId);
                user.State = 2;

                userDao.Merge(user);
                TempData["message-success"] = "Uživatelský účet " + user.Name + " " + user.Surname + " byl úspěšně deaktivován";
                return RedirectToAction("Index");
            }
            return RedirectToAction("Index");
        }

        [HttpPost]
        public ActionResult ActivateAllRegisteredAcounts()
        {
            if (ModelState.IsValid)
            {
                var userDao = new UserDao();
                // Each registered user is merged one at a time. An empty result reports an error
                // instead of a success message.
                var users = userDao.GetAllRegistered();

                if (users.Count == 0)
                {
                    TempData["message-error"] = "Nebyl nalezen žádný neaktivovaný účet";
                    return RedirectToAction("Index");
                }

                foreach (var user in users)
                {
                    user.State = State.Active;
                    userDao.Merge(user);
                }
                TempData["message-success"] = "Všichni registrovaní uživatelé byli úspěšně aktivováni";
                return RedirectToAction("Index");
            }
            return RedirectToAction("Index");
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Delete(int id)
        {
            var userDao = new UserDao();
            var user = userDao.GetById(id);

            // Dependent rows are removed before the rows they belong to: articles first, then for
            // each test its answers, its question links and the test itself, and the user last.
            var articleDao = new ArticleDao();
            var articles = articleDao.GetByUser(user);

            if (articles.Count != 0)
            {
                foreach (var article in articles)
                {
                    articleDao.Delete(article);
                }
            }

            var testDao = new TestDao();
            var tests = testDao.GetByUser(user);

            if (tests.Count != 0)
            {
                var answerDao = new AnswerDao();
                var qotDao = new QuestionsOfTestDao();
                foreach (var test in tests)
                {
                    var qots = qotDao.GetByTest(test);
                    if(qots.Count != 0)
                    {
                        foreach(var qot in qots)
                        {
                            // Only answers of type 2 are fetched and deleted for each
                            // question-of-test link.
                            var answers = answerDao.GetByQuestionsOfTestsAndType(qot, 2);
                            foreach (var answer in answers)
                            {
                                answerDao.Delete(answer);
                            }

                            qotDao.Delete(qot);
                        }
                        // Clears the collection so the test delete does not act on the question
                        // links already deleted above.
                        test.Questions = null;
                        testDao.Delete(test);
                    }
                    else
                    {
                        testDao.Delete(test);
                    }
                }
            }

            userDao.Delete(user);

            // Comparing logins detects self-deletion. In that case the session and authentication
            // cookie are dropped, and the user is sent to the public home page.
            if (user.Login != User.Identity.Name)
            {
                TempData["message-success"] = "Účet byl úspěšně smazán";
                return RedirectToAction("Index", "User");
            }
            else
            {
                FormsAuthentication.SignOut();
                Session.Clear();
                TempData["message-success"] = "Váš účet byl úspěšně smazán";
                return RedirectToAction("Index", "Home", new { page = "" });
            }
        }

        public ActionResult Create()
        {
            ViewBag.Roles = new RoleDao().GetAll();
            return View();
        }

        [HttpPost]
        public ActionResult Add(User user, int roleId)
        {
            if (ModelState.IsValid)
            {
                // A confirmation mismatch returns to the list without any message.
                if (user.Password != Request.Form["ConfirmPassword"]) return RedirectToAction("Index", "User");

                var userDao = new UserDao();

                var role = new RoleDao().GetById(roleId);

                user.Role = role;
                // Sets the start date that Index uses to age out deactivated accounts.
                user.RegistrationDate = System.DateTime.Now;
                user.State = State.Active;

                var userByLogin = userDao.GetByLogin(user.Login);

                if (userByLogin != null)
                {
                    TempData["message-error"] = "uživatelské jméno " + user.Login + " již je v databázi";
                    // The duplicate-login case re-renders Create without the posted model.
                    return View("Create");
                }

                // The confirmation value equals Password at this point, so either could be hashed.
                // Only the hash is stored.
                user.Password = PasswordHash.CreateHash(Request.Form["ConfirmPassword"]);

                userDao.Create(user);
                TempData["message-success"] = "Účet byl úspěšně vytvořen";
            }
            else
            {
                ViewBag.Roles = new RoleDao().GetAll();
                return View("Create", user);
            }
            return RedirectToAction("Index", "User");
        }
    }
}
