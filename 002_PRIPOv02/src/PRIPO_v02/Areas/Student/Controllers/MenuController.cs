/*
 * Renders the student menu as a child action, returning a partial view when the request came
 * through Ajax.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace PRIPO_v02.Areas.Student.Controllers
{
    public class MenuController : Controller
    {
        // GET: Student/Menu
        [ChildActionOnly]
        public ActionResult Index()
        {
            if (Request.IsAjaxRequest()) {
                return PartialView();
            }

            return View();
        }
    }
}
