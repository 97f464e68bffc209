/*
 * Serves the teacher area's article pages: a paged list, title search, detail, and forms to
 * create, edit and delete articles. Each action creates its own ArticleDao for the request. The
 * list, search and detail actions return a partial view for AJAX requests and the full view
 * otherwise, so one view serves both. Posted adds and updates set the current user and the time
 * before saving. They then redirect to Index with a TempData success message, and an invalid post
 * shows its form again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using DataAccess.Dao;
using DataAccess.Model;

namespace PRIPO_v02.Areas.Teacher.Controllers
{
    /// <summary>
    /// Applies to every action, including the JSON search, so only users in the admin or teacher
    /// role can reach any of them.
    /// </summary>
    [Authorize(Roles = "admin, teacher")]
    public class ArticleController : Controller
    {
        // GET: Teacher/Article
        public ActionResult Index(int? page)
        {
            // A missing page parameter means the first page. ViewBag passes the page number and
            // the page size of 10 to the view for its paging links.
            int pageNumber = (page ?? 1);
            ViewBag.CurrentPage = pageNumber;
            ViewBag.ItemsOnPage = 10;
            int totalCount;
            ArticleDao articleDao = new ArticleDao();
            IList<Article> articles = articleDao.GetArticlesPaged(10, pageNumber, out totalCount);
            if (Request.IsAjaxRequest())
                return PartialView(articles);
            return View(articles);
        }

        /// <summary>
        /// The same list with five items per page. It can only be called from inside another view
        /// through Html.Action, not by URL.
        /// </summary>
        [ChildActionOnly]
        public ActionResult IndexArticles(int? page)
        {
            int pageNumber = (page ?? 1);
            ViewBag.CurrentPage = pageNumber;
            ViewBag.ItemsOnPage = 5;
            int totalCount;
            ArticleDao articleDao = new ArticleDao();
            IList<Article> articles = articleDao.GetArticlesPaged(5, pageNumber, out totalCount);
            if (Request.IsAjaxRequest())
                return PartialView(articles);
            return View(articles);
        }

        public JsonResult SearchRecords(string query)
        {
            ArticleDao articleDao = new ArticleDao();
            IList<Article> searchResult = articleDao.SearchArticles(query);
            IList<string> responses = searchResult.Select(article => article.Title).ToList();

            IList<string> uniqueResponses = new List<string>();
            // Keeps each title once, in first-seen order: titles A, B, A give [A, B]. The Where
            // runs lazily, so it sees titles added in earlier iterations.
            foreach (string response in responses.Where(response => !uniqueResponses.Contains(response)))
            {
                uniqueResponses.Add(response);
            }

            // AllowGet lets a GET request receive this JSON; without it MVC throws for GET
            // requests.
            return Json(uniqueResponses, JsonRequestBehavior.AllowGet);
        }

        public ActionResult Search(string phrase)
        {
            ArticleDao articleDao = new ArticleDao();
            IList<Article> searchResult = articleDao.SearchArticles(phrase);
            if (Request.IsAjaxRequest())
                return PartialView("Index", searchResult);
            return View("Index", searchResult);
        }

        public ActionResult Detail(int id)
        {
            ArticleDao articleDao = new ArticleDao();
            Article article = articleDao.GetById(id);
            if (Request.IsAjaxRequest())
                return PartialView(article);
            return View(article);
        }

        public ActionResult Create()
        {
            return View();
        }

        /// <summary>
        /// ValidateInput(false) lets the posted article contain HTML markup without request
        /// validation rejecting it.
        /// </summary>
        [HttpPost, ValidateInput(false)]
        public ActionResult Add(Article article)
        {
            if (ModelState.IsValid)
            {
                ArticleDao articleDao = new ArticleDao();
                // The author comes from the logged-in user's login name, not from the form.
                User currentUser = new UserDao().GetByLogin(User.Identity.Name);
                article.User = currentUser;
                article.AddedDate = DateTime.Now;
                articleDao.Create(article);
                TempData["message-success"] = "Článek byl úspěšně přidán";
            }
            else
            {
                return View("Create", article);
            }
            return RedirectToAction("Index", "Article");
        }

        public ActionResult Edit(int id)
        {
            ArticleDao articleDao = new ArticleDao();
            Article article = articleDao.GetById(id);

            return View(article);
        }

        [HttpPost, ValidateInput(false)]
        public ActionResult Update(Article article)
        {
            if (ModelState.IsValid)
            {
                ArticleDao articleDao = new ArticleDao();

                User currentUser = new UserDao().GetByLogin(User.Identity.Name);
                article.User = currentUser;
                // AddedDate is reset to now on every update, and the author becomes the user who
                // makes the edit.
                article.AddedDate = DateTime.Now;
                articleDao.Update(article);
                TempData["message-success"] = "Článek " + article.Title + " byl úspěšně upraven";
            }
            else
            {
                return View("Edit", article);
            }
            return RedirectToAction("Index", "Article");
        }

        /// <summary>
        /// Deletion needs a POST that carries the anti-forgery token from the form.
        /// </summary>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Delete(int id)
        {
            ArticleDao articleDao = new ArticleDao();
            Article article = articleDao.GetById(id);

            articleDao.Delete(article);
            TempData["message-success"] = "Článek " + article.Title + " byl úspěšně smazán";

            return RedirectToAction("Index", "Article");
        }
    }
}
