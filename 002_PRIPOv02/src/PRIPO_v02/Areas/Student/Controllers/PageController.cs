using DataAccess.Dao;
using System;
using System.Web;
using System.Web.Mvc;

namespace PRIPO_v02.Areas.Student.Controllers
{
    /// <summary>
    /// Stránkovací partial pro celou aplikaci
    /// </summary>
    [ChildActionOnly]
    [Authorize]
    public class PageController : Controller
    {
        /// <summary>
        /// Akce pro vykreslení stránkovacího partialu
        /// </summary>
        /// <param name="page">stránka pro vykreslení</param>
        /// <param name="itemsOnPage">počet položek na straně</param>
        /// <param name="controler">daný controler</param>
        /// <param name="view">daný pohled</param>
        /// <param name="order">způsob řazení</param>
        /// <returns></returns>
        public ActionResult Index(int? page, int itemsOnPage, String controler, String view, String order)
        {

            // A missing page number means the first page.
            int currentPage = page ?? 1;

            // Page count is rounded up so a partial last page still counts, e.g. 23 rows with 10
            // per page give 3 pages. Zero rows give zero pages.
            ViewBag.Pages = (int)Math.Ceiling((double)CheckControler(controler) / itemsOnPage);
            ViewBag.CurrentPage = currentPage;
            ViewBag.View = view;
            ViewBag.Order = order;

            if (Request.IsAjaxRequest())
            {
                return PartialView();
            }
            else
            {
                return View();
            }

        }

        /// <summary>
        /// Metoda pro zjištění, které stránkování je vykreslováno
        /// </summary>
        /// <param name="controler">daný controler</param>
        /// <returns></returns>
        private int CheckControler(String controler)
        {
            int numberOfRows = 0;

            // An unrecognised controller name leaves the row count at 0, so no pages are rendered.
            switch (controler)
            {
                case "Article":
                    ArticleDao articleDao = new ArticleDao();
                    numberOfRows = articleDao.GetAll().Count;
                    break;
                case "Chapter":
                    ChapterDao chapterDao = new ChapterDao();
                    numberOfRows = chapterDao.GetAll().Count;
                    break;
                case "Test":
                    UserDao userDao = new UserDao();
                    TestDao testDao = new TestDao();
                    // Tests are counted only for the signed-in user, to match the list that user
                    // sees.
                    numberOfRows = testDao.GetByUser(userDao.GetByLogin(User.Identity.Name)).Count;
                    break;
                default:
                    break;
            }

            // This is set here as a side effect so the view knows which controller the pager links
            // to.
            ViewBag.Controler = controler;

            return numberOfRows;

        }
    }
}
