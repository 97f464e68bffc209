using DataAccess.Dao;
using PRIPO_v02.Class;
using System.Web.Mvc;
using System.Web.UI;

namespace PRIPO_v02.Areas.Student.Controllers
{
    /// <summary>
    /// Controller for managing users
    /// </summary>
    [Authorize]
    public class UserController : Controller
    {
        /// <summary>
        /// Triggers users dao via user Login
        /// taken from User.Identity.Name property
        /// and returns it to user detail
        /// </summary>
        /// <returns>Filled user detail</returns>
        public ActionResult Detail()
        {
            // Always the logged-in user's own record; no id is read from the request.
            var dao = new UserDao();
            var user = dao.GetByLogin(
                User.Identity.Name);

            if (Request.IsAjaxRequest())
                return PartialView(user);
            return View(user);
        }

        /// <summary>
        /// Triggers users dao via user Login
        /// taken from User.Identity.Name property
        /// and passes it into User edit form
        /// </summary>
        /// <returns>User edit form</returns>
        public ActionResult Edit()
        {
            var dao = new UserDao();
            var user = dao.GetByLogin(
                User.Identity.Name);

            return View("Edit", user);
        }

        /// <summary>
        /// Triggers users dao via user Login
        /// taken from User.Identity.Name property
        /// and passes it into User edit form
        /// for password change
        /// </summary>
        /// <returns>Password edit form</returns>
        public ActionResult EditPassword()
        {
            var dao = new UserDao();
            var user = dao.GetByLogin(
                User.Identity.Name);

            return View("EditPassword", user);
        }

        /// <summary>
        /// Securely checks if entered data
        /// is valid and if, then it updates
        /// edited user data
        /// </summary>
        /// 
        /// <param name="user">Edited user</param>
        /// <returns>Detail of updated user</returns>
        [HttpPost]
        public ActionResult Update(DataAccess.Model.User user)
        {
            if (ModelState.IsValid)
            {
                var daoUser = new UserDao();
                var daoRole = new RoleDao();

                // Id and Role come from the stored record, so any posted values are replaced
                // before merging.
                var userDatabase = daoUser.GetByLogin(User.Identity.Name);
                user.Id = userDatabase.Id;
                user.Role = daoRole.GetById(userDatabase.Role.Id);

                // A login is refused only when another account already holds it. Keeping one's own
                // login passes.
                if (daoUser.GetByLogin(user.Login) != null
                    && user.Login != userDatabase.Login)
                {
                    TempData["message-error"] = "Uživatelské jméno " + user.Login + " již je v databázi";
                    return View("Edit", user);
                }

                daoUser.Merge(user);

                TempData["message-success"] = "Váš účet byl úspěšně upraven";
            }
            else
            {
                return View("Edit", user);
            }

            // Returns the Detail view directly, with the posted user as the model, instead of
            // redirecting.
            return View("Detail", user);
        }

        /// <summary>
        /// Securely checks if entered data
        /// is valid and if, then it updates
        /// edited user password    
        /// </summary>
        /// 
        /// <param name="user">User with edited password</param>
        /// <returns>Detail of updated user</returns>
        [HttpPost]
        public ActionResult UpdatePassword(DataAccess.Model.User user)
        {
            if (ModelState.IsValid)
            {
                var dao = new UserDao();

                var userDatabase = dao.GetByLogin(User.Identity.Name);
                user.Id = userDatabase.Id;
                user.Role = new RoleDao().GetById(userDatabase.Role.Id);

                // The current password is checked against the stored hash, and the new hash is
                // built from ConfirmPassword.
                if (PasswordHash.ValidatePassword(user.CurrentPassword, userDatabase.Password))
                {
                    user.Password = PasswordHash.CreateHash(user.ConfirmPassword);
                    dao.Merge(user);

                    TempData["message-success"] = "Heslo bylo úspěšně změněno";
                }
                else
                {
                    TempData["message-error"] = "Heslo nesouhlasí";
                    // On a wrong password, this redirects instead of showing a view, so the error
                    // reaches the form through TempData.
                    return RedirectToAction("EditPassword", "User", new { id = user.Id });
                }

                dao.Merge(user);

                TempData["message-success"] = "Heslo bylo úspěšně změněno";
            }
            else
            {
                return View("EditPassword", user);
            }

            return View("Detail", user);
        }

        /// <summary>
        /// Securely takes logged-in user
        /// from session and updates him
        /// deactivating his account and
        /// logging his out from the app
        /// </summary>
        /// 
        /// <returns>Homepage</returns>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult DeactivateAcount()
        {
            if (!ModelState.IsValid)
                return RedirectToAction("Index", "Home");

            var dao = new UserDao();
            var user = dao.GetByLogin(
                User.Identity.Name);

            // State is set to 2 and RegistrationDate is overwritten with the deactivation time
            // before saving.
            user.State = 2;
            user.RegistrationDate = System.DateTime.Now;
            dao.Merge(user);

            TempData["message-success"] = "Váš uživatelský účet " + user.Name + " "
                + user.Surname + " byl úspěšně deaktivován";

            // Sign-out and session clearing happen only after the record is saved, so the redirect
            // arrives unauthenticated.
            System.Web.Security.FormsAuthentication.SignOut();
            Session.Clear();

            return RedirectToAction("Index", "Home", new { message = "" });
        }
    }
}
