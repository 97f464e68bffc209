using DataAccess.Dao;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace PRIPO_v02.Areas.Admin.Controllers
{
    /// <summary>
    /// Controller for managing articles
    /// </summary>
    [Authorize(Roles = "admin")]
    public class ArticleController : Controller
    {
        /// <summary>
        /// Sets pagination and most and
        /// triggers datatabase for list of articles
        /// </summary>
        /// 
        /// <param name="page">Number of page</param>
        /// <returns>List of articles on active page</returns>
        public ActionResult Index(int? page)
        {
            // A missing page number means the first page; the view receives the same number for
            // its pager.
            var currentPage = page ?? 1;
            ViewBag.CurrentPage = currentPage;
            // Kept equal to the page size passed to the dao below (10), so the view's paging
            // matches the rows returned.
            ViewBag.ItemsOnPage = 10;

            int totalItems;
            var articles = new ArticleDao().GetArticlesPaged(
                10, currentPage,
                out totalItems);

            // AJAX requests get only the partial, without the layout, so the list can be swapped
            // into an already loaded page.
            if (Request.IsAjaxRequest())
                return PartialView(articles);
            return View(articles);
        }

        /// <summary>
        /// Sets pagination and most and
        /// triggers datatabase for list of articles
        /// to shortcut menu at dashboard
        /// </summary>
        /// 
        /// <param name="page">Number of page</param>
        /// <returns>List of articles on active page</returns>
        [ChildActionOnly]
        public ActionResult IndexArticles(int? page)
        {
            var currentPage = page ?? 1;
            ViewBag.CurrentPage = currentPage;
            // Child action for the dashboard shortcut, which shows five articles per page. This
            // value must equal the size passed to the dao below.
            ViewBag.ItemsOnPage = 5;

            int totalItems;
            var articles = new ArticleDao().GetArticlesPaged(
                5, currentPage,
                out totalItems);

            // A child action inherits the parent request, so this branch follows whether the
            // dashboard itself was loaded by AJAX.
            if (Request.IsAjaxRequest())
                return PartialView(articles);
            return View(articles);
        }

        /// <summary>
        /// Triggers articles dao for list of articles
        /// that is for JqueryUI autocomplete filled with records
        /// of all articles in database
        /// </summary>
        /// 
        /// <param name="query">Entered phrase</param>
        /// <returns>List of found articles</returns>
        public JsonResult SearchRecords(string query)
        {
            var daoArticle = new ArticleDao();

            var found = daoArticle.SearchArticles(query);
            var returnList = from article in found
                             select article.Title;

            IList<string> responses = returnList.ToList();

            // Removes repeated titles and keeps the first-seen order, so each title is offered
            // once. For example ["A","B","A"] gives ["A","B"].
            IList<string> setFilter = new List<string>();
            foreach (var response in from response in responses
                                     where !setFilter.Contains(response)
                                     select response)
            {
                setFilter.Add(response);
            }

            // AllowGet is required because the autocomplete asks with GET, and JsonResult refuses
            // GET requests by default.
            return Json(setFilter, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Triggers articles dao for list of articles
        /// that is filtered by given phrase,
        /// then passes it to Index view
        /// </summary>
        /// 
        /// <param name="phrase">Phrase for filtering articles by title</param>
        /// <returns>Index view filled with articles</returns>
        public ActionResult Search(string phrase)
        {
            var dao = new ArticleDao();
            var found = dao.SearchArticles(phrase);

            // Filtered results reuse the Index view, so paged and searched lists share one markup.
            if (Request.IsAjaxRequest())
                return PartialView("Index", found);
            return View("Index", found);
        }

        /// <summary>
        /// Triggers article dao and 
        /// gets article for given id,
        /// which is then passed into
        /// detail view
        /// </summary>
        /// 
        /// <param name="id">Given id</param>
        /// <returns>Detail of article</returns>
        public ActionResult Detail(int id)
        {
            var dao = new ArticleDao();
            var article = dao.GetById(id);

            if (Request.IsAjaxRequest())
                return PartialView(article);
            return View(article);
        }

        /// <summary>
        /// Creates new article view
        /// </summary>
        /// 
        /// <returns>Empty new article view</returns>
        public ActionResult Create()
        {
            return View();
        }

        /// <summary>
        /// Triggers articles dao gets currently logged-in user
        /// from session through user dao and
        /// tries to validate given article
        /// if it is valid then it is created,
        /// if not then it returns original con- 
        /// -troller with values from current data
        /// </summary>
        /// 
        /// <param name="article">Created model of article</param>
        /// <returns>Index of articles</returns>
        [HttpPost, ValidateInput(false)]
        public ActionResult Add(
            DataAccess.Model.Article article)
        {
            // An invalid model goes back to the Create form with the entered values. Only a valid
            // article gets an author and a date.
            if (ModelState.IsValid)
            {
                var dao = new ArticleDao();

                // The author is always the logged-in user, found by login name, whatever the form
                // posted.
                var user = new UserDao().GetByLogin(
                User.Identity.Name);
                article.User = user;

                article.AddedDate = System.DateTime.Now;
                dao.Create(article);

                // TempData outlives the redirect below, so the Index page can show this message.
                TempData["message-success"] = "Článek byl úspěšně přidán";
            }
            else
            {
                return View("Create", article);
            }

            return RedirectToAction("Index", "Article");
        }

        /// <summary>
        /// Triggers articles dao and 
        /// gets article for given id,
        /// which is then passed into
        /// edit view
        /// </summary>
        /// 
        /// <param name="id">Given id</param>
        /// <returns>Detail of article</returns>
        public ActionResult Edit(int id)
        {
            var dao = new ArticleDao();
            var article = dao.GetById(id);

            return View(article);
        }

        /// <summary>
        /// Triggers articles dao gets currently logged-in user
        /// from session through user dao and
        /// tries to validate given article
        /// if it is valid then it is merged,
        /// if not then it returns original con- 
        /// -troller with values from current data
        /// </summary>
        /// 
        /// <param name="article">Edited article model</param>
        /// <returns>Index of articles</returns>
        [HttpPost, ValidateInput(false)]
        public ActionResult Update(DataAccess.Model.Article article)
        {
            if (ModelState.IsValid)
            {
                var daoArticle = new ArticleDao();

                // The user who edits becomes the article's user.
                var user = new UserDao().GetByLogin(User.Identity.Name);
                article.User = user;

                // AddedDate is reset on every edit, so after an update it holds the time of the
                // last edit.
                article.AddedDate = System.DateTime.Now;

                daoArticle.Update(article);

                TempData["message-success"] = "Článek "
                    + article.Title + " byl úspěšně upraven";
            }
            else
            {
                return View("Edit", article);
            }

            return RedirectToAction("Index", "Article");
        }

        /// <summary>
        /// Triggers articles dao, finds article
        /// by given id, saves it as variable,
        /// insert given article with given id into dao
        /// which will attempt to delete it, redirec- 
        /// -ting in the end to article index
        /// </summary>
        /// 
        /// <param name="id">Given identificator</param>
        /// <returns>Article index</returns>
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult Delete(int id)
        {
            var dao = new ArticleDao();
            // The article is loaded before deleting so its title is still available for the
            // message afterwards.
            var article = dao.GetById(id);
            dao.Delete(article);

            TempData["message-success"] = "Článek " + article.Title
                + " byl úspěšně smazán";

            return RedirectToAction("Index", "Article");
        }
    }
}
