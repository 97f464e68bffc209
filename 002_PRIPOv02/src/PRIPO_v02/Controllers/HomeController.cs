/*
 * Handles sign-in with a forms-authentication cookie, sign-out and self-registration. Login finds
 * the user by login, checks the password against the stored hash string with PasswordHash, admits
 * only Active accounts and routes the user to an area picked from the role. Registration rejects a
 * login or email already present, then stores the account as Registered with role 3 and a hashed
 * password, so it cannot sign in until its state changes. Messages reach the next request through
 * TempData.
 */
using System;
using System.Web.Mvc;
using System.Web.Security;
using DataAccess.Dao;
using DataAccess.Model;
using PRIPO_v02.Class;

namespace PRIPO_v02.Controllers
{
    /// <summary>
    /// Sign-in, sign-out and registration
    /// </summary>
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            // An existing cookie skips the form; if its name matches no user, RedirectToArea signs
            // out instead.
            if (User.Identity.IsAuthenticated)
                return RedirectToArea(new UserDao().GetByLogin(User.Identity.Name));
            return View();
        }

        [HttpPost]
        public ActionResult Login(string login, string password)
        {
            var user = new UserDao().GetByLogin(login);
            if (user == null || !PasswordHash.ValidatePassword(password, user.Password))
            {
                // Unknown login and wrong password give the same message.
                TempData["message-error"] = "Špatné uživatelské jméno nebo heslo";
                return RedirectToAction("Index");
            }
            if (user.State != State.Active)
            {
                // Any state other than Registered or Active is reported as deactivated.
                TempData["message-error"] = user.State == State.Registered
                    ? "Váš účet zatím nebyl aktivován"
                    : "Váš účet byl deaktivován";
                return RedirectToAction("Index");
            }

            // false makes the cookie end with the browser session.
            FormsAuthentication.SetAuthCookie(user.Login, false);
            return RedirectToArea(user);
        }

        public ActionResult Logout()
        {
            FormsAuthentication.SignOut();
            Session.Clear();
            TempData["message-success"] = "Byli jste úspěšně odhlášeni";
            return RedirectToAction("Index");
        }

        public ActionResult Register()
        {
            return View();
        }

        [HttpPost]
        public ActionResult Register(User user)
        {
            if (!ModelState.IsValid)
                return View(user);

            var userDao = new UserDao();
            if (userDao.GetByLogin(user.Login) != null)
            {
                TempData["message-error"] = "Uživatelské jméno " + user.Login + " již je v databázi";
                return View(user);
            }
            if (userDao.GetByEmail(user.Email) != null)
            {
                TempData["message-error"] = "Email " + user.Email + " již je v databázi";
                return View(user);
            }

            // Every new account gets the role with id 3, whatever was posted.
            user.Role = new RoleDao().GetById(3);
            user.State = State.Registered;
            user.RegistrationDate = DateTime.Now;
            // The posted plain password is replaced before Create, so only the hash string is
            // saved.
            user.Password = PasswordHash.CreateHash(user.Password);
            userDao.Create(user);

            TempData["message-success"] = "Registrace proběhla úspěšně, počkejte na aktivaci účtu";
            return RedirectToAction("Index");
        }

        private ActionResult RedirectToArea(User user)
        {
            if (user == null)
            {
                FormsAuthentication.SignOut();
                return RedirectToAction("Index");
            }
            // Only "admin" and "teacher" have their own areas; any other identificator goes to
            // Student.
            switch (user.Role.Identificator)
            {
                case "admin":
                    return RedirectToAction("Index", "Home", new { area = "Admin" });
                case "teacher":
                    return RedirectToAction("Index", "Home", new { area = "Teacher" });
                default:
                    return RedirectToAction("Index", "Home", new { area = "Student" });
            }
        }
    }
}
