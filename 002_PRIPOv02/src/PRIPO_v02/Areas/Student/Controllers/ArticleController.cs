/*
 * Serves a paged list of articles, ten per page, as a child action only. The page number (1 when
 * none is given) and the page size go into ViewBag for the view's pager, and an Ajax request gets
 * a partial view.
 */
using DataAccess.Dao;
using System;
using System.Collections.Generic;
using System.Web.Mvc;
using DataAccess.Model;
using PRIPO_v02.Class;

namespace PRIPO_v02.Areas.Student.Controllers
{
    [Authorize]
    public class ArticleController : Controller
    {
        // GET: Student/Articles
        [ChildActionOnly]
        public ActionResult Index(int? page)
        {
            int currentPage = page ?? 1;
            int totalItems;
            ViewBag.CurrentPage = currentPage;
            ViewBag.ItemsOnPage = 10;

            IList<Article> articles = new ArticleDao().GetArticlesPaged(10, currentPage, out totalItems);

            if (Request.IsAjaxRequest())
                return PartialView(articles);

            return View(articles);
        }

    }
}
