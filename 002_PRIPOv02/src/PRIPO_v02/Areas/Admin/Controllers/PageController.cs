/*
 * Builds the pager for admin list views as an admin-only child action: Index counts the records of
 * the named entity and divides by the page size to get the page count. CheckControler also puts
 * the entity name into ViewBag, and Ajax requests get a partial view.
 */
using DataAccess.Dao;
using System;
using System.Web;
using System.Web.Mvc;

namespace PRIPO_v02.Areas.Admin.Controllers
{
    [ChildActionOnly]
    [Authorize(Roles = "admin")]
    public class PageController : Controller
    {
        public ActionResult Index(int? page, int itemsOnPage, string controler, string view, int? id, string order)
        {
            // A missing page number means the first page.
            var pageVal = page ?? 1;
            // Rounds up so a partly filled last page counts, e.g. 21 records at 10 per page gives
            // 3 pages.
            ViewBag.Pages = (int)Math.Ceiling((double)CheckControler(controler,id)/ itemsOnPage);
            ViewBag.CurrentPage = pageVal;
            ViewBag.Id = id;


            ViewBag.View = view;
            ViewBag.Order = order;

            if (Request.IsAjaxRequest())
            {
                return PartialView();
            }
            else return View();
        }

        private int CheckControler(string controler, int? id)
        {
            int count = 0;
            // An unrecognised name leaves count at zero, so zero pages.
            switch (controler)
            {
                case "User":
                    count = (new UserDao()).GetAll().Count;
                    break;
                case "Article":
                    count = (new ArticleDao()).GetAll().Count;
                    break;
                case "Chapter":
                    count = (new ChapterDao()).GetAll().Count;
                    break;
                case "Question":
                    count = (new QuestionDao()).GetAll().Count;
                    break;
                case "Test":
                    // With an id, only the tests returned for that user are counted.
                    count = id==null?new TestDao().GetAll().Count: 
                        new TestDao().GetByUser( new UserDao().GetById((int)id)).Count;
                    break;
                default:
                    break;
            }
            ViewBag.Controler = controler;
            return count;
        }
    }
}
